/*
 * Builds the relative-molecular-mass controls and info panes and the 3D nucleus model for the
 * isotope lab, and keeps the nucleus, electrons and readouts matched to the chosen proton and
 * neutron counts. The UI builders reuse existing objects and apply settings only when _fresh marks
 * an object as new, then store references such as _molRows, _segs, _formula and the challenge
 * texts for later updates. BuildNucleusStage creates fixed pools of hidden proton, neutron,
 * electron and comparison balls. SetIso is the central update: it clamps the counts, switches pool
 * members with Adjust, places them via LayoutNucleus, Slots and IsProtonSlot, rebuilds shells with
 * BuildElectrons and refreshes every label and pill. PickElement and PickNatural choose counts and
 * pass SetIso a reason code that selects the message shown.
 */
using System.Collections.Generic;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    public partial class IsotopeLab : MonoBehaviour
    {
        // ----- tab 4: relative molecular mass -----

        void BuildMoleculeControls(Transform content)
        {
            // The column built here is stored as the tab-4 control root at the end, so everything
            // added below becomes part of that tab.
            RectTransform col = VBox(content, 10f, "Molecule Panel");
            Section(col, "পরমাণুতে চাপুন, অণুতে যোগ হবে");

            RectTransform grid = UiRect("Atom Grid", col, true);
            // _fresh is copied into a local right after each builder call because the nested
            // UiRect, Txt and Get calls that follow can change it before the flag is checked
            // again.
            bool gridNew = _fresh;
            GridLayoutGroup gg = Get<GridLayoutGroup>(grid.gameObject);
            if (gridNew)
            {
                // Four fixed columns with 6-unit spacing leave three gaps, which is the 18
                // subtracted here. For example, a leftPanelWidth of 450 gives (450 − 32 − 18) / 4
                // = 100 units per cell.
                float cw = (leftPanelWidth - 32f - 18f) / 4f;
                gg.cellSize = new Vector2(cw, 64f);
                gg.spacing = new Vector2(6f, 6f);
                gg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                gg.constraintCount = 4;
                gg.childAlignment = TextAnchor.UpperLeft;
            }
            // One tappable card per entry in MolAtoms. Cards are looked up by name under the grid,
            // so a rebuild reuses the same card for the same symbol.
            for (int i = 0; i < IsotopeContent.MolAtoms.Length; i++)
            {
                IsotopeContent.MolAtom a = IsotopeContent.MolAtoms[i];
                RectTransform p = UiRect("Atom " + a.sym, grid, true);
                bool pNew = _fresh;
                Image im = Get<Image>(p.gameObject);
                if (pNew)
                {
                    im.sprite = Round;
                    im.type = Image.Type.Sliced;
                    im.pixelsPerUnitMultiplier = 3.2f;
                    im.color = CardIdle;
                    Depth(im, 2);
                }
                // The stroke is applied on every build, not only for new cards, and uses the
                // atom's colour at 60% strength.
                StrokeChild(p, Fade(Hex(a.col, 1f), 0.6f), 10f);
                RectTransform s = UiRect("Symbol", p, true);
                bool sNew = _fresh;
                TextMeshProUGUI sym = Get<TextMeshProUGUI>(s.gameObject);
                if (sNew)
                {
                    s.anchorMin = Vector2.zero;
                    s.anchorMax = Vector2.one;
                    s.offsetMin = new Vector2(0f, 18f);
                    s.offsetMax = new Vector2(0f, -2f);
                    sym.fontSize = 25f;
                    sym.fontStyle = FontStyles.Bold;
                    // H uses the ink colour and C uses a fixed grey. Every other atom uses its own
                    // colour.
                    sym.color = a.sym == "H" ? CInk : (a.sym == "C" ? Hex("adb5bd", 1f) : Hex(a.col, 1f));
                    sym.alignment = TextAlignmentOptions.Center;
                    sym.raycastTarget = false;
                    sym.text = a.sym;
                }
                RectTransform nm = UiRect("Name", p, true);
                bool nmNew = _fresh;
                TextMeshProUGUI name = Get<TextMeshProUGUI>(nm.gameObject);
                if (nmNew)
                {
                    nm.anchorMin = new Vector2(0f, 0f);
                    nm.anchorMax = new Vector2(1f, 0f);
                    nm.pivot = new Vector2(0.5f, 0f);
                    nm.anchoredPosition = new Vector2(0f, 4f);
                    nm.sizeDelta = new Vector2(0f, 18f);
                    if (banglaFont) name.font = banglaFont;
                    name.fontSize = 13f;
                    name.color = CMuted;
                    name.alignment = TextAlignmentOptions.Bottom;
                    name.textWrappingMode = TextWrappingModes.NoWrap;
                    name.raycastTarget = false;
                    name.text = P(a.name + " · " + IsotopeContent.Num(a.mass));
                }
                // The Button is configured only with its card (pNew), so its colours and disabled
                // navigation are set once and then kept.
                Button btn = Get<Button>(p.gameObject);
                if (pNew)
                {
                    btn.targetGraphic = im;
                    ColorBlock cbk = btn.colors;
                    cbk.highlightedColor = new Color(1.25f, 1.25f, 1.3f);
                    cbk.pressedColor = new Color(0.8f, 0.8f, 0.85f);
                    cbk.colorMultiplier = 1.4f;
                    btn.colors = cbk;
                    btn.navigation = new Navigation { mode = Navigation.Mode.None };
                }
                // The symbol is copied into a loop-local so each closure captures its own atom
                // rather than a shared variable.
                string sym2 = a.sym;
                // Listeners are cleared before adding, so rebuilding the panel leaves exactly one
                // AddAtom(+1) handler per card instead of stacking duplicates.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => AddAtom(sym2, 1));
                Get<AtomicCardFX>(p.gameObject);
            }

            RectTransform panelR = Card(col, "Formula Card", CPanelCard, 12f, new RectOffset(14, 14, 10, 12), 8f);
            _formula = Txt(panelR, "", 40f, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Formula");
            if (_fresh) _formula.lineSpacing = 0f;
            // The row list is rebuilt from scratch on every build, with one row per possible atom
            // type. Row i is later matched to entry i of _mol by MakeMolRow's handlers.
            _molRows.Clear();
            for (int a = 0; a < IsotopeContent.MolAtoms.Length; a++) _molRows.Add(MakeMolRow(panelR));

            // The mass bar is a horizontal layout whose children are the segments created below.
            // Each segment starts with zero preferred and minimum width, so an empty molecule
            // shows an empty track.
            RectTransform bar = UiRect("Mass Bar", panelR, true);
            bool barNew = _fresh;
            Image barImg = Get<Image>(bar.gameObject);
            if (barNew)
            {
                barImg.sprite = Round;
                barImg.type = Image.Type.Sliced;
                barImg.pixelsPerUnitMultiplier = 4f;
                barImg.color = new Color(1f, 1f, 1f, 0.08f);
                barImg.raycastTarget = false;
                HorizontalLayoutGroup blg = Get<HorizontalLayoutGroup>(bar.gameObject);
                blg.spacing = 2f;
                blg.childControlWidth = blg.childControlHeight = true;
                blg.childForceExpandWidth = false;
                blg.childForceExpandHeight = true;
                LayoutElement ble = Get<LayoutElement>(bar.gameObject);
                ble.minHeight = ble.preferredHeight = 28f;
            }
            _barGo = bar.gameObject;
            // One segment per atom type, in the same order as MolAtoms. Each Seg keeps the image,
            // layout element and label so later updates can resize and recolour it without
            // searching the hierarchy.
            _segs.Clear();
            for (int a = 0; a < IsotopeContent.MolAtoms.Length; a++)
            {
                RectTransform sg = UiRect("Segment", bar, true);
                bool sgNew = _fresh;
                Image si = Get<Image>(sg.gameObject);
                LayoutElement sle = Get<LayoutElement>(sg.gameObject);
                if (sgNew)
                {
                    si.sprite = Round;
                    si.type = Image.Type.Sliced;
                    si.pixelsPerUnitMultiplier = 6f / 1.125f;
                    si.raycastTarget = false;
                    sle.preferredWidth = 0f;
                    sle.minWidth = 0f;
                }
                TextMeshProUGUI st = Txt(sg, "", 13f, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Text");
                if (_fresh)
                {
                    Stretch(st.rectTransform, 0f, 0f, 0f, 0f);
                    st.textWrappingMode = TextWrappingModes.NoWrap;
                    // The segment label ignores layout so that it does not add to the segment's
                    // width, which is then set only by the LayoutElement.
                    Get<LayoutElement>(st.gameObject).ignoreLayout = true;
                }
                _segs.Add(new Seg { img = si, le = sle, text = st });
            }

            MakePill(col, "সব মুছুন", 1, ClearMol, 17f);

            Section(col, "চেনা অণুগুলো বানিয়ে দেখুন");
            _prePills.Clear();
            // One pill per preset, wired to ApplyPreset. The loop then copies each preset's label
            // onto its pill and keeps it in _prePills, relying on PillFlow returning the pills in
            // preset order.
            List<Pill> pres = PillFlow(col, "Presets", IsotopeContent.Presets.Length, 0, 18f, ApplyPreset);
            for (int i = 0; i < pres.Count; i++)
            {
                SetPillText(pres[i], IsotopeContent.Presets[i].label);
                _prePills.Add(pres[i]);
            }
            Pause(col);
            // Slot 3 of _ctrlRoots holds this tab's control column.
            _ctrlRoots[3] = col.gameObject;
        }

        /// <summary>
        /// Builds one formula row: symbol, −/+ buttons, a calculation text and a percent text. Only
        /// the symbol, calc and pct texts and the two pills are kept in the returned MolRow.
        /// </summary>
        MolRow MakeMolRow(Transform parent)
        {
            RectTransform row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Atom Row");
            TextMeshProUGUI sym = Txt(row, "", 21f, CInk, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                LayoutElement sle = Get<LayoutElement>(sym.gameObject);
                sle.minWidth = sle.preferredWidth = 36f;
                sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            MolRow r = new MolRow { go = row.gameObject, sym = sym };
            // The handler finds the row's position in _molRows at click time, not at build time,
            // and edits the atom at that position in _mol. The range check makes clicks on rows
            // beyond the current molecule's atom count do nothing.
            Pill m = MakePill(row, "−", 1, () =>
            {
                int ri = _molRows.IndexOf(r);
                if (ri >= 0 && ri < _mol.Count) AddAtom(_mol[ri].Key, -1);
            }, 20f);
            SizeButton(m, 38f, 36f);
            Pill p = MakePill(row, "+", 1, () =>
            {
                int ri = _molRows.IndexOf(r);
                if (ri >= 0 && ri < _mol.Count) AddAtom(_mol[ri].Key, 1);
            }, 20f);
            SizeButton(p, 38f, 36f);
            r.minus = m;
            r.plus = p;
            r.calc = Txt(row, "", 17f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Calc");
            if (_fresh)
            {
                Flex(r.calc.gameObject, 1f);
                r.calc.textWrappingMode = TextWrappingModes.NoWrap;
            }
            r.pct = Txt(row, "", 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineRight, "Percent");
            if (_fresh)
            {
                LayoutElement ple = Get<LayoutElement>(r.pct.gameObject);
                // A fixed 38-unit width keeps the percent column aligned across rows, while the
                // calc text takes the remaining space through Flex.
                ple.minWidth = ple.preferredWidth = 38f;
                r.pct.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return r;
        }

        // ----- tab 5: info -----

        void BuildMoleculeInfo(Transform content)
        {
            // Builds the info pane for the molecule tab and stores the texts (_mCalc, _mRes,
            // _mReal, _cTarget, _cStat, _cClue, _cScore) that are filled in elsewhere. It is
            // registered as pane 3.
            RectTransform root = VBox(content, 12f, "Molecule Info");
            InfoHeader(root, "Relative Molecular Mass", "আণবিক ভর", "আপেক্ষিক পারমাণবিক ভর থেকে আপেক্ষিক আণবিক ভর");

            RectTransform how = InfoBlock(root, "Calculation Card");
            SectionHeader(how, "হিসাব", "");
            InfoText(how, "প্রতিটি পরমাণুর আপেক্ষিক পারমাণবিক ভরকে তার সংখ্যা দিয়ে গুণ করে যোগ করলে আপেক্ষিক আণবিক ভর।", 17f, CInk, "Rule");
            InfoText(how, "যোজ্যতা: H ১ · C ৪ · N ৩ · O ২ · S ২/৪/৬ · Na ১ · Cl ১। প্রতিটি পরমাণুর যোজ্যতা যতগুলো বন্ধন বানায়, ততগুলো মিললেই অণু তৈরি হয়।", 15f, CMuted, "Valence");
            _mCalc = InfoText(how, "", 19f, CInk, "Calculation");
            _mRes = Big(how, "", 21f, CInk, "Result");

            NoteCard(root, out _mReal);

            RectTransform ch = Card(root, "Challenge Card", CInfoCard, 14f, new RectOffset(16, 16, 14, 16), 8f);
            _chalCard = ch.gameObject;
            // _chalStroke stays null when the card has no child named "Stroke", so code using it
            // must check for null.
            _chalStroke = ch.Find("Stroke") ? ch.Find("Stroke").GetComponent<Image>() : null;
            SectionHeader(ch, "চ্যালেঞ্জ", "খেলা");
            InfoText(ch, "এমন একটা অণু বানান যার আপেক্ষিক আণবিক ভর", 18f, CInk, "Ask");
            _cTarget = Txt(ch, "", 38f, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Target");
            if (_fresh) _cTarget.lineSpacing = 0f;
            _cStat = Txt(ch, "", 18f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Status");
            _cClue = InfoText(ch, "", 16f, CMuted, "Clue");
            _clueGo = _cClue.gameObject;
            RectTransform chr = HBox(ch, 8f, TextAnchor.MiddleLeft, "Actions");
            MakePill(chr, "একটা ইঙ্গিত দিন", 1, ShowClue, 16f);
            // The next-challenge pill is built as the highlighted style (SetPillOn true), while
            // the hint pill is not.
            Pill nc = MakePill(chr, "পরের চ্যালেঞ্জ", 0, NewChallenge, 16f);
            SetPillOn(nc, true);
            _cScore = Txt(ch, "", 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Score");

            PointCards(root, IsotopeContent.MolPoints);
            ExampleCards(root, IsotopeContent.MolExamples);
            _panes[3] = root.gameObject;
        }
        // ----- tab 1 & 2: nucleus visuals -----

        void ClearNucleusRefs()
        {
            // Empties every pooled-object and pill list so that a following BuildNucleusStage and
            // pill build fill them from zero rather than appending to stale entries.
            _protons.Clear();
            _neutrons.Clear();
            _isoE.Clear();
            _cmpN.Clear();
            _elPills.Clear();
            _natPills.Clear();
            _cmpPills.Clear();
            _isoModes.Clear();
            _t308.Clear();
            _t308Stroke.Clear();
        }

        void BuildNucleusStage()
        {
            // Creates the two 3D stages under _view: a single-atom model and a three-nucleus
            // comparison. All balls are created hidden and are later shown by count.
            _isoRoot = Node("Isotope Model", _view, true).transform;

            // Protons get a glow colour scaled by glowStrength, and neutrons none. _xMat is
            // created here but is not assigned to any ball in this method.
            _pMat = Lit("proton", CProton, 0.82f, 0.05f,
                        Hex("3a0010", 1f) * glowStrength);
            _nMat = Lit("neutron", CNeutron, 0.78f, 0.12f,
                        Color.black);
            _xMat = Lit("neutron_extra_pink", Hex("f7a8cc", 1f), 0.8f, 0.12f,
                        Hex("f06aa8", 1f) * 0.9f);

            _single = Node("Single Atom", _isoRoot, true).transform;
            _nucG = Node("Nucleus", _single, true).transform;
            // Fixed pools: ProtonPool protons and NeutronPool neutrons. Adjust later shows the
            // first _z and _n of them, so counts above the pool sizes cannot be displayed.
            for (int i = 0; i < ProtonPool; i++)
            {
                Nucleon p = new Nucleon { r = Ball(_nucG, "Proton " + (i + 1).ToString("00"), NR, () => _pMat) };
                p.r.gameObject.SetActive(false);
                _protons.Add(p);
            }
            for (int i = 0; i < NeutronPool; i++)
            {
                Nucleon n = new Nucleon { r = Ball(_nucG, "Neutron " + (i + 1).ToString("00"), NR, () => _nMat) };
                n.r.gameObject.SetActive(false);
                _neutrons.Add(n);
            }
            Glow(_nucG, Hex("ff7a8a", 0.3f), 3.2f, "Nucleus Glow");
            // Rings are stored at indices 1 to 3 so the shell number can index _isoRings and
            // ShellR directly. Index 0 is not set here.
            for (int i = 1; i <= 3; i++)
            {
                _isoRings[i] = Ring(_single, "Shell " + i, ShellR[i], 0.025f, Hex("9fb3ff", 0.6f));
            }
            Transform iel = Node("Electrons", _single, true).transform;
            // One electron per proton slot, because a neutral atom shows as many electrons as
            // protons. Each carries a trail that BuildElectrons clears when repositioning.
            for (int i = 0; i < ProtonPool; i++)
            {
                Ball3 e = Electron(iel, "Electron " + (i + 1).ToString("00"), 0.17f, CElectron);
                Trail(e.root.gameObject, Hex("74c0fc", 1f), 0.18f);
                e.root.gameObject.SetActive(false);
                _isoE.Add(e);
            }
            _isoSym = Label(_single, "H", Hex("ffd6e2", 1f), 7f, "Symbol");

            _cmpRoot = Node("Compare", _isoRoot, true).transform;
            // Three comparison nuclei, each with CmpPool balls that all start with the neutron
            // material.
            for (int j = 0; j < 3; j++)
            {
                CmpNucleus cn = new CmpNucleus { root = Node("Compare Nucleus " + (j + 1), _cmpRoot, true).transform };
                for (int i = 0; i < CmpPool; i++)
                {
                    MeshRenderer r = Ball(cn.root, "Nucleon " + (i + 1).ToString("00"), NR, () => _nMat);
                    r.gameObject.SetActive(false);
                    cn.balls.Add(r);
                }
                cn.title = Label(cn.root, "", Color.white, 5f, "Title");
                cn.sub = Label(cn.root, "", Hex("c9d6ff", 1f), 3.4f, "Counts");
                // On an upgrade pass the label sizes are set again, so existing labels get the
                // current sizes even if Label reused them.
                if (_upgrade)
                {
                    cn.title.fontSize = 5f;
                    cn.sub.fontSize = 3.4f;
                }
                _cmpN.Add(cn);
            }
        }

        // Spread the nucleons into a packed 3D cluster ("grape" layout) so they stay close
        static List<Vector3> Slots(int a)
        {
            List<Vector3> s = new List<Vector3>();
            // The cluster radius scales with the cube root of the nucleon count, like a packed
            // ball: 8 nucleons give 0.425 × 2 = 0.85, and 27 give 1.275.
            float R = 0.425f * Mathf.Pow(a, 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                // ph spreads the points evenly in height from pole to pole. th advances by the
                // golden angle (π(1+√5) per step) so neighbouring indices do not line up in
                // longitude. For a = 1 the only point has ph = π/2 and radius 0. For a = 0 the
                // list comes back empty.
                float ph = Mathf.Acos(1f - 2f * (i + 0.5f) / a);
                float th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                // Shell radius grows with the cube root of a golden-ratio step of the index, so
                // points fill the ball with even density, not in latitude order or crowding the
                // centre. A single nucleon sits exactly at the centre.
                float pr = a == 1 ? 0f : R * Mathf.Pow(Mathf.Repeat((i + 0.5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                s.Add(pr * new Vector3(
                    Mathf.Sin(ph) * Mathf.Cos(th),
                    Mathf.Cos(ph),
                    Mathf.Sin(ph) * Mathf.Sin(th)));
            }
            return s;
        }

        // Position i is a proton when the running total of floor(i*Z/A) ticks up at that step
        static bool IsProtonSlot(int i, int z, int a)
        {
            // Over i = 0 to a−1 the floor term rises by z in total, so z slots are marked and
            // spread evenly. For example, z = 2 and a = 4 mark slots 1 and 3 (floor 1 > 0 at i =
            // 1, floor 2 > 1 at i = 3).
            return Mathf.FloorToInt((i + 1) * (float)z / a) > Mathf.FloorToInt(i * (float)z / a);
        }

        /// <summary>
        /// Spawn point for animated arrivals: a random point 9 units from the centre in any
        /// direction.
        /// </summary>
        static Vector3 FarPos()
        {
            // random direction, longer distance
            return Random.onUnitSphere * 9f;
        }

        /// <summary>
        /// Shows the first count entries of a pool and retires the rest. Entries already in the
        /// right state are left untouched. With animation, new entries start far away at full flash
        /// and leaving ones stay active but are flagged dying. Without animation, new entries start
        /// at the centre and leaving ones are hidden at once.
        /// </summary>
        void Adjust(List<Nucleon> pool, int count, bool animate)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                Nucleon n = pool[i];
                if (i < count && !n.on)
                {
                    n.on = true;
                    n.dying = false;
                    n.r.gameObject.SetActive(true);
                    n.r.transform.localScale = Vector3.one * 0.68f;
                    n.r.transform.localPosition = animate ? FarPos() : Vector3.zero;
                    n.flash = animate ? 1f : 0f;
                }
                else if (i >= count && n.on)
                {
                    n.on = false;
                    n.dying = animate;
                    if (!animate) n.r.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Assigns each packed slot to a proton or a neutron using IsProtonSlot, then sets each
        /// ball's target. With snap, balls also jump straight there.
        /// </summary>
        void LayoutNucleus(bool snap)
        {
            int tot = _z + _n;
            List<Vector3> slots = Slots(tot);
            int pi = 0;
            int ni = 0;
            for (int i = 0; i < tot; i++)
            {
                Nucleon nu;
                // When the proton slots run out early, a marked slot falls through to a neutron.
                // When neutrons run out, a proton is taken instead, so every one of the _z + _n
                // slots gets a ball.
                if (IsProtonSlot(i, _z, tot) && pi < _z)
                    nu = _protons[pi++];
                else if (ni < _n)
                    nu = _neutrons[ni++];
                else
                    nu = _protons[pi++];
                nu.target = slots[i];
                if (snap) nu.r.transform.localPosition = slots[i];
            }
            // The symbol floats 0.95 above the cluster's outer radius, using the same formula as
            // Slots, so it clears the nucleus at any size.
            if (_isoSym)
                _isoSym.transform.localPosition = new Vector3(0f, 0.425f * Mathf.Pow(tot, 1f / 3f) + 0.95f, 0f);
        }

        void BuildElectrons()
        {
            // Fills shells as 2, then up to 8, then the rest. For example, z = 8 gives 2, 6 and 0,
            // and z = 12 gives 2, 8 and 2. Index 0 of _isoECnt is not used.
            _isoECnt[1] = Mathf.Min(_z, 2);
            _isoECnt[2] = Mathf.Min(Mathf.Max(_z - 2, 0), 8);
            _isoECnt[3] = Mathf.Max(_z - 10, 0);
            // Flattens the shell counts into per-electron tables: electron k gets its shell number
            // and its position within that shell, which PlaceElectron reads.
            int k = 0;
            for (int s = 1; s <= 3; s++)
            {
                // A shell ring is shown only when it holds at least one electron.
                if (_isoRings[s]) _isoRings[s].SetActive(_isoECnt[s] > 0);
                for (int i = 0; i < _isoECnt[s]; i++)
                {
                    _isoEShell[k] = s;
                    _isoEIdx[k] = i;
                    k++;
                }
            }
            for (int i = 0; i < _isoE.Count; i++)
            {
                bool on = i < _z;
                GameObject go = _isoE[i].root.gameObject;
                if (go.activeSelf != on) go.SetActive(on);
                if (on)
                {
                    PlaceElectron(i);
                    // The trail is cleared after the jump to the new position so that it does not
                    // draw a streak from the old one.
                    TrailRenderer tr = go.GetComponent<TrailRenderer>();
                    if (tr) tr.Clear();
                }
            }
        }

        void PlaceElectron(int i)
        {
            int s = _isoEShell[i];
            // The angle is the shared rotation _eRot slowed by 1.2 divided by the shell number, so
            // inner shells turn faster. Adding 2π × index / count spaces electrons evenly on their
            // shell, and the extra +s offsets each shell's starting angle. Max(1, …) avoids
            // division by zero for an empty shell.
            float a = _eRot * (1.2f / s)
                      + 2f * Mathf.PI * _isoEIdx[i] / Mathf.Max(1, _isoECnt[s])
                      + s;
            _isoE[i].root.localPosition = new Vector3(ShellR[s] * Mathf.Cos(a), 0f, ShellR[s] * Mathf.Sin(a));
        }

        void SetIso(int z, int n, int why)
        {
            // When IndexOf reports 0 for a z other than 1, z is clamped to 1–8 before the element
            // lookup.
            if (IsotopeContent.IndexOf(z) == 0 && z != 1)
                z = Mathf.Clamp(z, 1, 8);
            int pz = _z;
            int pn = _n;
            IsotopeContent.Element e = IsotopeContent.Find(z);
            int lo;
            int hi;
            // The neutron count is clamped to the element's allowed range, so requests outside it
            // show the nearest end.
            IsotopeContent.NRange(e, out lo, out hi);
            _z = e.z;
            _n = Mathf.Clamp(n, lo, hi);
            // Motion is animated only while playing and when why is zero or more. A negative why
            // snaps positions and always rebuilds the electrons.
            bool gfx = Application.isPlaying && why >= 0;
            Adjust(_protons, _z, gfx);
            Adjust(_neutrons, _n, gfx);
            LayoutNucleus(!gfx);
            // Electrons depend only on the proton count, so they are rebuilt only when it changes
            // or when a full refresh is forced.
            if (pz != _z || why < 0)
                BuildElectrons();
            int a = _z + _n;
            string sym = IsotopeContent.SymOf(e, a);
            SetNotation(_nota, _z, a, sym);
            string iname;
            // With a special isotope name for this mass number, the title shows "name
            // (element-A)", otherwise just "element-A".
            SetText(_isoName, e.isoName != null && e.isoName.TryGetValue(a, out iname)
                ? iname + " (" + e.name + "-" + IsotopeContent.Bn(a) + ")"
                : e.name + "-" + IsotopeContent.Bn(a));
            SetText(_isoSub, e.name + " · প্রোটন " + IsotopeContent.Bn(_z) + "টি, ইলেকট্রন " + IsotopeContent.Bn(_z) + "টি");
            if (_fZ != null) SetText(_fZ.value, _z.ToString());
            if (_fA != null) SetText(_fA.value, a.ToString());
            // The formula readout shows the neutron count as A minus Z. For example, Z = 6 and A =
            // 14 read "14 − 6 = 8".
            if (_fN != null) SetText(_fN.value, a.ToString() + " − " + _z.ToString() + " = " + _n.ToString());
            string stat;
            Color sc;
            StatusOf(e, a, out stat, out sc);
            SetText(_isoStatus, stat);
            if (_isoStatus) _isoStatus.color = sc;
            string use;
            // Usage notes are keyed as "Z-A", for example "6-14". The line is hidden when no note
            // exists.
            SetText(_isoUse, IsotopeContent.Use.TryGetValue(_z.ToString() + "-" + a.ToString(), out use) ? "কোথায় দেখি: " + use : "");
            if (_isoUse) _isoUse.gameObject.SetActive(!string.IsNullOrEmpty(use));
            if (_nStep != null)
            {
                SetText(_nStep.value, IsotopeContent.Bn(_n));
                // The neutron stepper's buttons are disabled at the ends of the clamped range, so
                // the user cannot step outside it.
                SetPillDisabled(_nStep.minus, _n <= lo);
                SetPillDisabled(_nStep.plus, _n >= hi);
            }
            if (_pStep != null)
            {
                SetText(_pStep.value, IsotopeContent.Bn(_z));
                SetPillDisabled(_pStep.minus, _z <= 1 || _z == ProtonPool);
                SetPillDisabled(_pStep.plus, _z >= 8);
            }
            for (int i = 0; i < _elPills.Count; i++)
                SetPillOn(_elPills[i], IsotopeContent.Elements[i].z == _z);
            // One pill per naturally occurring mass of the current element. Surplus pills are
            // hidden, and the pill whose mass equals A is highlighted.
            for (int i = 0; i < _natPills.Count; i++)
            {
                bool t = i < e.mass.Length;
                _natPills[i].button.gameObject.SetActive(t);
                if (t)
                {
                    SetPillText(_natPills[i], IsotopeContent.Sup(e.mass[i]) + IsotopeContent.SymOf(e, e.mass[i]));
                    SetPillOn(_natPills[i], e.mass[i] == a);
                }
            }
            // Highlights the _t308 tile whose index equals the neutron count, but only for
            // hydrogen. For other elements every tile is dimmed.
            for (int i = 0; i < _t308.Count; i++)
            {
                bool on = _z == 1 && _n == i;
                if (_t308[i]) _t308[i].color = on ? CAccentSoft : new Color(1f, 1f, 1f, 0.03f);
                if (i < _t308Stroke.Count && _t308Stroke[i])
                    _t308Stroke[i].color = on ? CAccent : new Color(1f, 1f, 1f, 0.06f);
            }
            SetLabel(_isoSym, sym, Hex("ffd6e2", 1f));
            SetText(_rP, IsotopeContent.Bn(_z) + "টি");
            SetText(_rN, IsotopeContent.Bn(_n) + "টি");
            SetText(_rA, IsotopeContent.Bn(a));
            SetText(_rE, IsotopeContent.Bn(_z) + "টি");
            // Reason 1 explains an isotope change, used when the element stays the same and only
            // the neutron count moved. Reason 2 explains an element change, used when the proton
            // count moved. Other reasons leave _isoMsg as it is.
            if (why == 1 && pz == _z && pn != _n)
            {
                SetText(_isoMsg, "নিউট্রন " + (_n > pn ? "বাড়ালে" : "কমালে") + " প্রোটন সংখ্যা একই (" + IsotopeContent.Bn(_z) + ") থাকে, তাই মৌল একই: "
                    + e.name + "। শুধু ভর সংখ্যা " + IsotopeContent.Bn(pz + pn) + " থেকে " + IsotopeContent.Bn(a)
                    + " হলো। এরা একে অপরের আইসোটোপ।");
                if (Application.isPlaying)
                    ShowFlash("নতুন আইসোটোপ: " + e.name + "-" + IsotopeContent.Bn(a), "মৌল একই, ভর আলাদা", 3.2f);
            }
            else if (why == 2 && pz != _z)
            {
                IsotopeContent.Element pe = IsotopeContent.Find(pz);
                SetText(_isoMsg, "প্রোটন " + (_z > pz ? "বাড়ালে" : "কমালে") + " মৌলই বদলে যায়! " + IsotopeContent.Bn(pz) + "টি প্রোটন মানে " + pe.name + ", "
                    + IsotopeContent.Bn(_z) + "টি প্রোটন মানে " + e.name + "। এরা আইসোটোপ নয়, একদম আলাদা মৌল।");
                if (Application.isPlaying)
                    ShowFlash("মৌল বদলে গেল: " + pe.sym + " → " + e.sym, "প্রোটন সংখ্যাই মৌলের পরিচয়", 3.2f);
            }
            // The badge is refreshed only while tab 0 is active.
            if (_tab == 0) UpdateBadge();
        }

        /// <summary>
        /// Classifies a mass number for an element. The first match in the natural mass list wins,
        /// where a negative percentage means a trace radioactive isotope (good colour). A match in
        /// the lab list gives orange, and anything else gives the bad colour.
        /// </summary>
        static void StatusOf(IsotopeContent.Element e, int a, out string text, out Color c)
        {
            for (int i = 0; i < e.mass.Length; i++)
            {
                if (e.mass[i] == a)
                {
                    text = e.pct[i] < 0
                        ? "প্রকৃতিতে পাওয়া যায়, তবে খুব সামান্য (তেজস্ক্রিয়)"
                        : "প্রকৃতিতে পাওয়া যায় · প্রায় " + IsotopeContent.Bn(Pct(e.pct[i])) + "%";
                    c = CGood;
                    return;
                }
            }
            if (e.lab != null && System.Array.IndexOf(e.lab, a) >= 0)
            {
                text = "প্রকৃতিতে পাওয়া যায় না, ল্যাবরেটরিতে তৈরি করা হয়";
                c = COrange;
                return;
            }
            text = "প্রকৃতিতে স্থায়ীভাবে পাওয়া যায় না";
            c = CBad;
        }

        /// <summary>
        /// Out-of-range indices are clamped to the first or last element. Picking an element leaves
        /// compare mode if it is active, then shows the element's common mass with reason 0, so no
        /// change message overwrites the prompt set here.
        /// </summary>
        void PickElement(int idx)
        {
            IsotopeContent.Element e = IsotopeContent.Elements[Mathf.Clamp(idx, 0, IsotopeContent.Elements.Length - 1)];
            if (_cmp >= 0) SetCompare(-1);
            SetText(_isoMsg, e.name + ": প্রোটন " + IsotopeContent.Bn(e.z) + "টি। নিউট্রনের + বা − চেপে এর আইসোটোপগুলো দেখুন।");
            // The neutron count is the common mass minus the proton count. For example, a common
            // mass of 12 for z = 6 gives 6 neutrons.
            SetIso(e.z, IsotopeContent.Common(e) - e.z, 0);
        }

        void PickNatural(int i)
        {
            IsotopeContent.Element e = IsotopeContent.Find(_z);
            // Indices past the element's natural mass list are ignored. Otherwise the proton count
            // is kept and reason 1 is passed, so a changed neutron count triggers the isotope
            // message.
            if (i >= e.mass.Length) return;
            SetIso(_z, e.mass[i] - _z, 1);
        }
    }
}
