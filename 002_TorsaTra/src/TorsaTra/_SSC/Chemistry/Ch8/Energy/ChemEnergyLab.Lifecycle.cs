/*
 * Runs and builds the part of the chemistry energy lab that covers energy conversions and units,
 * and manages how the lab attaches to scenes and rebuilds itself. A static hook scans every loaded
 * scene and adds one lab component to each object whose name is in PartObjects and that has a
 * "Target" child. On enable, each component syncs its part index, builds its stage and UI if
 * missing, and opens a tab. The unit section has two modes, driven each frame by UpdateUnit: a
 * conversion mode (candle, torch, cracker) and a heating mode where water molecules move faster as
 * the temperature rises. Factory helpers build the UI and style it only when _fresh is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    public partial class ChemEnergyLab : MonoBehaviour
    {
        // ── Unit energy conversions ───────────────────────────────────────────────────────
        private void UpdateUnit(float dt)
        {
            // One shared clock drives every sine flicker and orbit below, so all effects stay in
            // phase.
            float t = _clock;
            // Mode 0 is the conversion scene; any other value is the calorie and joule heating
            // scene.
            if (_unMode == 0)
            {
                _unFlame.target = _unOn[0] ? 1f : 0f;
                StepFlame(_unFlame, dt, t);
                TintColor(_unCandleGlowR, new Color(1f, 0.6f, 0.2f, _unFlame.on * (0.45f + 0.1f * Mathf.Sin(t * 11f)) * glowStrength));
                // The chance of a spark is dt * 5 per frame, which gives about five sparks a
                // second whatever the frame rate.
                if (_unOn[0] && UnityEngine.Random.value < dt * 5f)
                    Spawn(_unCandle.localPosition + new Vector3(Rnd(-0.05f, 0.05f), 2.4f, 0f),
                        new Vector3(Rnd(-0.1f, 0.1f), 0.9f, 0f), Hex("ff922b"), 0.1f, 0.8f);

                // _unOn[1] is the torch switch. It lights the bulb, its glow and its beam, and
                // shows the orbiting electrons.
                bool lit = _unOn[1];
                Tint(_unBulb, lit ? Hex("fff9db") : Hex("adb5bd"), Hex("ffd43b") * (lit ? 2.4f * glowStrength : 0f));
                TintColor(_unBulbGlowR, new Color(1f, 0.95f, 0.75f, lit ? 0.7f * glowStrength : 0f));
                TintColor(_unBeam, new Color(1f, 0.95f, 0.75f, lit ? 0.16f + 0.03f * Mathf.Sin(t * 6f) : 0f));
                _unBeam.gameObject.SetActive(lit);
                for (int i = 0; i < _unElectrons.Count; i++)
                {
                    var e = _unElectrons[i]; e.root.gameObject.SetActive(lit);
                    if (!lit) continue;
                    // Each electron starts i/8 of a turn ahead of the previous one and loops once
                    // every 1/0.6 ≈ 1.67 s. The unit phase is turned into radians here.
                    float u = (t * 0.6f + i / 8f) % 1f * Mathf.PI * 2f;
                    // The electrons trace an ellipse 0.8 wide and 0.4 tall, centred at (-0.15,
                    // 0.32), slightly in front of the bulb at z 0.34.
                    e.root.localPosition = new Vector3(-0.15f + Mathf.Cos(u) * 0.8f,
                        0.32f + Mathf.Sin(u) * 0.4f, 0.34f);
                }

                // A negative _unCrT means the cracker is idle. Any value of zero or more is the
                // time since it was lit.
                if (_unCrT >= 0f)
                {
                    _unCrT += dt;
                    // The spark point moves down the fuse from 1.3 to 0.94 above the cracker. It
                    // stops moving at 1.2 s.
                    Vector3 top = _unCracker.localPosition + new Vector3(0f, 1.3f - Mathf.Min(_unCrT, 1.2f) * 0.3f, 0f);
                    if (_unCrT < 1.2f)
                    {
                        if (UnityEngine.Random.value < dt * 40f)
                            Spawn(top, new Vector3(Rnd(-1f, 1f), Rnd(0f, 1.2f), Rnd(-1f, 1f)),
                                Hex("ffd43b"), 0.09f, 0.3f);
                        // The fuse shrinks to 1 − t/1.4 of its height. At 1.2 s it is 0.42 × (1 −
                        // 0.857) ≈ 0.06, so a short stub is left just before the bang.
                        _unFuse.localScale = new Vector3(0.04f, 0.42f * (1f - _unCrT / 1.4f), 0.04f);
                    }
                    else if (_unTube.gameObject.activeSelf)
                    {
                        // Hiding the tube makes the activeSelf check above false, so the bursts
                        // and the title fire only once per ignition.
                        _unTube.gameObject.SetActive(false); _unFuse.gameObject.SetActive(false);
                        Vector3 c = _unCracker.localPosition + new Vector3(0f, 0.6f, 0f);
                        Burst(c, Hex("ff922b"), 60, 4f, 0.26f, 1.1f);
                        Burst(c, Color.white, 30, 3f, 0.16f, 0.6f);
                        Burst(c, Hex("adb5bd"), 20, 1.2f, 0.4f, 1.6f);
                        SetTitle("ঠাস! রাসায়নিক শক্তি → শব্দ + আলো + তাপ", Hex("ffd43b"));
                    }
                    else if (_unCrT > 3.2f)
                    {
                        // After 3.2 s the cracker is set back to idle. Its switch is cleared, its
                        // parts are restored to full fuse length, and its label tag is hidden so
                        // it can be lit again.
                        _unCrT = -1f; _unOn[2] = false;
                        _unTube.gameObject.SetActive(true); _unFuse.gameObject.SetActive(true);
                        _unFuse.localScale = new Vector3(0.04f, 0.42f, 0.04f);
                        if (_unTags[2]) _unTags[2].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // The heater glow fades linearly from the last pulse value at one unit per second
                // and never drops below zero.
                _unPulse = Mathf.Max(0f, _unPulse - dt);
                Tint(_unHeater, Color.Lerp(Hex("495057"), Hex("e03131"), _unPulse), Hex("ff3d00") * (_unPulse * 1.4f * glowStrength));

                // Molecule speed grows with water temperature: 0.3 at 20°C, 1.05 at 25°C. Below
                // 18°C it would become zero or negative.
                float hot = 0.3f + (UnTemp - 20f) * 0.15f;
                for (int i = 0; i < _unWater.Count; i++)
                {
                    // A null entry is skipped, and its velocity slot is left unchanged.
                    var m = _unWater[i]; if (!m.g) continue;
                    Vector3 p = m.g.localPosition + _unWaterV[i] * (dt * hot);
                    Vector3 v = _unWaterV[i];
                    // The x range is [-1.2, 0]. On leaving it, the velocity is flipped and the
                    // position is clamped back onto the wall, so the molecule cannot stay outside
                    // over many frames.
                    if (Mathf.Abs(p.x + 0.6f) > 0.6f) { v.x *= -1f; p.x = -0.6f + Mathf.Sign(p.x + 0.6f) * 0.6f; }
                    // The vertical range is [-1.35, -0.65], which is the water volume inside the
                    // container.
                    if (p.y < -1.35f || p.y > -0.65f) { v.y *= -1f; p.y = Mathf.Clamp(p.y, -1.35f, -0.65f); }
                    if (Mathf.Abs(p.z) > 0.5f) { v.z *= -1f; p.z = Mathf.Sign(p.z) * 0.5f; }
                    // The reflected velocity is written back so the next frame keeps moving away
                    // from the wall.
                    _unWaterV[i] = v; m.g.localPosition = p;
                    // Spin speed follows the same temperature factor, 115 degrees per second at a
                    // factor of 1.
                    m.g.Rotate(0f, dt * hot * 115f, 0f, Space.Self);
                }
            }
        }

        private void BuildUnitControls(Transform content)
        {
            var panel = VBox(content, 10f, "Units Panel");
            // The two mode labels map to indices 0 and 1 and are passed to SetUnMode. These
            // indices are the _unMode values that UpdateUnit branches on.
            _unModes = Modes(panel, new[] {"শক্তির রূপান্তর", "ক্যালরি আর জুল"}, SetUnMode);
            // The ask card offers three answers, and the picked index goes to UnPickAns.
            _unAsk = MakeAsk(panel, "Ask Card", 3, UnPickAns);
            NoteCard(panel, out _unMsg);
            Pause(panel);

            // Each conversion button passes its device index to UnAct. The indices 0, 1 and 2
            // match _unOn and the conversion log rows.
            _unCandleBtn = ActionButton("মোমবাতি জ্বালান", () => UnAct(0));
            _unTorchBtn = ActionButton("টর্চ চালান", () => UnAct(1));
            _unCrackerBtn = ActionButton("পটকা ফোটান", () => UnAct(2));
            // UnAdd takes calories first and joules second, so +1 cal is (1, 0) and +10 J is (0,
            // 10).
            _unAddCal = ActionButton("+১ ক্যালরি", () => UnAdd(1, 0));
            _unAddJ = ActionButton("+১ জুল", () => UnAdd(0, 1));
            _unAddJ10 = ActionButton("+১০ জুল", () => UnAdd(0, 10));
            // Reset puts the calorie state back to its start, writes the 20°C note, and then
            // refreshes the readouts through UnUI.
            _unReset = ActionButton("আবার শুরু", () => { UnResetCal(); Note(_unMsg, "আবার শুরু: ২০°C।", 0); UnUI(); });
            // Slot 1 of _ctrlRoots and _panes belongs to this unit section. ClearBuilt nulls all
            // four slots on rebuild.
            _ctrlRoots[1] = panel.gameObject;
        }

        private void BuildUnitInfo(Transform content)
        {
            var panel = VBox(content, 12f, "Units Info");
            InfoHeader(panel, "৮.১ · শক্তির রূপান্তর ও পরিমাপের একক", EnergyContent.PartTags[1], "রাসায়নিক শক্তি কোথায় যায়, আর কীভাবে মাপি");

            var intro = InfoBlock(panel, "Intro");
            _unBody = InfoText(intro, "বিক্রিয়ায় রাসায়নিক শক্তি অন্য রূপে বদলে যায়: <b>তাপ, আলো, বিদ্যুৎ, শব্দ</b>। শক্তি সৃষ্টি বা ধ্বংস হয় না, শুধু রূপ বদলায়।", 18f, CInk, "Body");

            _unTrBox = Block(panel, "Conversion Log", "রূপান্তরের খাতা");
            // One log row is made for each of the three devices, showing the device name and its
            // energy flow in smaller text. Each row starts in the muted pending state.
            for (int i = 0; i < 3; i++) _unChecks[i] = InfoRow(_unTrBox, LCol[i], UnDev[i].name + "<size=80%>\n" + UnDev[i].flow + "</size>", "বাকি", CMuted);

            _unEqBox = Block(panel, "Unit Equation", "এককের সম্পর্ক");
            InfoText(_unEqBox, "1 cal = 4.18 J  ·  1 kcal = 1000 cal  ·  1 kJ = 1000 J", 19f, CGold, "Equation");

            _unCalBox = Block(panel, "Readout", "এখন পর্যন্ত");
            var facts = HBox(_unCalBox, 8f, TextAnchor.UpperLeft, "Facts");
            _unFactCal = MakeFact(facts, "ক্যালরিতে", CGold, 21f);
            _unFactJ = MakeFact(facts, "জুলে", CPink, 21f);
            _unFactT = MakeFact(_unCalBox, "পানির তাপমাত্রা", Hex("74c0fc"), 25f);

            _unChBox = Block(panel, "Challenge", "চ্যালেঞ্জ");
            InfoText(_unChBox, "শুধু <b>জুল</b> বোতাম দিয়ে ১ গ্রাম পানিকে ২০°C থেকে ঠিক <b>২৫°C</b> করুন। কত জুল লাগবে আগে হিসাব করুন!", 17f, CInk, "Body");
            // The challenge state text starts empty and is filled in later.
            _unChState = InfoText(_unChBox, "", 16f, CMuted, "State");

            var next = Block(panel, "Next Question", "পরের প্রশ্ন");
            InfoText(next, "কোন বিক্রিয়ায় তাপ বেরোয়, আর কোনটায় তাপ দিতে হয়? \"তাপোৎপাদী ও তাপহারী\" অংশে দেখুন।", 17f, CMuted, "Body");
            _panes[1] = panel.gameObject;
        }

        // ── UI factories ────────────────────────────────────────────────────────
        private Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            var box = UiRect("Stepper", parent);
            var boxImg = Get<Image>(box.gameObject);
            // Styling and layout are applied only when _fresh is set. Elements found again on a
            // reused hierarchy keep their saved settings, while the stroke child below is always
            // ensured.
            if (_fresh)
            {
                boxImg.sprite = Round; boxImg.type = Image.Type.Sliced;
                boxImg.pixelsPerUnitMultiplier = 16f / 6f;
                boxImg.color = CPanelCard; var h = Get<HorizontalLayoutGroup>(box.gameObject);
                h.padding = new RectOffset(8, 8, 8, 8); h.spacing = 8f; h.childAlignment = TextAnchor.MiddleCenter;
                h.childControlWidth = h.childControlHeight = true; h.childForceExpandWidth = h.childForceExpandHeight = false;
                Depth(boxImg, 1);
            }
            StrokeChild(box, CRim, 12f);

            // The minus and plus pills are fixed at 54×50 so the value column in between takes up
            // the remaining width.
            var a = MakePill(box, "−", 1, dec, 26f); SizeButton(a, 54f, 50f);
            var col = VBox(box, 0f, "Value Column");
            if (_fresh) { Flex(col.gameObject, 1f); col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter; }
            var lab = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) lab.lineSpacing = 0f;
            var val = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) val.lineSpacing = 0f;
            var b = MakePill(box, "+", 1, inc, 26f); SizeButton(b, 54f, 50f);

            // The caller keeps the value text to write the number into. The two pills are returned
            // so their state can be changed later.
            return new Stepper { value = val, minus = a, plus = b };
        }

        private static void SizeButton(Pill p, float w, float h)
        {
            // A missing pill or button is ignored, so callers can pass the result of MakePill
            // without checking it.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            // Flexible width is zeroed so layout groups do not stretch the button past its
            // preferred size.
            le.flexibleWidth = 0f;
        }

        private UnityEngine.UI.Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange)
        {
            var root = UiRect(objName, parent);
            if (_fresh) { var le = Get<LayoutElement>(root.gameObject); le.minHeight = le.preferredHeight = 40f; }

            // The child names and nesting follow the standard Unity slider hierarchy: Background,
            // Fill Area/Fill, and Handle Slide Area/Handle.
            var track = UiRect("Background", root);
            var trImg = Get<Image>(track.gameObject);
            if (_fresh)
            {
                track.anchorMin = new Vector2(0f, 0.5f); track.anchorMax = new Vector2(1f, 0.5f);
                track.pivot = new Vector2(0.5f, 0.5f); track.sizeDelta = new Vector2(0f, 12f);
                track.anchoredPosition = Vector2.zero;
                trImg.sprite = Round; trImg.type = Image.Type.Sliced; trImg.pixelsPerUnitMultiplier = 32f / 6f;
                trImg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var area = UiRect("Fill Area", root);
            // The fill area is 14 units narrower and moved 7 left, so the fill stops near the
            // handle's centre instead of overrunning it.
            if (_fresh) { area.anchorMin = new Vector2(0f, 0.5f); area.anchorMax = new Vector2(1f, 0.5f); area.pivot = new Vector2(0.5f, 0.5f); area.sizeDelta = new Vector2(-14f, 12f); area.anchoredPosition = new Vector2(-7f, 0f); }
            var fill2 = UiRect("Fill", area);
            var fillImg = Get<Image>(fill2.gameObject);
            if (_fresh)
            {
                fill2.sizeDelta = new Vector2(14f, 0f); fillImg.sprite = Round; fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 32f / 6f; fillImg.color = fill; fillImg.raycastTarget = false;
            }

            var slideArea = UiRect("Handle Slide Area", root);
            // The handle travel is inset by 14 on each side, half the 28-unit handle, so the
            // handle stays inside the track at both ends.
            if (_fresh) Stretch(slideArea, 14f, 0f, 14f, 0f);
            var handle = UiRect("Handle", slideArea);
            var hIm = Get<Image>(handle.gameObject);
            if (_fresh)
            {
                handle.sizeDelta = new Vector2(28f, 0f); hIm.sprite = Round; hIm.color = Color.white;
                var sh = hIm.gameObject.AddComponent<Shadow>(); sh.effectColor = CDrop; sh.effectDistance = new Vector2(0f, -2f);
            }
            if (_fresh) StrokeChild(handle, fill, 14f);

            var sl = Get<UnityEngine.UI.Slider>(root.gameObject);
            if (_fresh)
            {
                sl.fillRect = fill2; sl.handleRect = handle; sl.targetGraphic = hIm; sl.direction = UnityEngine.UI.Slider.Direction.LeftToRight;
                // wholeNumbers makes the slider move in integer steps between min and max.
                sl.minValue = min; sl.maxValue = max; sl.wholeNumbers = true;
                // Navigation is turned off so keyboard or gamepad input cannot move the slider by
                // accident.
                sl.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            // Old listeners are removed first, so rebuilding on an existing slider does not stack
            // duplicate callbacks.
            sl.onValueChanged.RemoveAllListeners();
            sl.onValueChanged.AddListener(onChange);
            return sl;
        }

        private Notation MakeNotation(Transform parent, float size)
        {
            var row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            // The negative spacing pulls the mass number and atomic number close together. They
            // sit right-aligned to the left of the symbol, as in nuclide notation.
            var nums = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh) nums.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            var a = Txt(nums, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            var z = Txt(nums, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            var sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh) { a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f; a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>
        /// The parameter order is atomic number, then mass number, which is the reverse of the
        /// field order in Notation. Each text is skipped if missing.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            var box = UiRect("Fact", parent);
            var boxImg = Get<Image>(box.gameObject);
            if (_fresh)
            {
                boxImg.sprite = Round; boxImg.type = Image.Type.Sliced;
                boxImg.pixelsPerUnitMultiplier = 16f / 5f;
                boxImg.color = new Color(1f, 1f, 1f, 0.05f); boxImg.raycastTarget = false;
                var v = VLayout(box, 2f, new RectOffset(10, 8, 8, 8)); v.childAlignment = TextAnchor.UpperLeft;
                Flex(box.gameObject, 1f);
            }
            StrokeChild(box, CRim, 10f);

            var lab = Txt(box, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label line spacing is also reset during an upgrade build, not only on fresh ones.
            // The label text is then rewritten every time.
            if (_fresh || _upgrade) lab.lineSpacing = 6f;
            lab.text = P(label);
            var val = Txt(box, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh) { val.lineSpacing = 0f; val.textWrappingMode = TextWrappingModes.NoWrap; }
            return new Fact { value = val };
        }

        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            var row = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // The loop index is copied so that each click closure gets its own pill index
                // instead of the final value of i.
                int idx = i;
                list.Add(MakePill(row, "", style, () => click(idx), size));
            }
            return list;
        }

        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            var t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            var card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Shows up to four decimal places with trailing zeros dropped. For example, 2.5 gives
        /// "2.5" and 1.0 gives "1". Invariant culture keeps the decimal point as "." in every
        /// locale.
        /// </summary>
        private static string Pct(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        public static string[] PartLabels => EnergyContent.PartLabels;

        // ── Scene attachment ────────────────────────────────────────────────────────────────
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Unsubscribing first keeps sceneLoaded to a single handler if Hook runs more than
            // once.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes that are already loaded when this runs get no sceneLoaded event, so they are
            // attached here directly.
            for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
                Attach(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i));
        }

        public static int PartOf(Transform t)
        {
            // An object only counts as a part if it has a "Target" child and its trimmed name
            // appears in PartObjects. The return value is that index, or -1.
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) => Attach(scene);

        private static void Attach(UnityEngine.SceneManagement.Scene scene)
        {
            if (!scene.isLoaded) return;
            var roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
                foreach (var t in roots[i].GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    // Objects that already have the component are skipped, so repeated attaches do
                    // not add duplicates.
                    if (p >= 0 && !t.GetComponent<ChemEnergyLab>()) t.gameObject.AddComponent<ChemEnergyLab>().part = p;
                }
        }

        // ── Lifecycle ────────────────────────────────────────────────────────────────
        private Camera Cam
        {
            get
            {
                // Camera.main is looked up again if the cached camera was destroyed or disabled.
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        private void Awake()
        {
            if (!Application.isPlaying) return;
            var panner = GetComponent<Script.NewInputSystem.CameraPanner>();
            // Only in play mode, and only when a camera panner sits on the same object, is the
            // panner's rotation pivot switched to screen centre.
            if (panner && orbitAroundTarget) panner.rotateAround = Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }

        private void OnEnable()
        {
            // The part index is re-read from the object name before building, so the build and the
            // opened tab match the object.
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        private void DeferredEnable()
        {
            // This body runs only in edit mode, and only if the component still exists and is
            // active when the deferred call arrives.
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void OnDisable()
        {
            // Nothing is hidden unless a UI has been built and the game is playing.
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        private void OnDestroy()
        {
            foreach (var o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            // Clearing _built makes the next EnsureBuilt rebuild from scratch.
            _built = false;
        }

        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            // Destroy waits until the end of the frame and only works in play mode. In the editor
            // DestroyImmediate is used instead.
            if (Application.isPlaying) Destroy(o);
            else DestroyImmediate(o);
        }

        private void ResolveFont()
        {
            // An assigned font is kept. Otherwise the first loaded TMP font whose name contains
            // the fixed substring is taken, and banglaFont stays null if none matches.
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
            }
        }

        private void ClearBuilt()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0) Zap(t.gameObject);
            foreach (var o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _assets.Clear();
            _occ.Clear();
            _billboards.Clear();
            _lights.Clear();
            _widths.Clear();
            _tabCards.Clear();
            _pauseBtns.Clear();
            _sparks.Clear();
            _motes.Clear();
            _confetti.Clear();
            _letters.Clear();
            _actions.Clear();
            _result3D = null;
            _title3D = null;
            // Each section clears its own cached references, so nothing points at destroyed
            // objects after a rebuild.
            ClearSrcRefs();
            ClearUnitRefs();
            ClearHeatRefs();
            ClearCalcRefs();
            ClearGuideRefs();
            for (int i = 0; i < 4; i++) { _ctrlRoots[i] = null; _panes[i] = null; }
        }

        private void EnsureBuilt()
        {
            // A rebuild is skipped only if the build flag is set and the stage, view and UI roots
            // all still exist. If any of them is lost, the whole build is redone.
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // _upgrade is true only during this build when buildVersion is below 1. MakeFact reads
            // it to restyle labels, and it is cleared at the end.
            _upgrade = buildVersion < 1;
            // Objects saved with the old build version are removed before building, so the new
            // build does not create duplicates next to them.
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            // In edit mode the version is raised to 1 and the scene is marked changed, so the
            // upgrade happens only once and gets saved.
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }

        private void DropPersisted()
        {
            // Removes the saved UI, sky and energy stage children by path. DestroyImmediate is
            // used so they are gone before BuildStage and BuildUI run.
            foreach (var path in new[] { UiName, SkyName, "Target/Energy Stage" })
            {
                var t = transform.Find(path);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// The part index is clamped to 0–3, which matches the four control and pane slots.
        /// </summary>
        private int Part => Mathf.Clamp(part, 0, 3);
    }
}
