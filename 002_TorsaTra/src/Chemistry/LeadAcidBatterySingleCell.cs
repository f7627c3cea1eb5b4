/*
 * Loops an animation of one battery cell's particles: H, O, SO4 and Pb objects grow in, move to
 * their target Transforms in stages, shrink out and snap back, then the cycle repeats. Start
 * records each object's starting local position and scale. The chemCycle coroutine only flips
 * flags with myDelay between steps, and Update reads those flags every frame to lerp scales and
 * positions. The scale lerp runs every frame toward one end or the other, while each position
 * group moves only while its step flag is set.
 */
using System.Collections;
using UnityEngine;

namespace Chemistry
{
    public class LeadAcidBatterySingleCell : MonoBehaviour
    {
        public GameObject H_1, H_2, H_3, H_4;

        /// <summary>
        /// Inspector values are overwritten in Start by each object's scale at load, so these end
        /// up holding the scene scales.
        /// </summary>
        public Vector3 H_1_OG_Scale, H_2_OG_Scale, H_3_OG_Scale, H_4_OG_Scale;

        /// <summary>
        /// Starting local positions captured in Start; Update snaps the objects back to them while
        /// step_0 is set.
        /// </summary>
        Vector3 H_1_OG, H_2_OG, H_3_OG, H_4_OG;

        public Transform H_1_Transform, H_2_Transform, H_3_Transform, H_4_Transform;

        public GameObject O_1, O_2;

        Vector3 O_1_OG_Scale, O_2_OG_Scale;

        Vector3 O_1_OG, O_2_OG;

        public Transform O_1_Transform, O_2_Transform;

        public GameObject SO4_1, SO4_2;

        public Vector3 SO4_1_OG_Scale, SO4_2_OG_Scale;

        Vector3 SO4_1_OG, SO4_2_OG;

        public Transform SO4_1_Transform, SO4_2_Transform;

        public GameObject Pb_1, Pb_2;

        public Vector3 Pb_1_OG_Scale, Pb_2_OG_Scale;

        Vector3 Pb_1_OG, Pb_2_OG;

        public Transform Pb_1_Transform, Pb_2_Transform;

        public GameObject electron_1, electron_2;

        /// <summary>
        /// Written only by chemCycle and read by Update. step_0 resets positions, step_1 to step_4
        /// release the H, O, SO4 and Pb groups in that order, and scaleUp chooses between growing
        /// and shrinking.
        /// </summary>
        bool scaleUp, step_0, step_1, step_2, step_3, step_4;

        /// <summary>
        /// Seconds between chemCycle steps; one full cycle waits seven times this, e.g. 14 s for a
        /// delay of 2.
        /// </summary>
        public float myDelay;

        // Start is called before the first frame update
        void Start()
        {
            H_1_OG = H_1.transform.localPosition;
            H_2_OG = H_2.transform.localPosition;
            H_3_OG = H_3.transform.localPosition;
            H_4_OG = H_4.transform.localPosition;

            O_1_OG = O_1.transform.localPosition;
            O_2_OG = O_2.transform.localPosition;

            SO4_1_OG = SO4_1.transform.localPosition;
            SO4_2_OG = SO4_2.transform.localPosition;

            Pb_1_OG = Pb_1.transform.localPosition;
            Pb_2_OG = Pb_2.transform.localPosition;

            H_1_OG_Scale = H_1.transform.localScale;
            H_2_OG_Scale = H_2.transform.localScale;
            H_3_OG_Scale = H_3.transform.localScale;
            H_4_OG_Scale = H_4.transform.localScale;

            O_1_OG_Scale = O_1.transform.localScale;
            O_2_OG_Scale = O_2.transform.localScale;

            SO4_1_OG_Scale = SO4_1.transform.localScale;
            SO4_2_OG_Scale = SO4_2.transform.localScale;

            Pb_1_OG_Scale = Pb_1.transform.localScale;
            Pb_2_OG_Scale = Pb_2.transform.localScale;

            // step_0 starts false, so objects stay where the scene placed them until the first
            // reset at the end of a cycle.
            StartCoroutine(chemCycle());
        }

        // Update is called once per frame
        void Update()
        {
            // Both branches lerp by deltaTime, so scales move a fraction of the gap each frame
            // toward the recorded size or toward zero, about 1.6% at 60 fps, without landing
            // exactly.
            if (scaleUp)
            {
                H_1.transform.localScale = Vector3.Lerp(H_1.transform.localScale, H_1_OG_Scale, Time.deltaTime);
                H_2.transform.localScale = Vector3.Lerp(H_2.transform.localScale, H_2_OG_Scale, Time.deltaTime);
                H_3.transform.localScale = Vector3.Lerp(H_3.transform.localScale, H_3_OG_Scale, Time.deltaTime);
                H_4.transform.localScale = Vector3.Lerp(H_4.transform.localScale, H_4_OG_Scale, Time.deltaTime);

                O_1.transform.localScale = Vector3.Lerp(O_1.transform.localScale, O_1_OG_Scale, Time.deltaTime);
                O_2.transform.localScale = Vector3.Lerp(O_2.transform.localScale, O_2_OG_Scale, Time.deltaTime);

                SO4_1.transform.localScale = Vector3.Lerp(SO4_1.transform.localScale, SO4_1_OG_Scale, Time.deltaTime);
                SO4_2.transform.localScale = Vector3.Lerp(SO4_2.transform.localScale, SO4_2_OG_Scale, Time.deltaTime);

                Pb_1.transform.localScale = Vector3.Lerp(Pb_1.transform.localScale, Pb_1_OG_Scale, Time.deltaTime);
                Pb_2.transform.localScale = Vector3.Lerp(Pb_2.transform.localScale, Pb_2_OG_Scale, Time.deltaTime);
            }
            else
            {
                H_1.transform.localScale = Vector3.Lerp(H_1.transform.localScale, Vector3.zero, Time.deltaTime);
                H_2.transform.localScale = Vector3.Lerp(H_2.transform.localScale, Vector3.zero, Time.deltaTime);
                H_3.transform.localScale = Vector3.Lerp(H_3.transform.localScale, Vector3.zero, Time.deltaTime);
                H_4.transform.localScale = Vector3.Lerp(H_4.transform.localScale, Vector3.zero, Time.deltaTime);

                O_1.transform.localScale = Vector3.Lerp(O_1.transform.localScale, Vector3.zero, Time.deltaTime);
                O_2.transform.localScale = Vector3.Lerp(O_2.transform.localScale, Vector3.zero, Time.deltaTime);

                SO4_1.transform.localScale = Vector3.Lerp(SO4_1.transform.localScale, Vector3.zero, Time.deltaTime);
                SO4_2.transform.localScale = Vector3.Lerp(SO4_2.transform.localScale, Vector3.zero, Time.deltaTime);

                Pb_1.transform.localScale = Vector3.Lerp(Pb_1.transform.localScale, Vector3.zero, Time.deltaTime);
                Pb_2.transform.localScale = Vector3.Lerp(Pb_2.transform.localScale, Vector3.zero, Time.deltaTime);
            }


            // While step_0 is set, positions are reassigned every frame, so the objects hold their
            // start spots until chemCycle clears the flag.
            if (step_0)
            {
                H_1.transform.localPosition = H_1_OG;
                H_2.transform.localPosition = H_2_OG;
                H_3.transform.localPosition = H_3_OG;
                H_4.transform.localPosition = H_4_OG;

                O_1.transform.localPosition = O_1_OG;
                O_2.transform.localPosition = O_2_OG;

                SO4_1.transform.localPosition = SO4_1_OG;
                SO4_2.transform.localPosition = SO4_2_OG;

                Pb_1.transform.localPosition = Pb_1_OG;
                Pb_2.transform.localPosition = Pb_2_OG;
            }

            // Once set, a step flag stays true until the reset, so earlier groups keep easing
            // toward their targets while later groups join in.
            if (step_1)
            {
                H_1.transform.localPosition = Vector3.Lerp(H_1.transform.localPosition, H_1_Transform.localPosition, Time.deltaTime);
                H_2.transform.localPosition = Vector3.Lerp(H_2.transform.localPosition, H_2_Transform.localPosition, Time.deltaTime);
                H_3.transform.localPosition = Vector3.Lerp(H_3.transform.localPosition, H_3_Transform.localPosition, Time.deltaTime);
                H_4.transform.localPosition = Vector3.Lerp(H_4.transform.localPosition, H_4_Transform.localPosition, Time.deltaTime);
            }

            if (step_2)
            {
                O_1.transform.localPosition = Vector3.Lerp(O_1.transform.localPosition, O_1_Transform.localPosition, Time.deltaTime);
                O_2.transform.localPosition = Vector3.Lerp(O_2.transform.localPosition, O_2_Transform.localPosition, Time.deltaTime);
            }

            if (step_3)
            {
                SO4_1.transform.localPosition = Vector3.Lerp(SO4_1.transform.localPosition, SO4_1_Transform.localPosition, Time.deltaTime);
                SO4_2.transform.localPosition = Vector3.Lerp(SO4_2.transform.localPosition, SO4_2_Transform.localPosition, Time.deltaTime);
            }

            if (step_4)
            {
                Pb_1.transform.localPosition = Vector3.Lerp(Pb_1.transform.localPosition, Pb_1_Transform.localPosition, Time.deltaTime);
                Pb_2.transform.localPosition = Vector3.Lerp(Pb_2.transform.localPosition, Pb_2_Transform.localPosition, Time.deltaTime);
            }
        }

        /// <summary>
        /// The calling coroutine ends right after this call, so successive cycles run one after
        /// another rather than overlapping.
        /// </summary>
        void ReDo()
        {
            StartCoroutine(chemCycle());
        }

        /// <summary>
        /// Per cycle: grow; after each myDelay release the H, O, SO4 and Pb groups in turn; shrink;
        /// reset positions; wait once more; start over.
        /// </summary>
        IEnumerator chemCycle()
        {
            scaleUp = true;

            yield return new WaitForSeconds(myDelay);

            step_0 = false;

            step_1 = true;

            yield return new WaitForSeconds(myDelay);

            step_2 = true;

            yield return new WaitForSeconds(myDelay);

            step_3 = true;

            yield return new WaitForSeconds(myDelay);

            step_4 = true;

            yield return new WaitForSeconds(myDelay);

            // Shrinking begins while the groups sit near their targets, and the reset waits one
            // more delay so they are smaller before snapping back.
            scaleUp = false;

            yield return new WaitForSeconds(myDelay);

            step_0 = true;

            step_1 = false;

            step_2 = false;

            step_3 = false;

            step_4 = false;

            yield return new WaitForSeconds(myDelay);

            ReDo();
        }
    }
}
