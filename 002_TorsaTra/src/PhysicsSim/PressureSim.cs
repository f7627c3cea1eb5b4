/*
 * Computes pressure P = F / A for a weight resting on a chosen contact shape and shows the result
 * as text, as a top-down UI footprint, in a 3D scene and on a graph. Start binds every Row to
 * Recalculate and keeps the rows whose ids it recognises. A shape change, a one-foot toggle, a
 * brick flip or any row edit ends in Recalculate, which calls Compute once and passes the same
 * Result to UpdateTopView, UpdateWorld and UpdateGraph. UpdateWorld stores the rest height, half
 * height and sink depth that PlaceObjects, the arrow methods and the drop coroutine read later.
 * While the drop coroutine runs, only it moves the objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhysicsSim
{
    // চাপ = ভর × অভিকর্ষজ / ক্ষেত্রফল. আকৃতি বদলালে দরকারি মাত্র ইনপুট জোড়াগুলো
    // (স্লাইডার + টেক্সটবক্স) দেখা যাবে; যা লাগে না তা লুকানো থাকবে.
    // 3D দৃশ্য: ক্ষেত্রফল কম → তল বেশি দেবে + লাল, বেশি → সমান সবুজ.
    //
    // চাপের অনুপাত log-স্কেলে 150 Pa থেকে 200 000 Pa পর্যন্ত:
    //   কম → সবুজ, মাঝারি → হলুদ, বেশি → লাল.
    // একই অনুপাত 3D ও UI উভয়তেই ব্যবহার করা হয়.
    public class PressureSim : MonoBehaviour
    {
        /// <summary>
        /// The order must match the Flags array and the dropdown options, because the enum value is
        /// used as an index into Flags and is cast from the dropdown index.
        /// </summary>
        public enum Shape { Square, Rectangle, Circle, Feet, DirectArea }

        /// <summary>
        /// Each row's id is matched without regard to case or surrounding spaces. Any row the list
        /// lacks falls back to a fixed value in Compute.
        /// </summary>
        [Header("ইনপুট সারি — id: mass / side / length / width / radius / area")]
        public List<Row> rows = new List<Row>();

        [Header("অভিকর্ষজ ত্বরণ (m/s²)")]
        public float gravity = 9.8f;

        [Header("আকৃতি নির্বাচন")]
        public TMP_Dropdown shapeDropdown;

        [Header("ফলাফল (ঐচ্ছিক)")]
        public TMP_Text forceText;
        public TMP_Text areaText;
        public TMP_Text pressureText;
        public TMP_Text stepsText;

        [Header("উপর থেকে দেখা — সংস্পর্শ তল (UI, ঐচ্ছিক)")]
        public RectTransform topViewArea;
        public Image  contactShape;
        public Image  contactShape2;
        public Sprite squareSprite;
        public Sprite circleSprite;

        [Header("3D দৃশ্য")]
        [Tooltip("Cube — বর্গাকার ও আয়তাকার বস্তুর জন্য")]
        public Transform boxObject;
        [Tooltip("Cylinder — বৃত্তাকার তল ও পায়ের জন্য")]
        public Transform roundObject;
        [Tooltip("দ্বিতীয় Cylinder — দুই পায়ের সময়")]
        public Transform roundObject2;
        public Renderer  groundRenderer;
        public Renderer  boxRenderer;
        public Renderer  roundRenderer;
        public Renderer  roundRenderer2;
        /// <summary>
        /// This is the y of the ground's top surface. A resting object's centre sits half its
        /// height above it, minus the sink depth.
        /// </summary>
        [Tooltip("মাটির উপরের তলের y (world)")]
        public float     groundTopY = 0f;
        /// <summary>
        /// Sizes that Compute gives in centimetres are divided by 100 and then multiplied by this
        /// value to get world units.
        /// </summary>
        [Tooltip("১ মিটার = কত world unit। বস্তু ছোট লাগলে বাড়ান।")]
        public float     worldScale = 1f;
        [Tooltip("বস্তুর উচ্চতা (মিটার) — ভরের সাথে সামান্য বাড়ে")]
        public float     baseHeight = 0.2f;
        [Tooltip("সর্বোচ্চ কতটা দেবে যাবে (world unit)")]
        public float     maxSinkDepth = 0.35f;
        [Tooltip("বলের 3D তীর — চাপ অনুযায়ী লম্বা হয়")]
        public Transform forceArrow;
        public float     arrowMinLength = 0.3f;
        public float     arrowMaxLength = 0.8f;
        public float     arrowGap = 0.12f;
        [Tooltip("বস্তুর গায়েও চাপের রং লাগবে কি না")]
        public bool      tintObject = false;

        [Header("চাপ অনুযায়ী রং")]
        public Color lowColor  = new Color(0.20f, 0.75f, 0.50f);
        public Color midColor  = new Color(0.94f, 0.72f, 0.20f);
        public Color highColor = new Color(0.85f, 0.25f, 0.20f);

        // চাপের ব্যবহারিক "অভিজ্ঞতা" সীমা
        const float PLow  = 150f;    // Pa — এর নিচে সম্পূর্ণ অব্যাহত
        /// <summary>
        /// Pressures are mapped between PLow and PHigh on a log10 scale, so each tenfold rise in
        /// pressure moves the colour and sink fraction by the same step.
        /// </summary>
        const float PHigh = 200_000f;  // Pa — এর উপরে স্থায়ীভাবে ঝুঁকিপূর্ণ

        [Header("লেখচিত্র")]
        public GraphRenderer graph;
        /// <summary>
        /// The value is clamped to 3–24 again in UpdateGraph, so a value set from script outside
        /// this range is still bounded.
        /// </summary>
        [Range(3, 24)] public int graphSegments = 10;

        [Header("বাটন")]
        public Button playButton;
        public Button resetButton;

        public float playDuration = 0.7f;
        public float dropHeight = 0.9f;

        /// <summary>
        /// These stay null when no row has the matching id, and Compute then uses its fallback
        /// values.
        /// </summary>
        Row _mass, _side, _length, _width, _radius, _area;
        /// <summary>
        /// One block is created lazily and reused for every renderer. SetColor reads each
        /// renderer's current block into it before writing.
        /// </summary>
        MaterialPropertyBlock _mpb;
        static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");
        static readonly int ColorID     = Shader.PropertyToID("_Color");

        /// <summary>
        /// This is indexed by (int)Shape, so the fifth entry serves the DirectArea shape.
        /// </summary>
        static readonly ShapeFlag[] Flags =
        {
            ShapeFlag.Square,
            ShapeFlag.Rect,
            ShapeFlag.Circle,
            ShapeFlag.Feet,
            ShapeFlag.Area
        };

        Shape   _shape = Shape.Square;
        /// <summary>
        /// Feet mode counts two feet by default. The flag is cleared on every shape change and on
        /// reset.
        /// </summary>
        bool    _oneFoot;
        /// <summary>
        /// When this is non-null, a drop is in progress and UpdateWorld leaves object positions to
        /// the coroutine.
        /// </summary>
        Coroutine _play;

        // ---------- 3D যান্ত্রিকতা ----------
        float _sink, _restCenterY, _halfHeight;
        /// <summary>
        /// This is the horizontal distance of each foot cylinder from the centre. With centres at
        /// ±0.85 × width, the gap between the two feet is 0.7 × width.
        /// </summary>
        float _footGap;

        /// <summary>
        /// The capacity of 24 matches the largest segment count, so the list is cleared and
        /// refilled on each update without growing.
        /// </summary>
        readonly List<SegmentResult> _segBuffer = new List<SegmentResult>(24);

        void Start()
        {
            // Bind runs before the id check, so a row with an unknown id still triggers a
            // recalculation even though Compute never reads it. If two rows share an id, the later
            // one wins.
            for (var i = 0; i < rows.Count; i++)
            {
                var r = rows[i];
                if (r == null) continue;
                r.Bind(Recalculate);

                switch ((r.id ?? string.Empty).Trim().ToLowerInvariant())
                {
                    case "mass":   _mass   = r; break;
                    case "side":   _side   = r; break;
                    case "length": _length = r; break;
                    case "width":  _width  = r; break;
                    case "radius": _radius = r; break;
                    case "area":   _area   = r; break;
                    default:
                        Debug.LogWarning($"PressureSim: অচেনা id — \"{r.id}\"", this);
                        break;
                }
            }

            if (shapeDropdown != null)
            {
                shapeDropdown.ClearOptions();
                shapeDropdown.AddOptions(new List<string>
                {
                    "বর্গাকার বস্তু",
                    "আয়তাকার বস্তু / ইট",
                    "বৃত্তাকার তল",
                    "মানুষের পা / জুতো",
                    "ক্ষেত্রফল সরাসরি"
                });
                shapeDropdown.onValueChanged.AddListener(OnShapeChanged);
                // Index 0 matches the initial _shape of Square. Setting it without notification
                // avoids an extra recalculation before the rows are ready.
                shapeDropdown.SetValueWithoutNotify(0);
            }

            if (playButton  != null) playButton.onClick.AddListener(OnPlay);
            if (resetButton != null) resetButton.onClick.AddListener(OnReset);

            // Visibility is applied before the first Recalculate so that hidden rows are already
            // hidden when the first result is shown.
            ApplyRowVisibility();
            Recalculate();
        }

        void OnShapeChanged(int index)
        {
            // Clamping keeps the cast inside the range of Shape, so an index beyond the options
            // maps to DirectArea.
            _shape   = (Shape)Mathf.Clamp(index, 0, Flags.Length - 1);
            _oneFoot = false;
            ApplyRowVisibility();
            Recalculate();
        }

        // ---------- ইনপুট নির্বাচন ----------
        void ApplyRowVisibility()
        {
            // Each row compares its own showFor mask with this single flag to decide whether it is
            // shown.
            ShapeFlag current = Flags[(int)_shape];
            for (var i = 0; i < rows.Count; i++)
            {
                var r = rows[i];
                if (r == null) continue;
                r.Apply(current);
            }

            // দুই-পায়ের বৃত্তাকার সংস্পর্শ তল — শুধু "দুই পা" বিকল্পে দেখাবে
            if (contactShape2 != null)
                contactShape2.gameObject.SetActive(_shape == Shape.Feet && !_oneFoot);
        }

        /// <summary>
        /// A missing row gives the fallback value. A present row is floored at 0.0001, so later
        /// divisions never see zero.
        /// </summary>
        static float V(Row r, float fallback)
            => r != null ? Mathf.Max(0.0001f, r.Value) : fallback;

        /// <summary>
        /// WCm and HCm are the footprint's two side lengths in centimetres, used only for drawing.
        /// A holds the physical contact area in m².
        /// </summary>
        struct Result { public float M, G, F, A, P, AreaCm2, WCm, HCm; public bool IsRound; public string AreaWork; }

        /// <summary>
        /// The force is m × g. The area depends on the shape, and every branch ends in the shared
        /// floor on A and the division P = F / A.
        /// </summary>
        Result Compute()
        {
            Result r = default;
            r.M = V(_mass, 5f);
            r.G = Mathf.Max(0.0001f, gravity);
            r.F = r.M * r.G;

            switch (_shape)
            {
                case Shape.Square:
                {
                    // The side is entered in centimetres. For example, side 10 → 0.1 m → A = 0.01
                    // m², and with the fallback mass of 5 kg, F = 49 N and P = 4900 Pa.
                    float sCm = V(_side, 10f);
                    r.WCm = r.HCm = sCm;
                    r.A   = sCm / 100f * (sCm / 100f);
                    r.AreaWork = string.Format(CultureInfo.InvariantCulture, "A = a² = ({0:0.###} m)² = {1:0.#####} m²", sCm / 100f, r.A);
                    break;
                }
                case Shape.Rectangle:
                {
                    float lCm = V(_length, 15f);
                    float wCm = V(_width, 10f);
                    r.WCm = lCm; r.HCm = wCm;
                    r.A   = (lCm / 100f) * (wCm / 100f);
                    r.AreaWork = string.Format(CultureInfo.InvariantCulture, "A = L × B = {0:0.###} × {1:0.###} = {2:0.#####} m²", lCm / 100f, wCm / 100f, r.A);
                    break;
                }
                case Shape.Circle:
                {
                    // Unlike the other shapes, the radius is taken in metres. The drawn diameter
                    // in centimetres is rad × 200, so 0.5 m gives 100 cm and A ≈ 0.785 m².
                    float rad = V(_radius, 0.5f);
                    r.IsRound = true;
                    r.WCm = r.HCm = rad * 200f;
                    r.A   = Mathf.PI * rad * rad;
                    r.AreaWork = string.Format(CultureInfo.InvariantCulture, "A = πr² = 3.1416 × ({0:0.###})² = {1:0.#####} m²", rad, r.A);
                    break;
                }
                case Shape.Feet:
                {
                    // The row value is the area of one foot in cm². It is doubled unless one-foot
                    // mode is on, so 150 gives 300 cm² = 0.03 m².
                    float baseArea = V(_area, 150f);
                    float areaCm2  = _oneFoot ? baseArea : baseArea * 2f;
                    r.IsRound = true;
                    // The drawn footprint is one foot with a long, narrow aspect. For 150 cm², the
                    // width is √67.5 ≈ 8.2 cm and the length is 150 / 8.2 ≈ 18.3 cm.
                    r.WCm     = Mathf.Sqrt(baseArea * 0.45f);
                    r.HCm     = baseArea / Mathf.Max(0.01f, r.WCm);
                    r.A       = areaCm2 / 10000f;
                    r.AreaWork = string.Format(CultureInfo.InvariantCulture, "A = {0} = {1:0.##} cm² = {2:0.#####} m²",
                        _oneFoot ? "১ পা" : "২ × " + baseArea.ToString("0.##", CultureInfo.InvariantCulture), areaCm2, r.A);
                    break;
                }
                default:
                {
                    float cm2 = V(_area, 200f);
                    // A plain area is drawn as a 1.6 : 1 rectangle. For example, 200 cm² gives a
                    // width of √320 ≈ 17.9 cm and a height of about 11.2 cm.
                    r.WCm = Mathf.Sqrt(cm2 * 1.6f);
                    r.HCm = cm2 / Mathf.Max(0.01f, r.WCm);
                    r.A   = cm2 / 10000f;
                    r.AreaWork = string.Format(CultureInfo.InvariantCulture, "A = {0:0.##} cm² ÷ 10000 = {1:0.#####} m²", cm2, r.A);
                    break;
                }
            }

            // This floor keeps P finite even if every input reached its minimum. AreaCm2 is
            // derived after the floor, so the graph and the text agree.
            r.A = Mathf.Max(0.000001f, r.A);
            r.AreaCm2 = r.A * 10000f;
            r.P = r.F / r.A;
            return r;
        }

        void Recalculate()
        {
            Result r = Compute();

            if (forceText != null)    forceText.text    = string.Format(CultureInfo.InvariantCulture, "F = {0:0.##} N", r.F);
            if (areaText != null)     areaText.text     = string.Format(CultureInfo.InvariantCulture, "A = {0:0.#####} m²", r.A);
            // The N0 format rounds to whole pascals and adds comma group separators, for example
            // 4,900 Pa.
            if (pressureText != null) pressureText.text = r.P.ToString("N0", CultureInfo.InvariantCulture) + " Pa";
            if (stepsText != null)
            {
                stepsText.text =
                      string.Format(CultureInfo.InvariantCulture, "F = m × g = {0:0.##} × {1:0.##} = {2:0.##} N\n", r.M, r.G, r.F)
                    + r.AreaWork + "\n"
                    + string.Format(CultureInfo.InvariantCulture, "P = F ÷ A = {0:0.##} ÷ {1:0.#####} = {2:N0} Pa", r.F, r.A, r.P);
            }

            // The top view and the graph only read the Result. UpdateWorld also stores the sink
            // and height state that a later drop uses.
            UpdateTopView(r);
            UpdateWorld(r);
            UpdateGraph(r);
        }

        // ==========================================================
        // 3D উপস্থাপনা
        // ==========================================================

        // চাপের তীব্রতা থেকে রং + দেবে যাওয়ার গভীরতা নির্ণয়.

        // ---------- চাপের সীমা ও রং ----------

        static float PressureFraction(float p)
        {
            // Pressure is clamped to at least 1 Pa before log10. At 150 Pa the fraction is 0 and
            // at 200 000 Pa it is 1. For example, 4900 Pa gives (3.690 − 2.176) / 3.125 ≈ 0.48.
            return Mathf.Clamp01(
                (Mathf.Log10(Mathf.Max(p, 1f)) - Mathf.Log10(PLow))
                / (Mathf.Log10(PHigh) - Mathf.Log10(PLow)));
        }

        Color PressureColor(float frac)
        {
            // Below 0.5 the colour runs from low to mid, and above it from mid to high. A fraction
            // of 0.48 is 96 % of the way to the mid colour.
            if (frac < 0.5f)
                return Color.Lerp(lowColor, midColor, frac * 2f);
            return Color.Lerp(midColor, highColor, (frac - 0.5f) * 2f);
        }

        // ==========================================================
        // 3D মেকানিক্স — স্থির অবস্থা থেকে চাপ → দেবে যাওয়া হয়
        // ==========================================================

        // ---------- রেন্ডার ----------
        void SetColor(Renderer rend, Color c)
        {
            if (rend == null) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            // Reading the renderer's existing block first keeps any other per-renderer overrides
            // when this colour is written back.
            rend.GetPropertyBlock(_mpb);
            // Both the _BaseColor and _Color properties are set so the tint works whichever of the
            // two the material's shader reads.
            _mpb.SetColor(BaseColorID, c);   // URP Lit
            _mpb.SetColor(ColorID, c);       // Standard / বেশির ভাগ শেডার
            rend.SetPropertyBlock(_mpb);
        }

        void UpdateWorld(Result r)
        {
            float frac = PressureFraction(r.P);
            Color worldColor = PressureColor(frac);
            SetColor(groundRenderer, worldColor);

            // When tinting is off, the objects get a fixed grey and only the ground carries the
            // pressure colour.
            Color objColor = tintObject ? worldColor : new Color(0.52f, 0.57f, 0.66f);

            float wm = r.WCm / 100f * worldScale;
            float hm = r.HCm / 100f * worldScale;
            // The height grows by 1.2 mm per kg and is clamped to 0.06–1.2 m. With a 5 kg mass and
            // baseHeight 0.2, h is 0.206 world units at scale 1.
            float h  = Mathf.Clamp(baseHeight + r.M * 0.0012f, 0.06f, 1.2f) * worldScale;

            _halfHeight  = h * 0.5f;
            // The sink is linear in the log-scale fraction. With a fraction of 0.48 and a maximum
            // depth of 0.35, the object sinks 0.168 units at scale 1.
            _sink        = frac * maxSinkDepth * worldScale;
            _restCenterY = groundTopY + _halfHeight;

            bool round = r.IsRound;
            bool feet2 = _shape == Shape.Feet && !_oneFoot;
            _footGap   = wm * 0.85f;

            // কোন জ্যামিতি দেখাবে — বৃত্তাকার ভিত্তি Cylinder-এ
            if (boxObject    != null) boxObject.gameObject.SetActive(!round);
            // Circle and Feet use the cylinders and every other shape uses the box. The second
            // cylinder appears only for two feet.
            if (roundObject  != null) roundObject.gameObject.SetActive(round);
            if (roundObject2 != null) roundObject2.gameObject.SetActive(round && feet2);

            if (!round)
            {
                if (boxObject != null)
                {
                    boxObject.localScale = new Vector3(wm, h, hm);
                    SetColor(boxRenderer, objColor);
                }
            }
            else
            {
                // Y is halved because Unity's default cylinder mesh is two units tall, so this
                // gives it height h.
                Vector3 s = new Vector3(wm, h * 0.5f, hm);
                if (roundObject != null) { roundObject.localScale = s; SetColor(roundRenderer, objColor); }
                if (roundObject2 != null && feet2) { roundObject2.localScale = s; SetColor(roundRenderer2, objColor); }
            }

            // play চলাকালীন কোরুটিন অবস্থান নিয়ন্ত্রণ করে — এখানে স্থির রাখি
            if (_play == null) PlaceObjects(_restCenterY - _sink);
            // Object positions are set just before this call, because the arrow reads the current
            // centre height from them.
            UpdateArrow(frac);
        }

        // বস্তুগুলো দেবে যাওয়া অবস্থায় রাখা — দুই-পায়ের ক্ষেত্রে প্রতিটি নিজস্ব ভিত্তির উপর
        void PlaceObjects(float centerY)
        {
            bool feet2 = _shape == Shape.Feet && !_oneFoot;
            // Only active objects are moved, so the hidden set keeps its last position.
            if (boxObject != null && boxObject.gameObject.activeSelf)
            {
                var p = boxObject.localPosition;
                boxObject.localPosition = new Vector3(0f, centerY, p.z);
            }
            if (roundObject != null && roundObject.gameObject.activeSelf)
            {
                var p = roundObject.localPosition;
                // With two feet, the first cylinder moves left and the second moves right by the
                // same gap. With one foot or a circle, it stays centred.
                roundObject.localPosition = new Vector3(feet2 ? -_footGap : 0f, centerY, p.z);
            }
            if (roundObject2 != null && roundObject2.gameObject.activeSelf)
            {
                var p = roundObject2.localPosition;
                roundObject2.localPosition = new Vector3(_footGap, centerY, p.z);
            }
        }

        // তীর — বস্তুর মাঝখানে (বা ভিত্তির উপর), চাপ অনুযায়ী লম্বা/ছোট
        void UpdateArrow(float frac)
        {
            if (forceArrow == null) return;
            // The arrow length follows the same pressure fraction, running from arrowMinLength at
            // PLow to arrowMaxLength at PHigh.
            float len = Mathf.Lerp(arrowMinLength, arrowMaxLength, frac) * worldScale;
            float cy = CurrentCenterY() + _halfHeight;
            // The arrow starts arrowGap above the object's top, and its centre is half its length
            // further up.
            forceArrow.localPosition = new Vector3(0f, cy + arrowGap * worldScale + len * 0.5f, forceArrow.localPosition.z);
            Vector3 s = forceArrow.localScale;
            // Only Y is scaled, to half the length, as for a two-unit-tall cylinder.
            // UpdateArrowFromCurrent recovers the length from this scale.
            forceArrow.localScale = new Vector3(s.x, len * 0.5f, s.z);
        }

        /// <summary>
        /// The box is checked before the round object, since only one of them is active at a time.
        /// If neither is active, the computed resting centre is returned.
        /// </summary>
        float CurrentCenterY()
        {
            if (boxObject != null && boxObject.gameObject.activeSelf) return boxObject.localPosition.y;
            if (roundObject != null && roundObject.gameObject.activeSelf) return roundObject.localPosition.y;
            return _restCenterY - _sink;
        }

        void UpdateTopView(Result r)
        {
            if (contactShape == null) return;

            float   frac   = PressureFraction(r.P);
            Color   col    = PressureColor(frac);   // ← একই ফাংশন
            col.a = 0.85f;

            // Without a container, a 200 px box is assumed. The footprint's longer side fills 72 %
            // of the container's shorter side.
            float areaBoxPx = topViewArea != null
                ? Mathf.Min(topViewArea.rect.width, topViewArea.rect.height) * 0.72f : 200f;
            float maxSideCm = Mathf.Max(r.WCm, Mathf.Max(r.HCm, 0.01f));
            // The scale is set from the longer side, so every footprint is drawn at the same
            // maximum size. Only its aspect ratio, sprite and colour change with the inputs.
            float cmToPx    = areaBoxPx / maxSideCm;

            bool  feet2 = _shape == Shape.Feet && !_oneFoot;
            float cw    = r.WCm * cmToPx;
            float ch    = r.HCm * cmToPx;
            // The two feet are shrunk to 62 % and centred at ±0.75 × width, which leaves a gap of
            // half a width between them.
            if (feet2) { cw *= 0.62f; ch *= 0.62f; }

            Sprite sp = r.IsRound ? circleSprite : squareSprite;
            if (sp != null) contactShape.sprite = sp;
            contactShape.color = col;
            contactShape.rectTransform.sizeDelta = new Vector2(cw, ch);
            contactShape.rectTransform.anchoredPosition = feet2 ? new Vector2(-cw * 0.75f, 0f) : Vector2.zero;

            if (contactShape2 != null)
            {
                // This repeats the visibility that ApplyRowVisibility sets, so the top view is
                // also correct after a Recalculate that follows a one-foot toggle.
                contactShape2.gameObject.SetActive(feet2);
                if (feet2)
                {
                    if (sp != null) contactShape2.sprite = sp;
                    contactShape2.color = col;
                    contactShape2.rectTransform.sizeDelta = new Vector2(cw, ch);
                    contactShape2.rectTransform.anchoredPosition = new Vector2(cw * 0.75f, 0f);
                }
            }
        }

        // ---------- লেখচিত্র ----------
        void UpdateGraph(Result r)
        {
            if (graph == null) return;
            int n = Mathf.Clamp(graphSegments, 3, 24);

            // The x axis runs from 0 to three times the current area, with a minimum of 0.5 cm²,
            // so the current point sits about a third of the way across.
            float areaMaxCm2 = Mathf.Max(0.5f, r.AreaCm2 * 3f);
            // The curve is capped at three times the current pressure, in the same units as r.P.
            // Without the cap, the hyperbola F / A would shoot up near zero area.
            float pMaxKPa    = r.P * 3f;

            float segW = areaMaxCm2 / n;
            _segBuffer.Clear();
            for (int i = 0; i < n; i++)
            {
                float x1 = segW * i, x2 = segW * (i + 1);
                // Pressure comes from F divided by the area in m². The first segment starts at
                // zero area, where it takes the cap. For F = 49 N and 100 cm², segments are 30 cm²
                // wide and the point at 30 cm² caps at 14 700 Pa.
                float p1 = x1 <= 0f ? pMaxKPa : Mathf.Min(pMaxKPa, r.F / (x1 / 10000f));
                float p2 = Mathf.Min(pMaxKPa, r.F / (x2 / 10000f));
                // Segments are labelled in thirds by integer division. With n = 10, indices 0–2
                // are OA, 3–5 are AB and 6–9 are BC.
                var segCalc = i < n / 3 ? Segment.OA : i < 2 * n / 3 ? Segment.AB : Segment.BC;
                _segBuffer.Add(new SegmentResult { Segment = segCalc, U = p1, V = p2, T = segW });
            }
            graph.SetSegments(_segBuffer, false);
            // The marker sits at the current area and pressure, which lies on the drawn curve.
            graph.SetMarker(r.AreaCm2, r.P);
        }

        // ==========================================================
        // ড্রপ — উচ্চতা থেকে পড়ে স্থির অবস্থানে থামে, তীর ঠিক থাকে
        // ==========================================================
        void OnPlay()
        {
            // A repeated press restarts the drop from the top instead of running two coroutines.
            if (_play != null) StopCoroutine(_play);
            _play = StartCoroutine(DropRoutine());
        }

        IEnumerator DropRoutine()
        {
            // The start and end heights are captured once, so a recalculation during the fall does
            // not change where this drop lands.
            float from = _restCenterY + dropHeight * worldScale;
            float to   = _restCenterY - _sink;
            float dur  = Mathf.Max(0.05f, playDuration);
            float t    = 0f;
            while (t < dur)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / dur);
                // An ease-out quadratic starts fast and slows into the resting depth. At t = half
                // the duration, k = 0.75.
                k = 1f - (1f - k) * (1f - k);
                PlaceObjects(Mathf.Lerp(from, to, k));
                UpdateArrowFromCurrent();
                yield return null;
            }
            // The final placement makes sure the object lands exactly on the target, since the
            // last frame's t may overshoot the duration.
            PlaceObjects(to);
            UpdateArrowFromCurrent();
            // Clearing the handle gives position control back to UpdateWorld.
            _play = null;
        }

        // পড়ার সময়ও তীর বস্তুর মাঝখানে থাকবে, নিচ থেকে বের হবে না
        void UpdateArrowFromCurrent()
        {
            if (forceArrow == null) return;
            // The length is recovered from the Y scale that UpdateArrow set, so the arrow keeps
            // its size and only follows the object.
            float len = forceArrow.localScale.y * 2f;
            forceArrow.localPosition = new Vector3(0f,
                CurrentCenterY() + _halfHeight + arrowGap * worldScale + len * 0.5f,
                forceArrow.localPosition.z);
        }

        void OnReset()
        {
            // The coroutine is stopped first so it cannot move the objects after the reset.
            if (_play != null) { StopCoroutine(_play); _play = null; }
            _oneFoot = false;
            _shape   = Shape.Square;
            // The dropdown is changed without notification so that OnShapeChanged does not run a
            // second recalculation.
            if (shapeDropdown != null) shapeDropdown.SetValueWithoutNotify(0);
            for (var i = 0; i < rows.Count; i++)
            {
                if (rows[i] != null) rows[i].ResetToDefault();
            }
            ApplyRowVisibility();
            Recalculate();
            // Recalculate has just placed the objects at the sunk height. This lifts them back to
            // the un-sunk rest height until the next recalculation or drop.
            PlaceObjects(_restCenterY);
        }

        /// <summary>
        /// This is public, so a UI element can call it. The toggle only changes the area and
        /// visuals while the shape is Feet.
        /// </summary>
        public void ToggleOneFoot()
        {
            _oneFoot = !_oneFoot;
            ApplyRowVisibility();
            Recalculate();
        }

        public void FlipBrick()
        {
            // This only acts on a rectangle with both length and width rows bound.
            if (_shape != Shape.Rectangle || _length == null || _width == null)
                return;
            float l = _length.Value;
            float w = _width.Value;
            // Set clamps each value to the receiving row's own range and does not fire the change
            // callback, so the explicit Recalculate below is needed.
            _length.Set(w);
            _width.Set(l);
            Recalculate();
        }
    }
}
