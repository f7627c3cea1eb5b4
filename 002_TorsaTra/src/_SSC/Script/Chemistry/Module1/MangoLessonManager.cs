using _SSC.Script.UI;
using UnityEngine;

namespace _SSC.Script.Chemistry.Module1
{
    /// <summary>
    /// চালু হলে সিমুলেশন প্যানেল লুকিয়ে FlashcardManager খুলে দেয়; সিমুলেশন পরে আলাদা করে দেখানো হয়।
    /// </summary>
    public class MangoLessonManager : MonoBehaviour
    {
        /// <summary>
        /// Both references are optional; missing ones are skipped quietly.
        /// </summary>
        [SerializeField] private FlashcardManager flashcardManager;
        [SerializeField] private GameObject simulationPanel;

        /// <summary>
        /// Each enable hides the simulation and reopens the flashcards, so returning to this object
        /// restarts from the slideshow.
        /// </summary>
        private void OnEnable()
        {
            ShowSlideshow();
        }

        /// <summary>
        /// সিমুলেশন লুকিয়ে ফ্ল্যাশকার্ড খোলে।
        /// </summary>
        public void ShowSlideshow()
        {
            if (simulationPanel) simulationPanel.SetActive(false);
            if (flashcardManager) flashcardManager.OpenFlashcards();
        }

        /// <summary>সিমুলেশন প্যানেল দেখায় (যেমন স্লাইডশো শেষ হলে)</summary>
        public void ShowSimulation()
        {
            if (simulationPanel) simulationPanel.SetActive(true);
        }
    }
}
