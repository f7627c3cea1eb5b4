using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// একটা টপিক entry — কোন tab button, কোন panel, এবং tab button-এর নিজের background Image
    /// (active/inactive শুধু এর .color বদলায়, নতুন UI primitive গড়তে হয় না)।
    /// </summary>
    [System.Serializable]
    public class CosmicChillTopicEntry
    {
        public Button tabButton;
        public GameObject panel;
        public Image tabBackground;
    }

    /// <summary>
    /// Multi-topic module shell — kept as a generic, reusable pattern. Wires N tab buttons → show exactly
    /// one topic panel, swap the active tab's background color. No domain logic here — each
    /// topic panel's own script owns its own behavior; this script only switches which panel is visible.
    /// </summary>
    public class CosmicChillModuleManager : MonoBehaviour
    {
        [SerializeField] private List<CosmicChillTopicEntry> topics = new List<CosmicChillTopicEntry>();
        [SerializeField] private int startTopicIndex = 0;
        [SerializeField] private Color activeTabColor = new Color(0.35f, 0.9f, 1f);
        [SerializeField] private Color inactiveTabColor = new Color(0.25f, 0.28f, 0.36f);

        [Header("ড্যাশবোর্ড")]
        [SerializeField] private ModuleMasteryTracker masteryTracker;
        [SerializeField] private NeonProgressBarUI progressBar;

        [Header("মডিউল ভূমিকা (প্রথমবার মডিউলে ঢোকার সময় দেখা যায় — 'এই মডিউলে কী শিখব')")]
        [Tooltip("একই TopicIntroOverlay কম্পোনেন্ট — শুধু এই মডিউলের নিজস্ব overlay instance ব্যবহার করো (টপিকগুলোর সাথে শেয়ার কোরো না)")]
        [SerializeField] private TopicIntroOverlay moduleIntroOverlay;
        [SerializeField, TextArea] private string moduleIntroTitle = "কসমিক চিল — স্থিতিশীলতার খোঁজে";
        [SerializeField, TextArea] private string moduleIntroBody =
            "পরমাণুরাও শান্তি খোঁজে — নিষ্ক্রিয় গ্যাসের মতো, যাদের কিছুরই দরকার নেই। তিনটা ধাপে জানবে কীভাবে:\n\n"
            + "১) যোজ্যতা ইলেকট্রন — কোন শেলটা আসলে গুরুত্বপূর্ণ\n"
            + "২) অষ্টক ও ২-এর নিয়ম — দেওয়া সহজ, না নেওয়া?\n"
            + "৩) নিষ্ক্রিয় গ্যাস — যাদের কিছুই লাগে না\n\n"
            + "উপরের ট্যাব থেকে যেকোনো সময় ধাপ বদলাতে পারবে। প্রতিটা ধাপে ঢুকলে সেখানেও একটা ছোট্ট ভূমিকা দেখবে — কী করতে হবে, স্পষ্ট করে বলে দেবে।";

        // Cached per-topic listeners so OnDisable can remove EXACTLY what OnEnable added.
        private readonly List<UnityEngine.Events.UnityAction> _listeners = new List<UnityEngine.Events.UnityAction>();

        private void Awake()
        {
            // The bar is filled once on Awake only, and only when both references are set.
            if (masteryTracker != null && progressBar != null)
            {
                progressBar.SetFill01(masteryTracker.OverallMastery);
            }

            // এই মডিউলের নিজস্ব overlay — নিজের বার্তা দেখায়।
            moduleIntroOverlay?.ShowOnce(moduleIntroTitle, moduleIntroBody, null);
        }

        /// <summary>
        /// Listeners are rebuilt on every enable and removed on disable, so toggling the object
        /// never stacks duplicate click handlers.
        /// </summary>
        private void OnEnable()
        {
            _listeners.Clear();
            for (int i = 0; i < topics.Count; i++)
            {
                // Each lambda needs its own copy; capturing the loop variable would make every tab
                // open the last index.
                int captured = i; // standard closure-capture fix
                UnityEngine.Events.UnityAction action = () => ShowTopic(captured);
                _listeners.Add(action);
                if (topics[i].tabButton != null)
                {
                    topics[i].tabButton.onClick.AddListener(action);
                }
            }

            // Re-applied on every enable, so returning to this module always resets to the start
            // topic.
            ShowTopic(startTopicIndex);
        }

        private void OnDisable()
        {
            // Indices match because each listener was added at the same position as its topic;
            // topics changed while enabled may leave handlers behind.
            for (int i = 0; i < topics.Count && i < _listeners.Count; i++)
            {
                if (topics[i].tabButton != null)
                {
                    topics[i].tabButton.onClick.RemoveListener(_listeners[i]);
                }
            }

            _listeners.Clear();
        }

        /// <summary>
        /// An out-of-range index hides every panel and marks every tab inactive.
        /// </summary>
        public void ShowTopic(int index)
        {
            for (int i = 0; i < topics.Count; i++)
            {
                bool active = i == index;
                if (topics[i].panel != null)
                {
                    topics[i].panel.SetActive(active);
                }

                if (topics[i].tabBackground != null)
                {
                    topics[i].tabBackground.color = active ? activeTabColor : inactiveTabColor;
                }
            }
        }
    }
}
