/*
 * Opens a tile's detail window and mirrors the tile's state into shared views. Each frame it
 * writes the Element's group, specific group and block into three text fields. It also tints H and
 * the first entry of children to follow H (1): the default colour, gray, or black for anything
 * else. A click while none of the six sub-windows is active hides AtomicElement, opens the first
 * window, enables SpriteHobar and hands this tile's ElementProperties to DataPreviewer. A click
 * while any window is active only disables SpriteHobar.
 */
using TMPro;
using UnityEngine;

namespace Chemistry
{
    public class clickElement : MonoBehaviour
    {
        public GameObject subWindow;
        public GameObject subWindow_2;
        public GameObject subWindow_3;
        public GameObject subWindow_4;
        public GameObject subWindow_5;
        public GameObject subWindow_6;

        public TextMeshProUGUI Group;
        public TextMeshProUGUI SpecificGroup;
        public TextMeshProUGUI Block;

        private Element Element;
        private SpriteHobar SpriteHobar;

        public SpriteRenderer H;
        public SpriteRenderer H1;
        private Color defaultHColor;
        private Color defaultH1Color;

        public Transform[] children;
        private ElementProperties properties;
        public DataPreviewer DataPreviewer;
        public GameObject AtomicElement;
        // Start is called before the first frame update
        void Start()
        {
            this.Element = GetComponent<Element>();
            this.SpriteHobar = GetComponent<SpriteHobar>();
            // The array holds this object's own Transform as well as its descendants.
            children = GetComponentsInChildren<Transform>();
            properties = GetComponent<ElementProperties>();
            // FindChildByName searches every descendant, while transform.Find on the next line
            // looks only at direct children.
            H = FindChildByName("H").GetComponent<SpriteRenderer>();
            H1 = transform.Find("H (1)").GetComponent<SpriteRenderer>();
            // These defaults are captured once; Update compares H (1) against them to choose H's
            // tint.
            defaultHColor = H.color;
            defaultH1Color = H1.color;
        }

        // Update is called once per frame
        void Update()
        {
            Group.text = Element.group.ToString();
            SpecificGroup.text = Element.specificGroup.ToString();
            Block.text = Element.block.ToString();

            // Colours are compared exactly, so a gray that differs even slightly from Color.gray
            // falls to the black branch.
            if (H1.color == defaultH1Color)
            {
                H.color = defaultHColor;
                children[0].GetComponent<SpriteRenderer>().color = defaultHColor;
            }

            else if(H1.color == Color.gray) 
            {
               
                H.color = Color.gray;
                children[0].GetComponent<SpriteRenderer>().color = Color.gray;

            }

            else
            {
                H.color = Color.black;
                children[0].GetComponent<SpriteRenderer>().color = Color.black;
            }
        }

        private void OnMouseDown()
        {
            if (subWindow.activeInHierarchy || subWindow_2.activeInHierarchy || subWindow_3.activeInHierarchy || subWindow_4.activeInHierarchy || subWindow_5.activeInHierarchy || subWindow_6.activeInHierarchy)
            {
                SpriteHobar.enabled = false;
            }

            else
            {
                AtomicElement.SetActive(false);
                subWindow.SetActive(true);
                SpriteHobar.enabled = true;

                DataPreviewer.properties = properties;
            }
        }

        GameObject FindChildByName(string childName)
        {
            foreach (Transform child in children)
            {
                // Returns the first match in children order, or null when nothing matches.
                if (child.name == childName)
                {
                    return child.gameObject;
                }
            }
            return null;
        }
    }
}
