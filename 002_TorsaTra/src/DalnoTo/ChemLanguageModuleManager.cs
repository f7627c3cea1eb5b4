/*
 * Switches the module between its topic panels: each tab button gets a listener that calls
 * ShowTopic with that tab's position, which turns on only the matching panel and recolours every
 * tab background. Awake fills the progress bar from the mastery tracker and shows the module intro
 * card once. OnEnable wires the tab listeners and opens the start topic. OnDisable removes the
 * same delegates it added, so the lists of topics and listeners must stay aligned by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// Master script for the Chemical Language module.
    /// </summary>
    public class ChemLanguageModuleManager : MonoBehaviour
    {
        /// <summary>
        /// Each entry pairs a tab button, a panel and a tab background; any of these left null is
        /// skipped rather than failing.
        /// </summary>
        [SerializeField] private List<ChemLanguageTopicEntry> topics = new List<ChemLanguageTopicEntry>();
        [SerializeField] private Color activeTabColor   = new Color(0.35f, 0.9f, 1f);
        [SerializeField] private Color inactiveTabColor = new Color(0.25f, 0.28f, 0.36f);
        /// <summary>
        /// Because ShowTopic activates only the entry whose position equals the index, an
        /// out-of-range value hides every panel: with 4 topics and index 7, all panels go off and
        /// all tabs get the inactive colour.
        /// </summary>
        [SerializeField] private int startTopicIndex;

        [Header("ড্যাশবোর্ড")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;
        [SerializeField] private NeonProgressBarUI progressBar;

        [Header("মডিউল ভূমিকা (প্রথমবার মডিউলে ঢোকার সময় দেখা যায় — 'এই মডিউলে কী শিখব')")]
        [Tooltip("একই TopicIntroOverlay কম্পোনেন্ট — শুধু এই মডিউলের নিজস্ব overlay instance ব্যবহার করো (টপিকগুলোর সাথে শেয়ার কোরো না)")]
        [SerializeField] private TopicIntroOverlay moduleIntroOverlay;
        [SerializeField, TextArea] private string moduleIntroTitle =
            "রসায়নের ভাষা — যোজনী ও সংকেত";
        [SerializeField, TextArea] private string moduleIntroBody =
            "পরমাণুরা যখন মেলামেশা করে, তখন কী ঘটল তা লেখার জন্য একটা গাণিতিক ভাষা দরকার। চারটা ধাপে শিখবে:\n\n" +
            "১) যোজ্যতা ইলেকট্রন vs যোজনী — পকেটে কত টাকা আছে, বনাম খুশি হতে কত লাগবে\n" +
            "২) যৌগমূলক — একদল পরমাণু একসাথে একটাই চার্জ বহন করে\n" +
            "৩) ক্রিসক্রস পদ্ধতি — সংখ্যা বদল করে আসল সংকেত লেখা\n" +
            "৪) আণবিক vs গাঠনিক সংকেত — উপকরণের তালিকা, বনাম আসল ৩D নকশা\n\n" +
            "উপরের ট্যাব থেকে যেকোনো সময় ধাপ বদলাতে পারবে। প্রতিটা ধাপে ঢুকলে সেখানেও একটা ছোট্ট ভূমিকা দেখবে — কী করতে হবে, স্পষ্ট করে বলে দেবে।";

        // Pre-created listener closures so Add/RemoveListener match reliably.
        private readonly List<UnityEngine.Events.UnityAction> _listeners = new List<UnityEngine.Events.UnityAction>();

        private void Awake()
        {
            // The bar is filled from OverallMastery only here in this class, so its fill reflects
            // the tracker at load time.
            if (masteryTracker != null && progressBar != null)
                progressBar.SetFill01(masteryTracker.OverallMastery);
            // The null callback means nothing runs when the card is dismissed.
            moduleIntroOverlay?.ShowOnce(moduleIntroTitle, moduleIntroBody, null);
        }

        private void OnEnable()
        {
            // Clearing first stops closures from an earlier enable piling up, and keeps entry i of
            // this list tied to topic i.
            _listeners.Clear();
            for (int i = 0; i < topics.Count; i++)
            {
                // A fresh copy per pass is needed because a lambda capturing the loop variable
                // would see its final value, topics.Count, in every closure.
                int idx = i;
                UnityEngine.Events.UnityAction l = () => ShowTopic(idx);
                // The delegate is stored even when the button is null, so positions in this list
                // still match topic positions for OnDisable.
                _listeners.Add(l);
                if (topics[i].tabButton != null)
                    topics[i].tabButton.onClick.AddListener(l);
            }
            // This runs on every enable, so the view returns to the start topic rather than the
            // last one shown.
            ShowTopic(startTopicIndex);
        }

        private void OnDisable()
        {
            // Bounding by both counts avoids indexing past either list if the topic list changed
            // size while enabled.
            for (int i = 0; i < topics.Count && i < _listeners.Count; i++)
                if (topics[i].tabButton != null) topics[i].tabButton.onClick.RemoveListener(_listeners[i]);
            _listeners.Clear();
        }

        public void ShowTopic(int index)
        {
            for (int i = 0; i < topics.Count; i++)
            {
                bool active = i == index;
                if (topics[i].panel != null)
                    topics[i].panel.SetActive(active);
                if (topics[i].tabBackground != null)
                    topics[i].tabBackground.color = active ? activeTabColor : inactiveTabColor;
            }
        }
    }
}
