/*
 * Builds shared pieces for the concept lab's pages: ball-and-stick radical models with an optional
 * charge aura, multiple-choice question cards, text tables, simple 3D bench apparatus, pooled
 * spark particles, drifting motes and confetti materials. Question cards are created once by
 * MakeAsk and registered in _asks. AskShow, AskPick and AskNext then move each card between an
 * unanswered state and a revealed state through its index, picked, revealed and solved fields. The
 * apparatus kits return handle objects whose parts are positioned later by SetBurner and by the
 * kits' own methods. Sparks and motes are placed under _view and added to _billboards, and they
 * are moved only when StepSparks and StepMotes are called with a time step or time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ui = UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch1.Concept
{
    public partial class ConceptLab : MonoBehaviour
    {
        // Every radical in the course is sampled from one family and sized to one
        // scale, so the whole module reads as a class rather than a gallery.
        RadModel RadGroup(Transform parent, string key, int q, bool aura)
        {
            // RadAtoms fills the three parallel lists for this key, and bonds refer to atoms by
            // their index in those lists. Each atom's starting position is also kept in m.home, so
            // the model's resting layout stays on record after its atoms move.
            var m = new RadModel { root = Node(key, parent).transform };
            var names = new List<string>(); var positions = new List<Vector3>(); var bonds = new List<Vector2Int>();
            RadAtoms(key, names, positions, bonds);
            for (int i = 0; i < names.Count; i++)
            {
                // Atoms are drawn at 85% of the radius ElRad gives, so neighbours at bond distance
                // overlap less. Names get a 1-based suffix, so a key with two identical atoms such
                // as "O" gives "O 1" and "O 2".
                var atom = Atom(m.root, names[i] + " " + (i + 1), names[i], ElRad(names[i]) * 0.85f);
                atom.transform.localPosition = positions[i];
                m.atoms.Add(atom.transform);
                m.home.Add(positions[i]);
            }
            foreach (var b in bonds) m.bonds.Add(Bond(m.root, positions[b.x], positions[b.y]));
            float ext = 0f;
            // ext is the largest distance of any atom from the group's origin. For example, a
            // farthest atom at 1.2 gives ext 1.2 and m.ext 1.75 after the 0.55 margin.
            foreach (var p in positions) ext = Mathf.Max(ext, p.magnitude);
            m.ext = ext + 0.55f; // ion reach, for the error margins

            if (!aura) return m;
            // With no aura the model is returned before any colour or glow work. The sign of q
            // picks the colour and its size sets the strength. For q = -2: magn 2, material key
            // "aura_neg2", alpha 0.07 + 0.08 = 0.15, emission col × 0.25 and glow alpha 0.41, with
            // the glow spanning 2.6 × ext.
            var col = q > 0 ? CPos : CNeg;
            int magn = Mathf.Abs(q);
            m.aura = Ball(m.root, "Aura", m.ext,
                () => Glass("aura_" + (q > 0 ? "pos" : "neg") + magn, new Color(col.r, col.g, col.b, 0.07f + 0.04f * magn), 0.9f, col * (0.15f + 0.05f * magn)));
            m.glow = Glow(m.root, new Color(col.r, col.g, col.b, 0.25f + 0.08f * magn), m.ext * 2.6f, "Aura Glow");
            return m;
        }

        /// <summary>
        /// Euclid's algorithm by recursion. Gcd(12, 8) → Gcd(8, 4) → Gcd(4, 0) = 4, and Gcd(0, 0)
        /// returns 0.
        /// </summary>
        static int Gcd(int a, int b) { return b == 0 ? a : Gcd(b, a % b); }

        // ---- knowledge checks --------------------------------------------------------
        // Every page closes with a question. A slide teaches; a question makes the reader
        // choose, and choosing is what the exam asks for. Answers live in ConceptContent so
        // the quiz cannot drift from the lesson it tests.

        Ask MakeAsk(Transform parent, string objName, ConceptContent.Quiz[] list, Action<int, bool> onAnswer = null)
        {
            // key identifies this card in the Done and Hint calls. With no onAnswer, AskPick's
            // callback step does nothing.
            var a = new Ask { list = list, onAnswer = onAnswer, key = objName };
            a.card = Card(parent, objName, CAccentSoft, 12f, new RectOffset(12, 12, 10, 12), 8f);
            var head = HBox(a.card, 8f, TextAnchor.MiddleLeft, "Ask Header");
            var eye = Txt(head, "প্রশ্ন", 14f, CAccent, FontStyles.Bold, TextAlignmentOptions.Left, "Eyebrow");
            // The eyebrow gets the flexible space only when _fresh is set, which pushes the count
            // label to the right edge.
            if (_fresh) Flex(eye.gameObject, 1);
            a.count = Txt(head, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.Right, "Count");
            a.q = InfoText(a.card, "", 16f, CInk, "Question");

            // enough pills for the longest answer set, so a card never needs rebuilding
            int max = 0;
            // For question sets with 4, 3 and 2 options, this builds 4 pills. AskShow then hides
            // whichever pills a shorter question doesn't use.
            foreach (var x in list) if (x.opts.Length > max) max = x.opts.Length;
            var col = VBox(a.card, 6f, "Answers");
            for (int i = 0; i < max; i++)
            {
                // k is copied inside the loop so each pill's callback reports its own index rather
                // than a shared loop variable.
                int k = i;
                var p = MakePill(col, "", 1, () => AskPick(a, k));
                WidePill(p);
                a.pills.Add(p);
            }
            a.next = MakePill(a.card, "পরের প্রশ্ন →", 0, () => AskNext(a));

            // The feedback note sits under the card, in the same parent, and AskPick and AskShow
            // write to it through a.msg.
            NoteCard(parent, out a.msg);
            _asks.Add(a);
            // Registering before AskShow(a, 0) means the card already shows question 1 when it is
            // returned.
            AskShow(a, 0);
            return a;
        }

        // A full-width row with the label pinned left, the way a book lays out an answer
        static void WidePill(Pill p)
        {
            if (p == null || !p.label) return;
            p.label.textWrappingMode = TextWrappingModes.Normal;
            p.label.alignment = TextAlignmentOptions.Left;
            Flex(p.label.gameObject, 1);
            // The label is given flexible width and the button's layout group is anchored left, so
            // long answers wrap inside the full row.
            var hlg = p.button.GetComponent<HorizontalLayoutGroup>();
            if (hlg) hlg.childAlignment = TextAnchor.MiddleLeft;
        }

        void AskShow(Ask a, int index)
        {
            if (a == null || a.list == null || a.list.Length == 0) return;
            // Any out-of-range index is clamped onto the list, so AskShow(a, 99) on a
            // five-question list shows the last question. Each call clears picked and revealed,
            // returning the card to the unanswered state.
            a.index = Mathf.Clamp(index, 0, a.list.Length - 1);
            a.picked = -1; a.revealed = false;
            var q = a.list[a.index];
            SetText(a.q, q.q);
            // The counter is 1-based. Index 2 of five questions gives "3/5", each number passed
            // through ConceptContent.Bn.
            SetText(a.count, ConceptContent.Bn(a.index + 1) + "/" + ConceptContent.Bn(a.list.Length));
            for (int i = 0; i < a.pills.Count; i++)
            {
                var p = a.pills[i];
                bool show = i < q.opts.Length; // fewer answers, fewer empty rows
                p.button.gameObject.SetActive(show);
                if (!show) continue;
                // Each visible pill is reset to its plain state, undoing any highlight or lock
                // left by the previous question's AskPick.
                SetPillText(p, q.opts[i]); SetPillOn(p, false); SetPillDisabled(p, false);
            }
            // The next button stays hidden and the note is cleared until an answer is picked.
            if (a.next != null) a.next.button.gameObject.SetActive(false);
            Note(a.msg, "", 0);
        }

        void AskPick(Ask a, int i)
        {
            // revealed blocks a second pick on the same question, so solved can only rise once per
            // question shown.
            if (a == null || a.revealed) return;
            var q = a.list[a.index];
            a.picked = i; a.revealed = true;
            bool right = i == q.ok;
            if (right) a.solved++;
            // After a right pick, only that pill stays on and it is coloured CRight. After a wrong
            // pick, both the chosen pill (CWrong) and the correct one (CRight) stay on. Every
            // other option is disabled.
            for (int o = 0; o < q.opts.Length && o < a.pills.Count; o++)
            {
                var p = a.pills[o];
                SetPillOn(p, o == q.ok || o == i);
                SetPillDisabled(p, o != q.ok && o != i); // lock what is no longer in play
                if (o == i && !right) p.fill.color = CWrong;
                if (o == q.ok) p.fill.color = CRight; // the right one stays marked
            }
            // The note reads as praise or as a correction that names the correct option, always
            // followed by q.why. The last argument is 1 for right and 2 for wrong.
            Note(a.msg, (right ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> সঠিক উত্তর: <b>" + q.opts[q.ok] + "</b>। ") + q.why, right ? 1 : 2);
            if (a.next != null)
            {
                a.next.button.gameObject.SetActive(true);
                // On the last question the button's label switches to the restart text, matching
                // AskNext's wrap back to question 1.
                SetPillText(a.next, a.index < a.list.Length - 1 ? "পরের প্রশ্ন →" : "আবার শুরু");
            }
            if (right)
            {
                Burst(Vector3.up * 1.2f, CPink, 26, 2.4f, 0.28f, 0.8f);
                // Celebrate runs only when the last question is answered right and every earlier
                // question in this run was also right, so solved equals the list length.
                if (a.index == a.list.Length - 1 && a.solved == a.list.Length)
                    Celebrate(Vector3.zero);
            }
            // Done receives the card key joined with the question index, giving one entry per
            // question.
            Done(a.key + a.index);
            a.onAnswer?.Invoke(a.index, right);
            UpdateBadge();
        }

        void AskNext(Ask a)
        {
            if (a == null) return;
            // From the last question this wraps to the first and clears solved, so a new run needs
            // all questions right again to celebrate.
            if (a.index >= a.list.Length - 1) { a.solved = 0; AskShow(a, 0); }
            else AskShow(a, a.index + 1);
            UpdateBadge();
        }

        // Start the whole set over. Each page covers a lot of ground, and going back to
        // tick off questions separately is tedious when the reader only needs a refresher.
        void AskReset(Ask a)
        {
            if (a == null) return;
            // Clearing solved before AskShow puts the card back to a fresh run from question 1.
            a.solved = 0;
            AskShow(a, 0);
        }

        // the page's active question, pointed at - unanswered guides to the answers
        bool AskGuide(Ask a)
        {
            // Returns false and shows nothing when the card is missing or not active in the
            // hierarchy.
            if (a == null || !a.card || !a.card.gameObject.activeInHierarchy) return false;
            // Revealed cards point at the next button, and unanswered cards point at the answer
            // column (the first pill's parent). The "n" in the key keeps the two hints for the
            // same question apart.
            if (a.revealed) Hint(a.key + "n" + a.index, new[] { a.next }, Array.Empty<RectTransform>());
            else Hint(a.key + a.index, null, new[] { (RectTransform)a.pills[0].button.transform.parent });
            return true;
        }


        // ---- tables --------------------------------------------------------------------

        void GridRow(Transform parent, string[] cells, bool header, UnityEngine.Events.UnityAction click,
            out List<TextMeshProUGUI> list, out Image bg, float firstFlex = 1.6f)
        {
            var row = UiRect(header ? "Header" : "Row", parent, true);
            // A bare rect, not a Card: a second vertical layout inside would re-root settling.
            bg = Get<Image>(row.gameObject);
            // All styling happens only when _fresh is set. The click listener below is attached on
            // every call.
            if (_fresh)
            {
                bg.sprite = Round; bg.type = Image.Type.Sliced; bg.pixelsPerUnitMultiplier = 3.5555556f;
                // Header rows get a fully transparent background and data rows a faint white one.
                // raycastTarget is on only for clickable rows, so plain rows don't catch clicks.
                bg.color = header ? new Color(0, 0, 0, 0) : new Color(1, 1, 1, 0.03f);
                bg.raycastTarget = click != null;
                var hg = Get<HorizontalLayoutGroup>(row.gameObject);
                hg.padding = new RectOffset(6, 6, 6, 6); hg.spacing = 4f;
                hg.childAlignment = TextAnchor.MiddleLeft; hg.childControlWidth = hg.childControlHeight = true; hg.childForceExpandWidth = true; hg.childForceExpandHeight = false;
            }
            if (click != null)
            {
                var b = Get<Button>(row.gameObject);
                if (_fresh)
                {
                    b.targetGraphic = bg; b.navigation = new Navigation { mode = Navigation.Mode.None };
                    // Colour values above 1 with a 1.5 multiplier make the hovered row brighten
                    // past its base tint.
                    var c = b.colors; c.highlightedColor = new Color(1.3f, 1.3f, 1.4f); c.colorMultiplier = 1.5f; b.colors = c;
                }
                b.onClick.AddListener(click);
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                // Header cells use 13pt muted bold text. In data rows, the first column is 15pt
                // white bold and the rest are 14pt CStageInk regular.
                var t = Txt(row, cells[i], header ? 13f : (i == 0 ? 15f : 14f),
                    header ? CMuted : (i == 0 ? Color.white : CStageInk),
                    (header || i == 0) ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.Center, "Cell");
                // The first column gets a flex of firstFlex against 1 for the others, so with the
                // default of 1.6 it is wider than each other column.
                if (_fresh) { t.lineSpacing = 0f; Flex(t.gameObject, i == 0 ? firstFlex : 1f); }
                list.Add(t);
            }
        }

        List<List<TextMeshProUGUI>> Table(Transform parent, string objName, string title, string[] head, string[][] rows, float firstFlex = 1.6f)
        {
            var col = Block(parent, objName, title);
            // The header's cell list and background are discarded. Only data rows are returned, in
            // input order, so outCells[r][c] is row r, column c of rows.
            GridRow(col, head, true, null, out _, out _, firstFlex);
            var outCells = new List<List<TextMeshProUGUI>>();
            foreach (var r in rows) { GridRow(col, r, false, null, out var c, out _, firstFlex); outCells.Add(c); }
            return outCells;
        }

        /// <summary>
        /// Each property calls Lit, Glass or Unlit anew with a fixed name and fixed settings, one
        /// per bench surface kind.
        /// </summary>
        Material SolidMat { get { return Lit("bench_solid", Color.white, 0.55f, 0.05f, Color.black); } }
        Material MetalMat { get { return Lit("bench_metal", Color.white, 0.8f, 0.85f, Color.black); } }
        Material GlassMat { get { return Glass("bench_glass", CGlassTint, 0.95f, Color.black); } }
        Material LiquidMat { get { return Glass("bench_liquid", CWater, 0.9f, Color.black); } }
        Material GlowMat { get { return Unlit("bench_glow", Color.white, true, GlowTex, true); } }

        // any surface in the combination pools one primitive mesh instead of minting
        // another asset at runtime.
        MeshRenderer Part3D(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale, Color c, Color emission = default)
        {
            var m = MeshObj(parent, objName, mesh, mat, scale, false);
            // Position and scale are set again after MeshObj so the part sits exactly at pos with
            // the given scale, and Tint then applies colour and optional emission.
            m.transform.localPosition = pos; m.transform.localScale = scale;
            Tint(m, c, emission);
            return m;
        }

        MeshRenderer Box(Transform parent, string objName, Vector3 pos, Vector3 size, Color c, Color emission = default)
        {
            return Part3D(parent, objName, BoxMesh, SolidMat, pos, size, c, emission);
        }
        MeshRenderer Cyl(Transform parent, string objName, Vector3 pos, float radius, float height, Color c, Color emission = default)
        {
            // Scale is diameter on x and z and height on y, so a radius of 0.1 and height 0.6
            // gives (0.2, 0.6, 0.2).
            return Part3D(parent, objName, CylMesh, SolidMat, pos, new Vector3(radius * 2, height, radius * 2), c, emission);
        }
        MeshRenderer Orb(Transform parent, string objName, Vector3 pos, float radius, Color c, Color emission = default)
        {
            return Part3D(parent, objName, SphereMesh, SolidMat, pos, Vector3.one * radius * 2, c, emission);
        }

        Mesh BeakerMesh
        {
            get
            {
                // Profile points run from the centre of the base out to the rim. The first
                // coordinate tops out near 0.5 and the second near 1, matching Beaker's scaling by
                // radius × 2 across and height up.
                return Persist("mesh_bench_beaker", delegate
                {
                    // rounded base, parallel walls, pouring lip
                    return Lathe("BenchBeaker", new[]
                    {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.04f),
                        new Vector2(0.50f, 1f), new Vector2(0.54f, 1.03f), new Vector2(0.55f, 1.05f)
                    }, 64);
                });
            }
        }

        // ---- shared 3D kits -----------------------------------------------------------
        // One beaker / burner / thermometer / bench, so every device stops hand-rolling its
        // flask out of a stretched cylinder and a coloured quad.

        BeakerKit Beaker(Transform parent, string objName, Vector3 pos, float radius, float height, float fill)
        {
            // The liquid starts at unit scale and k.Level(fill) sizes it. The glass is scaled to
            // the requested radius and height.
            var k = new BeakerKit { radius = radius, height = height };
            k.root = Node(objName, parent).transform; k.root.localPosition = pos;
            k.liquid = Part3D(k.root, "Liquid", CylMesh, LiquidMat, Vector3.zero, Vector3.one, CWater);
            k.glass = Part3D(k.root, "Glass", BeakerMesh, GlassMat, Vector3.zero, new Vector3(radius * 2f, height, radius * 2f), CGlassTint);
            k.Level(fill);
            return k;
        }

        ThermoKit Thermometer(Transform parent, string objName, Vector3 pos, float length, float min, float max)
        {
            var k = new ThermoKit { length = length, min = min, max = max };
            k.root = Node(objName, parent).transform; k.root.localPosition = pos;
            // The tube is centred at half its length, so it runs from the bulb at the origin up to
            // length.
            Part3D(k.root, "Tube", CylMesh, GlassMat, new Vector3(0f, length * 0.5f, 0f), new Vector3(0.13f, length, 0.13f), Hex("e9f2ff", 0.3f));
            Orb(k.root, "Bulb", Vector3.zero, 0.09f, Hex("e03131", 1f), Hex("e03131", 1f) * 0.6f);
            k.columnR = Part3D(k.root, "Column", CylMesh, SolidMat, Vector3.zero, Vector3.one, Hex("e03131", 1f), Hex("e03131", 1f) * 0.5f);
            k.column = k.columnR.transform;
            // Five ticks are spaced from 8% to 98% of the length. For length 2 they fall at 0.16,
            // 0.61, 1.06, 1.51 and 1.96.
            for (int i = 0; i <= 4; i++)
                Box(k.root, "Tick " + i, new Vector3(0.09f, length * (0.08f + 0.9f * i / 4f), 0f), new Vector3(0.08f, 0.012f, 0.01f), Hex("dbe4ff", 1f));
            k.label = Label(k.root, "", Hex("ffd6e2", 1f), 2.4f, "Temperature Label");
            // The label floats 0.35 above the tube's top, and k.Set(min) starts the reading at the
            // low end of the range.
            k.label.transform.localPosition = new Vector3(0f, length + 0.35f, 0f);
            k.Set(min);
            return k;
        }

        BurnerKit Burner(Transform parent, string objName, Vector3 pos)
        {
            var k = new BurnerKit();
            k.root = Node(objName, parent).transform; k.root.localPosition = pos;
            Cyl(k.root, "Base", new Vector3(0f, 0.06f, 0f), 0.42f, 0.12f, Hex("343a40", 1f));
            Cyl(k.root, "Stem", new Vector3(0f, 0.42f, 0f), 0.10f, 0.62f, Hex("868e96", 1f));
            k.flameR = Part3D(k.root, "Flame", ConeMesh, Unlit("bench_flame", Color.white, true, null, true),
                new Vector3(0f, 0.95f, 0f), new Vector3(0.22f, 0.50f, 0.22f), Hex("4dabf7", 0.8f));
            k.flame = k.flameR.transform;
            k.glow = Glow(k.root, Hex("ff922b", 0.8f), 1.4f, "Flame Glow");
            k.glow.localPosition = new Vector3(0f, 0.95f, 0f);
            // Calling with zero power leaves a new burner unlit, with flame and glow hidden.
            SetBurner(k, 0f);
            return k;
        }

        // power 0..1 - flame height and hue are the two things a reader reads off heat
        void SetBurner(BurnerKit k, float power)
        {
            // Power is clamped to 0..1, and anything at or below 0.01 counts as off.
            if (k == null || !k.flame) return;
            k.power = Mathf.Clamp01(power);
            bool lit = k.power > 0.01f;
            k.flame.gameObject.SetActive(lit);
            k.glow.gameObject.SetActive(lit);
            if (!lit) return;
            // Two sines at different rates make an uneven flicker between 0.87 and 1.13. Since it
            // reads Time.time, the flame only moves if this is called every frame.
            float flick = 1f + 0.08f * Mathf.Sin(Time.time * 23f) + 0.05f * Mathf.Sin(Time.time * 37f);
            // At power 1, height is 0.7 × flicker, and at 0.5 it is 0.475 × flicker.
            float h = (0.25f + 0.45f * k.power) * flick;
            k.flame.localScale = new Vector3(0.18f + 0.08f * k.power, h, 0.18f + 0.08f * k.power);
            // The centre rises by half the height. For a mesh that spans equally each side of its
            // pivot, this keeps the flame's base at 0.73 while it grows.
            k.flame.localPosition = new Vector3(0f, 0.73f + h * 0.5f, 0f);
            // Colour moves from the first hex colour at no power to the second at full power, an
            // even mix at 0.5. The glow grows from 0.8 to 1.9.
            TintColor(k.flameR, Color.Lerp(Hex("ffa94d", 0.85f), Hex("4dabf7", 0.85f), k.power));
            k.glow.localScale = Vector3.one * (0.8f + 1.1f * k.power);
        }
        Mesh BottleMesh
        {
            get
            {
                return Persist("mesh_bench_bottle", delegate
                {
                    // The profile narrows from a 0.5 body to a neck of about 0.2 and closes at the
                    // top centre.
                    return Lathe("BenchBottle", new[]
                    {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.05f),
                        new Vector2(0.50f, 0.66f), new Vector2(0.42f, 0.78f), new Vector2(0.20f, 0.86f),
                        new Vector2(0.18f, 0.97f), new Vector2(0.20f, 1.0f), new Vector2(0f, 1f)
                    }, 48);
                });
            }
        }
        Mesh FunnelMesh
        {
            get
            {
                return Persist("mesh_bench_funnel", delegate
                {
                    // The profile starts at a 0.07 stem radius rather than the centre, so the
                    // spout stays open, then flares to a 0.5 mouth.
                    return Lathe("BenchFunnel", new[]
                    {
                        new Vector2(0.07f, 0f), new Vector2(0.07f, 0.45f), new Vector2(0.5f, 1f), new Vector2(0.52f, 1.02f)
                    }, 48);
                });
            }
        }
        Mesh FlaskMesh
        {
            get
            {
                return Persist("mesh_bench_flask", delegate
                {
                    // The profile narrows from a 0.5 base to a 0.17 neck at about 0.72 of the
                    // height, then ends in a slight lip.
                    return Lathe("BenchFlask", new[]
                    {
                        new Vector2(0f, 0f), new Vector2(0.46f, 0f), new Vector2(0.50f, 0.06f),
                        new Vector2(0.20f, 0.72f), new Vector2(0.17f, 0.78f), new Vector2(0.17f, 1f), new Vector2(0.20f, 1.02f)
                    }, 48);
                });
            }
        }

        // a table edge, so the bench reads as furniture rather than a wall
        void BenchTop(Transform parent, Vector3 pos, Vector3 size)
        {
            Box(parent, "Bench Top", pos, size, Hex("2b3a67", 1f));
            // The edge strip sits 0.04 below the top's underside, near its −z face, with a faint
            // emission.
            Box(parent, "Bench Edge", pos + new Vector3(0f, -size.y * 0.5f - 0.04f, -size.z * 0.5f + 0.03f), new Vector3(size.x, 0.08f, 0.06f), Hex("7fa6ff", 1f), Hex("7fa6ff", 1f) * 0.3f);
        }



        // ---- shared animation helpers -------------------------------------------------
        // Each device ticks at its own rate in UI time; these keep those waves in one place
        // so a page's motion still reads as one chemistry, not a handful of private sines.

        static float Wave(float t, float speed, float amp, float phase = 0f) { return amp * Mathf.Sin(t * speed + phase); }
        /// <summary>
        /// The range is split in half. t = 0.25 gives Lerp(a, b, 0.5) and t = 0.75 gives Lerp(b, c,
        /// 0.5), and values past 0 or 1 clamp to a or c.
        /// </summary>
        static Color Lerp3(Color a, Color b, Color c, float t) { return t < 0.5f ? Color.Lerp(a, b, t * 2f) : Color.Lerp(b, c, (t - 0.5f) * 2f); }


        // Billboards face the camera rather than read as flat UI in space. Pooled: they are
        // reused instead of being created and destroyed as the effect plays out.
        Material SparkMat { get { return Unlit("spark_white", Color.white, true, GlowTex, true); } }

        void BuildSparks()
        {
            _sparkRoot = Node("Sparks", _view).transform;
            // All SparkCount sparks are made up front, inactive. They share one quad mesh and
            // material with shadows off, and each is also added to _billboards.
            for (int i = 0; i < SparkCount; i++)
            {
                var go = Node("Spark", _sparkRoot);
                var mf = Get<MeshFilter>(go);
                var mr = Get<MeshRenderer>(go);
                mf.sharedMesh = QuadMesh;
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                go.SetActive(false);
                _billboards.Add(go.transform);
                _sparks.Add(new Spark { t = go.transform, r = mr });
            }
        }

        /// <summary>Fire one particle. Reuses the next pooled slot in turn.</summary>
        void Spawn(Vector3 local, Vector3 vel, Color c, float size, float life, float drag = 0.96f)
        {
            // Nothing is spawned with an empty pool or outside play mode.
            if (_sparks.Count == 0 || !Application.isPlaying) return;
            var s = _sparks[_sparkNext];
            // Slots are taken round-robin, so once all are busy the slot started longest ago is
            // overwritten. With 3 slots and _sparkNext at 2, slot 2 is used and the next spawn
            // takes slot 0.
            _sparkNext = (_sparkNext + 1) % _sparks.Count;
            s.t.gameObject.SetActive(true);
            s.t.localPosition = local;
            s.t.localScale = Vector3.one * size;
            // Life is held to at least 0.05 s, and max keeps the starting life so StepSparks can
            // fade by the ratio.
            s.v = vel; s.c = c; s.size = size; s.life = s.max = Mathf.Max(0.05f, life); s.drag = drag;
            TintColor(s.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
        }

        /// <summary>A burst flung from a point in local space.</summary>
        void Burst(Vector3 local, Color c, int n, float speed, float size, float life)
        {
            // Each particle gets a random direction at 40–100% of speed and 60–100% of life. An n
            // larger than the pool reuses sparks from this same burst.
            for (int i = 0; i < n; i++)
                Spawn(local, UnityEngine.Random.onUnitSphere * (speed * UnityEngine.Random.Range(0.4f, 1f)),
                    c, size, life * UnityEngine.Random.Range(0.6f, 1f));
        }
        void StepSparks(float dt)
        {
            // A zero or negative step leaves every spark unchanged.
            if (dt <= 0f) return;
            foreach (var s in _sparks)
            {
                if (s.life <= 0f) continue;
                s.life -= dt;
                // A spark whose life runs out this step is hidden and skipped. Already-dead sparks
                // are skipped without work.
                if (s.life <= 0f) { s.t.gameObject.SetActive(false); continue; }
                s.t.localPosition += s.v * dt;
                // Drag is defined per 60 fps frame and scaled by real time. drag 0.96 over dt =
                // 1/30 gives 0.96² ≈ 0.922, the same as two 60 fps frames.
                s.v *= Mathf.Pow(s.drag, dt * 60f);
                float f = s.life / s.max; // fade out and shrink over the last of its life
                // Size shrinks linearly from full to 40% and alpha from glowStrength to 0 as the
                // remaining fraction f falls to 0.
                s.t.localScale = Vector3.one * (s.size * (0.4f + 0.6f * f));
                TintColor(s.r, new Color(s.c.r, s.c.g, s.c.b, Mathf.Clamp01(f * glowStrength)));
            }
        }
        void ClearSparks()
        {
            // Zero life makes StepSparks skip each spark until Spawn reuses it.
            foreach (var s in _sparks) { s.life = 0f; if (s.t) s.t.gameObject.SetActive(false); }
        }

        /// <summary>Ambient motes that drift around a point, for the particle viewers in the class.</summary>
        void BuildMotes(int count, Vector3 box, Vector3 center, Color tint)
        {
            var root = Node("Motes", _view).transform;
            // The fixed seed gives the same mote layout and motion on every build.
            var rng = new System.Random(17);
            // R returns a value from a up to h, for example R(-1, 1) anywhere in that range.
            float R(float a, float h) { return a + (float)rng.NextDouble() * (h - a); }
            for (int i = 0; i < count; i++)
            {
                var go = Node("Mote", root);
                Get<MeshFilter>(go).sharedMesh = QuadMesh;
                var mr = Get<MeshRenderer>(go);
                mr.sharedMaterial = SparkMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _billboards.Add(go.transform);
                var c = Color.Lerp(tint, Color.white, R(0f, 0.5f));
                var m = new Mote
                {
                    t = go.transform,
                    r = mr,
                    c = c,
                    home = center + new Vector3(R(-box.x, box.x), R(-box.y, box.y), R(-box.z, box.z)),
                    amp = new Vector3(R(0.2f, 0.6f), R(0.2f, 0.5f), R(0.2f, 0.6f)),
                    ph = R(0f, 6.28f),
                    sp = R(0.15f, 0.45f),
                    size = R(0.04f, 0.12f),
                    a = R(0.15f, 0.45f),
                };
                go.transform.localPosition = m.home;
                go.transform.localScale = Vector3.one * m.size;
                // Motes start at half their base alpha, and StepMotes sets the full animated
                // value.
                TintColor(mr, new Color(c.r, c.g, c.b, m.a * 0.5f));
                _motes.Add(m);
            }
        }
        void StepMotes(float t)
        {
            foreach (var m in _motes)
            {
                if (!m.t) continue;
                // Each mote's own speed and phase keep them out of step. The unequal rates per
                // axis keep each path from tracing a simple circle.
                float p = t * m.sp + m.ph;
                m.t.localPosition = m.home + new Vector3(
                    Mathf.Sin(p) * m.amp.x,
                    Mathf.Sin(p * 0.7f + 1.3f) * m.amp.y,
                    Mathf.Cos(p * 0.9f) * m.amp.z);
                // Twinkle runs from 0.1 to 1 and scales the mote's base alpha and glowStrength.
                float tw = 0.55f + 0.45f * Mathf.Sin(p * 3.1f);
                TintColor(m.r, new Color(m.c.r, m.c.g, m.c.b, m.a * tw * glowStrength));
            }
        }


        // ---- confetti ---------------------------------------------------------------
        Material ConfettiPaper(bool foil)
        {
            // There are two materials, one for foil and one for paper, each under its own Persist
            // key.
            return Persist(foil ? "mat_confetti_foil" : "mat_confetti_paper", delegate
            {
                var m = LitBase();
                m.name = foil ? "ConfettiFoil" : "ConfettiPaper";
                SetColor(m, Color.white); // the mesh carries the piece colour
                // HasProperty checks keep the setup from failing on a lit shader without these
                // properties. Foil is smoother and metallic, and paper is matte.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", foil ? 0.85f : 0.35f);
                if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", foil ? 0.75f : 0f);
                // double sided
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0f);
                m.doubleSidedGI = true;
                return m;
            });
        }
    }
}
