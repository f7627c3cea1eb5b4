/*
 * Draws a 0–100 scale under a tube from the NH3 end to the HCl end. It uses LineRenderer children
 * for the baseline and ticks, and billboarded TextMesh labels. Build removes the earlier children
 * first, so it can be called again whenever the tube changes.
 */
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    public class TubeRuler : MonoBehaviour
    {
        [SerializeField] private Color tickColor = new Color(0.75f, 0.82f, 0.95f, 0.9f);
        [SerializeField] private float dropBelowTube = 0.35f;
        [SerializeField] private float majorTick = 0.18f;
        [SerializeField] private float minorTick = 0.09f;
        [SerializeField] private float numberSize = 0.12f;
        [SerializeField] private Material lineMaterial;

        private Font _font;

        public void Build(Vector3 nh3End, Vector3 hclEnd, float tubeRadius)
        {
            // Destroy takes effect at the end of the frame, so old children may still exist for
            // the rest of this frame.
            for (int i = transform.childCount - 1; i >= 0; i--)
                Destroy(transform.GetChild(i).gameObject);

            _font = BuiltinFont();

            Vector3 outward = Vector3.down; // drop the ruler BELOW the tube so it never overlaps the vapours
            // Both ends are pushed straight down in world space by the tube radius plus
            // dropBelowTube, whatever direction the tube runs.
            Vector3 a = nh3End + outward * (tubeRadius + dropBelowTube);
            Vector3 b = hclEnd + outward * (tubeRadius + dropBelowTube);

            // Multiplying by alpha 0.6 makes the baseline fainter than the ticks.
            MakeLine(a, b, tickColor * new Color(1, 1, 1, 0.6f), 0.008f);

            // A step of 2 gives 51 ticks. The 11 ticks at multiples of 10 are long, thick and
            // labelled.
            for (int cm = 0; cm <= 100; cm += 2)
            {
                // For example, cm 30 gives t = 0.3, so the tick sits 30% of the way from the NH3
                // end.
                float t = cm / 100f;
                Vector3 p = Vector3.Lerp(a, b, t);
                bool major = cm % 10 == 0;
                float len = major ? majorTick : minorTick;
                MakeLine(p, p + outward * len, tickColor, major ? 0.008f : 0.004f);
                if (major)
                {
                    var n = MakeNumber(cm.ToString(), p + outward * (majorTick + 0.01f));
                    n.color = tickColor;
                }
            }
        }

        private void MakeLine(Vector3 a, Vector3 b, Color c, float w)
        {
            var go = new GameObject("tick");
            go.transform.SetParent(transform, false);
            var lr = go.AddComponent<LineRenderer>();
            // The points are world positions, so the parent's transform does not shift them.
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.SetPosition(0, a);
            lr.SetPosition(1, b);
            lr.startWidth = lr.endWidth = w;
            lr.numCapVertices = 1;
            if (lineMaterial != null) lr.material = lineMaterial;
            lr.startColor = lr.endColor = c;
            lr.textureMode = LineTextureMode.Stretch;
        }

        private TextMesh MakeNumber(string text, Vector3 pos)
        {
            var go = new GameObject("num");
            go.transform.SetParent(transform, false);
            go.transform.position = pos;
            var tm = go.AddComponent<TextMesh>();
            tm.font = _font;
            go.GetComponent<MeshRenderer>().material = _font.material;
            tm.text = text;
            tm.characterSize = numberSize;
            tm.fontSize = 24;
            tm.anchor = TextAnchor.UpperCenter;
            tm.alignment = TextAlignment.Center;
            go.AddComponent<Billboard>();
            return tm;
        }

        /// <summary>
        /// Tries two built-in font names in turn, catching errors, and falls back to the Arial OS
        /// font at size 16.
        /// </summary>
        private static Font BuiltinFont()
        {
            Font f = null;
            try { f = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); } catch { }
            if (f == null)
            {
                try { f = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch { }
            }
            if (f == null)
            {
                f = Font.CreateDynamicFontFromOSFont("Arial", 16);
            }
            return f;
        }
    }
}
