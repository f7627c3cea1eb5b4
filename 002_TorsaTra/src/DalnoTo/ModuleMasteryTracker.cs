using UnityEngine;

namespace DalnoTo
{
    /// <summary>
    /// Keeps a module's mastery a topic (0-1, stored in PlayerPrefs under the module's id) as its
    /// topics report it; the module managers read the average once to fill their progress bar.
    /// </summary>
    public class ModuleMasteryTracker : MonoBehaviour
    {
        [SerializeField] private string moduleId = "module";
        [SerializeField] private int topicCount = 3;

        public void ReportMastery(int topicIndex, float mastery)
        {
            PlayerPrefs.SetFloat(Key(topicIndex), Mathf.Clamp01(mastery));
            PlayerPrefs.Save();
        }

        public float OverallMastery
        {
            get
            {
                if (topicCount <= 0) return 0f;
                float sum = 0f;
                for (int i = 0; i < topicCount; i++) sum += PlayerPrefs.GetFloat(Key(i), 0f);
                return sum / topicCount;
            }
        }

        private string Key(int topicIndex) => moduleId + ".mastery." + topicIndex;
    }
}
