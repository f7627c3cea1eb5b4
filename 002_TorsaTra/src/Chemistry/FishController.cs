/*
 * Moves one spawned fish forward in its parent's space, with a random tint, size and death delay
 * chosen in Start. Dead sets the Animator's Dead bool, which halves the swim speed. After the
 * delay, fishDead turns on, and Update stops the Animator, sinks and rolls the fish, shows the
 * dead eye, hides the ripple and drifts the fish sideways. The fish destroys itself once its local
 * z leaves the range -1 to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Chemistry
{
    public class FishController : MonoBehaviour
    {
        public float speed;

        private Animator anim;

        public bool fishDead;

        public GameObject deadEye;

        // Start is called before the first frame update
        void Start()
        {
            anim = GetComponentInChildren<Animator>();
            renderer = GetComponentInChildren<SkinnedMeshRenderer>();
            // Each fish gets its own material copy, so its random colour affects no other fish.
            renderer.material = new Material(renderer.material);
            renderer.material.color = new Color(Random.value,Random.value,Random.value);
            deadTime = Random.Range(3f, 10f);
            float t = Random.Range(0.1f,1f);
            transform.localScale = new Vector3(t,t,t);
        }

        // Update is called once per frame
        void Update()
        {
            //Terminating check
            if(transform.localPosition.z > 1 || transform.localPosition.z < -1)
            {
                // Destroy takes effect at the end of the frame, so the rest of this Update still
                // runs.
                Destroy(gameObject);
            }

            //True Death check
            if(fishDead)
            {
                anim.enabled = false;
                transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(transform.localPosition.x,-0.00444f,transform.localPosition.z), Time.deltaTime * 5);
                Quaternion newRotation = Quaternion.Euler(0f, 90f, 90f);
                anim.transform.rotation = Quaternion.Lerp(anim.transform.rotation, newRotation, Time.deltaTime * 2);
                deadEye.SetActive(true);
                ripple.SetActive(false);
                transform.Translate(Vector3.right * -speed * Time.deltaTime);

                return;
            }

            //Temporarily Dead check
            if(!anim.GetBool("Dead"))
            {
                transform.Translate(Vector3.forward * speed * Time.deltaTime);
            }
            else
            {
                transform.Translate(Vector3.forward * speed/2 * Time.deltaTime);
            }

            if(transform.localPosition.x < 0.2f)
            {
                // Only fish with local x below 0.2 are pulled toward getCloseTo on x. Each frame
                // closes 0.1 × frame time of the gap, so the pull is slow.
                transform.localPosition = Vector3.Lerp(transform.localPosition,new Vector3(getCloseTo,transform.localPosition.y,transform.localPosition.z),Time.deltaTime * 0.1f);

            }
        }

        public void Dead()
        {
            StartCoroutine(fishBeingDead());
        }

        IEnumerator fishBeingDead()
        {
            anim.SetBool("Dead",true);
            yield return new WaitForSeconds(deadTime);
            fishDead = true;
        }

        public GameObject ripple;

        public SkinnedMeshRenderer renderer;

        private float deadTime;

        public float getCloseTo;
    }
}
