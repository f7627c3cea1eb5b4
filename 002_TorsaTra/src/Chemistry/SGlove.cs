/*
 * Shows glove UI and models: enableGO mirrors FiveGloves' hierarchy state onto FiveGlovesUI every
 * frame, and enableGloves keeps one glove model and one text active for a chosen index.
 */
using UnityEngine;

namespace Chemistry
{
    public class enableGO : MonoBehaviour
    {
        public GameObject FiveGlovesUI;
        public GameObject FiveGloves;

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if(FiveGloves.activeInHierarchy) FiveGlovesUI.SetActive(true);
            else FiveGlovesUI.SetActive(false);
        }
    }
    public class enableGloves : MonoBehaviour
    {
        public GameObject[] GlovesText;
        public GameObject[] GloveModels;

        public int index;
        void Start()
        {

        }

        void Update()
        {
           
        }

        /// <summary>
        /// Activates the chosen text first and then deactivates every other entry. An index outside
        /// the array logs a warning and changes nothing. For example, index 1 of three entries
        /// leaves only entry 1 active.
        /// </summary>
        public void UpdateGlovesText()
        {
            if (index >= 0 && index < GlovesText.Length)
            {
                GlovesText[index].SetActive(true); // Activate selected GameObject

                // Deactivate all others
                for (int i = 0; i < GlovesText.Length; i++)
                {
                    if (i != index)
                    {
                        GlovesText[i].SetActive(false);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Index out of bounds! No GameObject was activated.");
            }
        }

        /// <summary>
        /// Same selection rule applied to GloveModels. The two arrays are bounds-checked
        /// separately, so an index valid for only one of them updates just that one.
        /// </summary>
        public void UpdateGloveModels()
        {
            if (index >= 0 && index < GloveModels.Length)
            {
                GloveModels[index].SetActive(true); // Activate selected GameObject

                // Deactivate all others
                for (int i = 0; i < GloveModels.Length; i++)
                {
                    if (i != index)
                    {
                        GloveModels[i].SetActive(false);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Index out of bounds! No GameObject was activated.");
            }
        }

        /// <summary>
        /// Stores the index, then applies it to the models before the texts.
        /// </summary>
        public void updateIndex(int myIndex)
        {
            index = myIndex;
            UpdateGloveModels();
            UpdateGlovesText();
        }
    }
}
