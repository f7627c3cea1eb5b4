using UnityEngine;

namespace Chemistry
{
    public class myButtons : MonoBehaviour
    {
        public ContentManager ContentManager;
        public int myIndex;
        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
            ContentManager = GetComponentInParent<ContentManager>();

            // The button's position among its siblings decides which hub point it selects, so
            // reordering the buttons in the hierarchy changes where they send the agent.
            myIndex = transform.GetSiblingIndex();
        }

        public void ButtonPress()
        {
            // The offset of 1 means the first button selects pos[1], so pos[0] can only be the
            // starting point.
            ContentManager.CurrentPosIndex = myIndex + 1;
        }
    }
}
