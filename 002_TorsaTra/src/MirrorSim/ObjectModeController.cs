/*
 * Draws a mirror's object arrow and its computed image each frame, plus labels, distance
 * measurements and up to four construction rays from the object tip. Update runs all drawing
 * between renderer.BeginFrame and renderer.EndFrame, and only while object mode is on and both
 * references are set. The image distance v comes from the model. The magnification m = -v/u then
 * gives the image height and orientation, and the image is placed at x = -v. Optional sprites
 * stand in for the arrows: they are auto-created under the model, given an explicit world rotation
 * and scaled to the signed height. Construction rays are traced fresh each frame, or, after
 * PlayAnimation, cached once as world-space paths whose heads advance together through the shared
 * _travel distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MirrorSim
{
    /// <summary>
    /// Adds object/image drawing + animated construction rays to the current MirrorSimulator setup.
    ///
    /// Supports optional SPRITES for the object and image.
    ///
    /// - If useSprites is enabled and SpriteRenderers are assigned, sprites are drawn instead of (or in addition to) lines.
    /// - If SpriteRenderers are missing, they can be auto-created as children of MirrorModel.
    ///
    /// Conventions (local mirror model)
    /// - Optical axis: +X
    /// - Mirror height plane: +Y
    /// - Object at x = -u
    /// - Image at x = -v (a virtual image lies behind the mirror)
    ///
    /// The object arrow is computed in model-local coordinates and then converted to world space.
    /// The model can be rotated about Z. If a sprite inherited the model's transform.rotation,
    /// the local object direction would be rotated a second time.
    ///
    /// This script avoids double-rotation by setting each sprite's world rotation
    /// explicitly via spriteFacingMode.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ObjectModeController : MonoBehaviour
    {
        /// <summary>
        /// Reset and Awake fill these from the same GameObject when unassigned; while either is
        /// null, Update only hides the sprites and draws nothing.
        /// </summary>
        [Header("References")]
        public MirrorModel model;
        public MirrorRenderer renderer;

        /// <summary>
        /// When false, Update disables both sprite renderers every frame and skips all drawing.
        /// </summary>
        [Header("Mode")]
        public bool enabledObjectMode = false;
        public Sprite objectSprite;
        /// <summary>
        /// EnsureSpriteRenderers applies this sprite when it is non-null; otherwise, with
        /// imageUsesObjectSprite on, the object sprite is used.
        /// </summary>
        [Tooltip("If null, the objectSprite is reused for the image.")]
        public Sprite imageSprite;
        /// <summary>
        /// When these are null and autoCreateSpriteRenderers is on, EnsureSpriteRenderers creates
        /// them as children of the model.
        /// </summary>
        public SpriteRenderer objectSpriteRenderer;
        public SpriteRenderer imageSpriteRenderer;
        /// <summary>
        /// Multiplies ForwardWorld, the cross product of the model's axis and up, so the offset
        /// runs perpendicular to the drawing plane.
        /// </summary>
        [Tooltip("Offset along the simulation forward axis (useful for layering in 3D).")]
        public float spriteZOffset = 0f;
        [Tooltip("Optional camera for sprite facing/depth offset. If null, Camera.main is used.")]
        public Camera spriteCamera;

        /// <summary>
        /// Passes forceApplySprites so the renderers are created and updated even when useSprites
        /// is off. With imageUsesObjectSprite on, this also overwrites any image sprite chosen
        /// earlier.
        /// </summary>
        public void SetSelectedObjectSprite(Sprite s)
        {
            objectSprite = s;
            if (imageUsesObjectSprite)
            {
                // Keep image in sync with the object sprite when requested.
                imageSprite = s;
            }
            EnsureSpriteRenderers(true);
        }

        /// <summary>
        /// Forces sprite application just like the object setter, so the new sprite reaches the
        /// renderer immediately rather than on the next Update.
        /// </summary>
        public void SetSelectedImageSprite(Sprite s)
        {
            imageSprite = s;
            EnsureSpriteRenderers(true);
        }

        /// <summary>
        /// objectDistanceU is the divisor in m = -v/u, and the inspector floor of 0.05 keeps it
        /// away from zero; script assignments are not clamped.
        /// </summary>
        [Header("Object")]
        [Min(0.05f)] public float objectDistanceU = 2.0f;
        [Min(0.05f)] public float objectHeightH = 0.75f;

        [Header("Drawing")]
        public bool showConstructionRays = true;
        /// <summary>
        /// Length, in model-local units, of each outgoing ray beyond its hit point; the dashed
        /// backward extension uses 0.65 of it.
        /// </summary>
        [Min(0.1f)] public float rayDrawLength = 10f;

        [Header("Measurements / Labels")]
        public bool showMeasurements = true;

        /// <summary>
        /// objectColor tints the object label and the object sprite.
        /// </summary>
        [Header("Appearance")]
        public Color objectColor = new Color(0.2f, 1f, 0.35f, 1f);
        /// <summary>
        /// EnsureSpriteRenderers first tints the image sprite with the real colour, and
        /// UpdateImageSprite re-tints it every frame depending on whether the image is real or
        /// virtual.
        /// </summary>
        public Color imageRealColor = new Color(1f, 0.35f, 0.7f, 1f);
        public Color imageVirtualColor = new Color(0.3f, 0.6f, 1f, 1f);

        [Header("Object / Image Sprites (Optional)")]
        [Tooltip("If true and SpriteRenderers are assigned (or auto-created), sprites are shown for object and image.")]
        public bool useSprites = true;
        [Tooltip("If true, the line-arrow for object/image is hidden when sprites are used.")]
        public bool hideArrowWhenUsingSprites = true;
        [Tooltip("If true, sprite renderers will be auto-created as children of the MirrorModel transform.")]
        public bool autoCreateSpriteRenderers = true;

        [Header("Sprite Display (Optional)")]
        [Tooltip("How sprites should face. FaceCamera is safest if your scene is 3D.")]
        public SpriteFacingMode spriteFacingMode = SpriteFacingMode.FaceCamera;
        /// <summary>
        /// Applied after spriteZOffset, along the camera's backward direction; 0 disables the
        /// nudge.
        /// </summary>
        [Tooltip("If > 0, sprites are nudged toward the camera so they render on top of lines.")]
        [Min(0f)] public float cameraDepthOffset = 0.02f;
        /// <summary>
        /// Consulted both in SetSelectedObjectSprite and when EnsureSpriteRenderers chooses the
        /// image sprite.
        /// </summary>
        [Tooltip("If true, the image sprite uses the same sprite as the object, unless imageSprite is explicitly set.")]
        public bool imageUsesObjectSprite = true;
        /// <summary>
        /// The object's order (50) is one higher than the image's (49), so the object sprite draws
        /// on top where the two overlap.
        /// </summary>
        [Tooltip("Sorting order for the object sprite renderer.")]
        public int objectSpriteSortingOrder = 50;
        [Tooltip("Sorting order for the image sprite renderer.")]
        public int imageSpriteSortingOrder = 49;

        /// <summary>
        /// MatchModel copies the model's rotation, FaceCamera looks along the camera forward with
        /// the model's up, and None uses the identity world rotation.
        /// </summary>
        public enum SpriteFacingMode
        {
            MatchModel = 0,
            FaceCamera = 1,
            None = 2,
        }

        /// <summary>
        /// When off, Update always draws the static rays, because PlayAnimation never sets
        /// _isPlaying.
        /// </summary>
        [Header("Construction Ray Animation")]
        [Tooltip("If false, PlayAnimation() will have no effect and rays render instantly.")]
        public bool enableRayAnimation = true;
        [Tooltip("Ray head speed in world units per second along each construction ray path.")]
        [Min(0.1f)] public float raySpeed = 8f;
        /// <summary>
        /// When on, StepAnimation restarts the heads at zero; when off, it clears _isPlaying and
        /// Update falls back to the full static rays.
        /// </summary>
        public bool loopAnimation = false;
        /// <summary>
        /// When on, the dashed virtual extension stays hidden until a head is more than 0.02 units
        /// past its hit point; when off, it appears as soon as the head reaches the mirror.
        /// </summary>
        public bool revealVirtualAfterHit = true;

        /// <summary>
        /// Filled only by BuildAnimationRays, so it holds world points captured at PlayAnimation;
        /// moving the model or changing u mid-animation has no effect until the next PlayAnimation.
        /// </summary>
        private readonly List<AnimRay> _animRays = new List<AnimRay>();
        /// <summary>
        /// Distance every ray head has travelled along its path; all rays share it and so advance
        /// in step.
        /// </summary>
        private float _travel;
        /// <summary>
        /// Longest totalLen among the cached rays, floored at 0.01, at which one pass of the
        /// animation ends.
        /// </summary>
        private float _maxTotal;
        private bool _isPlaying;

        public bool IsPlayingAnimation => _isPlaying;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, which auto-wires
        /// the references from the same GameObject.
        /// </summary>
        private void Reset()
        {
            model = GetComponent<MirrorModel>();
            renderer = GetComponent<MirrorRenderer>();
        }

        /// <summary>
        /// Creates the sprite renderers only when useSprites is on, since the call is not forced.
        /// </summary>
        private void Awake()
        {
            if (model == null) model = GetComponent<MirrorModel>();
            if (renderer == null) renderer = GetComponent<MirrorRenderer>();
            EnsureSpriteRenderers(false);
        }

        private void Update()
        {
            // If mode is off, ensure sprites are hidden.
            if (!enabledObjectMode || model == null || renderer == null)
            {
                SetSpritesEnabled(false);
                return;
            }

            // Ensure sprite components exist.
            EnsureSpriteRenderers(false);

            // All drawing for the frame goes between BeginFrame and EndFrame.
            renderer.BeginFrame();
            DrawObjectAndImage();

            if (showConstructionRays)
            {
                // Once a non-looping animation finishes, _isPlaying is false, so this branch
                // switches to the static rays and the full construction stays visible.
                if (enableRayAnimation && _isPlaying)
                {
                    StepAnimation(Time.deltaTime);
                    DrawAnimatedConstructionRays();
                }
                else
                {
                    DrawConstructionRaysStatic();
                }
            }
            renderer.EndFrame();
        }

        /// <summary>
        /// Leaves _isPlaying false when animation, rays or references are unavailable. Otherwise it
        /// rebuilds the paths from the current object and mirror, then starts every head from zero.
        /// </summary>
        public void PlayAnimation()
        {
            if (!enableRayAnimation || model == null || renderer == null || !showConstructionRays)
            {
                _isPlaying = false;
                return;
            }

            BuildAnimationRays();
            _travel = 0f;
            _isPlaying = true;
        }

        /// <summary>
        /// Resets the heads; while showConstructionRays is on, the next Update draws the full
        /// static rays.
        /// </summary>
        public void StopAnimation(bool showFullRays = true)
        {
            _isPlaying = false;
            _travel = 0f;
        }

        /// <summary>
        /// The object foot sits on the optical axis at x = -u, and its tip sits directly above it
        /// at height h.
        /// </summary>
        private Vector2 ObjectBaseLocal => new Vector2(-objectDistanceU, 0f);
        private Vector2 ObjectTipLocal => new Vector2(-objectDistanceU, objectHeightH);

        /// <summary>
        /// Returns false only when the model cannot give an image distance, and callers then skip
        /// everything that depends on the image. Example: u = 2, h = 0.75, model gives v = 6, which
        /// yields m = -3, hImg = -2.25 and isReal true, an inverted real image.
        /// </summary>
        private bool TryComputeImage(out float v, out float m, out float hImg, out bool isReal)
        {
            v = float.NaN;
            m = float.NaN;
            hImg = float.NaN;
            isReal = false;

            if (!model.TryComputeImageDistance(objectDistanceU, out v))
                return false;

            // An infinite v means the object is at the focus. m and hImg are zeroed and isReal is
            // set to true, but DrawObjectAndImage checks for infinity before using any of them.
            if (float.IsInfinity(v))
            {
                m = 0f;
                hImg = 0f;
                isReal = true;
                return true;
            }

            // A positive v gives a negative m, an inverted image in front of the mirror. Example:
            // u = 2 with v = -1 gives m = 0.5 and hImg = 0.375, an upright, diminished virtual
            // image.
            m = -v / objectDistanceU;
            hImg = m * objectHeightH;
            isReal = v > 0f;
            return true;
        }

        /// <summary>
        /// Sprites are updated before the enabled checks that decide whether arrow lines are drawn.
        /// An early return after the object leaves the image, its labels and both measurements
        /// undrawn.
        /// </summary>
        private void DrawObjectAndImage()
        {
            // Object: sprite or line
            if (useSprites && objectSpriteRenderer != null && objectSpriteRenderer.sprite != null)
            {
                UpdateObjectSprite();
            }
            else
            {
                // Hides both sprites, but UpdateImageSprite later in this call can re-enable the
                // image sprite, so an image sprite can show without an object sprite.
                SetSpritesEnabled(false);
            }

            Vector3 objBase = model.Local2DToWorld(ObjectBaseLocal);
            Vector3 objTip  = model.Local2DToWorld(ObjectTipLocal);

            // The arrow is suppressed only when the sprite renderer is actually enabled, so a
            // missing sprite falls back to the line arrow.
            bool drawObjLine = !(useSprites && hideArrowWhenUsingSprites && objectSpriteRenderer != null && objectSpriteRenderer.enabled);
            if (drawObjLine)
            {
                renderer.DrawRay(objBase, objTip, isVirtual: false, isConstruction: false, drawArrow: true);
            }

            if (renderer.showLabels)
            {
                renderer.DrawLabel($"Object  h={objectHeightH:0.###} m", objTip + model.upWorld * 0.20f, objectColor);
            }

            // The model could not give a distance, so the image sprite is hidden and the image,
            // its labels and the measurements are skipped.
            if (!TryComputeImage(out float v, out float m, out float hImg, out bool isReal))
            {
                SetImageSpriteEnabled(false);
                return;
            }

            // At infinity there is no drawable image; only a note above the pole is shown.
            if (float.IsInfinity(v))
            {
                SetImageSpriteEnabled(false);

                if (renderer.showLabels)
                    renderer.DrawLabel("Image at ∞ (object at focus)", model.PoleWorld + model.upWorld * 1.6f, Color.white);
                return;
            }

            // A real image (v > 0) lands at negative x on the object's side; a virtual image (v <
            // 0) lands at positive x behind the mirror.
            float xImg = -v;
            Vector2 imgBaseLocal = new Vector2(xImg, 0f);
            Vector2 imgTipLocal  = new Vector2(xImg, hImg);

            Vector3 imgBase = model.Local2DToWorld(imgBaseLocal);
            Vector3 imgTip  = model.Local2DToWorld(imgTipLocal);
            Color imgColor = isReal ? imageRealColor : imageVirtualColor;

            // Must run before drawImgLine, because that check reads the image sprite renderer's
            // enabled state set here.
            UpdateImageSprite(v, hImg, isReal);

            bool drawImgLine = !(useSprites && hideArrowWhenUsingSprites && imageSpriteRenderer != null && imageSpriteRenderer.enabled);
            if (drawImgLine)
            {
                // Draw the vector from base to tip; dashed flag indicates "virtual".
                if (isReal) renderer.DrawRay(imgBase, imgTip, isVirtual: false, isConstruction: false, drawArrow: false);
                else renderer.DrawRay(imgBase, imgTip, isVirtual: true, isConstruction: false, drawArrow: false);
            }

            if (renderer.showLabels)
            {
                string kind = isReal ? "Real image" : "Virtual image";
                string orient = hImg < 0f ? "Inverted" : "Upright";
                // |m| between 0.99 and 1.01 counts as the same size, so small rounding near 1 is
                // not reported as enlarged or diminished.
                string mag = Mathf.Abs(m) > 1.01f ? "Enlarged" : (Mathf.Abs(m) < 0.99f ? "Diminished" : "Same");
                renderer.DrawLabel($"{kind}\nv={v:0.###} m  m={m:0.###}x\n{orient}, {mag}", imgTip + model.upWorld * 0.25f, imgColor);
            }

            // Both distances are measured from the pole. The u label is placed above the axis and
            // the v label below, so the two do not collide when the image lies on the object's
            // side.
            if (showMeasurements)
            {
                Vector3 pole = model.PoleWorld;
                Vector3 objFoot = model.Local2DToWorld(new Vector2(-objectDistanceU, 0f));
                renderer.DrawMeasure(pole, objFoot);
                if (renderer.showLabels)
                    renderer.DrawLabel($"u={objectDistanceU:0.###} m", (pole + objFoot) * 0.5f + model.upWorld * 0.2f);

                Vector3 imgFoot = model.Local2DToWorld(new Vector2(xImg, 0f));
                renderer.DrawMeasure(pole, imgFoot);
                if (renderer.showLabels)
                    renderer.DrawLabel($"v={v:0.###} m", (pole + imgFoot) * 0.5f - model.upWorld * 0.2f);
            }
        }

        // --- Sprite helpers ---
        private void EnsureSpriteRenderers(bool forceApplySprites = false)
        {
            // Without forceApplySprites this does nothing while useSprites is off. Update calls it
            // every frame, so sorting order, draw mode, sprite and tint are re-applied each time
            // and inspector edits take effect.
            if (!useSprites && !forceApplySprites)
            {
                return;
            }

            // Keep sprites as children of the MirrorModel so they are locked to the simulation frame,
            // but DO NOT implicitly rotate utilizing the parent's rotation for placement.
            // The facing rotation is handled through spriteFacingMode to prevent extra rotation.
            Transform parent = (model != null) ? model.transform : transform;

            // worldPositionStays false keeps the new child at its parent-relative origin; its
            // world position and rotation are overwritten later by the sprite update methods.
            if (objectSpriteRenderer == null && autoCreateSpriteRenderers)
            {
                var go = new GameObject("ObjectSprite");
                go.transform.SetParent(parent, worldPositionStays: false);
                objectSpriteRenderer = go.AddComponent<SpriteRenderer>();
            }

            if (imageSpriteRenderer == null && autoCreateSpriteRenderers)
            {
                var go = new GameObject("ImageSprite");
                go.transform.SetParent(parent, worldPositionStays: false);
                imageSpriteRenderer = go.AddComponent<SpriteRenderer>();
            }

            // A sprite is assigned only when one is set, so clearing objectSprite leaves the
            // previously shown sprite on the renderer.
            if (objectSpriteRenderer != null)
            {
                objectSpriteRenderer.sortingOrder = objectSpriteSortingOrder;
                objectSpriteRenderer.drawMode = SpriteDrawMode.Simple;
                if (objectSprite != null) objectSpriteRenderer.sprite = objectSprite;
                objectSpriteRenderer.color = objectColor;
            }

            if (imageSpriteRenderer != null)
            {
                imageSpriteRenderer.sortingOrder = imageSpriteSortingOrder;
                imageSpriteRenderer.drawMode = SpriteDrawMode.Simple;
                // Precedence: explicit image sprite, then object sprite when imageUsesObjectSprite
                // is on; otherwise the renderer keeps whatever sprite it already has.
                if (imageSprite != null) imageSpriteRenderer.sprite = imageSprite;
                else if (imageUsesObjectSprite && objectSprite != null) imageSpriteRenderer.sprite = objectSprite;
                imageSpriteRenderer.color = imageRealColor;
            }
        }

        /// <summary>
        /// Null renderers are skipped, so this is callable before the renderers exist.
        /// </summary>
        private void SetSpritesEnabled(bool on)
        {
            if (objectSpriteRenderer != null) objectSpriteRenderer.enabled = on;
            if (imageSpriteRenderer != null) imageSpriteRenderer.enabled = on;
        }

        private void SetImageSpriteEnabled(bool on)
        {
            if (imageSpriteRenderer != null) imageSpriteRenderer.enabled = on;
        }

        /// <summary>
        /// The direction perpendicular to both the optical axis and up. When the two are nearly
        /// parallel (squared length below 1e-8), the model transform's forward is used instead.
        /// </summary>
        private Vector3 ForwardWorld
        {
            get
            {
                if (model == null) return Vector3.forward;

                // Forward is perpendicular to both up and the model axis.
                Vector3 f = Vector3.Cross(model.axisWorld, model.upWorld);
                if (f.sqrMagnitude < 1e-8f)
                {
                    // Fallback: use the model's forward direction.
                    return model.transform.forward;
                }
                return f.normalized;
            }
        }

        /// <summary>
        /// An explicit spriteCamera wins; otherwise Camera.main is used, which can be null.
        /// </summary>
        private Camera GetSpriteCamera()
        {
            if (spriteCamera != null) return spriteCamera;
            return Camera.main;
        }

        /// <summary>
        /// The result is assigned as the sprite's world rotation, so the parent model's rotation is
        /// replaced rather than added on top.
        /// </summary>
        private Quaternion GetSpriteRotation()
        {
            switch (spriteFacingMode)
            {
                case SpriteFacingMode.None:
                    return Quaternion.identity;

                case SpriteFacingMode.MatchModel:
                    return (model != null) ? model.transform.rotation : Quaternion.identity;

                case SpriteFacingMode.FaceCamera:
                default:
                {
                    Camera cam = GetSpriteCamera();
                    // Without a camera, FaceCamera falls back to the MatchModel behaviour.
                    if (cam == null) return (model != null) ? model.transform.rotation : Quaternion.identity;

                    // LookRotation expects "forward" and an "up" vector.
                    // Using the camera's viewing direction makes sprites face the camera.
                    // Use the model's 3D up so the sprite stays consistent with the (roll-free) mirror rig.
                    Vector3 upRef = (model != null) ? model.upWorld : Vector3.up;
                    // Aligning with the camera forward shows the sprite's front face to the camera.
                    Vector3 fwd = cam.transform.forward;
                    // LookRotation cannot use an up vector parallel to the forward direction, so
                    // below a squared cross length of 1e-6 the camera's own up is used.
                    if (Vector3.Cross(fwd, upRef).sqrMagnitude < 1e-6f)
                    {
                        // Degenerate fallback: if parallel, pick the camera's screen "up".
                        upRef = cam.transform.up;
                    }
                    return Quaternion.LookRotation(fwd, upRef);
                }
            }
        }

        /// <summary>
        /// Moves the point cameraDepthOffset units toward the camera along its view axis; with the
        /// default 0.02, a sprite sits 0.02 units nearer than the lines.
        /// </summary>
        private Vector3 ApplyCameraDepthOffset(Vector3 worldPos)
        {
            Camera cam = GetSpriteCamera();
            if (cam == null || cameraDepthOffset <= 0f) return worldPos;
            Vector3 toCam = (-cam.transform.forward);
            return worldPos + toCam * cameraDepthOffset;
        }

        /// <summary>
        /// Order matters here: the rotation is set before PlaceSpriteOnBase, because that method
        /// positions the sprite using its transform.up.
        /// </summary>
        private void UpdateObjectSprite()
        {
            if (model == null || objectSpriteRenderer == null || objectSpriteRenderer.sprite == null) return;

            Vector3 basePos = model.Local2DToWorld(ObjectBaseLocal);
            basePos = basePos + (ForwardWorld * spriteZOffset);

            // Apply depth offset toward camera (after Z offset).
            basePos = ApplyCameraDepthOffset(basePos);

            objectSpriteRenderer.transform.rotation = GetSpriteRotation();
            PlaceSpriteOnBase(objectSpriteRenderer, basePos, objectHeightH, objectColor);
            objectSpriteRenderer.enabled = true;
        }

        /// <summary>
        /// Mirrors UpdateObjectSprite but uses the signed image height, so an inverted image gets a
        /// flipped sprite hanging below the axis.
        /// </summary>
        private void UpdateImageSprite(float v, float hImg, bool isReal)
        {
            if (model == null || imageSpriteRenderer == null || imageSpriteRenderer.sprite == null)
            {
                SetImageSpriteEnabled(false);
                return;
            }

            float xImg = -v;
            Vector3 basePos = model.Local2DToWorld(new Vector2(xImg, 0f));
            basePos = basePos + (ForwardWorld * spriteZOffset);

            // Apply depth offset toward camera (after Z offset).
            basePos = ApplyCameraDepthOffset(basePos);

            imageSpriteRenderer.transform.rotation = GetSpriteRotation();

            // Virtual image sprites have their alpha capped at 0.75; real ones keep their full
            // colour.
            Color c = isReal ? imageRealColor : imageVirtualColor;
            // Keep virtual more transparent so it reads as "behind the mirror".
            if (!isReal) c.a = Mathf.Min(c.a, 0.75f);

            PlaceSpriteOnBase(imageSpriteRenderer, basePos, hImg, c);
            imageSpriteRenderer.enabled = true;
        }

        /// <summary>
        /// Scales and positions a sprite so that its base sits at baseWorld,
        /// and its vertical extent equals signedHeightWorld along the sprite's local up.
        /// Supports flips via negative scaling.
        /// </summary>
        private static void PlaceSpriteOnBase(SpriteRenderer sr, Vector3 baseWorld, float signedHeightWorld, Color tint)
        {
            // Example with sprite bounds y from -0.5 to 0.5: for height 0.75, mag = 0.75,
            // minScaled = -0.375 and the pivot moves 0.375 up from base, so the bottom touches it.
            // For -2.25, scale y = -2.25, adjust = 1.125 and the pivot moves 1.125 down, so the
            // sprite hangs down to base minus 2.25.
            if (sr == null || sr.sprite == null) return;

            // Sprite bounds in units (local)
            Bounds b = sr.sprite.bounds;
            float heightUnits = b.size.y;
            // A zero-height sprite would divide by zero, so one unit is assumed instead.
            if (heightUnits < 1e-5f) heightUnits = 1f;

            // Determine scale (magnitude) and sign for flip.
            float mag = Mathf.Max(0.001f, Mathf.Abs(signedHeightWorld)) / heightUnits;
            // A height of exactly 0 counts as upright; the scale floor of 0.001 above keeps the
            // transform scale from being zero.
            float signY = (signedHeightWorld >= 0f) ? 1f : -1f;

            // Apply scale
            sr.transform.localScale = new Vector3(mag, signY * mag, 1f);

            // Now compute offset so that the sprite's base sits at baseWorld.
            // After scale, sprite-local space will map as:
            //   local.y' = Y_local * (signY*mag)
            float minScaled = b.min.y * (signY * mag);
            // Negative y scale does not change transform.up, so the offset below is taken along
            // the unflipped up direction.
            float maxScaled = b.max.y * (signY * mag);

            float adjust;
            if (signedHeightWorld >= 0f)
            {
                // Align the lowest scaled y with base
                adjust = Mathf.Min(minScaled, maxScaled);
            }
            else
            {
                // If flipped, align the most positive scaled y with base
                adjust = Mathf.Max(minScaled, maxScaled);
            }

            // Move the renderer so that the adjusted point lies at baseWorld.
            sr.transform.position = baseWorld - sr.transform.up * adjust;

            sr.color = tint;
        }

        // --- Construction ray animation (internal, single-path generator) ---

        private struct AnimRay
        {
            /// <summary>
            /// p0 is the object tip, p1 the mirror hit, p2 the end of the outgoing segment and vEnd
            /// the end of the dashed backward extension. Every entry is added only on a hit with
            /// hasHit set, and the lengths are precomputed for stepping and drawing.
            /// </summary>
            public Vector3 p0;
            public Vector3 p1;
            public Vector3 p2;
            public bool hasHit;
            public string label;
            public Vector3 labelPos;
            public Vector3 vEnd;
            public bool showVirtual;
            public float len01;
            public float len12;
            public float totalLen;
        }

        /// <summary>
        /// The ideal ray rules of the construction diagram; the default switch branches fall back
        /// to true reflection about the hit normal.
        /// </summary>
        private enum OutgoingMode
        {
            ThroughFocusOrFromFocus = 0,
            ParallelToAxis = 1,
            BackOnItself = 2
        }

        /// <summary>
        /// Speed is floored at 0.01 and negative dt is ignored. Example: raySpeed 8 at dt 0.016
        /// adds 0.128 per frame, so a 12-unit longest path takes 1.5 s.
        /// </summary>
        private void StepAnimation(float dt)
        {
            _travel += Mathf.Max(0.01f, raySpeed) * Mathf.Max(0f, dt);
            // Ends the pass only when the longest path is complete, so shorter rays finish early
            // and stay fully drawn.
            if (_travel >= _maxTotal)
            {
                if (loopAnimation)
                {
                    _travel = 0f;
                }
                else
                {
                    _isPlaying = false;
                }
            }
        }

        /// <summary>
        /// Builds the same four rays as DrawConstructionRaysStatic, in the same order, so animated
        /// and static drawings match.
        /// </summary>
        private void BuildAnimationRays()
        {
            _animRays.Clear();
            _maxTotal = 0f;

            // The first ray runs parallel to the axis toward the mirror (+X) from the tip.
            Vector2 tip = ObjectTipLocal;

            // Parallel -> through/from focus
            AddIncomingThenOutgoingAnim(tip, new Vector2(1f, 0f), OutgoingMode.ThroughFocusOrFromFocus, "Parallel");

            // Through focus -> parallel to axis (ideal mirror only)
            if (!model.IsPlane)
            {
                // The focus and centre rays are skipped for a plane mirror and use the model's
                // focus and centre x on the axis otherwise; the last ray aims at the pole at the
                // local origin.
                Vector2 F = new Vector2(model.FocusXLocal, 0f);
                Vector2 incoming = (F - tip).normalized;
                AddIncomingThenOutgoingAnim(tip, incoming, OutgoingMode.ParallelToAxis, "Toward F");
            }

            // Through center -> back on itself (ideal mirror only)
            if (!model.IsPlane)
            {
                Vector2 C = new Vector2(model.CenterXLocal, 0f);
                Vector2 incoming = (C - tip).normalized;
                AddIncomingThenOutgoingAnim(tip, incoming, OutgoingMode.BackOnItself, "Toward C");
            }

            // Physical reflection to pole
            AddPhysicalReflectionAnim(tip, (Vector2.zero - tip).normalized, "To P");

            for (int i = 0; i < _animRays.Count; i++)
                _maxTotal = Mathf.Max(_maxTotal, _animRays[i].totalLen);

            // With no ray hitting, _maxTotal would stay 0; the floor lets StepAnimation still end
            // or loop the pass.
            _maxTotal = Mathf.Max(_maxTotal, 0.01f);
        }

        private void DrawAnimatedConstructionRays()
        {
            // The 0.02 floor shows a short stub on the first frame instead of a zero-length
            // segment.
            float travelDist = Mathf.Max(0.02f, _travel);

            for (int i = 0; i < _animRays.Count; i++)
            {
                AnimRay r = _animRays[i];
                if (!r.hasHit) continue;

                // Phase one grows the head along the incoming segment. Phase two draws it whole
                // and grows the outgoing part. Example: len01 3, len12 10 and travel 5 draw 2
                // units of the outgoing ray.
                if (travelDist <= r.len01)
                {
                    Vector3 dir = (r.p1 - r.p0).normalized;
                    Vector3 head = r.p0 + dir * travelDist;
                    renderer.DrawRay(r.p0, head, false, true, true);
                }
                else
                {
                    renderer.DrawRay(r.p0, r.p1, false, true, false);

                    // The outgoing head is clamped to len12, so rays that finish early stay at
                    // full length while longer ones continue.
                    float remaining = travelDist - r.len01;
                    float outSpan = Mathf.Min(remaining, r.len12);
                    Vector3 outDir = (r.p2 - r.p1).normalized;
                    Vector3 outHead = r.p1 + outDir * outSpan;
                    renderer.DrawRay(r.p1, outHead, false, true, true);

                    if (r.showVirtual && (!revealVirtualAfterHit || remaining > 0.02f))
                    {
                        renderer.DrawRay(r.p1, r.vEnd, true, true, false);
                    }
                }

                if (renderer.showLabels && !string.IsNullOrWhiteSpace(r.label))
                {
                    renderer.DrawLabel(r.label, r.labelPos, renderer.rayConstructionColor);
                }
            }
        }

        /// <summary>
        /// Recomputes every ray from the current model each frame, so it follows live changes,
        /// unlike the cached animation paths.
        /// </summary>
        private void DrawConstructionRaysStatic()
        {
            Vector2 tip = ObjectTipLocal;

            TraceIncomingThenIdealOutgoing(tip, new Vector2(1f, 0f), OutgoingMode.ThroughFocusOrFromFocus, "Parallel");

            if (!model.IsPlane)
            {
                Vector2 F = new Vector2(model.FocusXLocal, 0f);
                TraceIncomingThenIdealOutgoing(tip, (F - tip).normalized, OutgoingMode.ParallelToAxis, "Toward F");
            }

            if (!model.IsPlane)
            {
                Vector2 C = new Vector2(model.CenterXLocal, 0f);
                TraceIncomingThenIdealOutgoing(tip, (C - tip).normalized, OutgoingMode.BackOnItself, "Toward C");
            }

            TracePhysicalReflection(tip, (Vector2.zero - tip).normalized, "To P");
        }

        /// <summary>
        /// A miss adds nothing. Its world points and lengths feed StepAnimation through totalLen
        /// and DrawAnimatedConstructionRays through len01 and len12.
        /// </summary>
        private void AddIncomingThenOutgoingAnim(Vector2 origin, Vector2 incomingDir, OutgoingMode outgoingMode, string label)
        {
            if (!model.RaycastLocal2D(origin, incomingDir, out var inHit))
                return;

            Vector3 p0 = model.Local2DToWorld(origin);
            Vector3 p1 = model.Local2DToWorld(inHit.point);

            Vector2 outDir;
            switch (outgoingMode)
            {
                case OutgoingMode.ThroughFocusOrFromFocus:
                    // For a curved mirror, the direction from the hit to the focus is used. When
                    // FocusXLocal > 0 (focus behind the mirror) it is negated, so the ray appears
                    // to come from F. Example: hit (0, 0.75) with F at x = 1 gives (1, -0.75),
                    // which is flipped to (-1, 0.75) and normalised.
                    outDir = model.IsPlane
                        ? model.Reflect(incomingDir, inHit.normal)
                        : ((new Vector2(model.FocusXLocal, 0f)) - inHit.point).normalized * (model.FocusXLocal > 0f ? -1f : 1f);
                    break;
                case OutgoingMode.ParallelToAxis:
                    // -X heads back toward the object side, parallel to the axis.
                    outDir = new Vector2(-1f, 0f);
                    break;
                case OutgoingMode.BackOnItself:
                    outDir = -incomingDir;
                    break;
                default:
                    outDir = model.Reflect(incomingDir, inHit.normal);
                    break;
            }

            Vector3 p2 = model.Local2DToWorld(inHit.point + outDir * rayDrawLength);
            float len01 = Vector3.Distance(p0, p1);
            float len12 = Vector3.Distance(p1, p2);

            // vEnd extends 0.65 of the draw length backwards through the hit point. That dashed
            // extension is where virtual rays meet behind the mirror.
            _animRays.Add(new AnimRay
            {
                p0 = p0,
                p1 = p1,
                p2 = p2,
                hasHit = true,
                label = label,
                labelPos = p1 + model.upWorld * 0.15f,
                showVirtual = true,
                vEnd = model.Local2DToWorld(inHit.point - outDir * (rayDrawLength * 0.65f)),
                len01 = len01,
                len12 = len12,
                totalLen = len01 + len12
            });
        }

        /// <summary>
        /// Uses true reflection about the surface normal at the hit, not an ideal rule, for the ray
        /// aimed at the pole.
        /// </summary>
        private void AddPhysicalReflectionAnim(Vector2 origin, Vector2 incomingDir, string label)
        {
            if (!model.RaycastLocal2D(origin, incomingDir, out var inHit))
                return;

            Vector3 p0 = model.Local2DToWorld(origin);
            Vector3 p1 = model.Local2DToWorld(inHit.point);
            Vector2 outDir = model.Reflect(incomingDir, inHit.normal);
            Vector3 p2 = model.Local2DToWorld(inHit.point + outDir * rayDrawLength);

            float len01 = Vector3.Distance(p0, p1);
            float len12 = Vector3.Distance(p1, p2);

            _animRays.Add(new AnimRay
            {
                p0 = p0,
                p1 = p1,
                p2 = p2,
                hasHit = true,
                label = label,
                labelPos = p1 + model.upWorld * 0.15f,
                showVirtual = true,
                vEnd = model.Local2DToWorld(inHit.point - outDir * (rayDrawLength * 0.65f)),
                len01 = len01,
                len12 = len12,
                totalLen = len01 + len12
            });
        }

        /// <summary>
        /// Holds the same geometry as AddIncomingThenOutgoingAnim but draws immediately, so the two
        /// switches must stay identical for the animated and static views to agree.
        /// </summary>
        private void TraceIncomingThenIdealOutgoing(Vector2 origin, Vector2 incomingDir, OutgoingMode outgoingMode, string label)
        {
            if (!model.RaycastLocal2D(origin, incomingDir, out var inHit))
                return;

            Vector3 p0 = model.Local2DToWorld(origin);
            Vector3 p1 = model.Local2DToWorld(inHit.point);
            // Real segments here pass isConstruction false, whereas the animated version passes
            // true for them.
            renderer.DrawRay(p0, p1, isVirtual: false, isConstruction: false, drawArrow: true);

            Vector2 outDir;
            switch (outgoingMode)
            {
                case OutgoingMode.ThroughFocusOrFromFocus:
                    outDir = model.IsPlane
                        ? model.Reflect(incomingDir, inHit.normal)
                        : ((new Vector2(model.FocusXLocal, 0f) - inHit.point).normalized * (model.FocusXLocal > 0f ? -1f : 1f));
                    break;
                case OutgoingMode.ParallelToAxis:
                    outDir = new Vector2(-1f, 0f);
                    break;
                case OutgoingMode.BackOnItself:
                    outDir = -incomingDir;
                    break;
                default:
                    outDir = model.Reflect(incomingDir, inHit.normal);
                    break;
            }

            Vector3 p2 = model.Local2DToWorld(inHit.point + outDir * rayDrawLength);
            renderer.DrawRay(p1, p2, isVirtual: false, isConstruction: false, drawArrow: true);

            // The dashed extension is always drawn in the static view; revealVirtualAfterHit only
            // affects the animated one.
            Vector3 vEnd = model.Local2DToWorld(inHit.point - outDir * (rayDrawLength * 0.65f));
            renderer.DrawRay(p1, vEnd, true, true, false);

            if (renderer.showLabels)
                renderer.DrawLabel(label, p1 + model.upWorld * 0.15f, renderer.rayConstructionColor);
        }

        /// <summary>
        /// The static counterpart of AddPhysicalReflectionAnim; a miss draws nothing, including the
        /// label.
        /// </summary>
        private void TracePhysicalReflection(Vector2 origin, Vector2 incomingDir, string label)
        {
            if (!model.RaycastLocal2D(origin, incomingDir, out var inHit))
                return;

            Vector3 p0 = model.Local2DToWorld(origin);
            Vector3 p1 = model.Local2DToWorld(inHit.point);
            renderer.DrawRay(p0, p1, isVirtual: false, isConstruction: false, drawArrow: true);

            // Reflection about the mirror normal at the hit point, as reported by the model.
            Vector2 outDir = model.Reflect(incomingDir, inHit.normal);
            Vector3 p2 = model.Local2DToWorld(inHit.point + outDir * rayDrawLength);
            renderer.DrawRay(p1, p2, isVirtual: false, isConstruction: false, drawArrow: true);

            Vector3 vEnd = model.Local2DToWorld(inHit.point - outDir * (rayDrawLength * 0.65f));
            renderer.DrawRay(p1, vEnd, true, true, false);

            if (renderer.showLabels)
                renderer.DrawLabel(label, p1 + model.upWorld * 0.15f, renderer.rayConstructionColor);
        }
    }
}
