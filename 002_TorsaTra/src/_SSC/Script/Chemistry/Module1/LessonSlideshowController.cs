/*
 * Drives a fixed sequence of slides over one image. Each slide sets a title, two body texts and a
 * sprite, and spawns callout label views placed over the image from normalized positions. Every
 * enable hooks up the three buttons and loads slide 0, and every disable unhooks them and destroys
 * the labels. Next and Prev step through LoadSlide, which also refreshes the page text, the
 * progress dots and which buttons are visible. On the last slide the start button replaces Next,
 * and clicking it only invokes onSlideshowFinished.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TextRenderSystem = Utilities.TextRenderSystem.MultiLangText;
using _TALTANOR.Script.Chemistry.Module1;

namespace _SSC.Script.Chemistry.Module1
{
    /// <summary>
    /// গল্প/গেম মোড ছাড়াই শুধু একবার শেখানোর (পড়ানোর) জন্য একটা ছবির উপর স্লাইডশো।
    /// প্রতিটা স্লাইডে: বড় টাইটেল, ছবি, ছবির উপর Callout/Leader লেবেল (কোন জিনিসটা কোন অংশ, একটা খালি একটা লেখা সহ),
    /// শেষে পৌঁছে গেলে 'Start Simulation' বাটন চাপলে সেই MangoLessonManager-এর feature-টা খোলে।
    /// মানগুলো (position/offset) Inspector-এ টানা-নাড়ানোর চেয়ে manually সেট করাটাই এই ক্ষেত্রে বেশি practical।
    /// </summary>
    public class LessonSlideshowController : MonoBehaviour
    {
        /// <summary>
        /// This is the default content for a newly added component; values serialized in a scene or
        /// prefab replace it. No entry sets an image, so each slide shows only the sprite assigned
        /// in the Inspector, if any. The nine entries give page texts from 1 / 9 to 9 / 9.
        /// </summary>
        [Header("স্লাইড ডেটা — 'কাঁচা আম থেকে পাকা আম' লেসন, টেক্সট+লেবেল আগে থেকেই বসানো")]
        [Tooltip("শিরোনাম/বর্ণনা/লেবেল সব আগে থেকেই কোডে লেখা — টাইপ করার দরকার নেই। শুধু প্রতিটা এন্ট্রির 'Image' ফিল্ডে নিজের ছবিটা টেনে দাও (Sprite অ্যাসেট কোডে হার্ডকোড করা সম্ভব না)। ছবির উপর লেবেলের Normalized Position গুলো আন্দাজ করে বসানো — তোমার আসল ছবির সাথে মিলিয়ে সামান্য ঠিক করে নিতে হতে পারে।")]
        [SerializeField] private List<LessonSlideData> slides = new List<LessonSlideData>
        {
            new LessonSlideData
            {
                // The opening slide has an empty label list, so RebuildCalloutLabels clears the
                // old callouts and spawns none.
                titleBangla = "কাঁচা আম থেকে\nপাকা আম",
                bodyTextA = "আম কেন ও কীভাবে পাকে?",
                bodyTextB = "চলো ধাপে ধাপে দেখি — একটা কাঁচা আম কীভাবে ভেতর থেকে বদলে গিয়ে মিষ্টি, হলুদ ও নরম পাকা আমে পরিণত হয়।",
                labels = new List<CalloutLabel>()
            },
            new LessonSlideData
            {
                titleBangla = "১. ইথিলিন হরমোন তৈরি হয়",
                bodyTextA = "কাঁচা আম নিজেই এক ধরনের গ্যাস ইথিলিন তৈরি করে।",
                bodyTextB = "ধাপ ১: ইথিলিন তৈরি — আম পাকার পুরো সংকেত এখান থেকেই শুরু।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.38f, 0.55f), labelTextBangla = "ইথিলিন গ্যাস", labelOffset = new Vector2(-40f, -90f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "২. ইথিলিন কোষে প্রবেশ করে",
                bodyTextA = "এই গ্যাস আমের কোষে প্রবেশ করে এবং সেখানে পরিবর্তনের সংকেত দেয়।",
                bodyTextB = "ইথিলিন এখন কোষের ভেতরে নিজের বার্তা পৌঁছে দিচ্ছে।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.18f, 0.55f), labelTextBangla = "ইথিলিন সংকেত কোষে ঢুকছে", labelOffset = new Vector2(-60f, 60f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "৩. এনজাইম সক্রিয় হয়",
                bodyTextA = "ইথিলিনের সংকেতে বিভিন্ন এনজাইম সক্রিয় হয়।",
                bodyTextB = "ধাপ ২: এনজাইম সক্রিয় — আসল রাসায়নিক কাজ এখান থেকেই শুরু হয়।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.32f, 0.55f), labelTextBangla = "এনজাইম", labelOffset = new Vector2(-90f, -50f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "৪. স্টার্চ ভেঙে চিনি হয়",
                bodyTextA = "এনজাইম স্টার্চকে ভেঙে সরল চিনি (গ্লুকোজ)-এ পরিণত করে। এজন্য আম মিষ্টি হয়।",
                bodyTextB = "ধাপ ৩-৪: স্টার্চ ভেঙে চিনি বাড়ে — এখান থেকেই আমের মিষ্টি স্বাদ আসে।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.28f, 0.35f), labelTextBangla = "স্টার্চ", labelOffset = new Vector2(-30f, -90f) },
                    new CalloutLabel { normalizedPosition = new Vector2(0.75f, 0.35f), labelTextBangla = "চিনি (গ্লুকোজ)", labelOffset = new Vector2(40f, -90f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "৫. ক্লোরোফিল ভাঙে",
                bodyTextA = "সবুজ রঙের জন্য দায়ী ক্লোরোফিল ভেঙে যায়। সবুজ রং কমে যায়।",
                bodyTextB = "ধাপ ৫: ক্লোরোফিল কমে — সবুজ রং ধীরে ধীরে বিদায় নিচ্ছে।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.5f, 0.5f), labelTextBangla = "ক্লোরোফিল ভাঙছে", labelOffset = new Vector2(70f, 70f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "৬. হলুদ রং প্রকাশ পায়",
                bodyTextA = "ক্যারোটিনয়েড নামের রঞ্জক পদার্থ প্রকাশ পায়, তাই আম হলুদ বা কমলা রং ধারণ করে।",
                bodyTextB = "ধাপ ৬: হলুদ রং বাড়ে — এতদিন লুকিয়ে থাকা ক্যারোটিনয়েড এখন দৃশ্যমান হয়।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.5f, 0.5f), labelTextBangla = "ক্যারোটিনয়েড", labelOffset = new Vector2(80f, 60f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "৭. কোষ প্রাচীর নরম হয়",
                bodyTextA = "কোষ প্রাচীরের পেকটিন ভেঙে যায়, কোষ একে অপরের থেকে আলগা হয়ে আম নরম হয়।",
                bodyTextB = "ধাপ ৭: কোষ প্রাচীর নরম — তাই পাকা আম হাতে চাপ দিলে নরম লাগে।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.5f, 0.5f), labelTextBangla = "পেকটিন ভাঙছে", labelOffset = new Vector2(-90f, -50f) }
                }
            },
            new LessonSlideData
            {
                titleBangla = "৮. আম পেকে যায়",
                bodyTextA = "এই সব পরিবর্তনের ফলে কাঁচা আম ধীরে ধীরে পাকা, সুস্বাদু ও নরম হয়ে যায়।",
                bodyTextB = "ধাপ ৮: সব মিলিয়ে আম পাকে — রং, স্বাদ, গন্ধ ও গঠন — সবকিছুই বদলে যায়।",
                labels = new List<CalloutLabel>
                {
                    new CalloutLabel { normalizedPosition = new Vector2(0.2f, 0.12f), labelTextBangla = "কাঁচা আম", labelOffset = new Vector2(-20f, -50f) },
                    new CalloutLabel { normalizedPosition = new Vector2(0.8f, 0.12f), labelTextBangla = "পাকা আম", labelOffset = new Vector2(20f, -50f) }
                }
            }
        };

        [Header("টেক্সট / ছবি UI")]
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text bodyTextA;
        [SerializeField] private TMP_Text bodyTextB;
        [SerializeField] private Image slideImage;

        [Header("ছবির উপর লেবেল")]
        [Tooltip("এই RectTransform-টা অবশ্যই Slide Image-এর সাথে হুবহু ওভারল্যাপ করবে — সহজ উপায়: এটাকে Slide Image-এর CHILD বানিয়ে (0,0)-(1,1) অ্যাঙ্কর দিয়ে পুরোপুরি স্ট্রেচ করে দাও")]
        [SerializeField] private RectTransform calloutLayer;
        /// <summary>
        /// The prefab is cloned once per label on every slide load, and each clone is parented to
        /// calloutLayer.
        /// </summary>
        [SerializeField] private CalloutLabelView calloutLabelPrefab;

        [Header("নেভিগেশন")]
        [SerializeField] private Button nextButton;
        [SerializeField] private Button prevButton;
        [Tooltip("শুধু শেষ স্লাইডে দেখা যায় — Next বাটনের বদলে")]
        [SerializeField] private Button startSimulationButton;

        [SerializeField] private TMP_Text pageIndicatorText;
        /// <summary>
        /// {0} is the 1-based slide number and {1} is the slide count, so the first of nine reads 1
        /// / 9. Placeholders above {1} make string.Format throw.
        /// </summary>
        [SerializeField] private string pageIndicatorFormat = "{0} / {1}";

        [Tooltip("ঐচ্ছিক — প্রতি স্লাইডের জন্য একটা ডট, বর্তমান স্লাইডটা উজ্জ্বল দেখায় (শুধু ভিজ্যুয়াল, ক্লিক করা যায় না)")]
        [SerializeField] private List<Image> progressDots;
        /// <summary>
        /// Dot i gets the active color only when i equals the current slide index.
        /// </summary>
        [SerializeField] private Color dotActiveColor = new Color(0.35f, 0.9f, 1f);
        [SerializeField] private Color dotInactiveColor = new Color(0.3f, 0.32f, 0.4f);

        [Header("সম্পন্ন হলে")]
        [Tooltip("শেষ স্লাইডে 'শুরু করি' চাপলে এটা ফায়ার হয় — এখানে সিমুলেশন দেখানোর ফাংশন (যেমন MangoLessonManager.ShowSimulation) ওয়্যার করো")]
        [SerializeField] private UnityEvent onSlideshowFinished;

        /// <summary>
        /// Index of the slide on screen, which LoadSlide keeps within 0..slides.Count-1.
        /// </summary>
        private int _index;
        /// <summary>
        /// Holds the label views made for the current slide so they can be destroyed before the
        /// next slide or on disable.
        /// </summary>
        private readonly List<CalloutLabelView> _spawnedLabels = new List<CalloutLabelView>();

        /// <summary>
        /// The same method groups are removed in OnDisable, so repeated enable/disable cycles do
        /// not stack duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            if (nextButton) nextButton.onClick.AddListener(NextSlide);
            if (prevButton) prevButton.onClick.AddListener(PrevSlide);
            if (startSimulationButton) startSimulationButton.onClick.AddListener(FinishSlideshow);
            // Loading slide 0 here means a re-enabled slideshow restarts from the beginning
            // instead of resuming.
            LoadSlide(0);
        }

        private void OnDisable()
        {
            if (nextButton) nextButton.onClick.RemoveListener(NextSlide);
            if (prevButton) prevButton.onClick.RemoveListener(PrevSlide);
            if (startSimulationButton) startSimulationButton.onClick.RemoveListener(FinishSlideshow);
            ClearCalloutLabels();
        }

        public void NextSlide()
        {
            // Does nothing on the last slide, where the start button is shown instead.
            if (_index < slides.Count - 1) LoadSlide(_index + 1);
        }

        public void PrevSlide()
        {
            if (_index > 0) LoadSlide(_index - 1);
        }

        public void FinishSlideshow()
        {
            // Each click invokes the event again and leaves the slide index and UI unchanged.
            onSlideshowFinished?.Invoke();
        }

        private void LoadSlide(int idx)
        {
            // With no slides the UI and _index stay untouched, which avoids clamping into an empty
            // range.
            if (slides.Count == 0) { return; }

            // Clamping keeps out-of-range requests on a valid slide; for example, 12 with nine
            // slides loads index 8.
            _index = Mathf.Clamp(idx, 0, slides.Count - 1);
            var slide = slides[_index];

            if (titleText) titleText.text = TextRenderSystem.Process(slide.titleBangla);
            if (bodyTextA) bodyTextA.text = TextRenderSystem.Process(slide.bodyTextA);
            if (bodyTextB) bodyTextB.text = TextRenderSystem.Process(slide.bodyTextB);
            if (slideImage) slideImage.sprite = slide.image;

            if (pageIndicatorText) pageIndicatorText.text = string.Format(pageIndicatorFormat, _index + 1, slides.Count);
            UpdateProgressDots();

            RebuildCalloutLabels(slide);

            bool isLast = (_index == slides.Count - 1);

            // On the first slide Prev stays visible but cannot be clicked. On the last slide Next
            // is hidden and the start button takes its place.
            if (prevButton) prevButton.interactable = (_index > 0);

            if (nextButton) nextButton.gameObject.SetActive(!isLast);
            if (startSimulationButton) startSimulationButton.gameObject.SetActive(isLast);
        }

        /// <summary>
        /// Maps each normalized label position into calloutLayer's local rect. For a rect from
        /// (-400,-300) to (400,300), the position (0.38, 0.55) gives x = -400 + 0.38*800 = -96 and
        /// y = -300 + 0.55*600 = 30. Mathf.Lerp clamps its factor, so values outside 0..1 land on
        /// the layer's edge.
        /// </summary>
        private void RebuildCalloutLabels(LessonSlideData slide)
        {
            ClearCalloutLabels();

            // The old labels are already cleared, so a missing prefab, layer or label list leaves
            // the image with no callouts.
            if (calloutLabelPrefab == null || calloutLayer == null || slide.labels == null) { return; }

            // The rect is read only on rebuild, so labels keep their positions after the layer is
            // resized until the next slide loads.
            Rect layerRect = calloutLayer.rect;

            foreach (CalloutLabel labelData in slide.labels)
            {
                var view = Instantiate(calloutLabelPrefab, calloutLayer);
                if (!view.gameObject.activeSelf) view.gameObject.SetActive(true);
                Vector2 pos = new Vector2(
                    Mathf.Lerp(layerRect.xMin, layerRect.xMax, labelData.normalizedPosition.x),
                    Mathf.Lerp(layerRect.yMin, layerRect.yMax, labelData.normalizedPosition.y)
                );

                // The view receives the anchor point, the label offset and the processed text, and
                // CalloutLabelView decides how to place them.
                view.Setup(pos, labelData.labelOffset, TextRenderSystem.Process(labelData.labelTextBangla));
                _spawnedLabels.Add(view);
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame. Views already destroyed compare equal to
        /// null and are skipped, and the list is emptied afterwards.
        /// </summary>
        private void ClearCalloutLabels()
        {
            foreach (var v in _spawnedLabels)
            {
                if (v != null) Destroy(v.gameObject);
            }
            _spawnedLabels.Clear();
        }

        private void UpdateProgressDots()
        {
            // A null list or null entries are skipped. Dots past the slide count stay inactive,
            // and if there are fewer dots than slides, the later slides highlight none.
            if (progressDots == null) return;
            for (int i = 0; i < progressDots.Count; i++)
            {
                if (!progressDots[i]) continue;
                progressDots[i].color = (i == _index) ? dotActiveColor : dotInactiveColor;
            }
        }
    }
}
