/*
 * Produces a short burst of rising, fading puffs from a fixed pool of hidden spheres made once in
 * Build. Play starts a launcher coroutine that staggers one per-puff coroutine per sphere. Each of
 * those moves its sphere from a random point in a disc up and outward, grows it, fades it through
 * a per-renderer property block, and then hides it. Stop halts the launcher and hides every
 * sphere.
 */
using System.Collections;
using System.Collections.Generic;
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Util;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Devices
{
    /// <summary>
    /// A small particle puff that drifts up and fades out. Pre-baked transparent
    /// spheres recycled round-robin; alpha animates through a MaterialPropertyBlock.
    /// </summary>
    public class SteamPuff : MonoBehaviour
    {
        public int puffCount = 14;
        public float radius = 0.1f;
        public float rise = 0.34f;
        public float lifetime = 1.15f;
        public float puffSize = 0.028f;

        private readonly List<Transform> _puffs = new List<Transform>();
        private readonly List<Renderer> _renderers = new List<Renderer>();
        private MaterialPropertyBlock _mpb;
        private Coroutine _running;

        public static SteamPuff Build(Forge forge, Transform parent, string name, Vector3 localPos,
            Color colour, int count = 14)
        {
            GameObject hostGo = forge.Scope.New(name, parent);
            hostGo.transform.localPosition = localPos;
            SteamPuff self = hostGo.AddComponent<SteamPuff>();
            self.puffCount = count;

            // One material is shared by every sphere, so the fade is done per renderer rather than
            // by editing the material.
            Material mat = forge.Transparent("steam", colour, 0.2f);
            for (int i = 0; i < count; i++)
            {
                GameObject p = forge.Sphere("Puff" + i, hostGo.transform, Vector3.zero,
                    Vector3.one * self.puffSize, mat, false);
                // Spheres stay hidden until RunOne switches one on.
                p.SetActive(false);
                self._puffs.Add(p.transform);
                self._renderers.Add(p.GetComponent<Renderer>());
            }
            return self;
        }

        private void Awake()
        {
            // Must exist before SetAlpha runs. The same block is reused for every renderer.
            _mpb = new MaterialPropertyBlock();
        }

        public void Play()
        {
            // Coroutines cannot start on an inactive or disabled component, so Play does nothing
            // then.
            if (!isActiveAndEnabled) return;
            // Restarting stops only the launcher. Puffs already rising keep their own coroutines
            // and run to their end.
            if (_running != null) StopCoroutine(_running);
            _running = StartCoroutine(Run());
        }

        public void Stop()
        {
            if (_running != null)
            {
                StopCoroutine(_running);
                _running = null;
            }
            for (int i = 0; i < _puffs.Count; i++)
            {
                if (_puffs[i] != null) _puffs[i].gameObject.SetActive(false);
            }
        }

        private IEnumerator Run()
        {
            for (int i = 0; i < _puffs.Count; i++)
            {
                if (_puffs[i] == null) continue;
                StartCoroutine(RunOne(i));
                // Gap between launches is lifetime/count × 0.8. With 1.15 s and 14 puffs that is
                // about 0.066 s, so the last puff starts about 0.85 s after the first.
                yield return new WaitForSeconds((lifetime / Mathf.Max(1, _puffs.Count)) * 0.8f);
            }
            // Cleared so that a later Play or Stop does not try to stop a finished coroutine.
            _running = null;
        }

        private IEnumerator RunOne(int index)
        {
            Transform t = _puffs[index];
            if (t == null) yield break;

            Vector2 seed = Random.insideUnitCircle * radius;
            Vector3 start = new Vector3(seed.x, 0f, seed.y);
            // The end point sits "rise" higher and 60% further out. For example, a seed of (0.05,
            // 0.02) runs from (0.05, 0, 0.02) to (0.08, 0.34, 0.032).
            Vector3 end = start + new Vector3(seed.x * 0.6f, rise, seed.y * 0.6f);

            t.gameObject.SetActive(true);
            float elapsed = 0f;
            while (elapsed < 1f)
            {
                // Progress is normalised to 0..1 over lifetime. The 0.05 s floor keeps a zero
                // lifetime from dividing by zero.
                elapsed += Time.deltaTime / Mathf.Max(0.05f, lifetime);
                float eased = Ease.OutQuad(Mathf.Clamp01(elapsed));
                t.localPosition = Vector3.Lerp(start, end, eased);
                // Size grows from 0.5× to 1.5× puffSize over the run.
                t.localScale = Vector3.one * puffSize * (0.5f + eased);
                // Opacity falls from 0.55 to 0 as the puff rises.
                SetAlpha(index, Mathf.Clamp01(1f - eased) * 0.55f);
                yield return null;
            }
            t.gameObject.SetActive(false);
        }

        private void SetAlpha(int index, float alpha)
        {
            Renderer r = _renderers[index];
            if (r == null) return;
            // Reads this renderer's current block because _mpb still holds the values of whichever
            // renderer used it last.
            r.GetPropertyBlock(_mpb);
            Color col = _mpb.GetColor("_Color");
            // An unset block reads as all-zero, which would give black; start from the shared
            // material's tint instead.
            if (col == default(Color)) col = r.sharedMaterial.GetColor("_Color");
            // Only alpha is replaced, so the tint is kept.
            col.a = alpha;
            _mpb.SetColor("_Color", col);
            r.SetPropertyBlock(_mpb);
        }
    }
}
