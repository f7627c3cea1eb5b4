/*
 * Draws mirror ray diagrams each frame: a parallel bundle plus optional construction rays, either
 * all at once or as an animation. Update brackets the drawing with renderer.BeginFrame and
 * EndFrame. In static mode, every ray is traced again each frame in mirror-local 2D:
 * model.RaycastLocal2D finds the hit, model.Reflect turns the direction, and Local2DToWorld
 * converts the points. PlayAnimation instead stores each ray's endpoints and lengths in _animRays
 * once. StepAnimation then advances a single travel distance shared by all rays, and
 * DrawAnimatedRays cuts each ray at that distance. Geometry changes made during playback therefore
 * appear only after the next PlayAnimation or once playback ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MirrorSim
{
    /// <summary>
    /// Controls ray-mode visualization:
    /// - draws a parallel bundle toward the mirror
    /// - draws reflections
    /// - optionally shows some special rays (like typical textbook constructions)
    ///
    /// Coordinate notes:
    /// - `incomingAngleDeg` is an absolute direction angle in degrees (0° = +X, 90° = +Y).
    /// - Bundle origins stay on a vertical line x = -rayStartDistance (offset by spacing plus either bundleYOffset or the auto-centering shift).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class RayModeController : MonoBehaviour
    {
        /// <summary>
        /// When false, Update returns before BeginFrame, so this component draws nothing.
        /// </summary>
        [Header("Mode")]
        public bool enabledRayMode = true;

        [Header("References")]
        public MirrorModel model;
        public MirrorRenderer renderer;

        [Header("Parallel Rays")]
        [Range(1, 31)] public int rayCount = 11;
        /// <summary>
        /// The ±45° range keeps the tangent used for auto-centering finite.
        /// </summary>
        [Range(-45f, 45f)] public float incomingAngleDeg = 0f;
        /// <summary>
        /// Vertical distance between ray origins, not the perpendicular distance between the tilted
        /// rays.
        /// </summary>
        [Min(0.001f)] public float raySpacing = 0.12f;
        [Min(0.1f)] public float rayStartDistance = 6f;
        /// <summary>
        /// Length in local units of each reflected segment, and of a ray that misses the mirror.
        /// </summary>
        [Min(0.1f)] public float rayDrawLength = 10f;

        [Header("Bundle Placement")]
        [Tooltip("If true, the parallel bundle is automatically shifted vertically so the *center ray* hits the Pole (x=0,y=0) even for off-axis angles.")]
        public bool autoCenterBundleToPole = false;

        [Tooltip("Vertical offset applied to the parallel ray bundle origins (local Y). Ignored when autoCenterBundleToPole is true.")]
        public float bundleYOffset = 0f;

        [Header("Virtual Extensions")]
        public bool showVirtualExtensions = true;
        /// <summary>
        /// Length of the dashed line drawn backwards from the hit point along the reflected
        /// direction.
        /// </summary>
        [Min(0.1f)] public float virtualLength = 5f;

        [Header("Special Rays (Educational)")]
        public bool showSpecialRays = true;
        /// <summary>
        /// Local Y of the single origin that every construction ray starts from.
        /// </summary>
        [Min(0.05f)] public float specialRayHeight = 0.6f;

        [Header("Ray Animation")]
        [Tooltip("If false, PlayAnimation() will have no effect and rays render instantly.")]
        public bool enableRayAnimation = true;

        [Tooltip("Ray head speed in world units per second along the ray path.")]
        [Min(0.1f)] public float raySpeed = 8f;

        [Tooltip("If true, virtual extensions appear only after the reflected ray starts.")]
        public bool revealVirtualAfterHit = true;

        [Tooltip("If true, special rays also animate (when enabled).")]
        public bool animateSpecialRays = true;

        [Tooltip("If true, the animation repeats.")]
        public bool loopAnimation = false;

        // ---------- Animation state ----------
        private struct AnimRay
        {
            /// <summary>
            /// Endpoints and lengths computed once per ray, so each animation frame only has to cut
            /// segments. For a miss, p2 and vEnd equal p1.
            /// </summary>
            public Vector3 p0;          // origin (world)
            public Vector3 p1;          // hit point (world) or extended endpoint if no hit
            public Vector3 p2;          // reflected end (world)
            public bool hasHit;
            public bool isConstruction;
            public bool showVirtual;
            public Vector3 vEnd;        // virtual end (world), only when hasHit && showVirtual

            /// <summary>
            /// Lengths are distances between world points, so raySpeed and the travel distance are
            /// in world units.
            /// </summary>
            public float len01;         // |p1-p0|
            public float len12;         // |p2-p1|
            public float totalLen;
        }

        /// <summary>
        /// Filled only by BuildAnimationRays, which PlayAnimation calls.
        /// </summary>
        private readonly List<AnimRay> _animRays = new List<AnimRay>();
        /// <summary>
        /// Distance every ray head has covered so far. All rays start together, so shorter rays
        /// finish first and then stay complete.
        /// </summary>
        private float _travel;
        /// <summary>
        /// Longest totalLen; the animation ends or loops when _travel reaches it.
        /// </summary>
        private float _maxTotal;
        private bool _isPlaying;

        public bool IsPlayingAnimation => _isPlaying;

        private void Reset()
        {
            // Reset runs when the component is added or reset in the editor and picks up the
            // sibling components on the same GameObject.
            model = GetComponent<MirrorModel>();
            renderer = GetComponent<MirrorRenderer>();
        }

        private void Update()
        {
            if (!enabledRayMode) return;
            if (model == null || renderer == null) return;

            // Every draw call of this frame happens between BeginFrame and EndFrame.
            renderer.BeginFrame();

            // Animation mode
            if (enableRayAnimation && _isPlaying)
            {
                // Travel advances before drawing, so the first frame after PlayAnimation already
                // shows a head of length raySpeed·dt.
                StepAnimation(Time.deltaTime);
                DrawAnimatedRays();
            }
            else
            {
                // Traced from the current model and fields every frame, so edits show up at once.
                // Construction rays are drawn here regardless of animateSpecialRays.
                DrawParallelBundleStatic();

                if (showSpecialRays)
                    DrawSpecialRaysStatic();
            }

            renderer.EndFrame();
        }

        /// <summary>
        /// Starts an animation where rays appear from origin to reflection point, then reflected rays continue.
        /// </summary>
        public void PlayAnimation()
        {
            // With animation disabled, the component simply stays in static mode.
            if (!enableRayAnimation)
            {
                _isPlaying = false;
                return;
            }

            if (model == null || renderer == null)
            {
                _isPlaying = false;
                return;
            }

            // Rebuilding here uses the current geometry and settings; resetting _travel restarts
            // every head at its origin.
            BuildAnimationRays();
            _travel = 0f;
            _isPlaying = true;
        }

        /// <summary>
        /// Stops the animation and returns to the full static bundle.
        /// </summary>
        public void StopAnimation(bool showFullRays = true)
        {
            // The next Update falls back to static drawing.
            _isPlaying = false;
            _travel = 0f;
        }

        private void StepAnimation(float dt)
        {
            // Speed is floored at 0.01 and negative dt is ignored. Example: raySpeed 8 and dt
            // 0.016 advance 0.128 units.
            _travel += Mathf.Max(0.01f, raySpeed) * Mathf.Max(0f, dt);

            if (_travel >= _maxTotal)
            {
                if (loopAnimation)
                {
                    // Any overshoot past _maxTotal is discarded, so each loop starts again from
                    // the origins.
                    _travel = 0f;
                }
                else
                {
                    // Update switches to static drawing next frame, which shows the complete rays.
                    _isPlaying = false;
                }
            }
        }

        private void BuildAnimationRays()
        {
            _animRays.Clear();
            _maxTotal = 0f;

            // --- Parallel bundle ---
            int count = Mathf.Max(1, rayCount);
            // Same odd-count rule as DrawParallelBundleStatic, so the animated bundle matches the
            // static one.
            if (count % 2 == 0) count += 1;

            float theta = incomingAngleDeg * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta)).normalized;

            // The middle ray starts at (-d, -d·tanθ) and rises d·tanθ while crossing to x = 0, so
            // it reaches the pole. Example: d=6, θ=30° gives y ≈ -3.46.
            float yOffsetTotal = autoCenterBundleToPole ? (-rayStartDistance * Mathf.Tan(theta)) : bundleYOffset;

            for (int i = 0; i < count; i++)
            {
                // The middle index has zero spread offset. With 11 rays and spacing 0.12, the
                // offsets run from -0.6 to +0.6 before the shift.
                float offset = (i - (count - 1) * 0.5f) * raySpacing + yOffsetTotal;
                Vector2 originLocal = new Vector2(-rayStartDistance, offset);
                AddAnimRay(originLocal, dir, isConstruction: false);
            }

            // --- Special rays ---
            if (showSpecialRays && animateSpecialRays)
            {
                // Ray 1: parallel to axis -> goes to F
                Vector2 parallelOrigin = new Vector2(-rayStartDistance, specialRayHeight);
                // Special rays are added after the bundle and share the origin (-rayStartDistance,
                // specialRayHeight).
                AddAnimRay(parallelOrigin, new Vector2(1f, 0f), isConstruction: true);

                // Ray 2: toward F -> goes parallel (curved mirrors only)
                if (!model.IsPlane)
                {
                    // Focus and centre positions are used only for curved mirrors; a plane mirror
                    // gets just the parallel and pole rays.
                    Vector2 focusOrigin = new Vector2(model.FocusXLocal, 0f);
                    Vector2 toward = (focusOrigin - parallelOrigin).normalized;
                    AddAnimRay(parallelOrigin, toward, isConstruction: true);

                    // Ray 3: toward C -> back along same path
                    Vector2 centerOrigin = new Vector2(model.CenterXLocal, 0f);
                    Vector2 towardC = (centerOrigin - parallelOrigin).normalized;
                    AddAnimRay(parallelOrigin, towardC, isConstruction: true);
                }

                // Ray 4: toward P -> symmetric
                Vector2 poleTarget = Vector2.zero;
                Vector2 towardP = (poleTarget - parallelOrigin).normalized;
                AddAnimRay(parallelOrigin, towardP, isConstruction: true);
            }

            // compute max total
            for (int i = 0; i < _animRays.Count; i++)
                _maxTotal = Mathf.Max(_maxTotal, _animRays[i].totalLen);

            // If nothing to show, avoid zero max.
            _maxTotal = Mathf.Max(_maxTotal, 0.01f);
        }

        private void AddAnimRay(Vector2 originLocal, Vector2 dirLocal, bool isConstruction)
        {
            // The origin is converted to world before tracing, since all stored animation points
            // are in world space.
            Vector3 p0 = model.Local2DToWorld(originLocal);

            if (model.RaycastLocal2D(originLocal, dirLocal, out var hit))
            {
                Vector3 hitP = model.Local2DToWorld(hit.point);
                Vector2 reflectedDir = model.Reflect(dirLocal, hit.normal);
                // The reflected end is rayDrawLength along the reflected direction, measured in
                // local 2D units from the hit.
                Vector3 p2 = model.Local2DToWorld(hit.point + reflectedDir * rayDrawLength);

                float len01 = Vector3.Distance(p0, hitP);
                float len12 = Vector3.Distance(hitP, p2);

                var ar = new AnimRay
                {
                    p0 = p0,
                    p1 = hitP,
                    p2 = p2,
                    hasHit = true,
                    isConstruction = isConstruction,
                    showVirtual = showVirtualExtensions,
                    vEnd = model.Local2DToWorld(hit.point - reflectedDir * virtualLength),
                    len01 = len01,
                    len12 = len12,
                    totalLen = len01 + len12
                };

                _animRays.Add(ar);
            }
            else
            {
                // A miss is one straight segment of rayDrawLength, with no reflection or virtual
                // part.
                Vector3 p1 = model.Local2DToWorld(originLocal + dirLocal * rayDrawLength);
                float len01 = Vector3.Distance(p0, p1);

                var ar = new AnimRay
                {
                    p0 = p0,
                    p1 = p1,
                    p2 = p1,
                    hasHit = false,
                    isConstruction = isConstruction,
                    showVirtual = false,
                    vEnd = p1,
                    len01 = len01,
                    len12 = 0f,
                    totalLen = len01
                };

                _animRays.Add(ar);
            }
        }

        private void DrawAnimatedRays()
        {
            // The 0.02 floor gives a just-started animation a short visible head instead of a
            // zero-length segment.
            float travel = Mathf.Max(0.02f, _travel);

            for (int i = 0; i < _animRays.Count; i++)
            {
                var ar = _animRays[i];

                // If nothing hit, draw a single animated segment to the drawn endpoint
                if (!ar.hasHit)
                {
                    // LerpAlong clamps, so a missing ray's head stops at p1 once travel exceeds
                    // its length.
                    Vector3 headEnd = LerpAlong(ar.p0, ar.p1, travel, ar.totalLen);
                    renderer.DrawRay(ar.p0, headEnd, isVirtual: false, isConstruction: ar.isConstruction, drawArrow: true);
                    continue;
                }

                // Hit case
                if (travel <= ar.len01)
                {
                    // head is before / at the mirror hit
                    Vector3 headEnd = ar.p0 + (ar.p1 - ar.p0).normalized * travel;
                    // Here travel ≤ len01, so the head stays on the incoming segment.
                    renderer.DrawRay(ar.p0, headEnd, isVirtual: false, isConstruction: ar.isConstruction, drawArrow: true);
                    continue;
                }

                // reflected part
                // draw the "locked" incoming segment fully
                renderer.DrawRay(ar.p0, ar.p1, isVirtual: false, isConstruction: ar.isConstruction, drawArrow: false);

                // draw reflected head segment
                float remaining = travel - ar.len01;
                // The cap stops the reflected head at p2 while longer rays finish. Example:
                // len01=6, len12=10, travel=9 gives a 3-unit reflected head.
                float headLen = Mathf.Min(remaining, ar.len12);
                Vector3 reflEnd = ar.p1 + (ar.p2 - ar.p1).normalized * headLen;
                renderer.DrawRay(ar.p1, reflEnd, isVirtual: false, isConstruction: ar.isConstruction, drawArrow: true);

                // virtual extension
                if (ar.showVirtual && (!revealVirtualAfterHit || remaining > 0.02f))
                {
                    // The virtual extension appears at full length in one step rather than
                    // growing; with revealVirtualAfterHit it appears once the head is 0.02 past
                    // the hit.
                    renderer.DrawRay(ar.p1, ar.vEnd, isVirtual: true, isConstruction: ar.isConstruction, drawArrow: false);
                }
            }
        }

        /// <summary>
        /// Given the travel distance along a polyline (a->b), returns a world point.
        /// </summary>
        private static Vector3 LerpAlong(Vector3 a, Vector3 b, float travel, float total)
        {
            // A zero-length path returns the end point and avoids dividing by zero.
            if (total <= 0.00001f)
                return b;

            // Clamping holds the head at b once travel exceeds the path length.
            float t = Mathf.Clamp01(travel / total);
            return Vector3.LerpUnclamped(a, b, t);
        }

        // Labels for the special rays, placed above their common origin.
        private void DrawSpecialRayLabels()
        {
            Vector2 baseLocal = new Vector2(-rayStartDistance, specialRayHeight);

            renderer.DrawLabel("Parallel → via F", model.Local2DToWorld(baseLocal + new Vector2(0f, 0.25f)));

            if (!model.IsPlane)
            {
                renderer.DrawLabel("Toward F → parallel", model.Local2DToWorld(baseLocal + new Vector2(0f, 0.55f)));
                renderer.DrawLabel("Toward C → back", model.Local2DToWorld(baseLocal + new Vector2(0f, 0.85f)));
            }

            renderer.DrawLabel("To P → symmetric", model.Local2DToWorld(baseLocal + new Vector2(0f, 1.15f)));
        }

        // ---------- Static drawing ----------

        private void DrawParallelBundleStatic()
        {
            // Must match the bundle set-up in BuildAnimationRays, or the static and animated
            // bundles would differ.
            int count = Mathf.Max(1, rayCount);
            if (count % 2 == 0) count += 1;

            float theta = incomingAngleDeg * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta)).normalized;

            // Keep the bundle anchored on a vertical line x = -rayStart.
            // Optionally shift it vertically so the center ray still passes through the Pole.
            float yOffsetTotal = autoCenterBundleToPole ? (-rayStartDistance * Mathf.Tan(theta)) : bundleYOffset;

            for (int i = 0; i < count; i++)
            {
                float offset = (i - (count - 1) * 0.5f) * raySpacing + yOffsetTotal;
                // IMPORTANT: origin offset must be perpendicular to the ray direction (vertical).
                // For an anchored bundle on the line x = -rayStart, we move only in Y.
                Vector2 originLocal = new Vector2(-rayStartDistance, offset);

                // Each bundle ray is traced and drawn independently; rays that miss still appear
                // as straight segments.
                TraceAndDrawRayStatic(originLocal, dir, isConstruction: false);
            }
        }

        private void DrawSpecialRaysStatic()
        {
            // Same four construction rays as BuildAnimationRays, traced again every frame from one
            // origin.
            Vector2 parallelOrigin = new Vector2(-rayStartDistance, specialRayHeight);
            TraceAndDrawRayStatic(parallelOrigin, new Vector2(1f, 0f), isConstruction: true);

            if (!model.IsPlane)
            {
                Vector2 focusOrigin = new Vector2(model.FocusXLocal, 0f);
                Vector2 toward = (focusOrigin - parallelOrigin).normalized;
                TraceAndDrawRayStatic(parallelOrigin, toward, isConstruction: true);

                Vector2 centerOrigin = new Vector2(model.CenterXLocal, 0f);
                Vector2 towardC = (centerOrigin - parallelOrigin).normalized;
                TraceAndDrawRayStatic(parallelOrigin, towardC, isConstruction: true);
            }

            Vector2 poleTarget = Vector2.zero;
            Vector2 towardP = (poleTarget - parallelOrigin).normalized;
            TraceAndDrawRayStatic(parallelOrigin, towardP, isConstruction: true);
        }

        /// <summary>
        /// Same geometry as AddAnimRay, but drawn immediately with the renderer's default arrow
        /// setting on solid segments. The showVirtualExtensions flag is read live here.
        /// </summary>
        private void TraceAndDrawRayStatic(Vector2 originLocal, Vector2 dirLocal, bool isConstruction)
        {
            if (model.RaycastLocal2D(originLocal, dirLocal, out var hit))
            {
                Vector3 p0 = model.Local2DToWorld(originLocal);
                Vector3 p1 = model.Local2DToWorld(hit.point);
                renderer.DrawRay(p0, p1, isVirtual: false, isConstruction: isConstruction);

                Vector2 reflectedDir = model.Reflect(dirLocal, hit.normal);
                Vector3 p2 = model.Local2DToWorld(hit.point + reflectedDir * rayDrawLength);
                renderer.DrawRay(p1, p2, isVirtual: false, isConstruction: isConstruction);

                if (showVirtualExtensions)
                {
                    Vector3 p2v = model.Local2DToWorld(hit.point - reflectedDir * virtualLength);
                    renderer.DrawRay(p1, p2v, isVirtual: true, isConstruction: isConstruction, drawArrow: false);
                }
            }
            else
            {
                Vector3 p0 = model.Local2DToWorld(originLocal);
                Vector3 p1 = model.Local2DToWorld(originLocal + dirLocal * rayDrawLength);
                // A miss draws only the incoming segment, with no reflection or virtual part.
                renderer.DrawRay(p0, p1, isVirtual: false, isConstruction: isConstruction);
            }
        }
    }
}
