/*
 * Drives the isotope lab's nucleus view and builds its two side panels. Buttons in the left panel
 * call SetIso or SetCompare, switching between a single editable atom and a side-by-side
 * comparison of one element's isotopes. SetCompare toggles the matching objects, cards and pills
 * and lays out the comparison. Each frame, UpdateNucleus reads the mode held in _cmp, eases
 * nucleons toward their targets, fades flashes and spins the models. UI building applies styling
 * only when _fresh is set, so an existing hierarchy keeps its scene edits, and sprites come from
 * PersistSprite under fixed keys.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace TorsaTra._SSC.Chemistry.Ch3.Isotope
{
    /// <summary>
    /// পরমাণু গঠন — ভর কীভাবে আসে, আইসোটোপ মানে কী। বাঁ: 3D নিউক্লিয়াস + ইলেকট্রন,
    /// ডান: হিসাবের কার্ড।
    /// </summary>
    public partial class IsotopeLab : MonoBehaviour
    {
        #region Panel compare

        /// <summary>
        /// k below zero selects the single-atom view, and k of zero or more selects entry k of
        /// IsotopeContent.Compares. _cmp is stored first because LayoutCompare and UpdateNucleus
        /// read it. Each paired object is shown for exactly one of the two cases, so the two views
        /// never appear together.
        /// </summary>
        void SetCompare(int k)
        {
            _cmp = k;
            if (_single) _single.gameObject.SetActive(k < 0);
            if (_cmpRoot) _cmpRoot.gameObject.SetActive(k >= 0);
            if (_singleCtrl) _singleCtrl.SetActive(k < 0);
            if (_cmpCtrl) _cmpCtrl.SetActive(k >= 0);
            if (_isoCard) _isoCard.SetActive(k < 0);
            if (_cmpCard) _cmpCard.SetActive(k >= 0);
            // Mode card 0 is the single view and card 1 the comparison, matching the order they
            // are added in BuildNucleusControls; the guard skips this until both exist.
            if (_isoModes.Count > 1) { SetPillOn(_isoModes[0], k < 0); SetPillOn(_isoModes[1], k >= 0); }

            // With k = -1 no index matches, so every compare pill is turned off.
            for (int i = 0; i < _cmpPills.Count; i++) SetPillOn(_cmpPills[i], i == k);
            if (k >= 0) LayoutCompare();
            HideFlash();
            RefitSoon();
            if (_tab == 0) UpdateBadge();
        }

        /// <summary>একই মৌলের আইসোটোপগুলো পাশাপাশি, প্রোটন লাল</summary>
        void LayoutCompare()
        {
            var set = IsotopeContent.Compares[_cmp];
            int n = set.mass.Length;
            // z holds the lightest mass number in the set, not the proton count, which is set.z.
            // Balls at index z or above are the neutrons a heavier isotope adds beyond the
            // lightest one, and they get _xMat. Example: with masses 1, 2, 3, z = 1, so balls 1
            // and 2 of the mass-3 nucleus are extra.
            int z = set.mass[0];
            // Only the first n entries of _cmpN are shown; a set with more isotopes than the pool
            // shows only as many as the pool holds.
            for (int i = 0; i < _cmpN.Count; i++)
            {
                var cn = _cmpN[i];
                bool on = i < n;
                cn.root.gameObject.SetActive(on);
                if (!on) continue;
                // Centres the row on x = 0 with 3.7 units between nuclei: for n = 3, x is -3.7, 0
                // and 3.7; for n = 2, it is -1.85 and 1.85.
                cn.root.localPosition = new Vector3((i - (n - 1) * 0.5f) * 3.7f, 0.2f, 0f);
                int a = set.mass[i];
                var slots = Slots(a);
                // Balls past index a - 1 are hidden, so a nucleus shows a nucleons when its ball
                // pool is large enough.
                for (int k = 0; k < cn.balls.Count; k++)
                {
                    var m = cn.balls[k];
                    bool has = k < a;
                    m.gameObject.SetActive(has);
                    if (!has) continue;
                    m.transform.localPosition = slots[k];
                    m.sharedMaterial = k >= z ? _xMat : (IsProtonSlot(k, set.z, z) ? _pMat : _nMat);
                }
                // Radius grows with the cube root of the mass number: a = 1 gives 0.425 and a = 8
                // gives 0.85. The title and subtitle sit 1.0 and 1.85 below that edge, so bigger
                // nuclei push their labels down.
                float rad = 0.425f * Mathf.Pow(a, 1f / 3f);
                SetLabel(cn.title, IsotopeContent.Sup(a) + set.sym[i], Color.white);
                SetLabel(cn.sub, "p " + IsotopeContent.Bn(set.z) + " · n " + IsotopeContent.Bn(a - set.z),
                         Hex("c9d6ff", 1f));
                cn.title.transform.localPosition = new Vector3(0f, -rad - 1.0f, 0f);
                cn.sub.transform.localPosition   = new Vector3(0f, -rad - 1.85f, 0f);
            }

            // win is the heaviest mass minus the lightest, which is the number of extra neutrons
            // in the last nucleus. With masses 1, 2, 3 it is 2, and since n > 2 the text says one
            // per step.
            int win = set.mass[n - 1] - z;
            SetText(_cmpTxt, "প্রোটন (লাল) সবগুলোতে " + IsotopeContent.Bn(set.z)
                + "টি, তাই সবাই একই মৌল। গোলাপি আভার ধূসরগুলো হলো বাড়তি নিউট্রন: "
                + (n > 2 ? "প্রতি ধাপে ১টি করে, মোট " + IsotopeContent.Bn(win) + "টি পর্যন্ত" : IsotopeContent.Bn(win) + "টি")
                + "। পার্থক্য শুধু এখানেই।");
        }

        #endregion

        #region Controller & sim

        /// <summary>প্রোটন লাল, নিউট্রন ধূসর, ইলেকট্রন নীল পাক খায়</summary>
        void UpdateNucleus(float dt)
        {
            // Frame-rate independent easing: each frame covers 1 - e^(-5dt) of the remaining
            // distance, about 0.08 at 60 fps and 0.15 at 30 fps, so motion settles at the same
            // pace in real time.
            float k = 1f - Mathf.Exp(-dt * 5.0f);
            if (_cmp < 0)
            {
                StepPool(_protons, dt, k, CProton, true);
                StepPool(_neutrons, dt, k, CNeutron, false);
                // Rotate takes degrees, so the rate of 0.3 radians per second is converted;
                // comparison nuclei spin a little faster at 0.35.
                if (_nucG) _nucG.Rotate(0f, dt * 0.3f * Mathf.Rad2Deg, 0f, Space.Self);
                _eRot += dt * 0.8f;
                // Places one electron per proton and stops early if the _isoE pool is shorter than
                // _z.
                for (int i = 0; i < _z; i++) { if (i >= _isoE.Count) break; PlaceElectron(i); }
            }
            else
            {
                // Only active nuclei are spun, so the ones LayoutCompare hid are left alone.
                foreach (var cn in _cmpN)
                    if (cn.root.gameObject.activeSelf) cn.root.Rotate(0f, dt * 0.35f * Mathf.Rad2Deg, 0f, Space.Self);
            }
        }


        /// <summary>
        /// Advances one pool. A dying nucleon moves outward and shrinks each frame until it is more
        /// than 10 units out or its scale drops below 0.05; then it is deactivated and its dying
        /// flag cleared. A live nucleon eases toward target by k. flash acts as a state: above zero
        /// it decays at 0.8 per second and brightens the second Tint colour. At exactly zero the
        /// resting tint is applied, and flash is then parked at -1 so that tint is not reapplied
        /// every frame.
        /// </summary>
        void StepPool(List<Nucleon> pool, float dt, float k, Color c, bool proton)
        {
            foreach (var n in pool)
            {
                if (!n.r) continue;
                var t = n.r.transform;
                if (n.dying)
                {
                    // Scaling the local position pushes the nucleon straight away from the nucleus
                    // centre. One sitting exactly at the centre stays put and is only removed once
                    // its scale falls below 0.05.
                    t.localPosition *= 1f + dt * 3f;
                    t.localScale *= 1f - dt * 1.5f;
                    if (t.localPosition.magnitude > 10f || t.localScale.x < 0.05f)
                    { n.dying = false; n.r.gameObject.SetActive(false); }
                    continue;
                }
                if (!n.on) continue;
                t.localPosition = Vector3.Lerp(t.localPosition, n.target, k);
                if (n.flash > 0f)
                {
                    n.flash = Mathf.Max(0f, n.flash - dt * 0.8f);
                    // Protons add 0.12 on top of the flash, so at flash 1 the second colour is c
                    // times 1.32 for a proton and 1.2 for a neutron.
                    Tint(n.r, c, c * (1.2f * n.flash + (proton ? 0.12f : 0f)));
                }
                else if (n.flash == 0f)
                {
                    Tint(n.r, c, proton ? Hex("3a0010", 1f) * glowStrength : Color.black);
                    n.flash = -1f;
                }
            }
        }


        /// <summary>
        /// Returns to the single view with hydrogen-1: one proton and no neutrons. Every nucleon is
        /// hidden before SetIso(1, 0, -1) runs. flash is set to 0 afterwards, replacing any value
        /// left before, so on the next frame StepPool gives each nucleon its resting tint once.
        /// </summary>
        void ResetNucleus()
        {
            SetCompare(-1);
            SetText(_isoMsg, "নিউট্রনের + চাপুন: মৌল একই থাকবে, শুধু ভর বাড়বে। তারপর প্রোটনের + চেপে দেখুন কী হয়।");
            _z = 1; _n = 0;
            foreach (var n in _protons) HideNucleon(n);
            foreach (var n in _neutrons) HideNucleon(n);
            SetIso(1, 0, -1);
            foreach (var n in _protons) n.flash = 0f;
            foreach (var n in _neutrons) n.flash = 0f;
        }

        /// <summary>
        /// Clearing both on and dying makes StepPool skip the nucleon entirely, so one partway
        /// through its fly-out stops at once.
        /// </summary>
        static void HideNucleon(Nucleon n)
        {
            n.on = false; n.dying = false;
            if (n.r) n.r.gameObject.SetActive(false);
        }

        #endregion

        #region UI → Input

        void BuildNucleusControls(Transform content)
        {
            var box = VBox(content, 10f, "Isotope Panel");
            Section(box, "দেখার ধরন");
            var modes = ModeRow(box);
            _isoModes.Clear();
            // SetCompare highlights _isoModes[0] for the single view and _isoModes[1] for
            // comparison, so these must stay in this order; the comparison card opens the first
            // compare set.
            _isoModes.Add(ModeCard(modes, "একটি পরমাণু", 0, () => SetCompare(-1)));
            _isoModes.Add(ModeCard(modes, "পাশাপাশি তুলনা", 1, () => SetCompare(0)));

            var ctrl = VBox(box, 10f, "Single Controls");
            _singleCtrl = ctrl.gameObject;
            Section(ctrl, "মৌল বেছে নিন");
            _elPills.Clear();
            var grid = PillFlow(ctrl, "Element Buttons", IsotopeContent.Elements.Length, 1, 16f, PickElement);
            for (int i = 0; i < grid.Count; i++) { SetPillText(grid[i], IsotopeContent.Elements[i].sym + " · " + IsotopeContent.Elements[i].name); _elPills.Add(grid[i]); }

            Section(ctrl, "নিউক্লিয়াস বানান");
            // The lambdas read _z and _n at click time, so each press steps from the current atom.
            // The third argument is 1 for neutron steps and 2 for proton steps.
            _nStep = MakeStepper(ctrl, "নিউট্রন", () => SetIso(_z, _n - 1, 1), () => SetIso(_z, _n + 1, 1));
            _pStep = MakeStepper(ctrl, "প্রোটন", () => SetIso(_z - 1, _n, 2), () => SetIso(_z + 1, _n, 2));

            Section(ctrl, "এই মৌলের প্রাকৃতিক আইসোটোপ");
            _natPills.Clear();
            // Three natural-isotope pills are created here; this method does not set their labels.
            _natPills.AddRange(PillFlow(ctrl, "Natural Isotopes", 3, 0, 19f, PickNatural));

            var cmp = VBox(box, 10f, "Compare Controls");
            _cmpCtrl = cmp.gameObject;
            Section(cmp, "কোন আইসোটোপগুলো পাশাপাশি দেখবেন");
            _cmpPills.Clear();
            for (int i = 0; i < IsotopeContent.Compares.Length; i++)
            {
                // idx copies the loop value so each pill opens its own set instead of sharing the
                // final value of i.
                int idx = i;
                _cmpPills.Add(MakePill(cmp, IsotopeContent.Compares[i].label, 1, () => SetCompare(idx), 19f));
            }

            Pause(box);

            var info = InfoCard(box, "পরমাণুর হিসাব");
            _rP = InfoRow(info, CProton, "প্রোটন (Z)", "", Hex("ff8a9a", 1f));
            _rN = InfoRow(info, CNeutron, "নিউট্রন (A − Z)", "", Hex("d0d6e2", 1f));
            _rE = InfoRow(info, CElectron, "ইলেকট্রন", "", Hex("8cc8ff", 1f));
            Rule(info, new Color(1, 1, 1, 0.08f), 1f);
            _rA = InfoRow(info, Color.clear, "<b>ভর সংখ্যা A</b>", "", CAccent);

            // Stored as entry 0 of _ctrlRoots, alongside _panes[0] set in BuildNucleusInfo.
            _ctrlRoots[0] = box.gameObject;
        }

        #endregion

        #region UI → Information
        /// <summary>
        /// Builds the right-panel content for this tab: the single-atom card and the comparison
        /// card, which SetCompare shows one at a time. After them come the message note, the
        /// hydrogen table, and the point and example cards.
        /// </summary>
        void BuildNucleusInfo(Transform content)
        {
            var box = VBox(content, 12f, "Isotope Info");
            InfoHeader(box, "Isotopes", "আইসোটোপ", "প্রোটন একই, নিউট্রন আলাদা");
            var card = InfoBlock(box, "Isotope Card");
            _isoCard = card.gameObject;
            var top = HBox(card, 14f, TextAnchor.MiddleLeft, "Top");

            // বড় নোটেশন
            var symBox = UiRect("Symbol Box", top, true);
            var img = Get<Image>(symBox.gameObject);
            // Styling is applied only on a fresh build, so an existing symbol box keeps its scene
            // edits; the stroke and notation below are added either way.
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 12f; img.color = CAccentSoft; img.raycastTarget = false;
                var le = Get<LayoutElement>(symBox.gameObject); le.minWidth = le.preferredWidth = 104f;
                le.minHeight = le.preferredHeight = 90f; le.flexibleWidth = 0f;
                VLayout(symBox, 0f, new RectOffset(4, 4, 4, 4)).childAlignment = TextAnchor.MiddleCenter;
                symBox.GetComponent<VerticalLayoutGroup>().childForceExpandWidth = false;
            }
            StrokeChild(symBox, CAccent, 12f);
            _nota = MakeNotation(symBox, 50f);

            var names = VBox(top, 4f, "Name Column"); if (_fresh) Flex(names.gameObject, 1f);
            _isoName = Txt(names, "", 23f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Name");
            _isoSub = Txt(names, "", 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Sub");

            var facts = HBox(card, 8f, TextAnchor.UpperLeft, "Facts");
            if (_fresh) Get<HorizontalLayoutGroup>(facts.gameObject).childForceExpandHeight = true;
            _fZ = MakeFact(facts, "প্রোটন সংখ্যা Z", CProton, 25f);
            _fA = MakeFact(facts, "ভর সংখ্যা A", CAccent, 25f);
            _fN = MakeFact(facts, "নিউট্রন A − Z", Hex("c3cad8", 1f), 18f);
            _isoStatus = Txt(card, "", 18f, CGood, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Status");
            _isoUse = InfoText(card, "", 17f, CMuted, "Use");

            var cmp = InfoBlock(box, "Compare Card");
            _cmpCard = cmp.gameObject;
            SectionHeader(cmp, "পাশাপাশি তুলনা", "3D মডেলে দেখুন");
            _cmpTxt = InfoText(cmp, "", 18f, CInk, "Text");
            var legend = Flow(cmp, 12f, 4f, "Legend");
            string[] lb = { "প্রোটন", "নিউট্রন", "বাড়তি নিউট্রন" };
            Color[] lc = { CProton, CNeutron, CAccent };
            for (int i = 0; i < 3; i++)
            {
                var it = HBox(legend, 5f, TextAnchor.MiddleLeft, "Legend Item");
                Plain(it, "Dot", lc[i], 12f, 12f, 6f);
                // Labels are set to no-wrap so each legend item stays on one line inside the flow.
                Txt(it, lb[i], 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text").textWrappingMode = TextWrappingModes.NoWrap;
            }
            NoteCard(box, out _isoMsg);
            var tbl = InfoBlock(box, "Table 3.08");
            SectionHeader(tbl, "টেবিল 3.08 · হাইড্রোজেনের তিনটি প্রাকৃতিক আইসোটোপ", "");
            InfoText(tbl, "সারিতে চাপুন: 3D-তে সেই আইসোটোপ দেখাবে", 15f, CMuted, "Hint");
            TableRow(tbl, "Header", new[] { "নাম", "প্রতীক", "Z", "A", "A − Z" }, true, -1);
            string[] name = { "হাইড্রোজেন বা প্রোটিয়াম", "ডিউটেরিয়াম", "ট্রিটিয়াম" };
            string[] sym = { "¹₁H", "²₁D", "³₁T" };
            // Both lists are cleared before the rows are made, so entry i of _t308 and _t308Stroke
            // is table row i after a rebuild.
            _t308.Clear();
            _t308Stroke.Clear();
            // Row i is hydrogen with i neutrons: Z = 1, A = i + 1 and A − Z = i. i is passed on,
            // so clicking the row shows that isotope.
            for (int i = 0; i < 3; i++)
                TableRow(tbl, "Row", new[] { name[i], sym[i], "1", (i + 1).ToString(), i.ToString() }, false, i);
            InfoText(tbl,
                "হাইড্রোজেনের মোট সাতটি আইসোটোপ (¹H থেকে ⁷H)। শুধু প্রথম তিনটি প্রকৃতিতে পাওয়া যায়, "
                + "বাকিগুলো ল্যাবরেটরিতে তৈরি করা হয়। নিউট্রন বাড়িয়ে ⁴H থেকে ⁷H পর্যন্ত দেখুন।", 15f, CMuted, "Note");
            PointCards(box, IsotopeContent.IsoPoints);
            ExampleCards(box, IsotopeContent.IsoExamples);
            _panes[0] = box.gameObject;
        }

        /// <summary>
        /// n is the row's neutron count. A header row, passed with n = -1, gets no stroke and no
        /// button and is not recorded.
        /// </summary>
        void TableRow(Transform parent, string objName, string[] cells, bool header, int n)
        {
            var row = UiRect(objName, parent, true);
            var img = Get<Image>(row.gameObject);
            if (_fresh)
            {
                img.sprite = Round; img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 32f / 9f;
                img.color = header ? Color.clear : new Color(1, 1, 1, 0.03f);
                var h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(8, 8, 6, 6); h.spacing = 6f;
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = h.childForceExpandHeight = false;
            }
            var stroke = header ? null : StrokeChild(row, new Color(1, 1, 1, 0.06f), 9f);

            // A width of 0 marks the flexible name column; the other columns get fixed widths and
            // stay on one line, for example 46 for the symbol column.
            float[] w = { 0f, 46f, 26f, 26f, 48f };
            for (int i = 0; i < cells.Length; i++)
            {
                var t = Txt(row, cells[i], header ? 14f : (i == 1 ? 20f : 17f),
                    header ? CMuted : (i == 1 ? Color.white : CInk),
                    (header || i == 1) ? FontStyles.Bold : FontStyles.Normal,
                    i == 0 ? TextAlignmentOptions.MidlineLeft : TextAlignmentOptions.Midline, "Cell");
                if (!_fresh) continue;
                var le = Get<LayoutElement>(t.gameObject);
                if (w[i] <= 0f) Flex(t.gameObject, 1f);
                else { le.minWidth = le.preferredWidth = w[i]; t.textWrappingMode = TextWrappingModes.NoWrap; }
            }
            if (header) return;

            var b = Get<Button>(row.gameObject);
            if (_fresh) { b.targetGraphic = img; b.navigation = new Navigation { mode = Navigation.Mode.None }; }
            int nn = n;
            // A click first leaves comparison, if it is active, so the chosen hydrogen isotope
            // appears in the single view; then it sets Z = 1 with nn neutrons.
            b.onClick.AddListener(() => { if (_cmp >= 0) SetCompare(-1); SetIso(1, nn, 1); });
            // Only data rows reach this point, so the lists stay indexed by row number.
            _t308.Add(img);
            _t308Stroke.Add(stroke);
        }

        #endregion


        #region UI shell

        /// <summary>
        /// A 32-pixel rounded texture with no border, cached by PersistSprite under a fixed key.
        /// </summary>
        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);
        #region Static base sprites, generated once and persisted

        Sprite Bevel => PersistSprite("sprite_bevel", BevelTexture, 34f);
        Sprite CardGlow => PersistSprite("sprite_card_glow", CardGlowTexture, 0f);
        Sprite StrokeSprite(float mult)
        {
            // Stroke sprites are keyed by mult to two decimals: mult 1.5 gives key 150 and a
            // border of 2.25. The border is capped at 12, which is reached from mult 8 upward.
            // Values that round to the same key share one sprite.
            int key = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + key, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }

        /// <summary>
        /// One cached sprite per icon id, painted in CInk at 96 pixels.
        /// </summary>
        Sprite IconSprite(int id) => PersistSprite("sprite_icon_" + id, () => IsotopeIcons.Paint(id, CInk, 96), 0f);

        #endregion

        /// <summary>
        /// Builds or reuses the screen-space canvas and divides it into a safe area, a middle model
        /// area and the two side panels.
        /// </summary>
        void BuildUI()
        {
            var root = UiRect(UiName, transform, true);
            bool first = _fresh; // existing UI keeps the user's inspector/scene changes
            _uiRoot = root;

            var canvas = Get<Canvas>(root.gameObject);
            var scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject); //what was tapped

            if (first)
            {
                canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Scales from a 1920 by 1080 reference, weighting width and height equally.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                scaler.matchWidthOrHeight = 0.5f;
            }

            var safe = UiRect("Safe Area", root, true);
            if (_fresh)
                Stretch(safe, panelSide, panelBottom, panelSide, panelTop); //adjust screen with proper margins

            _mid = UiRect("Model Area", safe, true);
            // The model area is inset on each side by that panel's width plus the gap, so the 3D
            // view sits between the two panels.
            if (_fresh)
                Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
        }

        /// <summary>
        /// Left panel pinned to the left edge at full height. Its scroll body holds the badge text,
        /// a divider and then the controls from BuildControls.
        /// </summary>
        void BuildInput(RectTransform safe)
        {
            var panel = UiRect("Input Panel", safe, true);
            var img = Get<Image>(panel.gameObject);
            if (_fresh)
            {
                panel.anchorMin = new Vector2(0f, 0f); panel.anchorMax = new Vector2(0f, 1f); panel.pivot = new Vector2(0f, 0.5f);
                panel.sizeDelta = new Vector2(leftPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            // PlacePanel and the stroke run on every build, unlike the fresh-only styling above.
            Ch3Layout.PlacePanel(panel, 60f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);

            var body = MakeScroll(panel, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);
            var badge = UiRect("Badge", body, true);
            var badgeImg = Get<Image>(badge.gameObject);
            if (_fresh)
            {
                badgeImg.sprite = Round;
                badgeImg.type = Image.Type.Sliced;
                badgeImg.pixelsPerUnitMultiplier = 3.2f;
                badgeImg.color = new Color(1f, 1f, 1f, 0.06f);
                badgeImg.raycastTarget = false;
                var h = Get<HorizontalLayoutGroup>(badge.gameObject);
                h.padding = new RectOffset(12, 12, 6, 6);
                h.childAlignment = TextAnchor.MiddleLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            // _badge is created before BuildControls, so it sits at the top of the scroll body
            // above every control.
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            Rule(body, new Color(1, 1, 1, 0.10f), 1f);
            BuildControls(body);
        }

        /// <summary>ডান প্যানেল: তথ্যের কার্ডগুলো</summary>
        void BuildSide(RectTransform safe)
        {
            // Mirrors BuildInput on the right edge, with its own offset and a scroll body filled
            // by BuildInfo.
            var panel = UiRect("Information Panel", safe, true);
            var img = Get<Image>(panel.gameObject);
            if (_fresh)
            {
                panel.anchorMin = new Vector2(1f, 0f); panel.anchorMax = new Vector2(1f, 1f); panel.pivot = new Vector2(1f, 0.5f);
                panel.sizeDelta = new Vector2(rightPanelWidth, 0f);
                panel.anchoredPosition = Vector2.zero;
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 2f;
                img.color = CStage;
                Depth(img, 0);
            }
            Ch3Layout.PlacePanel(panel, -50f);
            StrokeChild(panel, Fade(CRim, 1.5f), 16f);

            var body = MakeScroll(panel, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(body);
        }
        #endregion
    }
}
