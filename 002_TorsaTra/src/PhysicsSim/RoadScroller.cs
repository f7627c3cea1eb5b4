using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// Scrolls a road's texture(s) to imitate motion down the road.
    ///
    /// ## Setup
    /// 1. Give every road/shoulder mesh a material whose texture is meant to repeat.
    /// 2. In the inspector set <see cref="surfaces"/> to those renderers — road,
    ///    both shoulders and both side strips.
    /// 3. <see cref="Configure"/> fixes where the road's "start" sits in the world.
    ///    During the run, the car position is NOT used: only the elapsed distance.
    ///
    /// ## The one number you must get right
    /// <see cref="textureWorldLength"/> is how many world units one full texture tile
    /// covers along the travel axis. Get it wrong and the road either looks like it is
    /// flying (too small) or barely moves (too large).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class RoadScroller : MonoBehaviour
    {
        public enum ScrollAxis { U, V }

        [Header("Surfaces")]
        [Tooltip("Every renderer that should scroll: road, shoulders, lane markings, side strips.")]
        [SerializeField] private Renderer[] surfaces;

        [Header("Scroll")]
        [Tooltip("How many world units of road one full texture repeat covers. " +
                 "Too small = the road looks like it is flying; too large = it barely moves. " +
                 "Use the context menu 'Measure Texture Length' for a starting value.")]
        [SerializeField, Min(0.0001f)] private float textureWorldLength = 10f;

        [Tooltip("Which UV axis runs along the direction of travel.")]
        [SerializeField] private ScrollAxis axis = ScrollAxis.V;

        [Tooltip("Tick this if the road appears to scroll the wrong way.")]
        [SerializeField] private bool invert = false;

        [Tooltip("Shader texture properties to scroll, tried in order. URP uses _BaseMap, the Built-in pipeline uses _MainTex.")]
        [SerializeField] private string[] textureProperties = { "_BaseMap", "_MainTex" };

        private Material[] _materials;
        private int[] _propertyIds;
        private Vector2[] _baseOffsets;
        private Vector3 _origin;
        private Vector3 _direction = Vector3.right;

        /// <summary>True when this component expects to scroll. Kept for callers that asked.</summary>
        public bool MovesWorld => true;

        private void Awake()
        {
            CacheMaterials();
        }

        private void OnDestroy()
        {
            ReleaseMaterials();
        }

        /// <summary>
        /// Fixes where "start" sits and the direction of travel, then resets the scroll
        /// to zero distance.
        /// </summary>
        /// <param name="origin">World point that counts as 0 m along the track.</param>
        /// <param name="direction">Direction of travel. Need not be normalised.</param>
        public void Configure(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            // A near-zero direction would normalise to a zero or NaN vector, so +X is used instead
            // and PointOnTrack stays finite.
            _direction = direction.sqrMagnitude < 1e-6f ? Vector3.right : direction.normalized;
            SetDistance(0f);
        }

        /// <summary>
        /// Drives the scroll from elapsed distance rather than position. Canonical entry point.
        /// </summary>
        public void SetDistance(float travelled)
        {
            // This retries the cache in case SetDistance runs before Awake. If there are still no
            // surfaces, the call does nothing.
            if (_materials == null) CacheMaterials();
            if (_materials == null) return;

            // For example, travelled 25 with textureWorldLength 10 gives 2.5 tiles, which wraps to
            // an offset of 0.5. Max keeps a zero length set from code from dividing by zero.
            float tiles = travelled / Mathf.Max(0.0001f, textureWorldLength);
            if (invert) tiles = -tiles;

            // Mathf.Repeat keeps the offset in [0, 1) so the float never grows unbounded
            // over a long session — which would otherwise show as texture swimming.
            float wrapped = Mathf.Repeat(tiles, 1f);
            Vector2 delta = axis == ScrollAxis.U ? new Vector2(wrapped, 0f) : new Vector2(0f, wrapped);

            for (int i = 0; i < _materials.Length; i++)
            {
                var mat = _materials[i];
                // Null renderers, and materials that had none of the listed properties, were left
                // with id 0 and are skipped.
                if (mat == null || _propertyIds[i] == 0) continue;
                // The scroll is added to each material's own starting offset, so an authored
                // offset is kept.
                mat.SetTextureOffset(_propertyIds[i], _baseOffsets[i] + delta);
            }
        }

        /// <summary>
        /// World point at a given distance along the track, relative to the distance
        /// already travelled.
        /// </summary>
        public Vector3 PointOnTrack(float distanceFromStart, float travelled)
        {
            // Points move back toward the origin as travelled grows. For example,
            // distanceFromStart 100 and travelled 30 give a point 70 units along the direction.
            return _origin + _direction * (distanceFromStart - travelled);
        }

        private void CacheMaterials()
        {
            if (surfaces == null || surfaces.Length == 0)
            {
                Debug.LogWarning("[RoadScroller] No surfaces assigned — nothing will scroll.", this);
                return;
            }

            // These arrays run parallel to surfaces: index i always belongs to renderer i, null
            // slots included.
            _materials = new Material[surfaces.Length];
            _propertyIds = new int[surfaces.Length];
            _baseOffsets = new Vector2[surfaces.Length];

            for (int i = 0; i < surfaces.Length; i++)
            {
                var r = surfaces[i];
                if (r == null) continue;

                // .material instantiates a per-instance copy, so nothing here ever
                // writes to the shared sharedMaterial and the change is not leaked
                // into saved assets. OnDestroy cleans the copies up.
                var mat = r.material;
                _materials[i] = mat;
                _propertyIds[i] = ResolveProperty(mat);

                if (_propertyIds[i] != 0)
                    _baseOffsets[i] = mat.GetTextureOffset(_propertyIds[i]);
                else
                    Debug.LogWarning($"[RoadScroller] '{r.name}' has none of the listed " +
                                     "texture properties. Add the correct property name to Texture Properties.", r);
            }
        }

        /// <summary>
        /// The first listed name the material has wins. A return of 0 marks the surface as
        /// unscrollable.
        /// </summary>
        private int ResolveProperty(Material material)
        {
            if (textureProperties == null) return 0;
            foreach (var prop in textureProperties)
            {
                if (string.IsNullOrEmpty(prop)) continue;
                if (material.HasProperty(prop))
                    return Shader.PropertyToID(prop);
            }
            return 0;
        }

        private void ReleaseMaterials()
        {
            if (_materials == null) return;
            foreach (var mat in _materials)
            {
                // This destroys the per-renderer copies that .material created in CacheMaterials.
                if (mat != null) Destroy(mat);
            }
            _materials = null;
        }
    }
}
