using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// A small burst "photon" that flies outward from the atom center
    /// toward a quantum-box button, then fades out and self-destructs.
    ///
    /// Setup (open the .prefab, or build a new one):
    ///   1. Root: RectTransform + Image (a small round glow sprite) + THIS script.
    ///   2. Put the prefab anywhere under a Canvas — it's moved by code,
    ///      it doesn't matter where you leave it in the Hierarchy.
    ///   3. Assign it to AtomQuiz.burstPrefab.
    /// AtomQuiz calls Launch(direction, color) once, right after instantiating.
    /// </summary>
    public class PhotonFlash : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private float speed = 260f;
        [SerializeField] private float lifeSeconds = 1.1f;
        [SerializeField] private float growTo = 1.6f;

        private Vector2 _dir = Vector2.up;
        private Color _color = Color.white;
        private float _t;
        private RectTransform _rt;

        private void Awake()
        {
            _rt = transform as RectTransform;
            if (image == null) image = GetComponent<Image>();
        }

        public void Launch(Vector2 direction, Color color)
        {
            // Normalizing makes the flight speed independent of the length of the vector AtomQuiz
            // passes; a zero vector stays zero, so the photon would only grow and fade in place.
            _dir = direction.normalized;
            _color = color;
            if (image) image.color = color;
            _t = 0f;
        }

        private void Update()
        {
            _t += Time.deltaTime;
            // k runs from 0 to 1 over the lifetime and drives both growth and fade, e.g. with 1.1
            // s life, at 0.55 s the scale is 1.3 and alpha is 0.5.
            float k = Mathf.Clamp01(_t / lifeSeconds);

            if (_rt != null)
            {
                _rt.anchoredPosition += _dir * speed * Time.deltaTime;

                float s = Mathf.Lerp(1f, growTo, k);
                _rt.localScale = new Vector3(s, s, s);
            }

            if (image != null)
            {
                // Alpha is rebuilt from the stored launch colour each frame, not read back from
                // the image, so the fade stays linear.
                Color c = _color;
                c.a = 1f - k;
                image.color = c;
            }

            // Destruction waits until the same frame in which alpha reaches 0, so the photon never
            // pops out while still visible.
            if (_t >= lifeSeconds) Destroy(gameObject);
        }
    }
}
