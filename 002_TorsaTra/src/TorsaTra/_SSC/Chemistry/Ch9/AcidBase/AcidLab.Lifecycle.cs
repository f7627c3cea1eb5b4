/*
 * Builds the controls and reading pane kept at slot 5 of _ctrlRoots and _panes, a set of small UI
 * widget factories, and the component's lifecycle. A static hook runs after the first scene load
 * and again on each later sceneLoaded. It scans the scene and adds an AcidLab to each transform
 * that PartOf maps to a part. OnEnable then calls SyncPart, EnsureBuilt and OpenTab in that order.
 * EnsureBuilt rebuilds everything through ClearBuilt, BuildStage and BuildUI whenever the built
 * flag is off or the stage, view or UI root is gone. The widget factories apply layout and styling
 * only when _fresh is set, but they always create their children, wire listeners and return
 * handles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        /// <summary>
        /// Lays out two choice rows, the three-option ask box and a note card in one vertical box,
        /// then makes five action buttons; the first four call SwStart with codes 1 to 4. The box
        /// becomes _ctrlRoots[5], which ClearBuilt nulls again.
        /// </summary>
        private void BuildSwControls(Transform content)
        {
            var sw = VBox(content, 10f, "Safe Water Panel");
            _swPills = Choices(sw, "কোন পানি পরীক্ষা করবেন", SwNames, 15f, SwChoose, out _swBox);
            // The lambda reads _swTreatPills only when a pill is clicked, after this statement has
            // assigned it. It stores the key in _swTreat, marks that pill and refreshes through
            // SwUI.
            _swTreatPills = Choices(sw, "শোধনের উপায়", SwTreats, 14f, k => { _swTreat = k; MarkChoice(_swTreatPills, k); SwUI(); }, out _swTreatBox);
            // _swQ is only created later, in BuildSwInfo. The lambda reads the field when an
            // answer is clicked, so it gets the flow built there.
            _swAsk = MakeAsk(sw, "Safe Water Ask", 3, k => QPick(_swQ, k));
            NoteCard(sw, out _swMsg);
            Pause(sw);
            _swMeterBtn = ActionButton("pH ও TDS মাপুন", () => SwStart(1));
            _swKitBtn = ActionButton("আর্সেনিক কিট", () => SwStart(2));
            _swMicBtn = ActionButton("অণুবীক্ষণে দেখুন", () => SwStart(3));
            _swTreatBtn = ActionButton("শোধন করুন", () => SwStart(4));
            // Does nothing while _swAct is nonzero. Otherwise it refills the current pick, hides
            // the zoom view if one exists, hides the result and refreshes the panel.
            _swFresh = ActionButton("নতুন নমুনা", () => { if (_swAct != 0) return; SwFill(_swPick); if (_swZoom) _swZoom.gameObject.SetActive(false); HideResult(); SwUI(); });
            _ctrlRoots[5] = sw.gameObject;
        }

        /// <summary>
        /// Builds the reading pane for part slot 5 and ends by creating the question flow. _swAsk
        /// and _swMsg are passed to NewFlow as values, so BuildSwControls must already have set
        /// them.
        /// </summary>
        private void BuildSwInfo(Transform content)
        {
            var box = VBox(content, 12f, "Safe Water Info");
            InfoHeader(box, "৯.৬ · Water quality", AcidContent.PartTags[5], "দেখতে স্বচ্ছ, তবু কি নিরাপদ?");
            var lessonCard = InfoBlock(box, "Body");
            InfoText(lessonCard, "পানি স্বচ্ছ দেখালেই নিরাপদ নয়। দ্রবীভূত <b>আর্সেনিক</b>, বেশি লবণ বা চোখে না দেখা <b>জীবাণু</b> থাকতে পারে। তাই পান করার আগে pH, দ্রবীভূত পদার্থ (TDS), আর্সেনিক আর জীবাণু পরীক্ষা করতে হয়।", 16f, CInk, "Body");
            var tableCard = Block(box, "Live", "বেছে নেওয়া নমুনা");
            _swNow = InfoText(tableCard, "", 15f, CInk, "Now");
            var recordCard = Block(box, "Results", "পানি পরীক্ষার খাতা");
            // The header row's handle is discarded through out _, so only data rows are collected.
            GridRow(recordCard, new[] { "নমুনা", "pH / TDS", "আর্সেনিক", "জীবাণু", "রায়" }, true, out _);
            // Appends one data row per sample, 0 to 3, labelled from SwShort[i] and blank in every
            // other column.
            for (int i = 0; i < 4; i++)
            {
                GridRow(recordCard, new[] { SwShort[i], "–", "–", "–", "–" }, false, out var r);
                _swRows.Add(r);
            }
            var standardCard = Block(box, "Standard", "মানমাত্রা");
            InfoText(standardCard, "<b>বাংলাদেশের পানযোগ্য পানির মান</b>\npH: ৬.৫ থেকে ৮.৫\nTDS: ১০০০ mg/L-এর কম\nআর্সেনিক: ০.০৫ mg/L-এর কম (WHO: ০.০১)\nকলিফর্ম জীবাণু: ০", 15f, CInk, "Body");
            var treatCard = Block(box, "Treat", "শোধন");
            InfoText(treatCard, "<b>ফোটানো</b> জীবাণু মারে, কিন্তু আর্সেনিক সরায় না। <b>ফিটকিরি</b> ঘোলা কণা জমিয়ে তলায় বসায়। <b>ক্লোরিন ট্যাবলেট</b> জীবাণু মারে। <b>আর্সেনিক ফিল্টার</b> (লোহার কণা মেশানো বালি) আর্সেনিক আটকায়।", 15f, CInk, "Body");
            Memo(box);
            // Every question's correct option is index 0. The chk, dock and panel lambdas run
            // later and read the current fields. For the second question, dock picks a button in
            // order: the treatment button while _swTurb[1] > 0.3 or _swCol[1] > 0, then the meter,
            // kit and microscope buttons as _swDidM[1] and _swDidA[1] turn true. For example, with
            // _swTurb[1] = 0.2, no _swCol[1], meter done and kit not done, it points at the kit
            // button. Its panel lambda points at treatment pill 1 or 0 by the same 0.3 test when
            // _swPick is 1, else at sample pill 1.
            _swQ = NewFlow(_swAsk, _swMsg, "পানির তিনটি প্রশ্ন শেষ! সব নমুনা পরীক্ষা করে কোনটা নিরাপদ নিজে মিলিয়ে দেখুন।", SwUI, new[]
            {
                new Qs { q = "নলকূপের স্বচ্ছ পানি কি নিরাপদ?", o = new[] { "না, আর্সেনিক মানমাত্রার বেশি", "হ্যাঁ, স্বচ্ছ তাই নিরাপদ", "না, এতে খুব জীবাণু" }, c = 0, how = "নলকূপের পানি বেছে আর্সেনিক কিট দিন।", chk = () => _swAsSeen, dock = () => new[] { _swKitBtn }, panel = () => new[] { ChoiceAt(_swPills, 0) }, ex = "আর্সেনিক বর্ণহীন, গন্ধহীন। তাই পানি স্বচ্ছ দেখালেও কিটে রং বদলায়। ০.০৫ mg/L-এর বেশি আর্সেনিক দীর্ঘদিন খেলে চামড়ায় ক্ষত ও ক্যান্সার হতে পারে।" },
                new Qs { q = "পুকুরের পানি পানযোগ্য করতে কোন দুটি ধাপ কাজে লাগে?", o = new[] { "ফিটকিরি দিয়ে থিতানো, তারপর ফোটানো", "শুধু আর্সেনিক ফিল্টার", "লবণ মেশানো" }, c = 0, how = "পুকুরের পানিতে ফিটকিরি দিন, তারপর ফোটান, শেষে তিনটি পরীক্ষা করুন।", chk = () => _swPondClean, dock = () => new[] { _swTurb[1] > 0.3f || _swCol[1] > 0 ? _swTreatBtn : !_swDidM[1] ? _swMeterBtn : !_swDidA[1] ? _swKitBtn : _swMicBtn }, panel = () => new[] { _swPick == 1 ? ChoiceAt(_swTreatPills, _swTurb[1] > 0.3f ? 1 : 0) : ChoiceAt(_swPills, 1) }, ex = "ফিটকিরি ঘোলা কণাকে জমাট বাঁধিয়ে তলায় বসায়। তারপর ফোটালে বা ক্লোরিন দিলে জীবাণু মরে, পানি নিরাপদ হয়।" },
                new Qs { q = "নলকূপের পানি ফোটালে আর্সেনিকের কী হয়?", o = new[] { "থেকেই যায়", "সব বাষ্প হয়ে যায়", "লবণ হয়ে যায়" }, c = 0, how = "নলকূপের পানি বেছে \"ফোটানো\" শোধন করুন, তারপর আর্সেনিক কিট দিন।", chk = () => _swBoilAs, dock = () => new[] { _swBoiled[0] ? _swKitBtn : _swTreatBtn }, panel = () => new[] { _swPick == 0 ? ChoiceAt(_swTreatPills, 0) : ChoiceAt(_swPills, 0) }, ex = "আর্সেনিক পানিতে দ্রবীভূত লবণ হিসেবে থাকে, ফোটালে বাষ্প হয় না। পানি কিছুটা কমে বলে ঘনমাত্রা বরং সামান্য বাড়ে। এর জন্য আর্সেনিক ফিল্টার বা নিরাপদ উৎস লাগে।" },
            });
            // Pairs with _ctrlRoots[5]; ClearBuilt nulls both slots.
            _panes[5] = box.gameObject;
        }

        #region ——— ব্রাশ ———

        /// <summary>ধাপ-নিয়ন্ত্রক: বিয়োগ <see cref="Pill"/>, মান ও যোগ <see cref="Pill"/>।</summary>
        private sealed class Stepper
        {
            public Pill minus;
            public TextMeshProUGUI value;
            public Pill plus;
        }

        /// <summary>প্লাস-বিয়োগ ধাপ তৈরি করে।</summary>
        private Stepper MakeStepper(Transform parent, string label, UnityAction dec, UnityAction inc)
        {
            // The stroke, both pills and both texts are created on every call. Only the background
            // look and the row layout depend on _fresh.
            var row = UiRect("Stepper", parent, true);
            var bg = Get<Image>(row.gameObject);
            if (_fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                // 64/24 ≈ 2.67; a larger multiplier makes the sliced sprite's borders draw
                // smaller.
                bg.pixelsPerUnitMultiplier = 64f / 24f;
                bg.color = CPanelCard;
                var lay = Get<HorizontalLayoutGroup>(row.gameObject);
                lay.padding = new RectOffset(8, 8, 8, 8);
                lay.spacing = 8f;
                lay.childAlignment = TextAnchor.MiddleCenter;
                lay.childControlWidth = lay.childControlHeight = true;
                // Children are sized by their own layout elements and are not forced to expand.
                // The 54-wide buttons stay fixed, and spare width goes to children that ask for
                // it, such as the value column.
                lay.childForceExpandWidth = lay.childForceExpandHeight = false;
                Depth(bg, 1);
            }
            StrokeChild(row, CRim, 12f);

            // The pills call dec and inc directly. The stepper stores no number, so the caller
            // must write value.text itself; it starts at "0".
            var minus = MakePill(row, "−", 1, dec, 26f);
            SizeButton(minus, 54f, 50f);
            var col = VBox(row, 0f, "Value Column");
            if (_fresh)
            {
                Flex(col.gameObject, 1f);
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            }
            var labelText = Txt(col, label, 16f, CMuted, FontStyles.Normal, TextAlignmentOptions.Center, "Label");
            if (_fresh) labelText.lineSpacing = 0f;
            var value = Txt(col, "0", 27f, CInk, FontStyles.Bold, TextAlignmentOptions.Center, "Value");
            if (_fresh) value.lineSpacing = 0f;
            var plus = MakePill(row, "+", 1, inc, 26f);
            SizeButton(plus, 54f, 50f);
            return new Stepper { value = value, minus = minus, plus = plus };
        }

        /// <summary>অ্যাকশন বোতামের লেআউট প্রস্থ ঢালাই করে।</summary>
        private static void SizeButton(Pill p, float w, float h)
        {
            // Returns silently for a null pill or one without a button. Setting min and preferred
            // to the same figure with flexibleWidth 0 pins the size, for example 54 by 50 for
            // stepper buttons.
            if (p == null || !p.button) return;
            var le = Get<LayoutElement>(p.button.gameObject);
            le.minWidth = le.preferredWidth = w;
            le.minHeight = le.preferredHeight = h;
            le.flexibleWidth = 0f;
        }

        /// <summary>বড় স্লাইডার তৈরি — ট্র্যাক, ভরাট অংশ ও হ্যান্ডল।</summary>
        private Slider MakeSlider(Transform parent, string objName, float min, float max, Color fill, UnityAction<float> onChange)
        {
            // Builds the usual Slider hierarchy (Background, Fill Area/Fill, Handle Slide
            // Area/Handle) under a row that carries the Slider. Only the onChange listener is
            // added regardless of _fresh.
            var row = UiRect(objName, parent, true);
            if (_fresh) Get<LayoutElement>(row.gameObject).minHeight = Get<LayoutElement>(row.gameObject).preferredHeight = 40f;

            var track = UiRect("Background", row, true);
            var trackImg = Get<Image>(track.gameObject);
            if (_fresh)
            {
                track.anchorMin = new Vector2(0f, 0.5f);
                track.anchorMax = new Vector2(1f, 0.5f);
                track.pivot = new Vector2(0.5f, 0.5f);
                track.sizeDelta = new Vector2(0f, 12f);
                track.anchoredPosition = Vector2.zero;
                trackImg.sprite = Round;
                trackImg.type = Image.Type.Sliced;
                trackImg.pixelsPerUnitMultiplier = 64f / 12f;
                trackImg.color = new Color(1f, 1f, 1f, 0.12f);
            }

            var area = UiRect("Fill Area", row, true);
            if (_fresh)
            {
                area.anchorMin = new Vector2(0f, 0.5f);
                area.anchorMax = new Vector2(1f, 0.5f);
                area.pivot = new Vector2(0.5f, 0.5f);
                // The area is 14 narrower than the row and shifted 7 left. With a 300-wide row it
                // spans from the left edge to 286, and Fill's width of 14 below adds 7 on each
                // side of the span the Slider anchors it to.
                area.sizeDelta = new Vector2(-14f, 12f);
                area.anchoredPosition = new Vector2(-7f, 0f);
            }
            var fillRect = UiRect("Fill", area, true);
            var fillImg = Get<Image>(fillRect.gameObject);
            if (_fresh)
            {
                fillRect.sizeDelta = new Vector2(14f, 0f);
                fillImg.sprite = Round;
                fillImg.type = Image.Type.Sliced;
                fillImg.pixelsPerUnitMultiplier = 64f / 12f;
                fillImg.color = fill;
                fillImg.raycastTarget = false;
            }

            var slide = UiRect("Handle Slide Area", row, true);
            if (_fresh) Stretch(slide, 14f, 0f, 14f, 0f);
            var handle = UiRect("Handle", slide, true);
            var handleImg = Get<Image>(handle.gameObject);
            if (_fresh)
            {
                handle.sizeDelta = new Vector2(28f, 0f);
                handleImg.sprite = Round;
                handleImg.color = Color.white;
                var drop = handle.gameObject.AddComponent<Shadow>();
                drop.effectColor = CDrop;
                drop.effectDistance = new Vector2(0f, -2f);
            }
            if (_fresh) StrokeChild(handle, fill, 14f);

            var slider = Get<Slider>(row.gameObject);
            if (_fresh)
            {
                slider.fillRect = fillRect;
                slider.handleRect = handle;
                slider.targetGraphic = handleImg;
                slider.direction = Slider.Direction.LeftToRight;
                slider.minValue = min;
                slider.maxValue = max;
                // wholeNumbers snaps values to integers, so onChange receives values like 3f,
                // never 3.4f. Navigation None keeps arrow keys and gamepad moves from changing the
                // value.
                slider.wholeNumbers = true;
                slider.navigation = new Navigation { mode = Navigation.Mode.None };
            }
            slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        /// <summary>পারমাণবিক-সংখ্যা ও ভর-সংখ্যার সুপারস্ক্রিপ্ট প্রতীক: 35Cl-এর মতো।</summary>
        private sealed class Notation
        {
            public TextMeshProUGUI a;
            public TextMeshProUGUI z;
            public TextMeshProUGUI sym;
        }

        /// <summary>ভর-সংখ্যা (উপরে), পারমাণবিক-সংখ্যা (নিচে) ও প্রতীক।</summary>
        private Notation MakeNotation(Transform parent, float size)
        {
            // The numbers column has negative spacing, -12% of size, which pulls the two numbers
            // together. Each number is 42% of the symbol size: size 60 gives numbers of 25.2 and
            // spacing -7.2. The upper text is the mass number and the lower the atomic number.
            var row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            var col = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh) col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            var a = Txt(col, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            var z = Txt(col, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            var sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                a.lineSpacing = z.lineSpacing = sym.lineSpacing = 0f;
                a.textWrappingMode = z.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Notation { a = a, z = z, sym = sym };
        }

        /// <summary>প্রতীক ও সংখ্যা বদলায়।</summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            // Parameters come z then a. a goes to the upper Mass Number text and z to the lower
            // Atomic Number text. A null notation or missing texts are skipped, and every string
            // passes through P.
            if (n == null) return;
            if (n.a) n.a.text = P(a.ToString());
            if (n.z) n.z.text = P(z.ToString());
            if (n.sym) n.sym.text = P(sym);
        }

        /// <summary>তথ্য-ঘরের মান-লেখা।</summary>
        private sealed class Fact
        {
            public TextMeshProUGUI value;
        }

        /// <summary>
        /// Builds a card with a small muted label above a large bold value. Only the value text is
        /// returned, so the label cannot be changed afterwards through the Fact.
        /// </summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            var box = UiRect("Fact", parent, true);
            var bg = Get<Image>(box.gameObject);
            if (_fresh)
            {
                bg.sprite = Round;
                bg.type = Image.Type.Sliced;
                bg.pixelsPerUnitMultiplier = 64f / 20f;
                bg.color = new Color(1f, 1f, 1f, 0.05f);
                bg.raycastTarget = false;
                var lay = VLayout(box, 2f, new RectOffset(10, 8, 8, 8));
                lay.childAlignment = TextAnchor.UpperLeft;
                Flex(box.gameObject, 1f);
            }
            StrokeChild(box, CRim, 10f);
            var k = Txt(box, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // _upgrade is on only during an EnsureBuilt where buildVersion was below 5, so
            // existing labels also get this spacing during that build.
            if (_fresh || _upgrade)
            {
                k.lineSpacing = 6f;
            }
            // Sets the label again through P after Txt created it, so the shown label always comes
            // from P(label).
            k.text = P(label);
            var v = Txt(box, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh)
            {
                v.lineSpacing = 0f;
                v.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Fact { value = v };
        }

        /// <summary>গোল পিল বোতাম লেআউট।</summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            // Pills start with empty captions for the caller to fill. Copying i into idx gives
            // each lambda its own value, so pill 2 calls click(2). Capturing the shared loop
            // variable would pass count to every pill.
            var flow = Flow(parent, 7f, 7f, objName);
            var list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                int idx = i;
                list.Add(MakePill(flow, "", style, () => click(idx), size));
            }
            return list;
        }

        /// <summary>বড়, মোটা হরফের শিরোনাম/প্রশ্ন।</summary>
        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            var t = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh) t.lineSpacing = 4f;
            return t;
        }

        /// <summary>বার্তা দেখানোর নোট কার্ড।</summary>
        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            // The note text starts empty and is handed back through out so callers can post
            // messages into it.
            var card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Up to four decimals, with trailing zeros dropped and '.' as the separator in every
        /// culture: 0.125 gives "0.125", 2.0 gives "2" and 0.123456 gives "0.1235".
        /// </summary>
        private static string Pct(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        public static string[] PartLabels => AcidContent.PartLabels;

        /// <summary>
        /// Removing before adding leaves exactly one subscription even if this runs twice. The loop
        /// handles scenes already loaded, because sceneLoaded only reports later loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++)
                Attach(SceneManager.GetSceneAt(i));
        }

        /// <summary>
        /// Returns -1 for a null transform or one without a direct child named Target. Otherwise it
        /// returns the index of the trimmed name in PartObjects, which is also -1 when the name is
        /// not listed.
        /// </summary>
        public static int PartOf(Transform t)
        {
            if (!t || !t.Find("Target")) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        /// <summary>
        /// Unloaded scenes are skipped and inactive objects are included. Existing AcidLab
        /// components are left alone, so the startup pass and sceneLoaded do not add duplicates. On
        /// an active object, OnEnable runs inside AddComponent before part is assigned; SyncPart
        /// there recomputes the part from the transform.
        /// </summary>
        private static void Attach(Scene scene)
        {
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects())
            {
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && !t.GetComponent<AcidLab>())
                        t.gameObject.AddComponent<AcidLab>().part = p;
                }
            }
        }

        /// <summary>
        /// Refreshes the cache from Camera.main whenever the cached camera is destroyed or
        /// inactive; this can still be null when no main camera exists.
        /// </summary>
        private Camera Cam
        {
            get
            {
                if (!_cam || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        /// <summary>
        /// Play mode only. With a CameraPanner on this object and orbitAroundTarget set, the
        /// panner's pivot becomes ScreenCenter.
        /// </summary>
        private void Awake()
        {
            if (!Application.isPlaying) return;
            var panner = GetComponent<Script.NewInputSystem.CameraPanner>();
            if (panner && orbitAroundTarget)
                panner.rotateAround = Script.NewInputSystem.CameraPanner.RotationPivot.ScreenCenter;
        }

        /// <summary>
        /// SyncPart must come before EnsureBuilt, because BuildStage chooses its builder from Part.
        /// </summary>
        private void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        private void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        /// <summary>
        /// Repeats the OnEnable sequence, but only in edit mode and only if this component still
        /// exists and is active.
        /// </summary>
        private void DeferredEnable()
        {
            if (!this || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        /// <summary>
        /// Does nothing outside play mode or before the UI root exists.
        /// </summary>
        private void OnDisable()
        {
            if (!_uiRoot || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        /// <summary>
        /// Destroys owned objects and clears _built, so a later EnsureBuilt starts from nothing.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var o in _owned)
                if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame and belongs to play mode. In edit mode Unity
        /// requires DestroyImmediate.
        /// </summary>
        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            if (Application.isPlaying)
            {
                Destroy(o);
                return;
            }
            DestroyImmediate(o);
        }

        /// <summary>
        /// Keeps an assigned banglaFont. Otherwise it takes the first TMP font asset in memory
        /// whose name contains the literal below, and leaves the field null if none matches.
        /// </summary>
        private void ResolveFont()
        {
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (f && f.name.Contains("SUTOM"))
                {
                    banglaFont = f;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears everything a build created, so the next build starts with empty collections and
        /// null part slots. That covers DontSave children, owned objects, cached lists and each
        /// group of part references.
        /// </summary>
        private void ClearBuilt()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                // The root itself and children without DontSave are kept.
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            }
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
            _puffs.Clear();
            ClearCellRefs();
            ClearIdRefs();
            ClearPhRefs();
            ClearNtRefs();
            ClearGsRefs();
            ClearHwRefs();
            ClearSwRefs();
            ClearRealRefs();
            ClearGuideRefs();
            // Six slots, one per part index 0 to 5, the same range Part clamps to.
            for (int i = 0; i < 6; i++)
            {
                _ctrlRoots[i] = null;
                _panes[i] = null;
            }
        }

        /// <summary>
        /// Returns early only when built and all three roots still exist; one missing root forces a
        /// full rebuild. _upgrade is true for a single build when buildVersion is below 5. In edit
        /// mode the version then becomes 5 and _sceneChanged is set. In play mode the version
        /// stays, so the next rebuild upgrades again.
        /// </summary>
        private void EnsureBuilt()
        {
            if (_built && _stage && _view && _uiRoot) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            _upgrade = buildVersion < 5;
            if (buildVersion < 5) DropPersisted();
            BuildStage();
            BuildUI();
            TorsaTra._SSC.Chemistry.Ch3.Ch3Layout.Polish(_uiRoot);
            _built = true;
            if (_upgrade && !Application.isPlaying)
            {
                buildVersion = 5;
                _sceneChanged = true;
            }
            _upgrade = false;
        }

        /// <summary>
        /// Deletes the objects found at UiName, SkyName and Target/Acid Stage so the build
        /// recreates them. DestroyImmediate is used in both modes.
        /// </summary>
        private void DropPersisted()
        {
            foreach (var path in new[] { UiName, SkyName, "Target/Acid Stage" })
            {
                var t = transform.Find(path);
                if (t) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// Clamps into 0..5, so -1 builds as part 0 and 9 builds as part 5.
        /// </summary>
        private int Part => Mathf.Clamp(part, 0, 5);

        private void BuildStage()
        {
            var target = transform.Find("Target");
            // The stage hangs under the Target child when present, otherwise under this transform;
            // the sky root always sits on this transform.
            _stage = Node(StageName, target ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("c4b5fd", 1f), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2", 1f), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            BuildPuffs(_view, 140);
            // _bake is true only while the part builder runs, and only in edit mode. The pose
            // snapshot is taken before that builder and passed to Restore after it.
            _bake = !Application.isPlaying;
            var poses = Snapshot(_view);
            // Parts 0 to 4 have their own cases; 5, the clamp maximum, takes the default.
            switch (Part)
            {
                case 0: BuildIdStage(); break;
                case 1: BuildPhStage(); break;
                case 2: BuildNtStage(); break;
                case 3: BuildGsStage(); break;
                case 4: BuildHwStage(); break;
                default: BuildSwStage(); break;
            }
            _bake = false;
            Restore(poses);
            AddKeySpot();
            Realize(_view);
            // The 3D title starts empty and hidden.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", false);
            _title3D.gameObject.SetActive(false);
        }
    }

    #endregion
}
