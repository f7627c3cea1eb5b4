/*
 * Keeps a fixed pool of SparkCount camera-facing quads, which are used for bursts of glowing
 * particles. BuildSparks creates every quad hidden and registers it for billboarding. Spawn and
 * Burst hand out pool slots in round-robin order. StepSparks moves, slows, shrinks and fades each
 * live spark until its life runs out, and ClearSparks hides them all. Spawn does nothing until
 * BuildSparks has filled the pool.
 */
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch2.Matter
{
    public partial class MatterLab
    {
        // ════════════════════════════════════════════════════════
        //  SPARKS
        //  A pooled set of camera-facing quads, flung from a point and
        //  faded and shrunk over their lifetime.
        // ════════════════════════════════════════════════════════

        private Material SparkMat
        {
            // Every spark shares this one material, and each spark's colour is set separately
            // through TintColor.
            get { return Unlit("spark_white", Color.white, true, GlowTex, true); }
        }

        // Pool of camera-facing quads, hidden until spawned.
        private void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view, false).transform;
            for (int i = 0; i < SparkCount; i++)
            {
                GameObject go = Node("Spark", _sparkRoot, false);
                MeshFilter f = Get<MeshFilter>(go);
                MeshRenderer r = Get<MeshRenderer>(go);
                f.sharedMesh = QuadMesh;
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
                go.SetActive(false);
                // Adding each quad to _billboards is what keeps it facing the camera.
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = r });
            }
        }

        // Grab the next slot and fling it. local is in the sparks root's frame.
        private void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // Nothing spawns outside play mode or before the pool exists.
            if (_sparks.Count == 0 || !Application.isPlaying)
                return;
            Spark s = _sparks[_sparkNext];
            // The slot index wraps around, so once every slot is in use the oldest spark is reused
            // even if it is still alive.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            s.v = vel;
            s.c = c;
            s.size = size;
            // Life is held at 0.05 s or more so that k = life / max in StepSparks always starts at
            // 1 and never divides by zero.
            s.life = s.max = Mathf.Max(0.05f, life);
            s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        // n sparks flung from one point in every direction.
        private void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each spark goes in a random direction at between GraphX0 and 1 times the given
            // speed, and lives 60–100% of the given life.
            for (int i = 0; i < n; i++)
                Spawn(local, Random.onUnitSphere * (speed * Random.Range(GraphX0, 1f)), c, size, life * Random.Range(0.6f, 1f), 0.96f);
        }

        // Advance and retire every live spark.
        private void StepSparks(float dt)
        {
            if (dt <= 0f)
                return;
            foreach (Spark s in _sparks)
            {
                if (s.life <= 0f)
                    continue;
                s.life -= dt;
                if (s.life <= 0f)
                {
                    s.t.gameObject.SetActive(false);
                    continue;
                }
                s.t.localPosition += s.v * dt;
                // Raising drag to the power dt × 60 makes damping independent of frame rate. At 60
                // fps the velocity is multiplied by drag once per frame, and at 30 fps by drag²
                // per frame.
                s.v *= Mathf.Pow(s.drag, dt * 60f);

                // fade + shrink
                float k = s.life / s.max;
                // k falls from 1 to 0 over the spark's life. The scale shrinks from size ×
                // (GraphX0 + 0.6) to size × GraphX0 as the alpha falls to zero.
                s.t.localScale = Vector3.one * (s.size * (GraphX0 + 0.6f * k));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(k * glowStrength)));
            }
        }

        private void ClearSparks()
        {
            foreach (Spark s in _sparks)
            {
                // Setting life to zero makes StepSparks skip the slot, and the `if (s.t)` check
                // skips quads that have already been destroyed.
                s.life = 0f;
                if (s.t) s.t.gameObject.SetActive(false);
            }
        }
    }
}
