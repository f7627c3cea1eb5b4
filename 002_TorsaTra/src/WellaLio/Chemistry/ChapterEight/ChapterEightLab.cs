/*
 * Drives an interactive chemistry lab panel for a single module, showing one example case from
 * ChapterEightContent through dropdowns, sliders, text panels, a 3D model and a small bar chart.
 * Start calls Bind, which wires the UI listeners once, and then Load, which resets the controls
 * for the current module and example. Every control change ends in Refresh, which rewrites the
 * texts and rebuilds the scene from fixed pools of meshes and labels before dispatching to a
 * per-module builder. While playing, Update advances the shared phase and progress values and
 * calls Refresh again. The choice buttons and the numeric check write feedback, and first-attempt
 * answers are scored once per module and example pair.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterEight
{
    /// <summary>
    /// One instance exists per module; sibling instances under the same parent are toggled by
    /// SwitchLesson, so only the selected module's panel is active.
    /// </summary>
    public class ChapterEightLab : MonoBehaviour
    {
        /// <summary>
        /// Selects the scene builder, the control ranges and the condition labels, and is the key
        /// SwitchLesson compares against the lessons dropdown index.
        /// </summary>
        public int module;
        public TMP_Dropdown examples;
        public TMP_Dropdown condition;
        public TMP_Dropdown lessons;
        public Slider amount;
        public Slider progress;
        public TMP_Text title, idea, equation, instruction, amountLabel, progressLabel;
        public TMP_Text observation, explanation, question, feedback, runLabel, scoreLabel;
        public Button run, reset, reveal, next;
        /// <summary>
        /// Bind and Refresh index entries 0 to 2 directly, so at least three buttons and three
        /// choice texts are required.
        /// </summary>
        public Button[] choices;
        public TMP_Text[] choiceTexts;
        public TMP_InputField numeric;
        public Button numericCheck;
        public GameObject numericRow;
        public RawImage viewport;
        public Camera modelCamera;
        public Transform stage;
        /// <summary>
        /// Parallel pools. Slot i of solids, surfaces and pickers belongs to the same scene object,
        /// so surfaces and pickers must be at least as long as solids.
        /// </summary>
        public MeshFilter[] solids;
        public MeshRenderer[] surfaces;
        public BoxCollider[] pickers;
        public TMP_Text[] tags;
        /// <summary>
        /// Builders use palette indices 0 to 8. Bar also reads a material's color for the chart
        /// fill.
        /// </summary>
        public Material[] palette;
        /// <summary>
        /// Index 0 is used as the sphere by Ball, 1 as the box by Cube and 2 as the cylinder by
        /// Cylinder and Rod.
        /// </summary>
        public Mesh[] meshes;
        /// <summary>
        /// At most three bars are requested (Discharge), and barLabels is indexed in step with
        /// bars.
        /// </summary>
        public Image[] bars;
        public TMP_Text[] barLabels;
        public TMP_Text graphTitle;

        /// <summary>
        /// used and labels count the pool slots claimed during the current Refresh, and both
        /// restart at zero each time. step cycles 0, 1, 2 and chooses which explanation text is
        /// shown.
        /// </summary>
        int used, labels, step;
        int correct, attempted;
        /// <summary>
        /// Holds "module:example" keys so that only the first answer for each case changes correct
        /// and attempted.
        /// </summary>
        readonly HashSet<string> answered = new();
        /// <summary>
        /// bound stops listeners from being added twice if Bind runs again. playing is true while
        /// Update animates.
        /// </summary>
        bool playing, bound;
        /// <summary>
        /// phase drives the looping animations and is never wrapped. clock accumulates frame time
        /// until a tick is due.
        /// </summary>
        float phase, clock;

        /// <summary>
        /// Clamps the dropdown index into the case array, so an index past the end shows the last
        /// case rather than throwing.
        /// </summary>
        public EnergyCase Current => ChapterEightContent.Cases(module)[Mathf.Clamp(examples.value, 0, ChapterEightContent.Cases(module).Length - 1)];

        /// <summary>
        /// Replaces each ASCII digit with the Bengali-script digit at the same position and leaves
        /// every other character as it is. For example, "12.5" keeps its dot and has both digits
        /// replaced.
        /// </summary>
        public static string B(string s) { const string l = "0123456789", b = "০১২৩৪৫৬৭৮৯"; for (int i = 0; i < 10; i++) s = s.Replace(l[i], b[i]); return s; }
        /// <summary>
        /// Formats with at most two decimals and an invariant '.' separator before converting
        /// digits. For example, 3.14159 becomes "3.14" and 5f becomes "5".
        /// </summary>
        public static string N(float v) => B(v.ToString("0.##", CultureInfo.InvariantCulture));
        /// <summary>
        /// The Unity object test also skips destroyed texts. A null string is passed on as empty.
        /// </summary>
        public static void T(TMP_Text t, string s) { if (t) t.text = Utilities.TextRenderSystem.MultiLangText.Process(s ?? ""); }

        /// <summary>
        /// Listeners are attached before Load. Load sets values with the WithoutNotify setters, so
        /// it does not fire them itself.
        /// </summary>
        void Start() { Bind(); Load(); }
        /// <summary>
        /// Rebuilds the scene when a lesson is re-shown by SwitchLesson, skipping the rebuild if
        /// the dropdown or the solid pool is not assigned.
        /// </summary>
        void OnEnable() { if (examples && solids != null && solids.Length > 0) Refresh(); }
        /// <summary>
        /// Clearing playing means a re-enabled panel starts paused instead of resuming the
        /// animation.
        /// </summary>
        void OnDisable() { playing = false; }

        public void SwitchLesson(int index)
        {
            // The search includes inactive children because every lesson other than the current
            // one is disabled. This object deactivates itself too when its module differs from
            // index.
            foreach (var m in transform.parent.GetComponentsInChildren<ChapterEightLab>(true))
            {
                m.gameObject.SetActive(m.module == index);
                // Syncing without notify keeps each sibling's lessons listener from calling
                // SwitchLesson again recursively.
                if (m.lessons) m.lessons.SetValueWithoutNotify(index);
            }
        }

        /// <summary>
        /// Rebuilds the example list from the case names for this module, then reloads so the
        /// conditions and sliders match the first valid case.
        /// </summary>
        public void Populate()
        {
            examples.ClearOptions();
            var names = new List<string>();
            foreach (var item in ChapterEightContent.Cases(module)) names.Add(Utilities.TextRenderSystem.MultiLangText.Process(item.name));
            examples.AddOptions(names);
            Load();
        }

        void Bind()
        {
            if (bound) return; bound = true;
            if (lessons) lessons.onValueChanged.AddListener(SwitchLesson);
            // Example changes go through the full Load because the condition labels for modules 7
            // and 10 depend on the example index.
            examples.onValueChanged.AddListener(_ => Load());
            // Changing the condition pauses playback and restarts the animation phase, but leaves
            // the progress slider where it is.
            condition.onValueChanged.AddListener(_ => { playing = false; phase = 0f; Refresh(); });
            amount.onValueChanged.AddListener(_ => Refresh());
            progress.onValueChanged.AddListener(_ => Refresh());
            // Toggles playback. If playback is started after a finished run (progress at 100),
            // progress rewinds to 0 first.
            run.onClick.AddListener(() => { playing = !playing; if (playing && progress.value >= 100f) progress.SetValueWithoutNotify(0f); Refresh(); });
            reset.onClick.AddListener(Load);
            // Wraps to the first example after the last one. With three options, index 2 goes to
            // 0. Assigning value fires onValueChanged, which triggers Load.
            next.onClick.AddListener(() => examples.value = (examples.value + 1) % examples.options.Count);
            // Cycles step through 0, 1, 2 and back to 0. Module 2 hides the explanation panel, so
            // the same stages are mirrored into feedback: the case's why text on step 1, otherwise
            // its idea text.
            reveal.onClick.AddListener(() => { step = (step + 1) % 3; Refresh(); if (module == 2) T(feedback, step == 1 ? Current.why : Current.idea); });
            // Copying i into k gives each closure its own button index; capturing the loop
            // variable would give every closure the final value.
            for (int i = 0; i < 3; i++) { int k = i; choices[i].onClick.AddListener(() => Answer(k)); }
            numericCheck.onClick.AddListener(CheckNumber);
        }

        public void Load()
        {
            // Also resets the orbit angles, so Load returns the model to its default view.
            playing = false; phase = 0f; yaw = 0f; pitch = 0f;
            if (stage) stage.localRotation = Quaternion.identity;
            if (modelCamera) modelCamera.orthographicSize = 2.65f;
            step = 0;
            // The defaults are a 1 to 10 continuous range set at 5. The module-specific overrides
            // below replace them.
            amount.minValue = 1; amount.maxValue = 10; amount.wholeNumbers = false; amount.SetValueWithoutNotify(5);
            progress.minValue = 0; progress.maxValue = 100; progress.SetValueWithoutNotify(0);
            numeric.SetTextWithoutNotify(""); T(feedback, "");
            condition.ClearOptions();
            // These labels are the fallback for every module not listed in the switch.
            string[] conditions = new[] { "সাধারণ দৃশ্য", "অংশের ব্যাখ্যা" };
            switch (module)
            {
                case 0: conditions = new[] { "স্বাভাবিক দৃশ্য", "গঠন আলাদা করে দেখো" }; break;
                case 3: conditions = new[] { "সংযুক্ত / চালু", "বন্ধ / বিচ্ছিন্ন" }; break;
                case 5: conditions = new[] { "কঠিন", "গলিত", "জলীয় দ্রবণ" }; break;
                case 6:
                case 8: conditions = new[] { "বিদ্যুৎ চালু", "বিদ্যুৎ বন্ধ" }; break;
                // For module 7, examples 0 and 1 each get their own pair of labels, and every
                // other example gets a third pair.
                case 7: conditions = examples.value == 0 ? new[] { "গলিত NaCl", "জলীয় NaCl" } : examples.value == 1 ? new[] { "গাঢ় ব্রাইন", "যথেষ্ট লঘু দ্রবণ" } : new[] { "গ্রাফাইট অ্যানোড", "কপার অ্যানোড" }; break;
                case 9: conditions = new[] { "তার ও সেতু সংযুক্ত", "তার বিচ্ছিন্ন", "লবণ সেতু নেই" }; break;
                case 10: conditions = examples.value == 1 ? new[] { "H₂ ও O₂ সরবরাহ", "সরবরাহ বন্ধ" } : examples.value == 2 ? new[] { "সংগ্রহকেন্দ্র", "সাধারণ আবর্জনা" } : new[] { "বাহ্যিক বর্তনী সংযুক্ত", "বর্তনী বিচ্ছিন্ন" }; break;
                case 12: conditions = new[] { "শীতলকরণ চালু", "শীতলকরণ বন্ধ" }; break;
            }
            var localized = new List<string>();
            foreach (var item in conditions) localized.Add(Utilities.TextRenderSystem.MultiLangText.Process(item));
            condition.AddOptions(localized);
            // Module 5 starts on its third condition (index 2); every other module starts on index
            // 0.
            condition.SetValueWithoutNotify(module == 5 ? 2 : 0);
            if (module == 1)
            {
                // For module 1, examples 0 and 1 use a 0.5 to 5 range starting at 2; later
                // examples use 0.5 to 2 starting at 1. The range is set before the value so the
                // value is not clamped against the old range.
                amount.minValue = .5f; amount.maxValue = examples.value < 2 ? 5 : 2; amount.SetValueWithoutNotify(examples.value < 2 ? 2 : 1);
            }
            if (module == 2) { amount.minValue = 1; amount.maxValue = 5; amount.SetValueWithoutNotify(1); }
            if (module == 12) amount.SetValueWithoutNotify(5);
            Refresh();
        }

        /// <summary>
        /// Unscaled time keeps the animation running even when Time.timeScale is 0.
        /// </summary>
        void Update()
        {
            if (!playing) return;
            clock += Time.unscaledDeltaTime;
            // Rebuilds at most about once every 0.05 s. The whole accumulated time is then applied
            // in one step, so a slow frame does not lose time.
            if (clock < .05f) return;
            float dt = clock; clock = 0;
            // Modules 6 and 8 scale speed by amount/5, so amount 10 runs at 2x and amount 1 at
            // 0.2x.
            phase += dt * (module == 6 || module == 8 ? amount.value / 5f : 1f);
            // Modules 5, 9 and 10 animate only phase and never stop on their own. Other modules
            // also fill progress and stop at 100.
            if (module != 5 && module != 9 && module != 10)
            {
                // At 1x, progress rises 9 per second, so a full run from 0 takes about 11.1 s. At
                // amount 10 in modules 6 and 8 it takes about 5.6 s.
                progress.SetValueWithoutNotify(Mathf.Min(100, progress.value + dt * 9f * (module == 6 || module == 8 ? amount.value / 5f : 1f)));
                if (progress.value >= 100) playing = false;
            }
            Refresh();
        }

        void Answer(int k)
        {
            // Refresh shows answers[(i + example + module) % 3] on button i, so the same rotation
            // is applied here to compare with the case's correct index. For example, with module
            // 4, example 1 and correct 2, button 0 maps to 5 % 3 = 2 and counts as correct.
            bool good = (k + examples.value + module) % 3 == Current.correct;
            string completeKey = module + ":" + examples.value;
            // Only the first click for a given case changes the score. Later clicks still give
            // feedback.
            if (answered.Add(completeKey)) { attempted++; if (good) correct++; }
            T(feedback, (good ? "ঠিক ধরেছ। " : "আবার ভাবো: ") + Current.why);
            UpdateScore();
        }

        /// <summary>
        /// Checks the typed energy change without touching the score.
        /// </summary>
        void CheckNumber()
        {
            var k = numeric.text;
            // Bengali-script digits are mapped back to ASCII and the Unicode minus sign to '-', so
            // both native and ASCII input parse under the invariant culture.
            for (int i = 0; i < 10; i++) k = k.Replace("০১২৩৪৫৬৭৮৯"[i], "0123456789"[i]);
            k = k.Replace('−', '-');
            // The target is the case value times the amount slider, with a tolerance of 0.6. For
            // example, a value of -184 at amount 2 gives -368, so -368.5 is accepted and -367 is
            // not.
            bool good = float.TryParse(k, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out float v) && Mathf.Abs(v - Current.value * amount.value) < .6f;
            T(feedback, good ? "সঠিক ΔH। ঋণাত্মক চিহ্ন শক্তি নির্গমন বোঝায়।" : "ভাঙায় শোষিত শক্তি থেকে গঠনে নির্গত শক্তি বিয়োগ করো; বিক্রিয়ার পরিমাণ দিয়ে গুণ করো।");
        }

        void UpdateScore() => T(scoreLabel, "নিজে চেষ্টা → পর্যবেক্ষণ → কারণ  •  প্রথম চেষ্টায় " + B(correct.ToString()) + " / " + B(attempted.ToString()));
        /// <summary>
        /// Clears the run label, which the next Refresh sets again. In module 2 the explanation
        /// panel is hidden, so the text goes to feedback instead.
        /// </summary>
        public void Inspect(string s) { playing = false; T(runLabel, ""); T(module == 2 ? feedback : explanation, s + "\n\nমডেল টেনে ঘোরাও; চাকা ঘুরিয়ে কাছে দেখো।"); }
        float yaw, pitch;
        /// <summary>
        /// Horizontal drag spins freely. Vertical drag is inverted and pitch is clamped to -20..35
        /// degrees. Labels are turned again afterwards so they still face the camera.
        /// </summary>
        public void Orbit(Vector2 d) { yaw += d.x * .3f; pitch = Mathf.Clamp(pitch - d.y * .15f, -20, 35); stage.localRotation = Quaternion.Euler(pitch, yaw, 0); FaceLabels(); }
        /// <summary>
        /// A positive scroll shrinks the orthographic size, which zooms in. The size is clamped to
        /// 2.6..7, and Load starts at 2.65.
        /// </summary>
        public void Zoom(float d) { modelCamera.orthographicSize = Mathf.Clamp(modelCamera.orthographicSize - d * .25f, 2.6f, 7f); }
        /// <summary>
        /// Copying the camera's world rotation makes every visible label face the viewer, whatever
        /// the stage rotation.
        /// </summary>
        void FaceLabels() { foreach (var t in tags) if (t.gameObject.activeSelf) t.transform.rotation = modelCamera.transform.rotation; }

        public void Refresh()
        {
            // Returns without drawing anything until the stage and palette are assigned.
            if (!stage || palette == null || palette.Length == 0) return;
            int example = examples.value;
            var item = Current;
            // Lessons are numbered from 1 in Bengali-script digits, so module 0 is titled "১.".
            T(title, B((module + 1).ToString()) + ". " + ChapterEightContent.Titles[module]);
            T(idea, item.idea); T(equation, item.equation); T(instruction, item.task); T(question, item.question);
            for (int i = 0; i < 3; i++) T(choiceTexts[i], item.answers[(i + example + module) % 3]);
            T(runLabel, playing ? "থামাও" : "চালিয়ে দেখো");
            T(progressLabel, module == 0 ? "দূরত্ব / পরিবর্তন: " + N(progress.value) + "%" : module == 2 ? "ভাঙা → গড়া: " + N(progress.value) + "%" : "অগ্রগতি: " + N(progress.value) + "%");
            T(amountLabel, module == 1 ? (example < 2 ? "দ্রব্যের ভর: " : "বিক্রিয়ার পরিমাণ: ") + N(amount.value) + (example < 2 ? " g" : " mol") :
                module == 2 ? "সমীকরণের পরিমাণ: " + N(amount.value) + " গুণ" : module == 4 ? "নির্বাচিত উপাদান: " + N(amount.value * 10) + "%" :
                module == 6 || module == 8 ? "সিমুলেশনের গতি: " + N(amount.value / 5) + " গুণ" : module == 5 ? "প্রদর্শিত কণার পরিমাণ: " + N(amount.value) :
                module == 3 ? "কাজে রূপান্তর: " + N(amount.value * 10) + "%" : module == 12 ? "নিয়ন্ত্রণ দণ্ড প্রবেশ: " + N(amount.value * 10) + "%" : "পরিমাণ / প্রভাব: " + N(amount.value));
            // The amount slider's parent row is visible only for the listed module and example
            // combinations. In all other cases the slider has no effect on the scene.
            amount.gameObject.transform.parent.gameObject.SetActive(module == 1 || module == 2 || (module == 3 && example == 1) || module == 4 || (module == 5 && example != 0) || module == 6 || module == 8 || module == 12);
            condition.gameObject.SetActive(!(module == 1 || module == 2 || module == 4 || module == 11 || module == 13 || module == 0 || (module == 12 && example == 0) || (module == 5 && example == 0)));
            numericRow.SetActive(module == 2);
            explanation.gameObject.SetActive(module != 2);
            T(explanation, step == 0 ? "আগে অনুমান করো। তারপর নিয়ন্ত্রণ বদলাও ও চিত্রের অংশে চাপ দাও।" : step == 1 ? item.why : "মনে রাখো: " + item.idea + "\nনতুন উদাহরণেও একই যুক্তি প্রয়োগ করো।");
            T(observation, "");
            UpdateScore();
            // Resets both pools to the start so the builders below claim slots from index 0 again.
            // Any slots left over are hidden at the end.
            used = 0; labels = 0;
            foreach (var b in bars) b.gameObject.SetActive(false);
            foreach (var b in barLabels) b.gameObject.SetActive(false);
            T(graphTitle, "");
            // The stage floor is always drawn first, so it always occupies solid slot 0.
            Part(1, new Vector3(0, -.18f, 0), new Vector3(10, .2f, 4.8f), 0, "পরীক্ষাগারের মঞ্চ: প্রতীকী আকার; বাস্তব মাপ নয়।");
            // Builders receive progress as a 0 to 1 fraction.
            float p = progress.value / 100f;
            switch (module)
            {
                case 0: Bonds(example, p); break;
                case 1: Thermal(example, p); break;
                case 2: BondLedger(example, p); break;
                case 3: Conversion(example, p); break;
                case 4: Fuel(example, p); break;
                case 5: Conduction(example, p); break;
                case 6: Electrolysis(example, p); break;
                case 7: Discharge(example, p); break;
                case 8: Industry(example, p); break;
                case 9: Galvanic(example, p); break;
                case 10: Battery(example, p); break;
                case 11: Nuclear(example, p); break;
                case 12: Reactor(example, p); break;
                // Modules 13 and above fall through to the mixed practice scenes.
                default: Practice(example, p); break;
            }
            // When the chart title has text, the model is shifted 2.4 units left to make room for
            // the chart.
            stage.localPosition = new Vector3(string.IsNullOrEmpty(graphTitle.text) ? 0 : -2.4f, 0, 0);
            // Hides every pool slot this pass did not claim, so parts from a previous scene do not
            // linger.
            for (int i = used; i < solids.Length; i++) solids[i].gameObject.SetActive(false);
            for (int i = labels; i < tags.Length; i++) tags[i].gameObject.SetActive(false);
            FaceLabels();
        }

        Transform Part(int shape, Vector3 at, Vector3 scale, int color, string hint)
        {
            // When the pool is exhausted, the stage itself is returned instead of a new part, so
            // extra parts are not drawn.
            if (used >= solids.Length) return stage;
            var go = solids[used++].transform;
            int index = used - 1;
            go.gameObject.SetActive(true);
            go.localPosition = at;
            go.localScale = scale;
            go.localRotation = Quaternion.identity;
            // Mesh, material and transform are all reassigned on every claim, because a slot may
            // have held a different shape on the previous pass.
            solids[index].sharedMesh = meshes[shape];
            surfaces[index].sharedMaterial = palette[color];
            // A unit collider box at the origin matches the scaled mesh's local bounds.
            pickers[index].size = Vector3.one;
            pickers[index].center = Vector3.zero;
            // The hint text is stored as the object name.
            go.name = hint;
            return go;
        }
        void Ball(Vector3 a, float s, int col, string hint) => Part(0, a, Vector3.one * s, col, hint);
        void Cube(Vector3 a, Vector3 s, int col, string hint) => Part(1, a, s, col, hint);
        void Cylinder(Vector3 a, Vector3 s, int col, string hint) => Part(2, a, s, col, hint);

        void Rod(Vector3 a, Vector3 b, float w, int col, string hint)
        {
            // The cylinder is centred between the two ends and its y scale is half their distance,
            // so a mesh spanning -1..1 on local Y reaches both points.
            var t = Part(2, (a + b) / 2, new Vector3(w, Vector3.Distance(a, b) / 2, w), col, hint);
            // Rotates the mesh's local up axis onto the a→b direction.
            t.localRotation = Quaternion.FromToRotation(Vector3.up, b - a);
        }
        void Arrow(Vector3 a, Vector3 b, int col, string hint)
        {
            Rod(a, b, .06f, col, hint);
            // The arrowhead is two short rods angled back from the tip. The side offset comes from
            // a cross product with forward, which is near zero when the arrow points along Z, so
            // right is used as a fallback.
            Vector3 d = (b - a).normalized; var side = Vector3.Cross(d, Vector3.forward).normalized;
            if (side.sqrMagnitude < .1f) side = Vector3.right;
            Rod(b, b - d * .25f + side * .15f, .06f, col, hint); Rod(b, b - d * .25f - side * .15f, .06f, col, hint);
        }
        void Tag(string s, Vector3 a, float size = .27f)
        {
            // Silently skips the label when all tags are in use.
            if (labels >= tags.Length) return;
            var t = tags[labels++]; t.gameObject.SetActive(true);
            t.transform.localPosition = a; t.transform.localRotation = Quaternion.identity; t.transform.localScale = Vector3.one * .1f;
            // The font size is scaled by 100 against a transform scale of 0.1, so size 0.27 gives
            // font size 27 inside a 36×7 rect.
            t.fontSize = size * 100; t.rectTransform.sizeDelta = new Vector2(36, 7);
            T(t, s);
        }
        /// <summary>
        /// The label sits above the sphere by 0.6 of its size. For the default s = 0.4 that is 0.24
        /// units.
        /// </summary>
        void Atom(Vector3 at, string symbol, int col, float s = .4f) { Ball(at, s, col, symbol + ": রঙিন গোলক একটি পরমাণু/আয়নের প্রতীক।"); Tag(symbol, at + Vector3.up * (s * .6f), .22f); }
        void Water(Vector3 a)
        {
            var h1 = a + new Vector3(-.35f, .25f, 0); var h2 = a + new Vector3(.35f, .25f, 0);
            Rod(a, h1, .08f, 4, "অণুর ভিতরের O-H সমযোজী বন্ধন"); Rod(a, h2, .08f, 4, "অণুর ভিতরের O-H সমযোজী বন্ধন");
            Ball(a, .43f, 3, "O: অক্সিজেন"); Ball(h1, .25f, 4, "H: হাইড্রোজেন"); Ball(h2, .25f, 4, "H: হাইড্রোজেন");
        }
        void Ring(Vector3 a, float r, int col)
        {
            // Twenty chords of π/10 radians (18°) close a horizontal circle in the XZ plane.
            for (int i = 0; i < 20; i++)
            {
                float a1 = i * Mathf.PI / 10, a2 = (i + 1) * Mathf.PI / 10;
                Rod(a + new Vector3(Mathf.Cos(a1) * r, 0, Mathf.Sin(a1) * r), a + new Vector3(Mathf.Cos(a2) * r, 0, Mathf.Sin(a2) * r), .04f, col, "পাত্রের সীমানা");
            }
        }
        void Beaker(float x, int liquid = 2, float height = 1.2f)
        {
            // The liquid cylinder's y scale is 0.45×height and its centre is also at 0.45×height,
            // so it fills from the floor up.
            Cylinder(new Vector3(x, height * .45f, 0), new Vector3(2.1f, height * .45f, 2.1f), liquid, "তড়িৎ বিশ্লেষ্য / দ্রবণ: এখানে আয়ন চলতে পারে।");
            // Rims at the base and at height + 0.5, joined by four vertical rods at 90° steps,
            // outline the container around the liquid.
            Ring(new Vector3(x, .04f, 0), 1.1f, 4); Ring(new Vector3(x, height + .5f, 0), 1.1f, 4);
            for (int i = 0; i < 4; i++) {
                float ang = i * Mathf.PI / 2;
                Rod(new Vector3(x + Mathf.Cos(ang) * 1.1f, .04f, Mathf.Sin(ang) * 1.1f),
                    new Vector3(x + Mathf.Cos(ang) * 1.1f, height + .5f, Mathf.Sin(ang) * 1.1f), .035f, 4, "স্বচ্ছ পাত্রের ধার");
            }
        }
        void Electrode(float x, int col, string label, float width = .25f)
        {
            // The box spans y 0.3 to 2.4 (centre 1.35, height 2.1). Wires in the cell scenes start
            // at y 2.4 to meet its top.
            Cube(new Vector3(x, 1.35f, -.25f), new Vector3(width, 2.1f, .25f), col, label);
            Tag(label, new Vector3(x, 2.55f, -.25f), .24f);
        }
        void Wire(Vector3 a, Vector3 b, Vector3 c, bool on)
        {
            Rod(a, b, .07f, 5, "বাহ্যিক ধাতব তার: ইলেকট্রন পরিবহন"); Rod(b, c, .07f, 5, "বাহ্যিক ধাতব তার: ইলেকট্রন পরিবহন");
            if (on)
            {
                // u mixes phase and progress so the electron moves both during playback and while
                // the slider is dragged. The first half of u travels a→b and the second half b→c;
                // for example, u = 0.75 is halfway from b to c.
                float u = Mathf.Repeat(phase * .45f + progress.value * .02f, 1);
                Ball(u < .5f ? Vector3.Lerp(a, b, u * 2) : Vector3.Lerp(b, c, (u - .5f) * 2), .16f, 4, "e−: বাহ্যিক তারে ইলেকট্রন");
            }
        }
        void Bulb(Vector3 a, bool on) { Cylinder(a, new Vector3(.3f, .15f, .3f), 5, "বাল্বের সংযোগ"); Ball(a + Vector3.up * .35f, .65f, on ? 6 : 5, on ? "বর্তনী সম্পূর্ণ: বাল্ব জ্বলছে" : "প্রবাহ নেই: বাল্ব নিভে আছে"); }
        /// <summary>
        /// Bar width is value/max clamped to 0..1 times 340 px. For example, 1370 of 2400 gives
        /// about 194 px.
        /// </summary>
        void Bar(int i, string label, float value, float max, int col)
        {
            if (i >= bars.Length) return;
            var b = bars[i]; b.gameObject.SetActive(true); b.color = palette[col].color;
            b.rectTransform.sizeDelta = new Vector2(Mathf.Clamp01(value / max) * 340, 16);
            barLabels[i].gameObject.SetActive(true); T(barLabels[i], label);
        }

        void Bonds(int e, float p)
        {
            if (e == 0)
            {
                // i % 2 picks the left or right side and i / 2 picks the row, giving a 2×2 group.
                // At p = 1 the x offsets reach ±2.2 and the z offsets ±1.5.
                for (int i = 0; i < 4; i++) Water(new Vector3((i % 2 - .5f) * (1.4f + 3 * p), .9f + i / 2 * .3f, (i / 2 - .5f) * (1 + 2 * p)));
                Tag("O: লাল   H: সাদা", new Vector3(0, 2.5f, 0));
                T(observation, "");
            }
            else if (e == 1)
            {
                float gap = .5f + p * 3f;
                Atom(new Vector3(-gap, 1, 0), "H", 4, .65f); Atom(new Vector3(gap, 1, 0), "H", 4, .65f);
                // The bond rod disappears once progress reaches 70%, while the two atoms keep
                // moving apart.
                if (p < .7f) Rod(new Vector3(-gap, 1, 0), new Vector3(gap, 1, 0), .12f, 2, "H-H বন্ধন: ভাঙতে শক্তি লাগে");
                Arrow(new Vector3(0, 3, 0), new Vector3(0, 1.4f, 0), 6, "পরিবেশ থেকে শক্তি শোষণ");
                Tag("শক্তি প্রবেশ", new Vector3(0, 3.3f, 0));
                // The shown absorbed energy rises linearly with progress up to 436 at p = 1.
                T(observation, "বন্ধন ভাঙায় শোষিত শক্তি ≈ " + N(436 * p) + " kJ/mol (ব্যাখ্যামূলক অগ্রগতি)।\n১ cal = ৪.১৮ J; ১ kJ = ১০০০ J।");
            }
            else
            {
                // Builds a 3×3×3 lattice whose horizontal spacing grows by up to 1.5x with
                // progress.
                for (int x = 0; x < 3; x++) for (int y = 0; y < 3; y++) for (int z = 0; z < 3; z++)
                            {
                                // The coordinate-sum parity alternates the two ion kinds like a
                                // checkerboard, giving 13 odd-sum sites and 14 even-sum sites.
                                bool cation = (x + y + z) % 2 == 1;
                                Ball(new Vector3((x - 1) * .8f * (1 + p * .5f), .4f + y * .8f, (z - 1) * .8f * (1 + p * .5f)), cation ? .43f : .55f, cation ? 2 : 7, cation ? "Na+: ধনাত্মক আয়ন" : "Cl−: ঋণাত্মক আয়ন");
                            }
                Tag("Na⁺  |  Cl⁻", new Vector3(0, 3, 0));
                T(observation, "");
            }
        }

        void Thermal(int e, float p)
        {
            Beaker(-1.8f, e == 1 ? 2 : 3);
            // Examples 0 and 1 treat the slider as grams and divide by a fixed molar mass. For
            // later examples the divisor is 1, so the slider reads as moles, matching the amount
            // label.
            float massG = amount.value, molarMass = e == 1 ? 53.5f : e == 0 ? 56f : 1f;
            // The temperature change is the released energy over 100 g of water at 4.18 J/(g·°C).
            // For example, 5.6 g at molar mass 56 is 0.1 mol; with a case value of -100 and p = 1,
            // dH = -10 kJ, so temp ≈ 25 + 10000/418 ≈ 48.9. For examples past 1 the temperature
            // stays at 25.
            float dH = massG / molarMass * Current.value * p; float temp = 25f - dH * 1000 / (4.18f * 100); if (e > 1) temp = 25f;
            Cylinder(new Vector3(-.8f, 1.45f, -.6f), new Vector3(.12f, .9f, .12f), 4, "থার্মোমিটার");
            // The thermometer fill maps 10 °C to empty and 60 °C to a full 0.6 units.
            Cylinder(new Vector3(-.8f, .75f + Mathf.Clamp((temp - 10) / 50, 0, 1) * .6f, -.6f), new Vector3(.14f, Mathf.Clamp((temp - 10) / 50, 0, 1) * .6f, .14f), 3, "তাপমাত্রা: দ্রবণের শক্তি বিনিময়ের ফল");
            for (int i = 0; i < 6; i++) Ball(new Vector3(-2.5f + i * .25f, 1.4f - p * .8f, 0), .16f * (1 - p * .7f), 4, "মেশানো দ্রব্য");
            // The sign of the case value sets the arrow direction and whether the product level
            // sits below (0.45) or above (2) the reactant level.
            bool exothermic = Current.value < 0;
            Arrow(new Vector3(exothermic ? -1 : 1.6f, 2, 0), new Vector3(exothermic ? 1.6f : -1, 2, 0), exothermic ? 3 : 2,
                "তাপের দিক: " + (exothermic ? "দ্রবণ থেকে পরিবেশ" : "পরিবেশ থেকে দ্রবণ"));
            Cube(new Vector3(2f, 1f, 0), new Vector3(2f, .12f, 1f), 2, "বিক্রিয়কের শক্তিস্তর");
            Cube(new Vector3(2f, exothermic ? .45f : 2f, 0), new Vector3(2f, .12f, 1f), 6, "উৎপাদের শক্তিস্তর");
            Tag("বিক্রিয়ক", new Vector3(3.2f, 1, 0), .27f); Tag("উৎপাদ", new Vector3(3.2f, exothermic ? .45f : 2, 0), .27f);
            Tag(exothermic ? "তাপ নির্গমন" : "তাপ শোষণ", new Vector3(.2f, 2.6f, 0), .27f);
            T(observation, "ΔH = " + N(Current.value) + " kJ/mol; এই পরিমাণে ΔH = " + N(dH) + " kJ।" +
                (e < 2 ? "\nমডেলে ১০০ g পানি, শুরু ২৫°C; তাপমাত্রা ≈ " + N(temp) + "°C। তাপক্ষয় ও পাত্রের তাপধারণ উপেক্ষিত।" : "\nউচ্চতার পার্থক্য শক্তির চিহ্ন বোঝায়; বাস্তব উচ্চতা নয়।"));
        }

        void BondLedger(int e, float p)
        {
            // Fixed energy tables indexed by example 0 to 3: the energy to break each reactant
            // bond set and the energy released by each product bond set.
            float[] gain = { 658, 680, 1370, 2254 }, loss = { 757, 862, 1856, 2346 };
            string[] gainLabel = { "১ C-H + ১ Cl-Cl", "১ H-H + ১ Cl-Cl", "২ H-H + ১ O=O", "১ N≡N + ৩ H-H" };
            string[] lossLabel = { "১ C-Cl + ১ H-Cl", "২ H-Cl", "৪ O-H", "৬ N-H" };
            Tag(p < .5f ? "ধাপ ১: বন্ধন ভাঙা" : "ধাপ ২: বন্ধন গঠন", new Vector3(0, 3, 0));
            string[][] reactant = {
                new[] { "C", "H", "Cl", "Cl" }, new[] { "H", "H", "Cl", "Cl" }, new[] { "H", "H", "H", "H", "O", "O" }, new[] { "N", "N", "H", "H", "H", "H", "H", "H" }
            };
            string[][] product = {
                new[] { "C", "Cl", "H", "Cl" }, new[] { "H", "Cl", "H", "Cl" }, new[] { "O", "H", "O", "H", "O", "H", "O", "H" },
                new[] { "N", "H", "N", "H", "N", "H", "N", "H", "N", "H", "N", "H" }
            };
            // The first half of the run shows reactant pairs and the second half product pairs,
            // each laid out three per row.
            var atoms = p < .5f ? reactant[e] : product[e];
            int pairs = atoms.Length / 2;
            for (int pair = 0; pair < pairs; pair++)
            {
                float x = -2.1f + (pair % 3) * 2.1f;
                // More than three pairs moves the layout to two rows. For example, 12 product
                // atoms form 6 pairs at y 1.8 and 0.4.
                float y = pairs > 3 ? 1.8f - (pair / 3) * 1.4f : 1.2f;
                // Reactant pairs spread from 0.30 to 0.65 and product pairs close from 0.65 to
                // 0.30, so the gap is continuous at p = 0.5.
                float gap = p < .5f ? .30f + p * .7f : .65f - (p - .5f) * .7f;
                var a = new Vector3(x - gap, y, 0); var b = new Vector3(x + gap, y, 0);
                string s0 = atoms[pair * 2], s1 = atoms[pair * 2 + 1];
                Atom(a, s0, s0 == "H" ? 4 : s0 == "O" ? 3 : s0 == "Cl" ? 7 : 2, .4f);
                Atom(b, s1, s1 == "H" ? 4 : s1 == "O" ? 3 : s1 == "Cl" ? 7 : 2, .4f);
                // A bond rod is drawn only near either end of the run (below 22% or above 78%).
                if (p < .22f || p > .78f) Rod(a, b, .065f, 6, "হিসাবে ধরা একটি বন্ধন; এটি সম্পূর্ণ অণুর মডেল নয়।");
            }
            T(graphTitle, "");
            // Bar widths use the unscaled table values, so only the label text changes with the
            // amount slider.
            Bar(0, "শোষণ: " + gainLabel[e] + " = " + N(gain[e] * amount.value), gain[e], 2400, 2);
            Bar(1, "নির্গমন: " + lossLabel[e] + " = " + N(loss[e] * amount.value), loss[e], 2400, 6);
            T(observation, "ΔH = " + N(gain[e] * amount.value) + " − " + N(loss[e] * amount.value) + " = " + N(Current.value * amount.value) + " kJ।\nঅপরিবর্তিত বন্ধন দুই পাশ থেকে বাদ যায়। প্রতিটি জোড়া হিসাবে ধরা একটি বন্ধন; সম্পূর্ণ অণু নয়।");
        }

        void Conversion(int e, float p)
        {
            // Progress affects the scene only while condition index 0 is selected.
            bool on = condition.value == 0; float use = on ? p : 0;
            if (e == 0)
            {
                Ball(new Vector3(-3, 2.6f, 0), 1, 6, "সূর্য: আলোকশক্তির উৎস");
                Rod(new Vector3(0, 0, 0), new Vector3(0, 1.8f, 0), .18f, 7, "গাছের কাণ্ড");
                for (int i = 0; i < 4; i++) Part(0, new Vector3((i % 2 == 0 ? -1 : 1) * .5f, .7f + i * .35f, 0), new Vector3(1.3f, .18f, .6f), 7, "পাতা: ক্লোরোফিল আলোকশক্তি গ্রহণ করে");
                Arrow(new Vector3(-2.4f, 2.6f, 0), new Vector3(-.4f, 1.5f, 0), 6, "আলোকশক্তি");
                // The stored-energy cube grows from 0.4 to 1.4 units as use goes from 0 to 1.
                Cube(new Vector3(3, .6f, 0), Vector3.one * (.4f + use), 6, "গ্লুকোজে সঞ্চিত রাসায়নিক শক্তি");
                Arrow(new Vector3(.8f, 1, 0), new Vector3(2.2f, 1, 0), 7, "রাসায়নিক শক্তিতে সঞ্চয়");
                Tag("আলো → গ্লুকোজ", new Vector3(0, 3, 0));
            }
            else if (e == 1)
            {
                Cube(new Vector3(-3, .7f, 0), new Vector3(1, 1.4f, 1), 3, "জ্বালানি: রাসায়নিক শক্তি");
                Cylinder(new Vector3(0, .8f, 0), new Vector3(1.5f, .7f, 1.5f), 5, "ইঞ্জিন: তাপকে কাজে রূপান্তর");
                // The wheel turns two full revolutions (720°) over a complete run.
                Wheel(new Vector3(2.7f, 1, 0), use * 720); Arrow(new Vector3(-2.2f, 1, 0), new Vector3(-1, 1, 0), 6, "তাপ"); Arrow(new Vector3(.8f, 1, 0), new Vector3(1.8f, 1, 0), 2, "যান্ত্রিক কাজ");
                T(graphTitle, "");
                // Work and lost energy always sum to 100. For example, amount 3 gives 30 and 70.
                Bar(0, "কাজ: " + N(amount.value * 10) + " একক", amount.value * 10, 100, 2);
                Bar(1, "ছড়ানো শক্তি: " + N(100 - amount.value * 10), 100 - amount.value * 10, 100, 3);
            }
            else
            {
                Cube(new Vector3(-2, .8f, 0), new Vector3(1, 1.6f, 1), 7, "ব্যাটারি: রাসায়নিক থেকে বৈদ্যুতিক");
                Bulb(new Vector3(2, 1, 0), on);
                Wire(new Vector3(-2, 1.7f, 0), new Vector3(0, 2.3f, 0), new Vector3(2, 1, 0), on);
                Tag("রাসায়নিক → বিদ্যুৎ → আলো + তাপ", new Vector3(0, 3.1f, 0));
            }
            T(observation, Current.why);
        }
        /// <summary>
        /// Draws six blades 60° apart, all offset by angle in degrees.
        /// </summary>
        void Wheel(Vector3 a, float angle)
        {
            Cylinder(a, new Vector3(1, .12f, 1), 5, "টারবাইন / চাকা: যান্ত্রিক ঘূর্ণন");
            for (int i = 0; i < 6; i++) { float an = (angle + i * 60) * Mathf.Deg2Rad; Rod(a, a + new Vector3(Mathf.Cos(an), .05f, Mathf.Sin(an)), .12f, 2, "চাকার পাখা"); }
        }
        void Fuel(int e, float p)
        {
            Cube(new Vector3(-2, .45f, 0), new Vector3(1.5f, .8f, 1.4f), 5, "জ্বালানি ব্যবহারকারী চুলা");
            // The slider maps to a 0.1 to 1 fraction. In example 0, values below 0.5 switch the
            // flame and smoke colours and the observation text.
            float chance = amount.value / 10;
            for (int i = 0; i < 4; i++) Part(0, new Vector3(-2 + i % 2 * .3f, .9f + i * .18f, 0), new Vector3(.4f, .8f, .4f), e == 0 && chance < .5f ? 6 : 2, "দহনের শিখা: অক্সিজেন ও জ্বালানির উপর নির্ভরশীল");
            if (e == 3)
            {
                Cylinder(new Vector3(2, .7f, 0), new Vector3(1.5f, .7f, 1.5f), 7, "ইথানল-পেট্রোলের প্রতীকী মিশ্রণ");
                T(graphTitle, "");
                Bar(0, "ইথানল " + N(chance * 100) + "%", chance, 1, 7);
                Bar(1, "পেট্রোল " + N(100 - chance * 100) + "%", 1 - chance, 1, 6);
            }
            else
            {
                // Each smoke ball rises from y 1.5 to 3.5 and wraps back, staggered by i so the
                // column looks continuous.
                for (int i = 0; i < 8; i++) { float y = 1.5f + Mathf.Repeat(phase * .4f + i * .25f, 2); Ball(new Vector3(-1.8f + Mathf.Sin(i) * .5f, y, 0), .3f, e == 0 && chance < .5f ? 5 : 4, e == 0 && chance < .5f ? "অপর্যাপ্ত অক্সিজেন: CO ও কালি হতে পারে" : "নির্গত গ্যাস / জলীয় বাষ্প"); }
                if (e == 2) { Ball(new Vector3(2, 1, 0), 1.7f, 2, "পৃথিবী: গ্রিনহাউস গ্যাস তাপের বিকিরণে প্রভাব ফেলে"); Arrow(new Vector3(2, 2, 0), new Vector3(2, 3, 0), 3, "বহির্মুখী তাপ"); Arrow(new Vector3(2.6f, 3, 0), new Vector3(2.6f, 1.8f, 0), 6, "পুনর্বিকিরিত তাপ: গুণগত মডেল"); }
                else { Rod(new Vector3(2, 0, 0), new Vector3(2, 1.4f, 0), .2f, 5, "গাছ"); Ball(new Vector3(2, 1.7f, 0), 1.3f, e == 1 && chance > .5f ? 6 : 7, "উদ্ভিদ: দূষণের প্রভাবে ক্ষতিগ্রস্ত হতে পারে"); if (e == 1) for (int i = 0; i < 5; i++) Ball(new Vector3(1 + i * .4f, 2.8f - p, 0), .14f, 2, "এসিডযুক্ত বৃষ্টির ফোঁটা"); }
            }
            T(observation, e == 0 ? chance < .5f ? "অক্সিজেন কম: অসম্পূর্ণ দহনে CO/কালির ঝুঁকি।" : "অক্সিজেন যথেষ্ট: প্রধান উৎপাদ CO2 ও পানি।" : Current.why);
        }

        void Conduction(int e, float p)
        {
            // Example 0 always conducts. Example 1 conducts on any condition except index 0.
            // Example 2 conducts only on condition index 2.
            bool on = (e == 0) || (e == 1 && condition.value != 0) || (e == 2 && condition.value == 2);
            if (e == 0)
            {
                Cube(new Vector3(0, .8f, 0), new Vector3(2.2f, .25f, 1.4f), 8, "কপার ধাতু: স্থির ধনাত্মক কাঠামোর মধ্যে মুক্ত ইলেকট্রন");
                for (int i = 0; i < 12; i++) Ball(new Vector3(-.8f + i % 4 * .5f, 1, (i / 4 - 1) * .5f), .3f, 8, "ধাতব কাঠামো");
            }
            else Beaker(0, e == 2 ? 7 : 2);
            Electrode(-.7f, 5, "সংযোগ", .25f); Electrode(.7f, 5, "সংযোগ", .25f);
            Bulb(new Vector3(3, 1, 0), on);
            Wire(new Vector3(-.7f, 2.4f, 0), new Vector3(0, 3, 0), new Vector3(3, 1, 0), on);
            // Example 2 draws round(amount × 0.6) particles, at least one. Example 0 draws a fixed
            // 10, and the rest draw round(amount × 2). For example, amount 5 gives 3 or 10.
            // Particles are placed five per row.
            int count = e == 2 ? Mathf.Max(1, Mathf.RoundToInt(amount.value * .6f)) : e == 0 ? 10 : Mathf.RoundToInt(amount.value * 2f);
            for (int i = 0; i < count; i++)
            {
                float x = -.85f + i % 5 * .4f, z = -.7f + i / 5 * .6f, y = e == 0 ? 1.12f : 1.12f;
                if (on) x += Mathf.Sin(phase + i) * .18f;
                Vector3 pos = new Vector3(x, y, z);
                Ball(pos, .18f, i % 2 == 0 ? 6 : 7, e == 0 ? "মুক্ত ইলেকট্রন" : e == 3 ? "চিনির নিরপেক্ষ অণু" : i % 2 == 0 ? "ধনাত্মক আয়ন" : "ঋণাত্মক আয়ন");
            }
            Tag(e == 0 ? "ইলেকট্রন" : e == 3 ? "নিরপেক্ষ অণু" : "আয়ন", new Vector3(0, 1.9f, 0));
            T(observation, on ? (e == 2 ? "কম সংখ্যক চলমান আয়ন: তুলনামূলক কম পরিবাহিতা।" : "চলমান আধানবাহী কণা আছে: বর্তনীতে প্রবাহ হয়।") : "এই অবস্থায় উল্লেখযোগ্য চলমান আধানবাহী কণা নেই।");
            // Bar height is full for conducting cases, 0.2 for the dilute example 2, and empty
            // when not conducting.
            T(graphTitle, ""); Bar(0, "পরিবাহিতা (আপেক্ষিক)", on ? (e == 2 ? .2f : 1) : 0, 1, 6);
        }

        void Electrolysis(int e, float p)
        {
            // With power off, progress 0 is passed in, so electrode growth and gas columns stay at
            // their starting size.
            bool on = condition.value == 0;
            CellScene(e, on ? p : 0, on);
        }
        /// <summary>
        /// Electrolysis scene shared by Electrolysis, Discharge and Practice. The case index e
        /// picks the liquid colour and the electrode products, and activeCu switches to a
        /// dissolving copper anode.
        /// </summary>
        void CellScene(int e, float p, bool on, bool activeCu = false)
        {
            Beaker(0, e == 4 ? 2 : 7);
            Electrode(-.72f, activeCu ? 8 : 5, "অ্যানোড (+)", activeCu ? .35f - p * .2f : .24f);
            Electrode(.72f, e == 4 ? 8 : 5, "ক্যাথোড (−)", .24f + (e == 4 ? p * .28f : 0));
            Cube(new Vector3(0, 3.1f, 0), new Vector3(1, .5f, .5f), 3, "বিদ্যুৎ উৎস: রাসায়নিক পরিবর্তন ঘটাতে শক্তি দেয়");
            Wire(new Vector3(-.72f, 2.4f, 0), new Vector3(-.72f, 3.1f, 0), new Vector3(-.5f, 3.1f, 0), on);
            Wire(new Vector3(.5f, 3.1f, 0), new Vector3(.72f, 3.1f, 0), new Vector3(.72f, 2.4f, 0), on);
            for (int i = 0; i < 8; i++)
            {
                bool anion = i % 2 == 0; float u = Mathf.Repeat(phase * .25f + i * .13f, 1);
                // When on, the two kinds of ions cross in opposite directions, each looping at its
                // own offset. When off, they sit in a small cluster.
                float x = on ? Mathf.Lerp(anion ? -.4f : .4f, anion ? .65f : -.65f, u) : (i % 4 - .5f) * .2f;
                Ball(new Vector3(x, 1.15f, -.6f + i / 4 * .7f), .17f, anion ? 6 : 7, anion ? "ক্যাটায়ন ক্যাথোডের দিকে যায়" : "অ্যানায়ন অ্যানোডের দিকে যায়");
            }
            // The anode product is Cl₂ for cases 0 and 1, O₂ otherwise, or copper ions for an
            // active copper anode. The cathode product is Cu for case 4, Na for case 0, and H₂
            // otherwise.
            string anodeProduct = activeCu ? "Cu²⁺" : e < 2 ? "Cl₂" : "O₂";
            string cathodeProduct = e == 4 ? "Cu" : e == 0 ? "Na" : "H₂";
            Tag(anodeProduct, new Vector3(-1.7f, 2, 0)); Tag(cathodeProduct, new Vector3(1.7f, 2, 0));
            // Anode bubbles are skipped for an active copper anode. Cathode bubbles are skipped
            // for cases 0 and 4, whose cathode products are drawn as solids.
            if (on) for (int i = 0; i < 8; i++) { float y = 1.3f + Mathf.Repeat(phase * .4f + i * .17f, 1); if (!activeCu) Ball(new Vector3(-.72f, y, .25f), .1f, 7, "অ্যানোডে " + anodeProduct); switch (e) { case 0: case 4: break; default: Ball(new Vector3(.72f, y, .25f), .12f, 4, "ক্যাথোডে H2"); break; } }
            if (e == 0) Ball(new Vector3(.72f, 1.2f, .3f), .1f + p * .35f, 6, "ক্যাথোডে সোডিয়াম ধাতু");
            string anodeHalf = e < 2 ? "2Cl− → Cl2 + 2e−" : "2H2O → O2 + 4H+ + 4e−";
            string cathodeHalf = e == 4 ? "Cu2+ + 2e− → Cu" : e == 0 ? "Na+ + e− → Na" : e == 3 ? "2H+ + 2e− → H2" : "2H2O + 2e− → H2 + 2OH−";
            T(observation, "অ্যানোড (+): " + anodeHalf + "\nক্যাথোড (−): " + cathodeHalf + (on ? "" : "\nবিদ্যুৎ বন্ধ: বিশ্লেষণ থেমে আছে।"));
            // Cases 2 and 3 add inverted collection tubes. The cathode-side gas column grows twice
            // as fast as the anode side (0.4 vs 0.2), matching the 20 vs 10 bar scale.
            if (e == 3 || e == 2)
            {
                for (int s = 0; s < 2; s++)
                {
                    float x = s == 0 ? -.72f : .72f;
                    for (int i = 0; i < 2; i++) Ring(new Vector3(x, 1.6f + i * 1.3f, 0), .28f, 4);
                    for (int side = 0; side < 2; side++)
                        Rod(new Vector3(x + (side == 0 ? -.28f : .28f), 1.6f, 0), new Vector3(x + (side == 0 ? -.28f : .28f), 2.9f, 0), .035f, 4, "উল্টানো গ্যাস সংগ্রহের নল");
                    Cylinder(new Vector3(x, 2.9f - p * (s == 0 ? .2f : .4f), 0), new Vector3(.44f, Mathf.Max(.001f, p * (s == 0 ? .2f : .4f)), .44f), s == 0 ? 7 : 4, "সংগৃহীত গ্যাস: H2-এর আয়তন O2-এর দ্বিগুণ");
                }
                T(graphTitle, ""); Bar(0, "H₂: " + N(p * 20) + " আপেক্ষিক আয়তন", p * 20, 20, 4);
                Bar(1, "O₂: " + N(p * 10) + " আপেক্ষিক আয়তন", p * 10, 20, 7);
            }
        }
        void Discharge(int e, float p)
        {
            // Maps example and condition to a CellScene case. Example 0 gives 0 or 1, example 1
            // gives 1 or 2, and every other example gives case 4.
            int cell = e == 0 ? (condition.value == 0 ? 0 : 1) : e == 1 ? (condition.value == 0 ? 1 : 2) : 4;
            CellScene(cell, p, true, e == 2 && condition.value == 1);
            // For the active copper anode, a labelled electrode is drawn again at the same spot in
            // an extra pool slot, and the observation text is cleared.
            if (e == 2 && condition.value == 1) { Electrode(-.72f, 8, "Cu অ্যানোড (+)", .35f - p * .2f); Tag("Cu → Cu²⁺", new Vector3(-2.2f, 2.5f, 0)); T(observation, ""); }
            // All three bars are full and serve as a three-item checklist, not a measurement.
            T(graphTitle, ""); Bar(0, "১. কোন আয়ন / পানি উপস্থিত?", 1, 1, 2); Bar(1, "২. ঘনমাত্রা কত?", 1, 1, 6); Bar(2, "৩. তড়িৎদ্বার সক্রিয়, না নিষ্ক্রিয়?", 1, 1, 7);
        }
        void Industry(int e, float p)
        {
            // With power off, p is forced to 0, freezing electrode sizes and the bar values.
            bool on = condition.value == 0; p = on ? p : 0;
            Beaker(0, e == 0 ? 3 : 2);
            float anodeX = -.7f;
            // The anode narrows from 0.5 to 0.25 over a run. The cathode below widens from 0.2 to
            // 0.55.
            Electrode(anodeX, e == 1 ? 8 : e == 0 ? 5 : 4, "অ্যানোড (+)", .5f - p * .25f);
            // Example 2 swaps the cathode plate for a rod and a coating whose depth grows with p
            // and whose colour changes once p passes 0.1.
            if (e == 2) { Rod(new Vector3(.7f, 2.3f, 0), new Vector3(.7f, .9f, 0), .13f, 4, "চামচ: ঋণাত্মক ক্যাথোড"); Part(0, new Vector3(.7f, .7f, 0), new Vector3(.6f, .8f, .15f + p * .2f), p > .1f ? 4 : 5, "সিলভার আবরণ: Ag+ ইলেকট্রন পেয়ে Ag হয়"); }
            else Electrode(.7f, e == 0 ? 4 : 8, "ক্যাথোড (−)", .2f + p * .35f);
            Wire(new Vector3(-.7f, 2.4f, 0), new Vector3(0, 3, 0), new Vector3(.7f, 2.4f, 0), on);
            Tag("বিদ্যুৎ উৎস", new Vector3(0, 3.3f, 0));
            for (int i = 0; i < 6; i++) { float x = Mathf.Lerp(-.6f, .6f, Mathf.Repeat(phase * .3f + i * .16f, 1)); Ball(new Vector3(x, 1.2f, -.5f), .16f, e == 2 ? 4 : 8, e == 2 ? "Ag+ আয়ন" : "ধাতব আয়ন ক্যাথোডের দিকে"); }
            if (e == 1) for (int i = 0; i < 6; i++) Ball(new Vector3(-.7f + i % 3 * .12f, .07f, i / 3 * .13f), .1f + p * .05f, 5, "অ্যানোড মাড: কিছু অপদ্রব্য নিচে জমে");
            T(observation, Current.why);
            // Anode wear falls from 1 to 0.4 while cathode deposit rises from 0.2 to 0.8.
            T(graphTitle, ""); Bar(0, "অ্যানোড ক্ষয়", 1 - p * .6f, 1, e == 1 ? 8 : 5); Bar(1, "ক্যাথোডে জমা", .2f + p * .6f, 1, e == 1 ? 8 : 4);
        }

        void Galvanic(int e, float p)
        {
            // Condition 0 keeps both the wire and the salt bridge, 1 removes the wire and 2
            // removes the bridge. Current flows only when both are present.
            bool wire = condition.value != 1, salt = condition.value != 2, on = wire && salt;
            // The anode metal is Zn, Cu or Fe by example. The cathode metal is Ag for example 1
            // and Cu otherwise.
            string a = e == 0 ? "Zn" : e == 1 ? "Cu" : "Fe", c = e == 1 ? "Ag" : "Cu";
            Beaker(-2, 7); Beaker(2, 2);
            Electrode(-2, e == 1 ? 8 : 5, a + " অ্যানোড (−)", .4f - p * .15f); Electrode(2, e == 1 ? 4 : 8, c + " ক্যাথোড (+)", .25f + p * .2f);
            Bulb(new Vector3(0, 3.2f, 0), on);
            if (wire) Wire(new Vector3(-2, 2.4f, 0), new Vector3(0, 3.3f, 0), new Vector3(2, 2.4f, 0), on);
            if (salt)
            {
                Rod(new Vector3(-1.7f, 1.1f, .5f), new Vector3(-1.7f, 2.4f, .5f), .17f, 4, "লবণ সেতু: ইলেকট্রন নয়, আয়ন পরিবহন");
                Rod(new Vector3(-1.7f, 2.4f, .5f), new Vector3(1.7f, 2.4f, .5f), .17f, 4, "লবণ সেতু: আধানের ভারসাম্য রাখে");
                Rod(new Vector3(1.7f, 2.4f, .5f), new Vector3(1.7f, 1.1f, .5f), .17f, 4, "লবণ সেতু");
                // The two ions move outward from the bridge's centre in opposite directions,
                // looping with phase.
                if (on) { float u = Mathf.Repeat(phase * .3f, 1); Ball(new Vector3(-u * 1.7f, 2.5f, .5f), .2f, 7, "অ্যানায়ন অ্যানোডের দিকে"); Ball(new Vector3(u * 1.7f, 2.5f, .5f), .2f, 6, "ক্যাটায়ন ক্যাথোডের দিকে"); }
            }
            Arrow(new Vector3(-1.7f, 3.7f, 0), new Vector3(1.7f, 3.7f, 0), 6, "e−: তারে অ্যানোড থেকে ক্যাথোড"); Tag("e⁻", new Vector3(0, 4, 0));
            T(observation, on ? a + " → " + a + "2+ + 2e−;  " + (e == 1 ? "2Ag+ + 2e− → 2Ag" : "Cu2+ + 2e− → Cu") + "\nঅ্যানোডে জারণ, ক্যাথোডে বিজারণ। আয়ন সেতুতে; ইলেকট্রন তারে।" : (!salt ? "লবণ সেতু নেই: আধান জমে; স্থায়ী প্রবাহ বন্ধ হয়।" : "তার খোলা: ইলেকট্রনের বাহ্যিক পথ বিচ্ছিন্ন।"));
        }

        void Battery(int e, float p)
        {
            if (e == 0)
            {
                // Exploded view: the layers slide apart as progress rises, at offsets x, 1.6x and
                // 2x.
                float x = p * 1.2f;
                Cylinder(new Vector3(-x, .9f, 0), new Vector3(1.7f, .9f, 1.7f), 5, "Zn পাত্র: ঋণাত্মক অ্যানোড; জারিত হয়ে ক্ষয় হয়");
                Cylinder(new Vector3(x, .95f, -.1f), new Vector3(1.4f, .86f, 1.4f), 7, "NH4Cl ও ZnCl2-এর আর্দ্র পেস্ট: আয়ন পরিবহন");
                Cylinder(new Vector3(x * 1.6f, 1, -.2f), new Vector3(.8f, .83f, .8f), 8, "MnO2 মিশ্রণ: ক্যাথোডীয় বিজারণে অংশ নেয়");
                Cylinder(new Vector3(x * 2, 1.3f, -.5f), new Vector3(.25f, 1.3f, .25f), 5, "গ্রাফাইট দণ্ড: ধনাত্মক বিদ্যুৎ সংগ্রাহক");
                Tag("পাত্র (−)    দণ্ড (+)", new Vector3(0, 3, 0));
                // The bulb lights only when condition index 0 is selected.
                Bulb(new Vector3(3, 1, 0), condition.value == 0);
                Tag("অগ্রগতি বাড়ালে স্তর আলাদা হবে", new Vector3(0, .1f, -1.4f), .24f);
            }
            else if (e == 1)
            {
                Cube(new Vector3(0, 1, 0), new Vector3(.25f, 2, 2), 7, "আয়ন পরিবাহী ঝিল্লি: ইলেকট্রনকে বাহ্যিক পথে যেতে হয়");
                Electrode(-1, 5, "H₂ অ্যানোড"); Electrode(1, 5, "O₂ ক্যাথোড");
                Arrow(new Vector3(-3, 1, 0), new Vector3(-1.2f, 1, 0), 2, "হাইড্রোজেন সরবরাহ"); Arrow(new Vector3(3, 1, 0), new Vector3(1.2f, 1, 0), 3, "অক্সিজেন সরবরাহ");
                Bulb(new Vector3(0, 3, 0), condition.value == 0);
                Wire(new Vector3(-1, 2.4f, 0), new Vector3(0, 3, 0), new Vector3(1, 2.4f, 0), condition.value == 0);
                Water(new Vector3(2.6f, .5f, 0));
            }
            else
            {
                // The three cylinders take palette colours 5, 6 and 7.
                for (int i = 0; i < 3; i++) Cylinder(new Vector3(-3 + i * .55f, .5f, 0), new Vector3(.35f, .5f, .35f), i + 5, "ব্যবহৃত ব্যাটারি: ধাতু পুনরুদ্ধারযোগ্য");
                Cube(new Vector3(2, .8f, 0), new Vector3(2, 1.6f, 1.4f), condition.value == 0 ? 7 : 3, condition.value == 0 ? "নির্দিষ্ট সংগ্রহকেন্দ্র" : "সাধারণ আবর্জনা: দূষণের ঝুঁকি");
                Arrow(new Vector3(-1, 1, 0), new Vector3(1, 1, 0), 6, "ব্যবহৃত ব্যাটারির গন্তব্য"); Tag(condition.value == 0 ? "সংগ্রহ ও পুনর্ব্যবহার" : "মাটি / পানিতে দূষণ", new Vector3(2, 2, 0));
            }
            T(observation, Current.why);
        }

        void Nucleus(Vector3 at, int n, string label, int col)
        {
            for (int i = 0; i < n; i++)
            {
                // A spiral of 2.4 radians per ball with radius growing as the square root of i
                // keeps the cluster roughly evenly packed. Colours alternate between col and
                // palette 2.
                float a = i * 2.4f, r = .14f * Mathf.Sqrt(i);
                Ball(at + new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, (i % 3 - 1) * .15f), .25f, i % 2 == 0 ? col : 2, "নিউক্লিয়াসের প্রোটন/নিউট্রনের প্রতীক; সংখ্যা চিত্রে স্কেল করা");
            }
            Tag(label, at + Vector3.up * .9f);
        }
        void Nuclear(int e, float p)
        {
            if (e == 0)
            {
                // Before 45% progress, a neutron flies toward one nucleus. After that, two smaller
                // nuclei separate with gap = (p − 0.45) × 5 (2.75 at p = 1) and three neutrons fly
                // outward.
                if (p < .45f) { Nucleus(new Vector3(0, 1.3f, 0), 20, "²³⁵U", 6); Ball(new Vector3(-4 + p * 8, 1.3f, 0), .22f, 2, "আগত নিউট্রন"); }
                else { float gap = (p - .45f) * 5; Nucleus(new Vector3(-gap, 1.3f, 0), 12, "¹⁴¹Ba", 6); Nucleus(new Vector3(gap, 1.3f, 0), 9, "⁹²Kr", 7); for (int i = 0; i < 3; i++) Ball(new Vector3((i - 1) * gap, 2 + gap * .3f, i * .5f), .22f, 2, "নির্গত নিউট্রন"); }
                T(observation, "");
            }
            else
            {
                // The two light nuclei close in until 60% progress, reaching ±0.2. After that, a
                // single merged nucleus and an escaping neutron replace them.
                if (p < .6f) { Nucleus(new Vector3(-2 + 3 * p, 1.3f, 0), 2, "²H", 3); Nucleus(new Vector3(2 - 3 * p, 1.3f, 0), 3, "³H", 7); }
                else { Nucleus(new Vector3(0, 1.3f, 0), 4, "⁴He", 6); Ball(new Vector3((p - .6f) * 7, 2, 0), .25f, 2, "নির্গত নিউট্রন"); }
                T(observation, "");
            }
        }
        void Reactor(int e, float p)
        {
            // Control rod insertion as a 0.1 to 1 fraction of the slider.
            float rod = amount.value / 10;
            if (e == 0)
            {
                // Inside this loop, stage is the loop index and hides the Transform field. The
                // three columns hold 1, 2 and 4 nuclei (1 << stage).
                for (int stage = 0; stage < 3; stage++)
                    for (int source = 0; source < (1 << stage); source++)
                    {
                        var origin = new Vector3(-3 + stage * 2.6f, .65f + source * (2.5f / (1 << stage)), 0);
                        // A column fires once progress reaches stage × 0.28 and the rod fraction
                        // is below its limit: the first column always fires, the second needs less
                        // than 0.85 and the third less than 0.55. For example, amount 7 (rod 0.7)
                        // activates the first two columns but never the third.
                        bool active = p >= stage * .28f && rod < (stage == 0 ? 1.01f : stage == 1 ? .85f : .55f);
                        Nucleus(origin, 6, active ? "ফিশন" : "নিউক্লিয়াস", active ? 6 : 5);
                        if (stage < 2)
                            for (int child = 0; child < 2; child++)
                            {
                                // Child slot source × 2 + child uses the next column's spacing,
                                // which is half the current spacing, so each arrow points at one
                                // of two nuclei in the next column.
                                var next = new Vector3(-3 + (stage + 1) * 2.6f, .65f + (source * 2 + child) * (2.5f / ((1 << stage) * 2)), 0);
                                Arrow(origin + Vector3.right * .55f, next - Vector3.right * .5f, active ? 2 : 5, "নিউট্রন পরের নিউক্লিয়াসে পৌঁছাতে পারে; কিছু শোষিত হয়।");
                                if (active) Ball(Vector3.Lerp(origin, next, Mathf.Repeat(p * 3, 1)), .17f, 2, "নিউট্রন");
                            }
                    }
                // The control rod cube drops 2.6 units from empty to full insertion.
                Cube(new Vector3(-1.5f, 3.2f - rod * 2.6f, -.15f), new Vector3(.18f, 1.2f, .25f), 3, "নিয়ন্ত্রণ দণ্ড: নিউট্রন শোষণ করে");
                T(graphTitle, ""); Bar(0, "শোষিত অংশ", rod, 1, 3); Bar(1, "পরের ধাপে পৌঁছানোর সুযোগ", 1 - rod, 1, 2);
                T(observation, "");
                return;
            }
            bool cooling = condition.value == 0;
            Cylinder(new Vector3(-3, 1, 0), new Vector3(1.7f, 1, 1.7f), 5, "চুল্লির পাত্র: নিয়ন্ত্রিত ফিশনের তাপ");
            for (int i = 0; i < 3; i++) { Rod(new Vector3(-3.5f + i * .45f, .5f, 0), new Vector3(-3.5f + i * .45f, 1.7f, 0), .18f, 6, "জ্বালানি দণ্ড"); Rod(new Vector3(-3.3f + i * .45f, 2.7f - rod * 1.5f, -.3f), new Vector3(-3.3f + i * .45f, 3.5f - rod * 1.5f, -.3f), .15f, 3, "নিয়ন্ত্রণ দণ্ড: নিউট্রন শোষণ"); }
            Cylinder(new Vector3(-.6f, .8f, 0), new Vector3(1.1f, .8f, 1.1f), 2, "তাপ বিনিময় / বাষ্প উৎপাদন");
            // The turbine turns only with cooling on, by p × 1000 degrees scaled by (1 − rod).
            Arrow(new Vector3(-2, 1, 0), new Vector3(-1.3f, 1, 0), 3, "তাপ"); Wheel(new Vector3(1.3f, 1, 0), cooling ? p * 1000 * (1 - rod) : 0); Cube(new Vector3(3.4f, .7f, 0), new Vector3(1, 1.2f, 1), 7, "জেনারেটর: যান্ত্রিক থেকে বৈদ্যুতিক শক্তি");
            Arrow(new Vector3(.1f, 1, 0), new Vector3(.5f, 1, 0), 4, "বাষ্প"); Arrow(new Vector3(2.1f, 1, 0), new Vector3(2.7f, 1, 0), 6, "ঘূর্ণন");
            Tag("চুল্লি → বাষ্প → টারবাইন → জেনারেটর", new Vector3(0, 3.8f, 0), .24f);
            T(graphTitle, ""); Bar(0, "পরের ধাপে সক্রিয় নিউট্রন", 1 - rod, 1, 6);
            T(observation, cooling ? "দণ্ড বেশি ঢুকলে বেশি নিউট্রন শোষিত হয়। শীতলকরণ তাপ সরিয়ে নেয়।\nবিদ্যুৎ উৎপাদনের পথ: নিউক্লিয়ার → তাপ → যান্ত্রিক → বৈদ্যুতিক।" : "শীতলকরণ বন্ধ: এই অবস্থা স্বাভাবিক পরিচালনা নয়। তাপ অপসারণ ব্যাহত।\nমডেলটি নিরাপদ পরিচালনার নির্দেশিকা বা বাস্তব চুল্লির গণনা নয়।");
        }
        /// <summary>
        /// Reuses other builders with fixed case indices. Those builders still read Current,
        /// condition and amount from this practice module, and the observation text is cleared
        /// afterwards whatever they wrote.
        /// </summary>
        void Practice(int e, float p)
        {
            if (e == 0) Thermal(0, p);
            else if (e == 1) BondLedger(0, p);
            else if (e == 2) Conduction(1, p);
            else if (e == 3) CellScene(1, p, true);
            else if (e == 4) Industry(2, p);
            else if (e == 5) Galvanic(0, p);
            else if (e == 6) Battery(0, p);
            else Nuclear(0, p);
            T(observation, "");
        }
    }
}
