/*
 * When clicked, shows this button's hazard name, details and its own sprite in a shared title,
 * text and icon display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace _SSC.Script.Chemistry.Module4
{
    public class HazardInfoButton : MonoBehaviour
    {
        [Header("--- Hazard Data ---")]
        public string hazardName;
        
        [TextArea(3, 5)]
        public string hazardDetails; 

        [Header("--- Display Target ---")]
        public TextMeshProUGUI txtTitleDisplay;
        public TextMeshProUGUI txtDetailsDisplay;
        public Image imgIconDisplay; 

        private Button btn;
        private Image myImage;

        void Start()
        {
            // Both components come from this object. Without a Button no click is wired, and
            // without an Image the icon display is left unchanged.
            btn = GetComponent<Button>();
            myImage = GetComponent<Image>();
            
            if (btn)
            {
                btn.onClick.AddListener(ShowInfo);
            }
        }

        void ShowInfo()
        {
            if (txtTitleDisplay) txtTitleDisplay.text = hazardName;
            if (txtDetailsDisplay) txtDetailsDisplay.text = hazardDetails;
            
            // Each display target is optional. The icon is turned on only when both a sprite
            // source and a target exist.
            if (imgIconDisplay && myImage)
            {
                imgIconDisplay.sprite = myImage.sprite;
                imgIconDisplay.gameObject.SetActive(true);
            }
        }
    }
}
