/*
 * Supplies the equilibrium lab's shared building blocks. A static constructor fills the colour
 * constants, the shader property ids and a table of three reactions. Instance helpers place
 * meshes, lay out and build ball-and-stick molecules, parse species lists, and build and refresh
 * the note line, meters, slider rows, info blocks and the step guide. Molecule building runs
 * LayoutSp, which walks a species' bond tree from the cached Spec table through LayoutTree and
 * centres it, and then MkMol turns those positions into atoms and bonds. Several UI builders write
 * layout and styling only while _fresh is true, so objects reused from an earlier build keep what
 * they have.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    /// <summary>
    /// The lab's shared helpers and tables that its other pieces call: solids,
    /// notes, meters, slider rows, the guide card and pointers, molecules, the reactions and the
    /// colour values.
    /// </summary>
    public partial class EquilibriumLab
    {
        /// <summary>
        /// Fills the static colours, property ids and the reaction table once, before the class is
        /// first used, so every instance and static helper reads the same values.
        /// </summary>
        static EquilibriumLab()
        {
            CProton = Hex("e8365a"); CNeutron = Hex("aab3c5");
            CAlpha = Hex("ff9f43"); CBeta = Hex("4dabf7"); CGamma = Hex("8ce99a");
            CHalo = Hex("ffb300");
            // Shared four-element scratch arrays; being static, every lab instance writes into the
            // same ones.
            GCorners = new Vector3[4]; GCorners2 = new Vector3[4]; GCorners3 = new Vector3[4];
            // Ids are looked up once: _BaseColor is the colour property of Unity's URP shaders,
            // _Color that of the legacy built-in shaders, and _EmissionColor the emission tint.
            ColorId = Shader.PropertyToID("_BaseColor");
            LegacyColorId = Shader.PropertyToID("_Color");
            EmissionId = Shader.PropertyToID("_EmissionColor");
            StarTints = new[] { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            FreeSteps = new[] { "আগে অনুমান করুন", "প্রভাবক চালু করুন বা কিছু বদলান", "তাপ আর চাপ বদলে NH<sub>3</sub> বাড়ান" };
            CCoil = Hex("5c3317"); CCoilHot = Hex("ff6b00");
            CCard = Hex("151a33"); CInk = Hex("f4f2fb"); CMuted = Hex("aeb4d4"); CLine = Hex("2c3150");
            CAccent = Hex("a78bfa"); CAccentSoft = Hex("251f45");
            CStage = Hex("0b0f22", 0.94f); CStageInk = Hex("e6e8f7");
            CGood = Hex("5fd394"); CBad = Hex("ff8a80");
            CInfoCard = Hex("141a36"); CPanelCard = Hex("11162d");
            CTeal = Hex("e9c46a"); CYellow = Hex("ffd43b");
            CRim = Hex("c4b5fd", 0.2f);
            CDrop = new Color(0.01f, 0.02f, 0.07f, 0.6f);
            CardIdle = Hex("141a35"); CardActive = Hex("2e2463"); CPause = Hex("2a2560");
            // LCol and LSoft run in parallel, four entries each, pairing a bright colour with a
            // darker one at the same index.
            LCol = new[] { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
            LSoft = new[] { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
            CElectron = Hex("4dabf7");
            CIsoA = Hex("4dabf7"); CIsoB = Hex("ff922b"); COrange = Hex("ffa94d");
            // The reactions: species in sp/lab/col/nu/refN/n0 order, reactants first. Amounts are
            // molecule counts; K0 is the constant at Tb (°C), Ts the size of one heat step.
            Rxs = new[]
            {
                new EqRx { k = "nh3", chip = "N<sub>2</sub> + H<sub>2</sub> ⇌ NH<sub>3</sub>",
                    f = "N<sub>2</sub> + 3H<sub>2</sub> ⇌ 2NH<sub>3</sub>  (তাপোৎপাদী)",
                    sp = new[] { "N2", "H2", "NH3" }, lab = new[] { "N<sub>2</sub>", "H<sub>2</sub>", "NH<sub>3</sub>" },
                    col = new[] { "4dabf7", "f1f3f5", "b197fc" }, nu = new[] { -1, -3, 2 },
                    refN = new[] { 8f, 24f, 16f }, n0 = new[] { 8f, 24f, 0f },
                    K0 = 1f, Tb = 450f, Ts = 50f, P0 = 200f, exo = true },
                new EqRx { k = "hi", chip = "H<sub>2</sub> + I<sub>2</sub> ⇌ HI",
                    f = "H<sub>2</sub> + I<sub>2</sub> ⇌ 2HI  (তাপোৎপাদী)",
                    sp = new[] { "H2", "I2", "HI" }, lab = new[] { "H<sub>2</sub>", "I<sub>2</sub>", "HI" },
                    col = new[] { "f1f3f5", "9c36b5", "ffa94d" }, nu = new[] { -1, -1, 2 },
                    refN = new[] { 10f, 10f, 20f }, n0 = new[] { 10f, 10f, 0f },
                    K0 = 2f, Tb = 430f, Ts = 50f, P0 = 1f, exo = true },
                new EqRx { k = "no2", chip = "NO<sub>2</sub> ⇌ N<sub>2</sub>O<sub>4</sub>",
                    f = "2NO<sub>2</sub> ⇌ N<sub>2</sub>O<sub>4</sub>  (তাপোৎপাদী)",
                    sp = new[] { "NO2", "N2O4" }, lab = new[] { "NO<sub>2</sub>", "N<sub>2</sub>O<sub>4</sub>" },
                    col = new[] { "e8590c", "dee2e6" }, nu = new[] { -2, 1 },
                    refN = new[] { 20f, 10f }, n0 = new[] { 20f, 0f },
                    K0 = 1f, Tb = 25f, Ts = 25f, P0 = 1f, exo = true, haze = true },
            };
        }

        // ---- solids and meshes
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos)
            => Solid(parent, objName, mesh, mat, pos, Vector3.one, Quaternion.identity);
        /// <summary>
        /// The shorter overloads pass unit scale and identity rotation; all forms end in the
        /// seven-argument version with keep left true.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        /// <summary>
        /// MeshObj supplies the renderer. With keep true, new pos, scale or rot values take effect
        /// only on a fresh build; pass keep false for an object that must be placed on every call.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Quaternion rot, bool keep = true)
        {
            var mr = MeshObj(parent, objName, mesh, mat, scale, keep);
            // A kept object that is reused keeps its transform; placement is written on a fresh
            // build, or every time when keep is false.
            if (_fresh || !keep) { mr.transform.localPosition = pos; mr.transform.localRotation = rot; mr.transform.localScale = scale; }
            return mr;
        }

        // Stretches a one-unit Y mesh from a to b.
        static void Rod(Transform t, Vector3 a, Vector3 b, float thick)
        {
            // Example: a (0,0,0) to b (0,2,0) gives position (0,1,0), no rotation and Y scale 2.
            // When a and b coincide, the rotation falls back to up and the Y scale is 0, instead
            // of rotating toward a zero vector.
            var dir = b - a;
            t.localPosition = (a + b) * 0.5f;
            t.localRotation = Quaternion.FromToRotation(Vector3.up, dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.up);
            t.localScale = new Vector3(thick, dir.magnitude, thick);
        }

        // ---- molecules
        static Dictionary<string, Sp> Spec
        {
            // Built on first read and kept in the static _spec, so every later read from any
            // instance gets the same dictionary.
            get
            {
                if (_spec != null) return _spec;
                var a = new SpecTable { d = new Dictionary<string, Sp>() };
                // Each AddSpec call adds one species under its key; NO2 is the only entry with the
                // first flag set and NH3 the only one with the second.
                AddSpec("N2", N("N", N("N")), false, false, ref a);
                AddSpec("H2", N("H", N("H")), false, false, ref a);
                AddSpec("I2", N("I", N("I")), false, false, ref a);
                AddSpec("HI", N("I", N("H")), false, false, ref a);
                AddSpec("NH3", N("N", N("H"), N("H"), N("H")), false, true, ref a);
                AddSpec("NO2", N("N", N("O"), N("O")), true, false, ref a);
                AddSpec("N2O4", N("N", N("O"), N("O"), N("N", N("O"), N("O"))), false, false, ref a);
                _spec = a.d;
                return _spec;
            }
        }

        /// <summary>
        /// The sum of two of these values sets a bond's length in LayoutTree; MkMol also uses them
        /// for atom size and for the molecule's reach.
        /// </summary>
        static float AR(string e)
        {
            switch (e)
            {
                case "H": return 0.17f;
                case "N": return 0.26f;
                case "O": return 0.25f;
                case "I": return 0.4f;
                default: return 0.32f;
            }
        }

        /// <summary>
        /// Gives directions for a root atom's n children: one to the right; two either bent
        /// downward at (±0.8, −0.6) or straight across; three in the PYR or PL3 arrangement chosen
        /// by pyr; six axis directions for more. LayoutTree indexes with i % length, so a seventh
        /// child would reuse the first direction.
        /// </summary>
        static Vector3[] RootDirs(int n, Sp d)
        {
            switch (n)
            {
                case 1: return new[] { Vector3.right };
                case 2: return d.bent ? new[] { new Vector3(0.8f, -0.6f, 0), new Vector3(-0.8f, -0.6f, 0) } : new[] { Vector3.right, Vector3.left };
                case 3: return d.pyr ? new[] { PYR[1].normalized, PYR[2].normalized, PYR[3].normalized }
                                     : new[] { PL3[0].normalized, PL3[1].normalized, PL3[2].normalized };
                default: return new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            }
        }

        /// <summary>
        /// Depth-first walk that appends one entry per atom to outL, parent before children, each
        /// recording its parent's index (−1 for the root). That order lets MkMol draw a bond from
        /// every non-root entry back to an earlier one.
        /// </summary>
        static void LayoutTree(Nd t, Sp d, List<LA> outL)
        {
            void Rec(Nd node, Vector3 pos, Vector3 back, int pi)
            {
                // me is this atom's index in outL, passed to its children as their parent index.
                int me = outL.Count;
                outL.Add(new LA { e = node.e, p = pos, pa = pi });
                int k = node.ch.Length;
                if (k == 0) return;
                Vector3[] dirs;
                // Root atoms use RootDirs. For the others, ax is a unit vector at right angles to
                // the bond, crossed against right instead of up when the bond is nearly vertical
                // so the cross product cannot vanish.
                if (pi < 0) dirs = RootDirs(k, d);
                else
                {
                    // Non-root atoms spread their children away from the bond to their parent.
                    Vector3 ax = Vector3.Cross(back, Mathf.Abs(back.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
                    dirs = new Vector3[k];
                    for (int i = 0; i < k; i++)
                    {
                        // Child i is turned i·360/k degrees about the bond axis and pushed away by
                        // −back·0.5. That puts it about 63° off the bond's straight continuation
                        // (cos = 0.5/√1.25); with k = 2 the two children sit on opposite sides.
                        float an = i * Mathf.PI * 2f / k;
                        dirs[i] = (-back * 0.5f + Quaternion.AngleAxis(an * Mathf.Rad2Deg, back) * ax).normalized;
                    }
                }
                for (int i = 0; i < k; i++)
                {
                    var c = node.ch[i];
                    Vector3 u = dirs[i % dirs.Length];
                    // Bond length is 1.25 times the two radii: N–H gives (0.26 + 0.17) × 1.25 ≈
                    // 0.54.
                    float len = (AR(node.e) + AR(c.e)) * 1.25f;
                    // The child gets −u as back, the unit direction pointing toward this atom.
                    Rec(c, pos + u * len, -u, me);
                }
            }
            // The root sits at the origin with no back direction and parent index −1.
            Rec(t, Vector3.zero, Vector3.zero, -1);
        }

        // The species' atoms, centred on the origin.
        static List<LA> LayoutSp(string sp)
        {
            var l = new List<LA>();
            LayoutTree(Spec[sp].t, Spec[sp], l);
            Vector3 c = Vector3.zero;
            foreach (var a in l) c += a.p;
            // The root always adds an entry, so Count is at least 1 and the average never divides
            // by zero. A species missing from Spec makes the indexer throw KeyNotFoundException.
            c /= l.Count;
            for (int i = 0; i < l.Count; i++) { var a = l[i]; a.p -= c; l[i] = a; }
            return l;
        }

        /// <summary>
        /// Builds the molecule under parent from LayoutSp's centred positions. cm may override
        /// element colours by symbol; an overridden atom is also tinted, with c * 0.05 as Tint's
        /// second colour.
        /// </summary>
        Mol MkMol(Transform parent, string sp, Dictionary<string, Color> cm)
        {
            var la = LayoutSp(sp);
            var m = new Mol { sp = sp, g = Node("Mol " + sp, parent, false).transform };
            foreach (var a in la)
            {
                var r = Atom(m.g, "Atom " + a.e, a.e, AR(a.e), false);
                r.transform.localPosition = a.p;
                Color c = ElColor(a.e);
                if (cm != null && cm.TryGetValue(a.e, out var oc)) { c = oc; Tint(r, c, c * 0.05f); }
                m.atoms.Add(new MolAtom { e = a.e, r = r, c = c });
            }
            for (int i = 0; i < la.Count; i++)
                if (la[i].pa >= 0) Bond(m.g, la[la[i].pa].p, la[i].p, 0.10f);
            float mx = 0f;
            // rad is the farthest atom surface from the centre: an atom 0.5 out with radius 0.26
            // gives 0.76.
            foreach (var a in la) mx = Mathf.Max(mx, a.p.magnitude + AR(a.e));
            m.rad = mx;
            return m;
        }

        // A transform's position in the view's space, where bursts are placed.
        Vector3 VL(Transform t) => _view.InverseTransformPoint(t.position);

        // "A:2, B" lists species with counts; a missing count means 1.
        static List<KeyValuePair<string, int>> ParseSp(string s)
        {
            var l = new List<KeyValuePair<string, int>>();
            if (string.IsNullOrEmpty(s)) return l;
            // Example: "N2:1, H2:3" gives (N2, 1) and (H2, 3); a null or empty string gives an
            // empty list.
            foreach (var tk in s.Split(','))
            {
                var p = tk.Split(':');
                // Names are trimmed; int.Parse throws FormatException when a count is not a whole
                // number.
                l.Add(new KeyValuePair<string, int>(p[0].Trim(), p.Length > 1 ? int.Parse(p[1]) : 1));
            }
            return l;
        }

        // ---- notes and results
        // tone: 0 = guidance line, 1 = solved, 2 = wrong.
        void Note(TextMeshProUGUI t, string s, int tone)
        {
            // A missing or destroyed text object is ignored.
            if (!t) return;
            bool any = !string.IsNullOrEmpty(s);
            // The text's parent is its box, so an empty message hides the whole box instead of
            // showing it empty.
            t.transform.parent.gameObject.SetActive(any);
            SetText(t, s);
            var back = t.transform.parent.GetComponent<Image>();
            // Tones 1 and 2 pick their own background and stroke colours; any other tone gets the
            // accent ones.
            if (back) back.color = tone == 1 ? Hex("17301f") : tone == 2 ? Hex("3a1c1c") : CAccentSoft;
            var stroke = t.transform.parent.Find("Stroke");
            if (stroke) stroke.GetComponent<Image>().color = tone == 1 ? Fade(CGood, 0.7f) : tone == 2 ? Fade(CBad, 0.7f) : CRim;
            // Only a non-empty solved or wrong message reaches the result line and ShowResult; a
            // guidance line or empty text clears the result line.
            ResultTo3D(any && tone != 0 ? s : "", tone);
            if (any && tone != 0) ShowResult(s, tone);
        }

        /// <summary>
        /// Creates a centred, wrapping label at height y, width wide and 1.2 tall, and hides it.
        /// </summary>
        TextMeshPro ResultLabel(Transform parent, float y, float width)
        {
            var l = Label(parent, "", CGood, 2.3f, "Result Label");
            l.transform.localPosition = new Vector3(0f, y, 0f);
            l.textWrappingMode = TextWrappingModes.Normal;
            l.rectTransform.sizeDelta = new Vector2(width, 1.2f);
            l.alignment = TextAlignmentOptions.Center;
            l.gameObject.SetActive(false);
            return l;
        }

        // Puts the first sentence of a result on the result line; the 3D label stays hidden.
        void ResultTo3D(string s, int tone)
        {
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            var text = s;
            // Cuts at the first '।' or '!' only when that mark is neither the first nor the last
            // character. "ঠিক! আরও দেখুন" becomes "ঠিক!", but a message whose only mark ends it is
            // kept whole.
            int brk = text.IndexOfAny(new[] { '।', '!' });
            if (brk > 0 && brk < text.Length - 1) text = text.Substring(0, brk + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(text));
            if (string.IsNullOrEmpty(text)) return;
            SetText(_resultLine, text);
            // Any tone other than 1 gets the second colour; empty text has already returned, so
            // tone 0 never reaches this line.
            _resultLine.color = tone == 1 ? Hex("8ce99a") : Hex("ff8a80");
        }

        // ---- meters, sliders, blocks
        Meter MakeMeter(Transform parent, string label, Color fill)
        {
            // Label, track and value text share one row. The fixed 122 label width, set on a fresh
            // build, gives each meter's bar the same start.
            var row = HBox(parent, 10f, TextAnchor.MiddleLeft, "Meter");
            var l = Txt(row, label, 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) { var le = Get<LayoutElement>(l.gameObject); le.minWidth = le.preferredWidth = 122f; }
            var track = Plain(row, "Bar", new Color(1f, 1f, 1f, 0.12f), 0f, 14f, 7f);
            if (_fresh) Flex(track.gameObject, 1f);
            var fillRect = UiRect("Fill", track.transform, true);
            // isNew holds the _fresh value for the fill setup. The fill is stretched over the
            // whole track here, and SetMeter later narrows it by moving anchorMax.
            var isNew = _fresh;
            var fillImg = Get<Image>(fillRect.gameObject);
            if (isNew)
            {
                fillRect.anchorMin = Vector2.zero; fillRect.anchorMax = Vector2.one;
                fillRect.offsetMin = fillRect.offsetMax = Vector2.zero;
                fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.color = fill; fillImg.raycastTarget = false;
            }
            var v = Txt(row, "", 15f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            return new Meter { fill = fillRect, fillImg = fillImg, value = v };
        }

        // The fill runs from the left edge to f; a near-empty fill is hidden.
        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            // Example: f 0.4 puts the fill's right anchor at 40% of the track. Ratios above 1 fill
            // the bar, and at 0.005 or less the fill is hidden.
            f = Mathf.Clamp01(f);
            m.fill.anchorMax = new Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// Puts label and value in a head row with the slider from MakeSlider below it in parent.
        /// The returned value text is the one the caller writes the current value into.
        /// </summary>
        TextMeshProUGUI SliderRow(Transform parent, string label, out Slider s, float min, float max, Color fill, UnityAction<float> change)
        {
            var head = HBox(parent, 8f, TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(head, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label");
            if (_fresh) Flex(l.gameObject, 1f);
            var v = Txt(head, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value");
            s = MakeSlider(parent, label, min, max, fill, change);
            return v;
        }

        /// <summary>
        /// Adds a section header only when title is non-empty.
        /// </summary>
        RectTransform Block(Transform parent, string objName, string title)
        {
            var g = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(g, title, "");
            return g;
        }

        // ---- guide card and pointers
        void ClearGuideRefs()
        {
            // Empties the guide's row, target and halo lists and drops the tag, so a rebuild keeps
            // no references to the old objects.
            _gRows.Clear(); _gOn.Clear(); _gTargets.Clear(); _gHalos.Clear();
            _gTag = null;
        }

        // The step list; Guide fills it. The card itself stays hidden behind the panel's own list.
        void BuildGuideCard(Transform content)
        {
            // The card goes under _mid and the tag under _uiRoot. GuideRows rows are made up
            // front, so Guide can show at most that many steps.
            var card = Card(_mid, "Guide Card", Hex("141a3a", 0.96f), 12f, new RectOffset(12, 12, 10, 12), 6f);
            _gCard = card.gameObject;
            _gTitle = Txt(card, "এখন কী করবেন", 17f, CGold, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Title");
            for (int i = 0; i < GuideRows; i++)
            {
                var row = HBox(card, 10f, TextAnchor.MiddleLeft, "Step");
                var bg = Get<Image>(row.gameObject);
                // Row styling is written only on a fresh build; Guide recolours the rows on every
                // call anyway.
                if (_fresh) { bg.sprite = Round; bg.type = Image.Type.Sliced; bg.raycastTarget = false; }
                var badge = Plain(row, "Number", CMuted, 28f, 28f, 14f);
                var num = Txt(badge.transform, EquilibriumContent.Bn(i + 1), 15f, Hex("0b0f22"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                var text = Txt(row, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh) Flex(text.gameObject, 1f);
                _gRows.Add(new GuideRow { go = row.gameObject, bg = bg, badge = badge, num = num, text = text });
            }
            _gTag = UiRect("Guide Tag", _uiRoot, false);
            var tagImg = Get<Image>(_gTag.gameObject);
            tagImg.sprite = Round; tagImg.type = Image.Type.Sliced;
            tagImg.color = CGold; tagImg.raycastTarget = false;
            // Pivot and anchors sit at the tag's bottom centre, with its height set to 30 and its
            // width left as it is.
            _gTag.pivot = new Vector2(0.5f, 0f);
            _gTag.anchorMin = _gTag.anchorMax = new Vector2(0.5f, 0f);
            _gTag.sizeDelta = new Vector2(_gTag.sizeDelta.x, 30f);
            _gTagText = Txt(_gTag, "এখানে চাপুন", 15f, Hex("2b1d00"), FontStyles.Bold, TextAlignmentOptions.Center, "Text");
            _gTagText.textWrappingMode = TextWrappingModes.NoWrap;
            _gTag.gameObject.SetActive(false);
        }

        // Fills the step rows: done steps green, the current one highlighted, the rest muted.
        void Guide(string[] steps, int cur)
        {
            // Null steps are treated as an empty list.
            _gSteps = steps ?? new string[0];
            _gCur = cur;
            // _gDone collects step texts, not indices, and nothing here clears it. A step once
            // passed stays done in later calls, and so does any step in another list with the same
            // text.
            for (int i = 0; i < cur && i < _gSteps.Length; i++) _gDone.Add(_gSteps[i]);
            bool allDone = true;
            foreach (var s in _gSteps) allDone &= _gDone.Contains(s);
            // The order of the tests means _gSteps[cur] is read only when cur is inside the list.
            _gMute = _gClosed || allDone || cur >= _gSteps.Length || _gDone.Contains(_gSteps[cur]);
            // The card is hidden on every call; only its rows and title are kept current.
            if (_gCard) _gCard.SetActive(false);
            for (int i = 0; i < _gRows.Count; i++)
            {
                var row = _gRows[i];
                bool shown = i < _gSteps.Length;
                row.go.SetActive(shown);
                if (!shown) continue;
                SetText(row.text, _gSteps[i]);
                bool done = i < cur, now = i == cur;
                // Passed steps get a faint background, the current one the highlight colour, later
                // ones none.
                row.bg.color = now ? Hex("2e2463") : new Color(1f, 1f, 1f, done ? 0.03f : 0f);
                row.badge.color = done ? CGood : now ? CGold : Hex("343a66");
                row.text.color = now ? Color.white : done ? Fade(CGood, 0.85f) : CMuted;
            }
            // Example: three steps with cur 1 gives "ধাপ ২/৩"; cur 3 or more gives the all-done
            // line.
            if (_gTitle)
                SetText(_gTitle, cur >= _gSteps.Length
                    ? "সব ধাপ শেষ! আবার করে দেখতে পারেন"
                    : "এখন কী করবেন · ধাপ " + EquilibriumContent.Bn(Mathf.Min(cur + 1, _gSteps.Length)) + "/" + EquilibriumContent.Bn(_gSteps.Length));
        }

        /// <summary>
        /// Both forward to PointAll, leaving the other kind of target null.
        /// </summary>
        void Point(params Pill[] dock) => PointAll(dock, null);

        void PointPanel(params RectTransform[] panel) => PointAll(null, panel);
    }
}
