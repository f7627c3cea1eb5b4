using UnityEngine;
using UnityEngine.UI;

namespace Chemistry
{
    /// <summary>
    /// Marks the first child Image as selected and every other one as interactable when the scene
    /// starts.
    /// </summary>
    public class ButtonColorResetOnStart : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            ButtonImage = GetComponentsInChildren<Image>();
            // Index 0 counts this object's own Image if it has one, and throws when there are no
            // Images at all.
            ButtonImage[0].color = SelectedColor;
            for(int i = 1; i < ButtonImage.Length; i++)
            {
                ButtonImage[i].color = InteractableColor;
            }
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public Image[] ButtonImage;

        public Color SelectedColor;

        public Color InteractableColor;
    }
}
