/*
 * Animates a cotton plug along a fixed path. It rises from its resting spot to above a beaker,
 * drops into it, tints from the dry colour to the wet one while lowered, rises again and moves
 * across to a tube end. The caller runs Place as a coroutine and can watch Placed, which turns
 * true only once the plug sits exactly on the tube end. ResetPlug interrupts a run and returns the
 * plug, dry, to a given spot.
 */
using System.Collections;
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>
    /// তুলোর প্লাগ — beaker-এর উপরে নিয়ে গিয়ে দ্রবণে নামিয়ে রঙ ভিজিয়ে তোলে,
    /// তারপর আবার উঠিয়ে এনে টিউবের এক প্রান্তে বসায়।
    /// </summary>
    public class CottonPlug : MonoBehaviour
    {
        [Header("Look")]
        [SerializeField] private MeshRenderer cottonRenderer;

        [Header("Motion heights above the beaker")]
        [Tooltip("কতটা উপরে এসে beaker-এর দিকে নামবে")]
        [SerializeField] private float approachHeight = 0.9f;
        [Tooltip("দ্রবণে কতটা নামবে (ভেজানোর গভীরতা)")]
        [SerializeField] private float soakHeight = 0.2f;
        [SerializeField] private Color dryColor = new Color(0.95f, 0.94f, 0.9f);

        private MaterialPropertyBlock _mpb;

        public bool Placed { get; private set; }

        private void Awake()
        {
            _mpb = new MaterialPropertyBlock();
            if (cottonRenderer == null) cottonRenderer = GetComponentInChildren<MeshRenderer>();
            SetColor(dryColor);
        }

        public IEnumerator Place(Transform beaker, Transform tubeEnd, Color wetColor)
        {
            Placed = false;

            // The start point is wherever the plug is when the coroutine begins, so a second call
            // starts from the tube end unless ResetPlug moved the plug back first.
            Vector3 restPos = transform.position;
            Vector3 top = beaker.position + Vector3.up * approachHeight;
            Vector3 soak = beaker.position + Vector3.up * soakHeight;

            yield return Move(restPos, top, duration: 0.5f);
            yield return Move(top, soak, duration: 0.35f);
            yield return SoakColor(wetColor, duration: 0.6f);
            yield return Move(soak, top, duration: 0.35f);
            yield return Move(top, tubeEnd.position, duration: 0.65f);

            transform.position = tubeEnd.position;
            Placed = true;
        }

        /// <summary>
        /// Stops coroutines running on this component, clears Placed, moves the plug and restores
        /// the dry colour.
        /// </summary>
        public void ResetPlug(Vector3 restPosition)
        {
            StopAllCoroutines();
            Placed = false;
            transform.position = restPosition;
            SetColor(dryColor);
        }

        private IEnumerator Move(Vector3 a, Vector3 b, float duration)
        {
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                // SmoothStep clamps t / duration to 0..1, so the overshoot on the last frame never
                // passes b; a zero duration skips the loop and just snaps to b.
                transform.position = Vector3.Lerp(a, b, Mathf.SmoothStep(0f, 1f, t / duration));
                yield return null;
            }
            transform.position = b;
        }

        private IEnumerator SoakColor(Color wet, float duration)
        {
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                // The blend always starts from dryColor, not from whatever colour the plug
                // currently shows.
                SetColor(Color.Lerp(dryColor, wet, t / duration));
                yield return null;
            }
            SetColor(wet);
        }

        private void SetColor(Color c)
        {
            if (cottonRenderer == null) return;
            _mpb.SetColor("_BaseColor", c);
            cottonRenderer.SetPropertyBlock(_mpb);
        }
    }
}
