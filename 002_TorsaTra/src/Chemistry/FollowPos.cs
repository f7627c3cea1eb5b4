using UnityEngine;

namespace Chemistry
{
    /// <summary>
    /// Follows Target at a fixed offset, snapping or easing each frame.
    /// </summary>
    public class FollowPos : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            if(noLerp)
            {
                transform.position = Target.position - offset;
                return;
            }
            // The factor is deltaTime, so it closes about 1/60 of the gap per frame at 60 fps.
            this.transform.position = Vector3.Lerp(transform.position,Target.position - offset, Time.deltaTime);
        }

        public Transform Target;

        public Vector3 offset;

        public bool noLerp;
    }
}
