/*
 * Pairs each button with the GameObject at the same index and keeps at most one object shown:
 * Start hides them all and wires the buttons, a press shows its object and hides the previous one,
 * and a second press closes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drawing
{
    public class ToggleSystem : MonoBehaviour
    {
        public Button[] buttons;
        public GameObject[] gameObjects;
        
        /// <summary>
        /// -1 means no object is open; otherwise it indexes both arrays.
        /// </summary>
        private int _currentActiveIndex = -1;

        void Start()
        {
            // Tüm GameObje'leri kapat
            foreach (var go in gameObjects)
            {
                go.SetActive(false);
            }
            
            // Butonları bağla
            for (int i = 0; i < buttons.Length; i++)
            {
                // Copied per iteration so each listener keeps its own index rather than the loop's
                // final value.
                int index = i;
                buttons[i].onClick.AddListener(() => HandleToggle(index));
            }
        }

        private void HandleToggle(int index)
        {
            // Eğer aynı GameObject'e tekrar tıklanırsa, onu kapat
            if (_currentActiveIndex == index)
            {
                gameObjects[index].SetActive(false);
                _currentActiveIndex = -1;
            }
            else
            {
                // Diğer GameObject'leri kapat
                if (_currentActiveIndex >= 0)
                {
                    gameObjects[_currentActiveIndex].SetActive(false);
                }

                // Yeni GameObject'i aç
                gameObjects[index].SetActive(true);
                _currentActiveIndex = index;
            }
        }
    }
}
