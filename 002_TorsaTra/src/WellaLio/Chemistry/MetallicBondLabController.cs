/*
 * Runs a three-station metallic bonding lab on a Unity UI: a free-electron sea, electrical
 * conduction, and heat conduction. Awake caches the start positions of the ions and electrons and
 * wires every button and the slider. SetStation resets the experiment, then swaps the texts and
 * shows or hides the controls for the chosen station. UpdateLabels rebuilds every status label
 * from the shared state (Station, Running, Paused, polarity and the slider value). Update animates
 * the ions and electrons each frame, and at station 2 also steps a five-cell heat model.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace WellaLio.Chemistry
{
    public class MetallicBondLabController : MonoBehaviour
    {
        public Button[] stationButtons;
        public Button actionButton, reverseButton, resetButton, pauseButton;
        public Button[] answerButtons;
        public Slider energySlider;
        public TMP_Text titleText, conceptText, instructionText, observationText, statusText, actionText, pauseText, energyText;
        public TMP_Text leftTerminal, rightTerminal, flowText, questionText, feedbackText;
        public Image[] ions;
        public RectTransform[] electrons;
        public Image heatProgress;
        public GameObject terminals;
        public int Station { get; private set; }
        public bool Running { get; private set; }
        public bool Paused { get; private set; }
        /// <summary>
        /// Cell 4 is the rightmost of the five heat cells, so this reads the temperature at the far
        /// end from the heat source.
        /// </summary>
        public float HeatAtFarEnd => heat[4];
        public int Polarity => polarity;
        /// <summary>
        /// The model is double-buffered: every new value is written to nextHeat, so each cell's
        /// update reads its neighbours' values from the previous frame.
        /// </summary>
        private readonly float[] heat = new float[5];
        private readonly float[] nextHeat = new float[5];
        private Vector2[] origin;
        private Vector2[] ionOrigin;
        private int polarity = 1;
        private float elapsed;
        private readonly Color cyan = new Color(0.20f, 0.9f, 0.93f), idle = new Color(0.075f, 0.17f, 0.23f);
        private readonly Color gold = new Color(1f, 0.66f, 0.22f), hot = new Color(1f, 0.22f, 0.12f);

        private void Awake()
        {
            origin = new Vector2[electrons.Length];
            // The start positions let ResetExperiment put each electron back exactly where the
            // layout placed it.
            for (int i = 0; i < origin.Length; i++) origin[i] = electrons[i].anchoredPosition;
            ionOrigin = new Vector2[ions.Length];
            for (int i = 0; i < ions.Length; i++) ionOrigin[i] = ions[i].rectTransform.anchoredPosition;
            // Copying i into a local gives each closure its own index; capturing the loop variable
            // directly would not do that.
            for (int i = 0; i < stationButtons.Length; i++) { int index = i; stationButtons[i].onClick.AddListener(() => SetStation(index)); }
            actionButton.onClick.AddListener(ToggleAction); reverseButton.onClick.AddListener(ReversePolarity);
            resetButton.onClick.AddListener(ResetExperiment); pauseButton.onClick.AddListener(TogglePause);
            energySlider.onValueChanged.AddListener(OnEnergyChanged);
            for (int i = 0; i < answerButtons.Length; i++) { int answer = i; answerButtons[i].onClick.AddListener(() => Answer(answer)); }
        }

        /// <summary>
        /// The null check skips the call until Awake has filled origin. After that, every enable
        /// returns the lab to station 0 with a fresh reset.
        /// </summary>
        private void OnEnable() { if (origin != null) SetStation(0); }
        private void OnDestroy() { if (energySlider) energySlider.onValueChanged.RemoveListener(OnEnergyChanged); }

        private static void Set(TMP_Text label, string text) { if (label) label.text = Utilities.TextRenderSystem.MultiLangText.Process(text); }
        public void SetStation(int index)
        {
            // Every text array below has three entries, so an out-of-range index is clamped; for
            // example, 5 selects station 2.
            Station = Mathf.Clamp(index, 0, 2);
            ResetExperiment();
            string[] titles = { "ইলেকট্রনের সাগরে ধাতব বন্ধন", "ধাতুর বিদ্যুৎ পরিবাহিতা", "ধাতুর তাপ পরিবাহিতা" };
            string[] concepts = { "ধাতুর ধনাত্মক পারমাণবিক শাঁস সুশৃঙ্খল জালকে থাকে। যোজ্যতা ইলেকট্রনগুলো পুরো ধাতুতে চলাচল করে; কোনো একটি পরমাণুর অধীনে থাকে না।\n\nধনাত্মক শাঁস ও সঞ্চরণশীল ইলেকট্রনের স্থির বৈদ্যুতিক আকর্ষণই ধাতব বন্ধন।", "ব্যাটারি যুক্ত করলে মুক্ত ইলেকট্রনের এলোমেলো গতির সঙ্গে একটি নিট প্রবাহ যোগ হয়।\n\nইলেকট্রন যায় ঋণাত্মক প্রান্ত থেকে ধনাত্মক প্রান্তে। প্রচলিত তড়িৎ প্রবাহের দিক এর বিপরীত। ধাতব শাঁসগুলো জালকেই থাকে।", "এক প্রান্ত গরম করলে সঞ্চরণশীল ইলেকট্রন শক্তি গ্রহণ করে এবং ঠান্ডা অঞ্চলে শক্তি পৌঁছে দেয়। জালকের কম্পনও তাপ পরিবহনে অংশ নেয়।\n\nএভাবে ধাতুর এক প্রান্ত থেকে অন্য প্রান্তে তাপ সঞ্চালিত হয়।" };
            string[] instructions = { "নীল ইলেকট্রনগুলো অনুসরণ করো। তারা এক শাঁস থেকে অন্য শাঁসের মধ্যবর্তী স্থানে চলাচল করছে।", "ব্যাটারি সংযোগ করো। ভোল্টেজ বাড়াও, তারপর মেরু বদলে ইলেকট্রনের নিট প্রবাহ দেখো।", "বাম প্রান্তে তাপ দাও। সময়ের সঙ্গে ডান প্রান্তের শক্তির সূচক বাড়তে দেখো।" };
            Set(titleText, titles[Station]); Set(conceptText, concepts[Station]); Set(instructionText, instructions[Station]);
            Set(questionText, Station == 0 ? "ইলেকট্রনগুলো কার অধীনে থাকে?" : Station == 1 ? "ধাতুতে বিদ্যুৎ পরিবহন করে কোনটি?" : "তাপ কোন দিকে সঞ্চালিত হয়?");
            string[][] answers = { new[]{ "পুরো ধাতব জালকের", "শুধু একটি পরমাণুর" }, new[]{ "সঞ্চরণশীল ইলেকট্রন", "স্থানচ্যুত ধাতব শাঁস" }, new[]{ "উষ্ণ থেকে শীতল প্রান্তে", "শীতল থেকে উষ্ণ প্রান্তে" } };
            // Each answer row has exactly two strings, so this loop needs no more than two answer
            // buttons.
            for (int i = 0; i < answerButtons.Length; i++) Set(answerButtons[i].GetComponentInChildren<TMP_Text>(), answers[Station][i]);
            for (int i = 0; i < stationButtons.Length; i++) stationButtons[i].image.color = i == Station ? new Color(.07f,.43f,.48f) : idle;
            terminals.SetActive(Station == 1); reverseButton.gameObject.SetActive(Station == 1);
            energySlider.gameObject.SetActive(Station != 0); energyText.gameObject.SetActive(Station != 0); actionButton.gameObject.SetActive(Station != 0);
            // This hides the parent of the heat bar, so the bar and its container disappear
            // together.
            heatProgress.transform.parent.gameObject.SetActive(Station == 2);
            UpdateLabels();
        }

        public void ResetExperiment()
        {
            Running = false; Paused = false; elapsed = 0f; polarity = 1;
            for (int i = 0; i < 5; i++) heat[i] = 0f;
            if (origin != null) for (int i = 0; i < origin.Length; i++) electrons[i].anchoredPosition = origin[i];
            if (ionOrigin != null) for (int i = 0; i < ions.Length; i++) { ions[i].rectTransform.anchoredPosition = ionOrigin[i]; ions[i].color = gold; }
            // SetValueWithoutNotify moves the slider back to 0.5 without raising OnEnergyChanged;
            // the UpdateLabels call below refreshes the labels instead.
            energySlider.SetValueWithoutNotify(0.5f); heatProgress.fillAmount = 0f; Set(feedbackText, "একটি উত্তর বেছে নিয়ে যাচাই করো।");
            UpdateLabels();
        }
        public void ToggleAction() { Running = !Running; UpdateLabels(); }
        public void ReversePolarity() { polarity = -polarity; UpdateLabels(); }
        public void TogglePause() { Paused = !Paused; UpdateLabels(); }
        private void OnEnergyChanged(float value) { UpdateLabels(); }
        public void Answer(int answer)
        {
            // Choice 0 is the correct answer at every station, and the feedback text does not
            // change with the station.
            Set(feedbackText, answer == 0 ? "সঠিক! সঞ্চরণশীল ইলেকট্রনই মূল সূত্র।" : "আবার ভাবো। শাঁস জালকে থাকে; ইলেকট্রন পুরো ধাতুতে চলতে পারে।");
            feedbackText.color = answer == 0 ? cyan : new Color(1f,.7f,.4f);
        }
        private void UpdateLabels()
        {
            Set(pauseText, Paused ? "চালু করো" : "বিরতি"); Set(actionText, Station == 1 ? Running ? "সংযোগ বিচ্ছিন্ন" : "ব্যাটারি সংযোগ" : Running ? "তাপ বন্ধ করো" : "তাপ দাও");
            // Polarity 1 puts the negative terminal on the left. This matches Update, where a
            // positive polarity drifts the electrons toward +x, to the right.
            Set(leftTerminal, polarity == 1 ? "−" : "+"); Set(rightTerminal, polarity == 1 ? "+" : "−");
            // The slider value 0.0–1.0 is shown as a percentage; for example, 0.5 is shown as 50%.
            Set(energyText, (Station == 1 ? "ভোল্টেজ" : "তাপের মাত্রা") + "  " + Mathf.RoundToInt(energySlider.value * 100f) + "%");
            Set(statusText, Paused ? "বিরতি" : Station == 0 ? "ইলেকট্রনের সাগর" : Running ? (Station == 1 ? "বর্তনী চালু" : "বাম প্রান্তে তাপ") : "পরীক্ষা প্রস্তুত");
            Set(flowText, Station == 1 && Running && energySlider.value > 0 ? (polarity == 1 ? "ইলেকট্রন  →     |     প্রচলিত প্রবাহ  ←" : "ইলেকট্রন  ←     |     প্রচলিত প্রবাহ  →") : Station == 2 ? "তাপ সঞ্চালন: উষ্ণ প্রান্ত  →  শীতল প্রান্ত" : "এলোমেলো চলাচল • নিট প্রবাহ নেই");
            Set(observationText, Station == 0 ? "শাঁসগুলো স্থির অবস্থানের চারপাশে কম্পিত হয়। ইলেকট্রনগুলো পুরো জালকে মুক্ত।" : Station == 1 ? (Running && energySlider.value > 0 ? "ইলেকট্রনের নিট প্রবাহ হচ্ছে। মেরু বদলালে প্রবাহের দিকও বদলে যায়।" : "নিট প্রবাহ নেই, কিন্তু ইলেকট্রনের এলোমেলো চলাচল থেমে যায় না।") : "লালচে রং বেশি শক্তি বোঝায়। এটি একটি ধারণামূলক মডেল; রং বাস্তব তাপমাত্রার মাপ নয়।");
        }
        private void Update()
        {
            if (Paused) return;
            // Capping the step means a long frame cannot make a big jump; a 0.2 s hitch advances
            // the simulation by only 0.05 s.
            float dt = Mathf.Min(Time.deltaTime, .05f); elapsed += dt;
            if (Station == 2)
            {
                float input = Running ? energySlider.value : 0f;
                // This is an explicit diffusion step. Each cell moves toward its neighbours at
                // rate 1.6 and loses 1.5% of its heat per second, and the result is clamped to
                // 0..1. While running, the slider value is the left boundary; when off, cell 0
                // mirrors itself, so no heat flows in. Cell 4 always mirrors itself. Example: all
                // cells at 0, input 0.5, dt 0.05 gives cell 0 = 0.05·1.6·0.5 = 0.04, and the other
                // cells stay 0.
                for (int i = 0; i < 5; i++) { float left = i == 0 ? (Running ? input : heat[0]) : heat[i-1]; float right = i == 4 ? heat[4] : heat[i+1]; nextHeat[i] = Mathf.Clamp01(heat[i] + dt * (1.6f*(left+right-2f*heat[i]) - .015f*heat[i])); }
                for (int i = 0; i < 5; i++) heat[i] = nextHeat[i];
                heatProgress.fillAmount = heat[4];
            }
            for (int i = 0; i < ions.Length; i++)
            {
                // Ions are mapped to heat cells by i % 5, so with more than five ions, ion 5
                // shares cell 0's heat.
                float h = Station == 2 ? heat[i % 5] : 0f;
                ions[i].color = Color.Lerp(gold, hot, h);
                // The position is set from the stored origin each frame, so the jitter never
                // drifts. Its amplitude grows from 1 at h=0 to 4 at h=1, and its frequency rises
                // with heat too.
                ions[i].rectTransform.anchoredPosition = ionOrigin[i] + new Vector2(Mathf.Sin(elapsed*(3+8*h) + i), Mathf.Cos(elapsed*(4+7*h) + i))*(1+3*h);
            }
            for (int i = 0; i < electrons.Length; i++)
            {
                Vector2 p = electrons[i].anchoredPosition;
                // The span -420..420 is split into five bands 168 units wide. For example, x=0
                // gives 420/168 = 2.5, so band 2. Positions outside the span are clamped to band 0
                // or band 4.
                int segment = Mathf.Clamp(Mathf.FloorToInt((p.x + 420f)/168f), 0, 4);
                float h = Station == 2 ? heat[segment] : 0f;
                // Each electron wanders on its own phase-shifted path at a speed of 26 units per
                // second, plus up to 75 more in hot cells.
                Vector2 v = new Vector2(Mathf.Cos(elapsed*1.1f + i*2.4f), Mathf.Sin(elapsed*1.7f + i*3.1f)) * (26f + 75f*h);
                // The conduction drift adds up to 150 units per second along x at full voltage,
                // with its sign set by polarity.
                if (Station == 1 && Running) v.x += polarity * energySlider.value * 150f;
                // The x position wraps into [-430, 430), so an electron leaving one side comes
                // back on the other. The y position is held within ±190.
                p += v*dt; p.x = Mathf.Repeat(p.x + 430f, 860f) - 430f; p.y = Mathf.Clamp(p.y, -190f, 190f);
                electrons[i].anchoredPosition = p;
                // The electron colour shifts from cyan toward pale yellow as the local heat rises;
                // outside station 2, h is 0, so it stays cyan.
                electrons[i].GetComponent<Image>().color = Color.Lerp(cyan, new Color(1f,.93f,.5f), h);
            }
        }
    }
}
