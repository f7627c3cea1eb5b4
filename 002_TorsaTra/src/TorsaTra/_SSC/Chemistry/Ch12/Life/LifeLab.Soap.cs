/*
 * Runs the soap-making topic of LifeLab and builds the shared overlay UI. SoapNext and SoapTest
 * change the shared state `_spStep` and `_spPhT`. SoapUI redraws the step list and buttons from
 * that state, and UpdateSoap animates the scene each frame from the same fields. Topics bundles
 * each topic's build, reset, update, badge and guide delegates into one table. The UI builders
 * create or fetch objects with UiRect and apply layout settings only when `_fresh` is set after
 * that call.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch12.Life
{
    public partial class LifeLab : MonoBehaviour
    {
        // S4) soap -------------------------------------------------------------
        void SoapNext()
        {
            // Once every step is done, pressing next restarts through ResetSoap instead of
            // advancing, so this method never pushes `_spStep` past `SSteps.Length`.
            if (_spStep >= LifeContent.SSteps.Length) { ResetSoap(); return; }
            Done("m_next");
            // Resetting `_spT` restarts the per-step timer that UpdateSoap uses for the colour
            // fade and the staggered curds.
            _spStep++; _spT = 0f;
            // The note index is `_spStep - 1` because the step was just incremented. The last
            // argument is 2 for step 2, 1 for the final step and 0 otherwise; step 2 is tested
            // first, so a two-step list would get 2.
            Note(_spMsg, LifeContent.SStepNote[_spStep - 1],
                _spStep == 2 ? 2 : _spStep == LifeContent.SSteps.Length ? 1 : 0);
            // Reached only on the step that completes the list, so the flash and celebration fire
            // once per run.
            if (_spStep == LifeContent.SSteps.Length)
            {
                ShowFlash("সাবান তৈরি!", "তেল + NaOH → সাবান + গ্লিসারিন", 2.4f); Celebrate(new Vector3(2f, 0, 0));
            }
            SoapUI();
        }
        void SoapTest()
        {
            // The pH test is available only after every step is complete.
            if (_spStep < LifeContent.SSteps.Length) return;
            // A negative `_spPhT` means the test has not run; any value at or above zero means it
            // already ran, so repeated presses do nothing.
            if (_spPhT >= 0f) return;
            Done("m_ph");
            // Zero starts the colour ramp that UpdateSoap advances by `dt` each frame.
            _spPhT = 0f; // pH paper turns blue-green (alkaline)
            Note(_spMsg, "<b>pH কাগজ নীলচে সবুজ হলো:</b> সাবানের pH ৭-এর বেশি, অর্থাৎ সাবান ক্ষারীয়।", 1);
            SoapUI();
        }
        /// <summary>
        /// Rebuilds every label purely from `_spStep` and `_spPhT`, so it can follow any state
        /// change.
        /// </summary>
        void SoapUI()
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < LifeContent.SSteps.Length; i++)
            {
                // Steps before `_spStep` are done and shown green, the step at `_spStep` is bold,
                // and later steps are grey; when `_spStep` equals the length, all steps are green.
                bool d = i < _spStep;
                string open = d ? "<color=#8ce99a>" : i == _spStep ? "<b>" : "<color=#a7b4d6>";
                string close = d ? "</color>" : i == _spStep ? "</b>" : "</color>";
                // Steps are numbered from 1 through Bn, so index 0 reads as step 1.
                sb.Append(open).Append(LifeContent.Bn(i + 1)).Append(". ").Append(LifeContent.SSteps[i]).Append(close);
                // Line breaks go between entries only, never after the last.
                if (i < LifeContent.SSteps.Length - 1) sb.Append("<br>");
            }
            SetText(_spRead, sb.ToString());
            // The next button names the upcoming step, `_spStep + 1`, or shows the restart label
            // once finished.
            SetPillText(_spNext, _spStep >= LifeContent.SSteps.Length ? "আবার শুরু" : "ধাপ " + LifeContent.Bn(_spStep + 1) + " করুন");
            // The test button exists only in the finished state; the null check covers a layout
            // without it.
            if (_spTest != null) _spTest.button.gameObject.SetActive(_spStep >= LifeContent.SSteps.Length);
            // The test button is disabled as soon as the test has started.
            SetPillDisabled(_spTest, _spPhT >= 0f);
            // The title shows the most recently completed step, or the topic heading before any
            // step.
            SetLabel(_spTitle, _spStep == 0 ? "সাবান প্রস্তুতি" : LifeContent.SSteps[_spStep - 1], CLabel);
            // The tip shows the final reaction when finished, a generic instruction at step 0, and
            // otherwise the note of the last completed step.
            ShowTip(_spStep >= LifeContent.SSteps.Length ? "তেল বা চর্বি + NaOH → সাবান (R-COONa) + গ্লিসারিন"
                : _spStep == 0 ? "নিচের ধাপ অনুযায়ী এগোন।" : LifeContent.SStepNote[_spStep - 1]);
            UpdateBadge();
        }

        /// <summary>
        /// Runs each frame. `dt` advances the step and pH timers, while `t` drives oscillations
        /// that do not depend on the step.
        /// </summary>
        void UpdateSoap(float dt, float raw)
        {
            float t = Time.time;
            _spT += dt;
            int step = _spStep;
            // The burner is lit only during step 3.
            SetBurner(_spBurner, step == 3 ? 1f : 0f);

            if (_spMix)
            {
                // The mixture is visible for steps 1 to 4 and hidden at 0 and from step 5 on.
                bool vis = step >= 1 && step < 5;
                _spMix.gameObject.SetActive(vis);
                // The fill level doubles from step 2 on.
                float lvl = step >= 2 ? 0.16f : 0.08f;
                _spMix.localScale = new Vector3(1.2f, lvl, 1.2f);
                // Half the level is added to the height, so for level 0.16 the centre sits at
                // 0.12, keeping the base at 0.04 as the level changes.
                _spMix.localPosition = new Vector3(0f, 0.04f + lvl * 0.5f, 0f);
                // During step 3 the colour fades over 3 seconds of `_spT`; at 1.5 seconds it is
                // halfway.
                Color c = step == 1 ? Hex("ffe066")
                    : step == 2 ? Hex("fff3bf")
                    : step == 3 ? Color.Lerp(Hex("fff3bf"), Hex("f8f9fa"), Mathf.Clamp01(_spT / 3f)) // saponification fades to white
                    : Hex("e7f5ff", 0.8f);
                Tint(_spMixR, c, Color.black);
            }
            if (_spLayer) _spLayer.gameObject.SetActive(step == 2);
            for (int i = 0; i < _spCurds.Count; i++)
            {
                var k = _spCurds[i]; if (!k) continue;
                // Curds appear one after another, 0.08 s apart, during step 4; curd 10 appears
                // once `_spT` passes 0.8 s.
                bool on = step == 4 && _spT > i * 0.08f;
                // SetActive is called only when the state actually changes.
                if (k.gameObject.activeSelf != on) k.gameObject.SetActive(on);
                // Active curds bob around a height of 0.22, and each uses its index as a phase
                // offset.
                if (on) { var p = k.localPosition; k.localPosition = new Vector3(p.x, 0.22f + Wave(t, 1.5f, 0.015f, i), p.z); }
            }
            if (_spRod)
            {
                _spRod.gameObject.SetActive(step == 3);
                // The rod tilts by up to 18 degrees on x and z using sine and cosine, tracing a
                // circle about every 1.57 s.
                if (step == 3) _spRod.localRotation = Quaternion.Euler(Mathf.Sin(t * 4f) * 18f, 0, Mathf.Cos(t * 4f) * 18f);
            }
            // Steam bubbles are emitted only while heating in step 3.
            StepBubbles(_spSteam, step == 3, new Vector3(-0.8f, 1.05f, 0f), 0.5f, 1.2f, dt);
            // The soap cake appears from step 5 on.
            if (_spCake) _spCake.gameObject.SetActive(step >= 5);
            if (_spPh)
            {
                // `_spPhT` is advanced inside this expression only once the test has started, and
                // the ramp spans 1.5 s; at 0.75 s the paper is halfway between the two colours.
                float under = _spPhT < 0f ? 0f : Mathf.Clamp01((_spPhT += dt) / 1.5f);
                Tint(_spPh, Color.Lerp(Hex("ffe066"), Hex("20c997"), under), Color.black);
            }
        }

        // ---------- badge / guide ----------

        string SoapBadge()
        {
            // Min caps the shown step at the total, so the badge never reads past the last step.
            return "সাবান তৈরি · ধাপ " + LifeContent.Bn(Mathf.Min(_spStep, LifeContent.SSteps.Length)) + "/" + LifeContent.Bn(LifeContent.SSteps.Length);
        }
        void SoapGuide()
        {
            // Before finishing, the guide points at the next button, switching to the `m_next2*`
            // key once `m_next` has been recorded. After that it points at the pH test until the
            // test runs, then defers to AskGuide and falls back to "none".
            if (_spStep < LifeContent.SSteps.Length) Hint(_gDone.Contains("m_next") ? "m_next2*" : "m_next", new Pill[] { _spNext });
            else if (_spPhT < 0f) Hint("m_ph*", new Pill[] { _spTest });
            else if (!AskGuide(_spAsk)) Hint("none", null);
        }
        Topic[] Topics()
        {
            // Each entry bundles one topic's stage, controls, info, reset, update, badge, title,
            // guide and clear routines with its extent, tilt and mote values. The soap entry wires
            // the methods above.
            return new[] {
            new Topic { stage = BuildKitchenStage, controls = BuildKitchenControls, info = BuildKitchenInfo, reset = ResetKitchen,
                update = UpdateKitchen, badge = KitchenBadge, title = () => _bkTitle, guide = KitchenGuide, clear = ClearKitchenRefs,
                extent = new Vector2(3.8f, 2.2f), tilt = 2.6f, mote = Hex("f8f9fa") },
            new Topic { stage = BuildPreserveStage, controls = BuildPreserveControls, info = BuildPreserveInfo, reset = ResetPreserve,
                update = UpdatePreserve, badge = PreserveBadge, title = () => _fpTitle, guide = PreserveGuide, clear = ClearPreserveRefs,
                extent = new Vector2(3.6f, 2.2f), tilt = 1.3f, mote = Hex("ffd8a8") },
            new Topic { stage = BuildSoapStage, controls = BuildSoapControls, info = BuildSoapInfo, reset = ResetSoap,
                update = UpdateSoap, badge = SoapBadge, title = () => _spTitle, guide = SoapGuide, clear = ClearSoapRefs,
                extent = new Vector2(3.6f, 2.2f), tilt = 1.6f, mote = Hex("e7f5ff") },
            new Topic { stage = BuildCleanStage, controls = BuildCleanControls, info = BuildCleanInfo, reset = ResetClean,
                update = UpdateClean, badge = CleanBadge, title = () => _clTitle, guide = CleanGuide, clear = ClearCleanRefs,
                extent = new Vector2(3.6f, 2.2f), tilt = 1.3f, mote = Hex("a5d8ff") },
            new Topic { stage = BuildBleachStage, controls = BuildBleachControls, info = BuildBleachInfo, reset = ResetBleach,
                update = UpdateBleach, badge = BleachBadge, title = () => _blTitle, guide = BleachGuide, clear = ClearBleachRefs,
                extent = new Vector2(3.8f, 2.2f), tilt = 1.6f, mote = Hex("ffc9c9") },
            new Topic { stage = BuildAgriStage, controls = BuildAgriControls, info = BuildAgriInfo, reset = ResetAgri,
                update = UpdateAgri, badge = AgriBadge, title = () => _agTitle, guide = AgriGuide, clear = ClearAgriRefs,
                extent = new Vector2(3.6f, 2.3f), tilt = 1.3f, mote = Hex("b2f2bb") },
            };
        }

        // ---------- sprites ----------

        Sprite Round { get { return PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f); } }
        /// <summary>
        /// The sprites are requested from PersistSprite under a fixed key name with a generator
        /// delegate.
        /// </summary>
        Sprite Bevel { get { return PersistSprite("sprite_bevel", BevelTexture, 34f); } }
        Sprite CardGlow { get { return PersistSprite("sprite_card_glow", CardGlowTexture, 0f); } }
        Sprite StrokeSprite(float mult)
        {
            // The key uses the multiplier rounded to hundredths, so 1.234 maps to key 123; values
            // that round alike share one sprite.
            int q = Mathf.RoundToInt(mult * 100f);
            // Stroke width is 1.5 times the multiplier, capped at 12; a multiplier of 10 gives 12,
            // not 15.
            return PersistSprite("sprite_stroke_" + q, () => RoundTexture(32, Mathf.Min(12f, 1.5f * mult)), 34f);
        }
        Sprite IconSprite(int id)
        {
            // Icons are painted by the Radioactive icon painter in the ink colour at size 96, with
            // one key per id.
            return PersistSprite("sprite_icon_" + id, () => Ch3.Radioactive.RadioactiveIcons.Paint(id, CInk, 96), 0f);
        }

        // ---------- world / UI ----------

        void BuildUI()
        {
            // `f` keeps the root's `_fresh` value for the canvas block below.
            var root = UiRect(UiName, transform, true); bool f = _fresh; _uiRoot = root;
            var canvas = Get<Canvas>(root.gameObject); var scaler = Get<CanvasScaler>(root.gameObject);
            Get<GraphicRaycaster>(root.gameObject);
            if (f)
            {
                // Canvas settings are applied only on first creation.
                canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = canvasSortingOrder;
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                // The 1920×1080 reference with a match of 0.5 blends width-based and height-based
                // scaling equally.
                scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight; scaler.matchWidthOrHeight = 0.5f;
            }
            var safe = UiRect("Safe Area", root, true);
            // The safe area is inset by the panel margins on all four sides.
            if (_fresh) Stretch(safe, panelSide, panelBottom, panelSide, panelTop);
            _mid = UiRect("Model Area", safe, true);
            // The model area leaves room for each side panel plus the gap.
            if (_fresh) Stretch(_mid, leftPanelWidth + panelGap, 0f, rightPanelWidth + panelGap, 0f);
            // BuildOverlay parents everything to `_mid`, so the model area must exist before it
            // runs.
            BuildInput(safe); BuildOverlay(); BuildSide(safe); BuildGuideTag();
        }

        void BuildInput(RectTransform safe)
        {
            var le = UiRect("Input Panel", safe, true); bool f = _fresh;
            var img = Get<Image>(le.gameObject);
            if (f)
            {
                // The panel is anchored to the left edge, stretched to full height, and given a
                // fixed width.
                le.anchorMin = new Vector2(0f, 0f); le.anchorMax = new Vector2(0f, 1f);
                le.pivot = new Vector2(0f, 0.5f); le.sizeDelta = new Vector2(leftPanelWidth, 0f); le.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2.0f;
                img.color = CStage; Depth(img, 0);
            }
            Ch3.Ch3Layout.PlacePanel(le, +60f);
            StrokeChild(le, Fade(CRim, 1.5f), 16f);
            // MakeScroll returns the content rect and stores its scroll view in `_inputScroll`.
            var content = MakeScroll(le, out _inputScroll, new RectOffset(16, 16, 16, ClSoap), 12f);

            var bar = UiRect("Badge", content, true); bool fb = _fresh; var bgimg = Get<Image>(bar.gameObject);
            if (fb)
            {
                // A multiplier of 8 / 2.5 = 3.2 gives the badge tighter corners than the panel's
                // 2.0.
                bgimg.sprite = Round; bgimg.type = Image.Type.Sliced; bgimg.pixelsPerUnitMultiplier = 8f / 2.5f;
                bgimg.color = new Color(1f, 1f, 1f, 0.06f); bgimg.raycastTarget = false;
                var hl = Get<HorizontalLayoutGroup>(bar.gameObject);
                hl.padding = new RectOffset(12, 12, 6, 6); hl.childAlignment = TextAnchor.MiddleLeft;
                hl.childControlWidth = hl.childControlHeight = true; hl.childForceExpandWidth = true; hl.childForceExpandHeight = false;
                Get<LayoutElement>(bar.gameObject).minHeight = 40f;
            }
            _badge = Txt(bar, "", 17f, CStageInk, FontStyles.Normal, TextAlignmentOptions.Left);
            Rule(content, new Color(1f, 1f, 1f, 0.1f), 1f);
            BuildControls(content);
        }

        void BuildSide(RectTransform safe)
        {
            var le = UiRect("Information Panel", safe, true); bool f = _fresh;
            var img = Get<Image>(le.gameObject);
            if (f)
            {
                // This mirrors the input panel on the right edge with its own width.
                le.anchorMin = new Vector2(1f, 0f); le.anchorMax = new Vector2(1f, 1f);
                le.pivot = new Vector2(1f, 0.5f); le.sizeDelta = new Vector2(rightPanelWidth, 0f); le.anchoredPosition = Vector2.zero;
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 2.0f;
                img.color = CStage; Depth(img, 0);
            }
            Ch3.Ch3Layout.PlacePanel(le, -50f);
            StrokeChild(le, Fade(CRim, 1.5f), 16f);
            // The side scroll is kept in `_sideScroll` so ShowModeUI can reset it.
            var content = MakeScroll(le, out _sideScroll, new RectOffset(14, 14, 14, ClSoap), 12f);
            BuildInfo(content);
        }

        void BuildOverlay()
        {
            _titleBlock = UiRect("Title Block", _mid, true);
            if (_fresh)
            {
                // The title block spans the top edge, is inset 20 px on each side by the -40
                // width, and takes its height from the content fitter.
                _titleBlock.anchorMin = new Vector2(0f, 1f); _titleBlock.anchorMax = new Vector2(1f, 1f);
                _titleBlock.pivot = new Vector2(0.5f, 1f); _titleBlock.anchoredPosition = new Vector2(0f, -6f);
                _titleBlock.sizeDelta = new Vector2(-40f, 0f);
                var v = Get<VerticalLayoutGroup>(_titleBlock.gameObject);
                v.spacing = 2f; v.childAlignment = TextAnchor.UpperCenter;
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = true; v.childForceExpandHeight = false;
                var cs = Get<ContentSizeFitter>(_titleBlock.gameObject); cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            _titleLine = Txt(_titleBlock, "", 34f, Hex("ffd6e2"), FontStyles.Bold, TextAlignmentOptions.Top, "Title");
            _resultLine = Txt(_titleBlock, "", 22f, CGood, FontStyles.Bold, TextAlignmentOptions.Top, "Result");
            _tagLine = Txt(_titleBlock, "", 20f, Hex("8ce99a"), FontStyles.Bold, TextAlignmentOptions.Top, "Tag");
            if (_fresh) _resultLine.lineSpacing = _tagLine.lineSpacing = 10f;
            // The result and tag lines start hidden.
            _resultLine.gameObject.SetActive(false); _tagLine.gameObject.SetActive(false);

            // centre celebration card
            var flash = UiRect("Flash", _mid, true); bool fl = _fresh;
            if (fl)
            {
                flash.anchorMin = flash.anchorMax = new Vector2(0.5f, 1f); flash.pivot = new Vector2(0.5f, 1f);
                // The flash card hangs below the reserved top band, 10 px further down.
                flash.anchoredPosition = new Vector2(0f, -(topReserve + 10f));
            }
            var fImg = Get<Image>(flash.gameObject); bool ff = _fresh;
            if (ff)
            {
                fImg.sprite = Round; fImg.type = Image.Type.Sliced; fImg.pixelsPerUnitMultiplier = 16f / 7f;
                fImg.color = Hex("0a0e1e", 0.9f); fImg.raycastTarget = false;
                var v = Get<VerticalLayoutGroup>(flash.gameObject);
                v.padding = new RectOffset(22, 22, 12, 14); v.childAlignment = TextAnchor.MiddleCenter;
                v.childControlWidth = v.childControlHeight = true; v.childForceExpandWidth = v.childForceExpandHeight = false;
                var cs = Get<ContentSizeFitter>(flash.gameObject); cs.horizontalFit = cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(flash, CAccent, 14f);
            _flash = Txt(flash, "", 22f, CInk, FontStyles.Normal, TextAlignmentOptions.Center);
            // With no wrapping, the fitter sizes the card to the text width.
            if (fl) _flash.textWrappingMode = TextWrappingModes.NoWrap;
            // The flash stays hidden until ShowFlash runs.
            flash.gameObject.SetActive(false);

            // tip panel
            var tip = UiRect("Tip", _mid, true); bool ft = _fresh;
            if (ft)
            {
                tip.anchorMin = new Vector2(0f, 0f); tip.anchorMax = new Vector2(1f, 0f);
                // The tip sits 48 px above the bottom, just above the hint, which spans 14 to 44
                // px.
                tip.pivot = new Vector2(0.5f, 0f); tip.anchoredPosition = new Vector2(0f, 48f);
                tip.sizeDelta = new Vector2(-48f, 0f);
                var img = Get<Image>(tip.gameObject);
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 24f / 9f;
                img.color = Hex("0d1b3e", 0.72f); img.raycastTarget = false;
                var v = Get<VerticalLayoutGroup>(tip.gameObject);
                v.padding = new RectOffset(16, 16, 10, 12); v.childControlWidth = v.childControlHeight = true;
                v.childForceExpandWidth = true; v.childForceExpandHeight = false;
                var cs = Get<ContentSizeFitter>(tip.gameObject); cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            StrokeChild(tip, Hex("4dabf7", 0.45f), 12f);
            _tip = Txt(tip, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft);
            if (ft) _tip.lineSpacing = 14f;
            tip.gameObject.SetActive(false);

            // object hints
            var hint = UiRect("Hint", _mid, true); bool fh = _fresh;
            // The hint is a bare text component rather than a Txt, so its font and style are set
            // here.
            _hint = Get<TextMeshProUGUI>(hint.gameObject);
            if (fh)
            {
                hint.anchorMin = new Vector2(0f, 0f); hint.anchorMax = new Vector2(1f, 0f);
                hint.pivot = new Vector2(0.5f, 0f); hint.anchoredPosition = new Vector2(0f, 14f);
                hint.sizeDelta = new Vector2(0f, 30f);
                if (banglaFont) _hint.font = banglaFont;
                _hint.fontSize = 17f; _hint.color = Fade(CStageInk, 0.6f);
                _hint.alignment = TextAlignmentOptions.Center;
                _hint.raycastTarget = false;
            }
        }

        /// <summary>
        /// The title is bold pink; a non-empty subtitle goes on a second line at 80% size. The
        /// duration is stored in `_flashT`.
        /// </summary>
        void ShowFlash(string title, string sub, float time)
        {
            if (!_flash) return;
            string s = "<b><color=#F8A5C8>" + title + "</color></b>" +
                       (string.IsNullOrEmpty(sub) ? "" : "\n<size=80%>" + sub + "</size>");
            // The text's parent is the card, so activating it shows the whole flash.
            SetText(_flash, s); _flash.transform.parent.gameObject.SetActive(true); _flashT = time;
        }
        void HideFlash()
        {
            // Zeroing `_flashT` along with hiding the card clears the pending duration.
            _flashT = 0f; if (_flash) _flash.transform.parent.gameObject.SetActive(false);
        }
        void ShowTip(string s)
        {
            if (!_tip) return;
            // A null or empty string hides the tip panel instead of showing an empty box.
            bool has = !string.IsNullOrEmpty(s);
            _tip.transform.parent.gameObject.SetActive(has);
            if (has) SetText(_tip, s);
        }
        void ShowModeUI(int m)
        {
            // Only mode `m` keeps its controls and pane active; the tab cards are guarded by their
            // count.
            for (int i = 0; i < TabCount; i++)
            {
                if (_ctrlRoots[i]) _ctrlRoots[i].SetActive(i == m);
                if (_panes[i]) _panes[i].SetActive(i == m);
                if (i < _tabCards.Count) SetTabOn(_tabCards[i], i == m);
            }
            // new task = new reading view
            if (_sideScroll) _sideScroll.verticalNormalizedPosition = 1f;
        }

        // ---------- layered depth ----------

        // kind: 0 = base panel (drop shadow + top light), 1 = card, 2 = tab (flat)
        void Depth(Image img, int kind)
        {
            if (!img) return;
            var gr = Get<Ch3.AtomicModel.AtomicGradient>(img.gameObject);
            // A tab gets 0.3 and 0.3, a panel 0.1 and 0.45, and a card 0.14 and 0.34.
            gr.topLight = kind == 2 ? 0.3f : (kind == 0 ? 0.1f : 0.14f);
            gr.bottomDark = kind == 2 ? 0.3f : (kind == 0 ? 0.45f : 0.34f);
            // Shadows are added only when none exist, so repeated calls do not stack them.
            // Non-tabs get a near shadow at -3 and a faint far one at -10 for panels or -7 for
            // cards.
            if (!img.GetComponent<Shadow>())
            {
                var sh = img.gameObject.AddComponent<Shadow>();
                sh.effectColor = CDrop;
                sh.effectDistance = kind == 2 ? new Vector2(0f, -2f) : new Vector2(0f, -3f);
                if (kind != 2)
                {
                    var sh2 = img.gameObject.AddComponent<Shadow>();
                    sh2.effectColor = Fade(CDrop, 0.45f);
                    sh2.effectDistance = kind == 0 ? new Vector2(0f, -10f) : new Vector2(0f, -7f);
                }
            }
            // Tabs stay flat, with no bevel child.
            if (kind == 2) return;
            var bev = UiRect("Bevel", img.rectTransform, true); var biv = Get<Image>(bev.gameObject);
            // An existing bevel is left untouched; only a newly created one is styled.
            if (!_fresh) return;
            Stretch(bev, 0, 0, 0, 0);
            Get<LayoutElement>(bev.gameObject).ignoreLayout = true;
            biv.sprite = Bevel; biv.type = Image.Type.Sliced;
            // The same multiplier makes the bevel's corners match its parent's.
            biv.pixelsPerUnitMultiplier = img.pixelsPerUnitMultiplier;
            // card tops catch full highlight; panel tops only a faint break
            biv.color = kind == 0 ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
            biv.raycastTarget = false;
            // As the first sibling, the bevel draws before the content.
            bev.SetSiblingIndex(0); // below content
        }

        // card: glass surface + rim light; callers fill content themselves
        RectTransform Card(Transform parent, string objName, Color color, float radius, RectOffset pad, float spacing)
        {
            var card = UiRect(objName, parent, true); bool f = _fresh;
            var img = Get<Image>(card.gameObject);
            if (f)
            {
                // The multiplier is 32 divided by the radius: a radius of 16 gives 2, and a radius
                // of 8 gives 4.
                img.sprite = Round; img.type = Image.Type.Sliced; img.pixelsPerUnitMultiplier = 32f / radius;
                img.color = color;
                VLayout(card, spacing, pad).childAlignment = TextAnchor.UpperLeft;
                Depth(img, 1); // cards lift above the panel
            }
            // The stroke is applied on every call, outside the fresh check.
            StrokeChild(card, CRim, radius);
            return card;
        }
    }
}
