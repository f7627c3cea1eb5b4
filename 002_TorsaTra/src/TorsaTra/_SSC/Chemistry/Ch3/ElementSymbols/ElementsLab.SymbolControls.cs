/*
 * Builds and animates the symbols part of the elements lab. The 3D side bobs the letter cubes,
 * sways the tile and spins the atom. The left-side control panel picks an element or spells a
 * symbol from letter pills, and the right-side info pane shows a target card, a letter-case quiz
 * and Latin-name flip cards. The screen-space canvas shell and overlays are built here, along with
 * a timed flash banner. Components come from Get and are configured only when `_fresh` is set,
 * while references, lists and listeners are rebuilt on every build, so `_caseRows` and `_flips`
 * are refilled for ResetSymbol, PickCase and SetFlip to read.
 */
using System.Collections.Generic;
using DG.Tweening;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    // Elements and Symbols, Chapter 3: element symbols create matter.
    // Same tile concept throughout; the mode panel picks what the symbol is used for.
    public partial class ElementsLab : MonoBehaviour
    {
        // ======================================================================
        // Figures (the 3D part).

        private void UpdateSymbol(float dt, float raw)
        {
            // Per-frame idle motion. Every sway and bob term is multiplied by (dt > 0 ? 1 : 0), so
            // a zero dt freezes the wobble at rest, while lift still eases with `raw`.
            float t = Time.time;
            for (int i = 0; i < _cubes.Count; i++)
            {
                var c = _cubes[i];
                // Hidden cubes keep their old lift and pose until they are shown again.
                if (!c.t.gameObject.activeSelf) continue;
                // Cubes whose index is in `_usedIdx` rise 0.35 above the base height of 2.75, and
                // the others settle back to 0.
                float want = _usedIdx.Contains(i) ? 0.35f : 0f;
                // Frame-rate-independent easing. With raw = 1/60, the factor is 1 - e^-0.1 ≈
                // 0.095, so each frame closes about 9.5% of the remaining gap to `want`.
                c.lift = Mathf.Lerp(c.lift, want, 1f - Mathf.Exp(-raw * 6f));
                var lp = c.t.localPosition;
                // The per-index phase (i * 0.7) keeps neighbouring cubes from bobbing in step. The
                // ±0.05 bob is added on top of the eased lift.
                lp.y = 2.75f + c.lift + Mathf.Sin(t * 1.4f + i * 0.7f) * 0.05f * (dt > 0f ? 1f : 0f);
                c.t.localPosition = lp;
                c.t.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.9f + i) * 6f * (dt > 0f ? 1f : 0f),
                                                     Mathf.Sin(t * 0.7f + i * 1.3f) * 10f * (dt > 0f ? 1f : 0f), 0f);
            }
            // The tile's yaw sway speed follows `spinSpeed`, so a faster spin setting also makes
            // the tile rock faster.
            if (_tile) _tile.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.35f) * 4f * (dt > 0f ? 1f : 0f),
                                                              Mathf.Sin(t * spinSpeed * 0.8f) * 14f * (dt > 0f ? 1f : 0f), 0f);
            // Unlike the sines above, the atom's rotation is incremental and scaled by dt, so it
            // simply stops when dt is 0.
            if (_symAtom) _symAtom.Rotate(dt * 20f, dt * spinSpeed * 60f, 0f, Space.Self);
        }

        /// <summary>
        /// Returns the symbol mode to its starting state: loads the element at index 4 of
        /// ElementsContent.Symbols, clears every quiz row and turns all flip cards face down.
        /// </summary>
        private void ResetSymbol()
        {
            LoadSym(4);
            foreach (var cr in _caseRows)
            {
                // Colour state 0 is the neutral pill look; PickCase uses 1 and 2 for right and
                // wrong.
                foreach (var p in cr.opts) ColorPill(p, 0);
                SetText(cr.msg, "");
            }
            foreach (var f in _flips) SetFlip(f, false);
        }

        // ---- symbol modes ----
        private void PickCase(int row, int k)
        {
            // Row indices match ElementsContent.Cases because BuildSymbolInfo adds one CaseRow per
            // case in the same order.
            var it = ElementsContent.Cases[row];
            var cr = _caseRows[row];
            // Colours the pills by index. The correct option gets 1, the clicked wrong option gets
            // 2, and the rest get 0. For example, with answer 1 and k = 2, the three pills become
            // 0, 1, 2. On a right pick, only the answer pill lights.
            bool ok = (k == it.answer);
            for (int i = 0; i < cr.opts.Count; i++)
                ColorPill(cr.opts[i], i == it.answer ? 1 : (i == k ? 2 : 0));
            // The feedback always spells out the correct option, right or wrong. The case's
            // `extra` note is appended only when it is non-empty.
            SetText(cr.msg, (ok ? "ঠিক! " : "হয়নি। ") + "প্রথম অক্ষর বড় হাতের, দ্বিতীয়টা ছোট হাতের: " + it.opts[it.answer] + "।" +
                (string.IsNullOrEmpty(it.extra) ? "" : " " + it.extra));
        }

        /// <summary>
        /// Records the new state on the Flip itself, because the click listener toggles from
        /// `f.open`. It then rebuilds the card text from the Symbols entry at `f.si`.
        /// </summary>
        private void SetFlip(Flip f, bool open)
        {
            f.open = open;
            var it = ElementsContent.Symbols[f.si];
            // The open face shows the Latin name, symbol and use. The closed face shows only the
            // element name, with "?" in place of the symbol.
            SetText(f.text, open
                ? "<size=75%><color=#A7B4D6>ল্যাটিন নাম</color></size>\n<color=#F06AA8><b>" + it.la + "</b></color>\n<size=150%><b>" + it.s + "</b></size>\n<size=72%><color=#A7B4D6>" + it.use + "</color></size>"
                : "<size=75%><color=#A7B4D6>মৌল</color></size>\n<b>" + it.b + "</b>\n<size=150%><b>?</b></size>");
            // Background and stroke are null-checked, so a card without them still flips its text.
            if (f.bg) f.bg.color = open ? CAccentSoft : CInfoCard;
            if (f.stroke) f.stroke.color = open ? CAccent : CRim;
        }

        // ----------------------------------------------- ref 3: symbols and names

        // one panel, everything about symbols and names.
        // (letters to symbol, symbol to name, or type the symbol yourself.)
        private void BuildSymbolControls(Transform content)
        {
            // Builds the left-side symbol controls and registers their root as control slot 2.
            var v = VBox(content, 10f, "Symbol Panel");
            Section(v, "মৌল বাছুন");
            // `_symPicks` and `_symPickIdx` are parallel lists: position n holds a pick pill and
            // the Symbols index it loads. They are cleared first so a rebuild does not append
            // duplicates.
            _symPicks.Clear(); _symPickIdx.Clear();
            // The three rule codes line up with RuleTitles[0..2]. Each Symbols entry whose `r`
            // equals a code lands in that rule's pill row.
            string[] rcodes = { "a", "b", "c" };
            for (int r = 0; r < 3; r++)
            {
                Txt(v, ElementsContent.RuleTitles[r], 15f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Rule");
                // A fresh `idx` list is created on each pass, so each row's lambda maps pill
                // position k back to its own Symbols index.
                var idx = new List<int>();
                for (int i = 0; i < ElementsContent.Symbols.Length; i++)
                    if (ElementsContent.Symbols[i].r == rcodes[r]) idx.Add(i);
                var pills = PillFlow(v, "Elements " + rcodes[r], idx.Count, 1, 15f, k => LoadSym(idx[k]));
                // Pill order matches `idx` order, which keeps the parallel lists aligned.
                for (int i = 0; i < pills.Count; i++) { _symPicks.Add(pills[i]); _symPickIdx.Add(idx[i]); }
            }

            Section(v, "নামের অক্ষর");
            InfoText(v, "নামের অক্ষরে চাপুন (সর্বোচ্চ দুটি)। প্রথম অক্ষর বড় হাতের, দ্বিতীয়টা ছোট হাতের হয়ে বসবে।", 15f, CMuted, "Help");
            _letterPills.Clear();
            // One pill is made per letter in LetterPool, each routed to AddLetter, and each is
            // sized 42 by 46 so the letters form an even grid.
            foreach (var p in PillFlow(v, "Letters", LetterPool, 0, 22f, AddLetter)) { SizeButton(p, 42f, 46f); _letterPills.Add(p); }
            var act = Flow(v, 7f, 7f, "Actions");
            // The check pill is the only one switched on, which marks it as the primary action.
            SetPillOn(MakePill(act, "মিলিয়ে দেখুন", 0, CheckSym, 18f), true);
            MakePill(act, "মুছুন", 1, ClearLetters, 17f);
            // `_sLatin` is kept so the Latin-name pill can be reached after the build.
            _sLatin = MakePill(act, "ল্যাটিন নাম দেখান", 1, ShowLatin, 17f);
            MakePill(act, "পরের মৌল", 1, NextSym, 17f);

            // Control slot 2 is the symbol mode's panel.
            _ctrlRoots[2] = v.gameObject;
        }

        /// <summary>
        /// Builds the right-side info pane for symbols: the target card, the C-group chips, the
        /// case quiz and the flip cards. It registers the pane as slot 2.
        /// </summary>
        private void BuildSymbolInfo(Transform content)
        {
            var v = VBox(content, 12f, "Symbol Info");
            InfoHeader(v, "Symbols of Elements", "প্রতীক", "নিজে প্রতীক বানান");

            var tile = InfoBlock(v, "Target Card");
            var head = HBox(tile, 14f, TextAnchor.MiddleLeft, "Top");
            var box = UiRect("Symbol Box", head, true);
            var bi = Get<Image>(box.gameObject);
            // Fixes the symbol box at 96 by 96 with no flexible width, so the name column beside
            // it takes the remaining space.
            if (_fresh)
            {
                bi.sprite = Round; bi.type = Image.Type.Sliced; bi.pixelsPerUnitMultiplier = 2.2857144f;
                bi.color = CAccentSoft; bi.raycastTarget = false;
                var le = Get<LayoutElement>(box.gameObject);
                le.minWidth = le.preferredWidth = 96f; le.minHeight = le.preferredHeight = 96f; le.flexibleWidth = 0;
            }
            _symBoxStroke = StrokeChild(box, CAccent, 14f);
            _symBoxText = Txt(box, "?", 46f, Color.white, FontStyles.Bold, TextAlignmentOptions.Center, "Symbol");
            if (_fresh)
            {
                // The symbol text fills the box and ignores layout, so it is centred over the box
                // instead of being sized by it. NoWrap keeps a two-letter symbol on one line.
                Stretch(_symBoxText.rectTransform, 0, 0, 0, 0);
                _symBoxText.textWrappingMode = TextWrappingModes.NoWrap;
                Get<LayoutElement>(_symBoxText.gameObject).ignoreLayout = true;
            }
            var nm = VBox(head, 4f, "Name Column");
            // Only the name column flexes, so a long element name does not squeeze the fixed
            // symbol box.
            if (_fresh) Flex(nm.gameObject, 1f);
            _tnm = Txt(nm, "", 28f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Name");
            _ten = Txt(nm, "", 18f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "English");
            NoteCard(v, out _smsg);

            // C group card
            var cg = InfoBlock(v, "C Group Card");
            SectionHeader(cg, "C দিয়ে শুরু ছয়টি মৌল", "");
            InfoText(cg, "সবার নাম C দিয়ে শুরু, কিন্তু C প্রতীকটা একটাই। তাই শুধু কার্বন পায় C, বাকিরা একটা করে ছোট হাতের অক্ষর যোগ করে।", 16f, CInk, "Body");
            var cw = Flow(cg, 6f, 6f, "Group");
            // One non-wrapping chip is added per CGroup string, and the flow wraps chips onto new
            // rows.
            foreach (var s in ElementsContent.CGroup)
            {
                var ch = Card(cw, "Chip", new Color(1, 1, 1, 0.05f), 10f, new RectOffset(10, 10, 6, 6), 0f);
                var t = Txt(ch, s, 17f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
                if (_fresh) t.textWrappingMode = TextWrappingModes.NoWrap;
            }

            // case card
            var cs = InfoBlock(v, "Case Card");
            SectionHeader(cs, "ভুল ধরুন: কোনটা ঠিকভাবে লেখা?", "");
            _caseRows.Clear();
            // Builds one row per Cases entry. `_caseRows` was cleared first, so row i matches
            // Cases[i] for PickCase.
            for (int i = 0; i < ElementsContent.Cases.Length; i++)
            {
                // `row` and `kk` are per-iteration copies. The `for` loop variables are shared
                // across iterations, so capturing them directly would make every pill report the
                // final values.
                int row = i;
                var it = ElementsContent.Cases[i];
                Txt(cs, it.name, 17f, CInk, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Name");
                var cr = new CaseRow();
                var ow = Flow(cs, 7f, 7f, "Options");
                for (int k = 0; k < it.opts.Length; k++)
                {
                    int kk = k;
                    var pb = MakePill(ow, it.opts[k], 1, () => PickCase(row, kk), 20f);
                    SizeButton(pb, 70f, 44f);
                    cr.opts.Add(pb);
                }
                // The empty feedback line is filled later by PickCase and cleared by ResetSymbol.
                cr.msg = InfoText(cs, "", 15f, CMuted, "Feedback");
                _caseRows.Add(cr);
            }

            // latin flip cards
            var fl = InfoBlock(v, "Latin Cards");
            SectionHeader(fl, "ল্যাটিন নামের মৌল (কার্ডে চাপুন)", "");
            InfoText(fl, "আগে মনে মনে প্রতীকটা বলুন, তারপর কার্ড উল্টে মিলিয়ে নিন।", 15f, CMuted, "Hint");
            var grid = UiRect("Flip Grid", fl, true);
            var g = Get<GridLayoutGroup>(grid.gameObject);
            if (_fresh)
            {
                // Splits the pane into two columns. The 28 matches the side scroll's 14+14
                // padding, and the 8 equals one column gap. For example, rightPanelWidth 460 gives
                // (460 - 68) / 2 = 196 per cell.
                float cw2 = (rightPanelWidth - 28f - 32f - 8f) / 2f;
                g.cellSize = new Vector2(cw2, 128f);
                g.spacing = new Vector2(8f, 8f);
                g.constraint = GridLayoutGroup.Constraint.FixedColumnCount; g.constraintCount = 2;
            }
            _flips.Clear();
            for (int i = 0; i < ElementsContent.Symbols.Length; i++)
            {
                // Only Symbols entries with rule code "c" get a flip card.
                if (ElementsContent.Symbols[i].r != "c") continue;
                var rt = UiRect("Flip Card", grid, true);
                var img = Get<Image>(rt.gameObject);
                if (_fresh)
                {
                    img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2.6666667f;
                    img.color = CInfoCard; Depth(img, 1);
                }
                var st = StrokeChild(rt, CRim, 12f);
                var tx = Txt(rt, "", 17f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
                if (_fresh)
                {
                    Stretch(tx.rectTransform, 12, 8, 10, 8);
                    tx.lineSpacing = 0;
                    Get<LayoutElement>(tx.gameObject).ignoreLayout = true;
                }
                // `f` is declared inside the loop, so each listener toggles its own card.
                var f = new Flip { bg = img, stroke = st, text = tx, si = i };
                var btn = Get<Button>(rt.gameObject);
                if (_fresh) { btn.targetGraphic = img; btn.navigation = new Navigation { mode = Navigation.Mode.None }; }
                // The listener is added on every build, not just when `_fresh` is set.
                btn.onClick.AddListener(() => SetFlip(f, !f.open));
                Get<AtomicCardFX>(rt.gameObject);
                // Draws the closed face once before the card is stored.
                SetFlip(f, false);
                _flips.Add(f);
            }
            _panes[2] = v.gameObject;
        }
        // ---------------------------------- fonts and theme

        private Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34);
        private Sprite Bevel => PersistSprite("sprite_bevel", () => BevelTexture(), 34);
        private Sprite CardGlow => PersistSprite("sprite_card_glow", () => CardGlowTexture(), 0);
        private Sprite StrokeSprite(float mult)
        {
            // The stroke width is rounded to hundredths for the cache key, so mult 1.5 maps to
            // "sprite_stroke_150". Its border is min(12, 1.5 × mult), which is 2.25 in that case.
            int m100 = Mathf.RoundToInt(mult * 100f);
            return PersistSprite("sprite_stroke_" + m100, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34);
        }
        private Sprite IconSprite(int id)
        {
            // Icons are cached per id, painted in CInk at 96 pixels.
            return PersistSprite("sprite_icon_" + id, () => ElementsIcons.Paint(id, CInk, 96), 0);
        }

        // ============================================================== UI build

        private void BuildUI()
        {
            // Builds the canvas root, the safe area and the central model area, then the side
            // panels and overlays.
            var root = UiRect(UiName, transform, true);
            var c = Get<Canvas>(root.gameObject);
            var cs = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (_fresh)
            {
                // Scales against 1920×1080, blending width and height equally, so the panel pixel
                // constants hold across aspect ratios.
                c.renderMode = RenderMode.ScreenSpaceOverlay; c.sortingOrder = canvasSortingOrder;
                cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                cs.referenceResolution = new Vector2(1920, 1080);
                cs.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                cs.matchWidthOrHeight = 0.5f;
            }
            _uiRoot = root;
            var safe = UiRect("Safe Area", root, true);
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area is inset by each side panel's width plus the gap, so it spans only
            // the space between the two panels.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);

            // `_mid` must already exist here because BuildOverlay parents every overlay into it.
            BuildInput(safe);
            BuildOverlay();
            BuildSide(safe);
        }

        private void BuildInput(RectTransform safe)
        {
            var input = UiRect("Input Panel", safe, true);
            var img = Get<Image>(input.gameObject);
            if (_fresh)
            {
                // Anchors the panel to the left edge at full height and fixed width
                // `leftPanelWidth`, mirroring the side panel on the right.
                input.anchorMin = new Vector2(0, 0); input.anchorMax = new Vector2(0, 1); input.pivot = new Vector2(0, 0.5f);
                input.sizeDelta = new Vector2(leftPanelWidth, 0); input.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2;
                img.color = CStage; Depth(img, 0);
            }
            Ch3Layout.PlacePanel(input, 60); StrokeChild(input, Fade(CRim, 1.5f), 16f);

            // The scroll content, not the panel, is the parent for every control below.
            var content = MakeScroll(input, out _inputScroll, new RectOffset(16, 16, 16, 18), 12f);

            var badge = UiRect("Badge", content, true);
            var bi = Get<Image>(badge.gameObject);
            if (_fresh)
            {
                bi.sprite = Round; bi.type = Image.Type.Sliced; bi.pixelsPerUnitMultiplier = 3.2f;
                bi.color = new Color(1f, 1f, 1f, 0.06f); bi.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(badge.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6); hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true;
                hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
                Get<LayoutElement>(badge.gameObject).minHeight = 40f;
            }
            _badge = Txt(badge, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Text");
            // The badge and the "Rule" rect are created but start hidden, so they are available
            // without taking up space.
            badge.gameObject.SetActive(false);
            UiRect("Rule", content, true).gameObject.SetActive(false);

            BuildControls(content);
        }

        private void BuildSide(RectTransform safe)
        {
            var side = UiRect("Information Panel", safe, true);
            var img = Get<Image>(side.gameObject);
            if (_fresh)
            {
                // Anchored to the right edge with its pivot there, so `rightPanelWidth` grows the
                // panel inward.
                side.anchorMin = new Vector2(1, 0); side.anchorMax = new Vector2(1, 1); side.pivot = new Vector2(1, 0.5f);
                side.sizeDelta = new Vector2(rightPanelWidth, 0); side.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2;
                img.color = CStage; Depth(img, 0);
            }
            Ch3Layout.PlacePanel(side, -50); StrokeChild(side, Fade(CRim, 1.5f), 16f);

            // These 14-pixel side paddings are the 28 subtracted in the flip-grid cell width.
            var content = MakeScroll(side, out _sideScroll, new RectOffset(14, 14, 14, 18), 12f);
            BuildInfo(content);
        }

        private void BuildOverlay()
        {
            var flash = UiRect("Flash", _mid, true);
            var img = Get<Image>(flash.gameObject);
            if (_fresh)
            {
                // The flash hangs 24 pixels below the top centre of the model area. The fitter
                // sizes it on both axes, and with NoWrap text, longer titles make it wider.
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f); flash.pivot = new Vector2(0.5f, 1f);
                flash.anchoredPosition = new Vector2(0f, -24f);
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2.2857144f;
                img.color = Hex("0a0e1e", 0.9f); img.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(flash.gameObject);
                vl.padding = new RectOffset(22, 22, 12, 14); vl.childAlignment = TextAnchor.MiddleCenter;
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = vl.childForceExpandHeight = false;
                var fitter = Get<ContentSizeFitter>(flash.gameObject);
                fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            // `_flash` is a child of the "Flash" rect. ShowFlash and HideFlash toggle that parent
            // to show or hide the whole banner.
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center, "Text");
            if (_fresh) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            flash.gameObject.SetActive(false);

            _resultBox = UiRect("Result Popup", _mid, true);
            _resultBg = Get<Image>(_resultBox.gameObject);
            _resultGroup = Get<CanvasGroup>(_resultBox.gameObject);
            if (_fresh)
            {
                // The result popup spans 10–90% of the model width and fits its height to the
                // text. Its CanvasGroup neither blocks nor takes input, so the 3D view stays
                // clickable beneath it.
                _resultBox.anchorMin = new Vector2(0.1f, 1f); _resultBox.anchorMax = new Vector2(0.9f, 1f);
                _resultBox.pivot = new Vector2(0.5f, 1f);
                _resultBox.anchoredPosition = new Vector2(0f, -16f);
                _resultBox.sizeDelta = new Vector2(0, 0);

                _resultBg.sprite = Round; _resultBg.type = Image.Type.Sliced; _resultBg.pixelsPerUnitMultiplier = 2.2857144f;
                _resultBg.color = Hex("0a0e1e", 0.92f); _resultBg.raycastTarget = false;
                _resultGroup.blocksRaycasts = false; _resultGroup.interactable = false;
                var vl = Get<VerticalLayoutGroup>(_resultBox.gameObject);
                vl.padding = new RectOffset(22, 22, 14, 16);
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                var fit = Get<ContentSizeFitter>(_resultBox.gameObject);
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _resultStroke = StrokeChild(_resultBox, CAccent, 14f);
            _result = Txt(_resultBox, "", 20f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (_fresh) _result.lineSpacing = 12f;
            _resultBox.gameObject.SetActive(false);

            var tip = UiRect("Tip", _mid, true);
            var tipImg = Get<Image>(tip.gameObject);
            if (_fresh)
            {
                tip.anchorMin = new Vector2(0, 0); tip.anchorMax = new Vector2(1, 0); tip.pivot = new Vector2(0.5f, 0f);
                // The tip sits 54 pixels up with a 40-pixel narrower width. This keeps it above
                // the hint strip, which reaches 14 + 30 = 44 pixels from the bottom.
                tip.anchoredPosition = new Vector2(0f, 54f); tip.sizeDelta = new Vector2(-40f, 0f);
                tipImg.sprite = Round; tipImg.type = Image.Type.Sliced; tipImg.pixelsPerUnitMultiplier = 2.6666667f;
                tipImg.color = Hex("0a0e1e", 0.9f); tipImg.raycastTarget = false;
                var vl = Get<VerticalLayoutGroup>(tip.gameObject);
                vl.padding = new RectOffset(16, 16, 10, 12);
                vl.childControlWidth = vl.childControlHeight = true;
                vl.childForceExpandWidth = true; vl.childForceExpandHeight = false;
                var fit = Get<ContentSizeFitter>(tip.gameObject);
                fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tip, Hex("4dabf7", 1f), 12f);
            _tip = Txt(tip, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Text");
            if (_fresh) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            var hint = UiRect("Hint", _mid, true);
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (_fresh)
            {
                hint.anchorMin = new Vector2(0, 0); hint.anchorMax = new Vector2(1, 0);
                hint.pivot = new Vector2(0.5f, 0f); hint.anchoredPosition = new Vector2(0f, 14f); hint.sizeDelta = new Vector2(0, 30);
                // The Bangla font is applied only when one is assigned; otherwise the hint keeps
                // its default font.
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17; _hint.color = Fade(CStageInk, 0.6f); _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        // ----------------------------------------- ui state management

        private void ShowFlash(string title, string sub, float time = 2.6f)
        {
            // Does nothing until BuildOverlay has created the flash text.
            if (!_flash) return;
            // The subtitle line is added only when `sub` is non-empty.
            string body = "<b><color=#F8A5C8>" + title + "</color></b>" + (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            SetText(_flash, body);
            _flash.transform.parent.gameObject.SetActive(true);
            // `_flashT` holds the banner's remaining time; HideFlash sets it to zero.
            _flashT = time;
        }

        private void HideFlash() { _flashT = 0f; if (_flash) _flash.transform.parent.gameObject.SetActive(false); }
    }
}
