using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Answers one question for <see cref="LabelArrowIndicator"/>: does any mesh
/// that belongs to the anatomy model lie between the camera and a point?
///
/// The search is restricted to the model root's subtree rather than the scene.
/// Bounds are cached and refreshed at a given interval; the renderer list is
/// rebuilt roughly every ten seconds, so renderers added later are picked up
/// on the next rebuild.
/// </summary>
public sealed class LabelOccluderCache
{
    /// <summary>
    /// The renderer list is rebuilt on this interval even when nothing changed, so the per-frame
    /// cost stays at the bounds refresh.
    /// </summary>
    private const float RebuildSeconds = 10f;
    /// <summary>
    /// Caps the occluder list so one very large model cannot make each test scan without limit;
    /// renderers past this count are never tested.
    /// </summary>
    private const int MaxRenderers = 4096;
    static readonly Dictionary<Transform, LabelOccluderCache> Caches
        = new Dictionary<Transform, LabelOccluderCache>();

    /// <summary>
    /// Static scratch lists are shared by every cache, so For and Rebuild must not run
    /// re-entrantly.
    /// </summary>
    static readonly List<Transform> DeadRoots = new List<Transform>();
    static readonly List<Renderer> Scratch = new List<Renderer>(256);

    readonly Transform _root;
    readonly List<Renderer> _renderers = new List<Renderer>();

    Vector3[] _min = new Vector3[16];
    Vector3[] _max = new Vector3[16];
    bool[] _valid = new bool[16];

    int _layerMask;
    float _inset;
    float _builtAt = float.NegativeInfinity;
    float _refreshedAt = float.NegativeInfinity;

    LabelOccluderCache(Transform root)
    {
        _root = root;
    }

    /// <summary>One cache per model root, created on first use.</summary>
    public static LabelOccluderCache For(Transform root)
    {
        if (root == null)
            return null;

        // A destroyed root compares equal to null through Unity's overload but is still a distinct
        // key, so the lookup and the purge below behave differently for it.
        if (Caches.TryGetValue(root, out var cache))
            return cache;

        // drop caches whose root was destroyed,
        // otherwise the dictionary grows for the whole session
        foreach (var pair in Caches)
            if (pair.Key == null)
                DeadRoots.Add(pair.Key);

        // Removal runs in a second pass because a Dictionary cannot be modified while it is being
        // enumerated.
        for (int i = 0; i < DeadRoots.Count; i++)
            Caches.Remove(DeadRoots[i]);

        DeadRoots.Clear();

        cache = new LabelOccluderCache(root);
        Caches.Add(root, cache);
        return cache;
    }

    /// <summary>
    /// Refresh the renderer list (every ~10s or when <paramref name="layerMask"/>
    /// changes) and the cached bounds (every <paramref name="refreshSeconds"/>).
    /// Returns false when there is nothing to test against.
    /// </summary>
    public bool Prepare(float now, float refreshSeconds, int layerMask, float inset)
    {
        if (_root == null)
            return false;

        // A changed mask forces a rebuild at once, and the bounds are marked stale so the new list
        // is never tested against old boxes.
        if (now - _builtAt >= RebuildSeconds || layerMask != _layerMask)
        {
            Rebuild(layerMask);
            _builtAt = now;
            _refreshedAt = float.NegativeInfinity;
        }

        if (_renderers.Count == 0)
            return false;

        // Above 0.5 the shrink would turn the boxes inside out; 0.45 keeps at least a tenth of
        // each size.
        inset = Mathf.Clamp(inset, 0f, 0.45f);
        if (!Mathf.Approximately(inset, _inset))
        {
            _inset = inset;
            _refreshedAt = float.NegativeInfinity;
        }

        if (now - _refreshedAt >= refreshSeconds)
        {
            RefreshBounds();
            _refreshedAt = now;
        }

        return true;
    }

    /// <summary>True when the ray from <paramref name="origin"/> along <paramref name="dir"/>
    /// passes through a cached box that extends beyond the distance <paramref name="t"/>. <paramref name="dir"/>
    /// must be normalized so <paramref name="t"/> is a world-space distance.</summary>
    public bool AnyBeyond(Vector3 origin, Vector3 dir, float t)
    {
        // The inverse is computed once per ray and reused for every box.
        var inv = Inverse(dir);

        for (int i = 0; i < _renderers.Count; i++)
        {
            if (!_valid[i])
                continue;

            if (Reaches(origin, inv, t, _min[i], _max[i]))
                return true;
        }

        return false;
    }

    /// <summary>Does the ray from <paramref name="origin"/> along normalized <paramref name="dir"/>
    /// pass through the box <paramref name="min"/>..<paramref name="max"/> beyond distance <paramref name="t"/>?</summary>
    public static bool RayReaches(Vector3 origin, Vector3 dir, float t, Vector3 min, Vector3 max)
    {
        return Reaches(origin, Inverse(dir), t, min, max);
    }

    static Vector3 Inverse(Vector3 d)
    {
        return new Vector3(Inv(d.x), Inv(d.y), Inv(d.z));
    }

    static float Inv(float d)
    {
        // A near-zero component maps to a huge finite value instead of infinity, so an
        // axis-parallel ray gives very large slab bounds rather than NaN from 0 times infinity.
        return Mathf.Abs(d) < 1e-12f ? 1e30f : 1f / d;
    }

    // slab test: intersects the ray with the box and checks that the hit span extends beyond t
    static bool Reaches(in Vector3 o, in Vector3 inv, float t, in Vector3 min, in Vector3 max)
    {
        float a = (min.x - o.x) * inv.x, b = (max.x - o.x) * inv.x;
        float near = Mathf.Min(a, b), far = Mathf.Max(a, b);

        // the box ends before the point
        if (far <= t)
            return false;

        // Box parts behind the origin are ignored by starting the span at the origin.
        if (near < 0f)
            near = 0f;

        a = (min.y - o.y) * inv.y;
        b = (max.y - o.y) * inv.y;
        float lo = Mathf.Min(a, b), hi = Mathf.Max(a, b);
        if (lo > near)
            near = lo;
        if (hi < far)
            far = hi;
        // Returns early once the span is empty or ends before t, skipping the z slab.
        if (near > far || far <= t)
            return false;

        a = (min.z - o.z) * inv.z;
        b = (max.z - o.z) * inv.z;
        lo = Mathf.Min(a, b);
        hi = Mathf.Max(a, b);
        if (lo > near)
            near = lo;
        if (hi < far)
            far = hi;

        return near <= far && far > t;
    }

    void Rebuild(int layerMask)
    {
        _layerMask = layerMask;
        _renderers.Clear();

        // Includes inactive children so renderers under a disabled object are already listed when
        // it becomes active; RefreshBounds skips them while hidden.
        _root.GetComponentsInChildren(true, Scratch);

        for (int i = 0; i < Scratch.Count; i++)
        {
            if (_renderers.Count >= MaxRenderers)
                break;

            var r = Scratch[i];
            if (r == null)
                continue;

            if (r is MeshRenderer || r is SkinnedMeshRenderer || r is SpriteRenderer)
            {
                // Shadow-only renderers draw nothing visible, so they cannot hide a label.
                if (r.shadowCastingMode == ShadowCastingMode.ShadowsOnly)
                    continue;

                if ((layerMask & (1 << r.gameObject.layer)) == 0)
                    continue;

                // text and description toggles don't count as occluders
                if (r.TryGetComponent<TMPro.TMP_Text>(out _))
                    continue;
                if (r.GetComponentInParent<LabelDescriptionToggle>(true) != null)
                    continue;

                _renderers.Add(r);
            }
        }

        Scratch.Clear();

        // Arrays only grow, to the next power of two, for example 17 renderers give 32 slots; they
        // are never shrunk.
        if (_renderers.Count > _min.Length)
        {
            int size = Mathf.NextPowerOfTwo(_renderers.Count);
            _min = new Vector3[size];
            _max = new Vector3[size];
            _valid = new bool[size];
        }
    }

    void RefreshBounds()
    {
        for (int i = 0; i < _renderers.Count; i++)
        {
            var r = _renderers[i];
            if (r == null || !r.enabled || !r.gameObject.activeInHierarchy)
            {
                _valid[i] = false;
                continue;
            }

            var b = r.bounds;

            // shrink toward the centre so the silhouette's outer thin rim
            // doesn't flicker the label on and off
            var halfInset = b.extents - b.size * _inset;
            _min[i] = b.center - halfInset;
            _max[i] = b.center + halfInset;
            _valid[i] = true;
        }
    }
}
