/*
 * Switches the stomach module between the flashcard lesson and the simulation. Every enable hides
 * the simulation panel and opens the flashcards. Each missing reference is skipped.
 */
using UnityEngine;
using _SSC.Script.UI;

namespace _SSC.Script.Chemistry.StomachModule
{
    public class StomachLessonManager : MonoBehaviour
    {
        [SerializeField]
        private FlashcardManager flashcardManager;

        [SerializeField]
        private GameObject simulationPanel;

        private void OnEnable()
        {
            ShowLesson();
        }

        public void ShowLesson()
        {
            if (simulationPanel)
            {
                simulationPanel.SetActive(false);
            }

            if (flashcardManager)
            {
                flashcardManager.OpenFlashcards();
            }
        }

        /// <summary>
        /// Only reveals the panel and does not close the flashcards.
        /// </summary>
        public void ShowSimulation()
        {
            if (simulationPanel)
            {
                simulationPanel.SetActive(true);
            }
        }
    }
}
