/*
 * Attaches one equilibrium lab to each matching scene object, builds its 3D stage and UI, and
 * keeps the stage fitted to the screen. After a scene loads, every loaded scene is scanned, and
 * the component is added to each transform that has a "Target" child and whose trimmed name is in
 * PartObjects. On enable, the part is synced, anything missing is rebuilt and the first tab opens.
 * Each frame, Update advances timers, the simulation and effects with a clamped, pause-aware
 * delta, and ApplyStage scales the view into the screen rect the UI leaves free. LateUpdate keeps
 * captions in place, copies the hidden 3D title into the UI and makes the sky follow the stage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TorsaTra._SSC.Chemistry.Ch3;
using Script.NewInputSystem;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab : MonoBehaviour
    {
        /// <summary>
        /// Builds a row with a right-aligned column of two small numbers (mass above atomic) beside
        /// a large symbol. The numbers are 0.42 of size and the column spacing is negative, so they
        /// pack tightly; for size 40 the numbers are 16.8 and the spacing is -4.8.
        /// </summary>
        private Notation MakeNotation(Transform parent, float size)
        {
            RectTransform row = HBox(parent, 3f, TextAnchor.MiddleCenter, "Notation");
            RectTransform col = VBox(row, -size * 0.12f, "Numbers");
            if (_fresh)
                col.GetComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
            TextMeshProUGUI top = Txt(col, "1", size * 0.42f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Mass Number");
            TextMeshProUGUI bottom = Txt(col, "1", size * 0.42f, CProton, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Atomic Number");
            TextMeshProUGUI sym = Txt(row, "H", size, Color.white, FontStyles.Bold, TextAlignmentOptions.MidlineLeft, "Symbol");
            if (_fresh)
            {
                // The chained assignment zeroes all three line spacings; z and z2 only hold the
                // assigned value.
                float z = top.lineSpacing = bottom.lineSpacing = sym.lineSpacing = 0f;
                TextWrappingModes z2 = bottom.textWrappingMode = sym.textWrappingMode = TextWrappingModes.NoWrap;
                top.textWrappingMode = z2;
            }
            return new Notation { a = top, z = bottom, sym = sym };
        }

        /// <summary>
        /// Null is ignored, and each text is written only if its component exists; Unity's bool
        /// test also rejects destroyed components. The parameters are ordered z, a, while the
        /// fields are a, z.
        /// </summary>
        private static void SetNotation(Notation n, int z, int a, string sym)
        {
            if (n == null)
                return;
            if (n.a)
                n.a.text = P(a.ToString());
            if (n.z)
                n.z.text = P(z.ToString());
            if (n.sym)
                n.sym.text = P(sym);
        }

        /// <summary>
        /// The card background and layout are styled only on a fresh build, but the stroke and both
        /// texts are added on every call. The value text starts empty and is returned for the
        /// caller to fill.
        /// </summary>
        private Fact MakeFact(Transform parent, string label, Color c, float size = 25f)
        {
            RectTransform row = UiRect("Fact", parent, true);
            bool z = _fresh;
            Image img = Get<Image>(row.gameObject);
            if (z)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 3.2f;
                img.color = new Color(1f, 1f, 1f, 0.05f);
                img.raycastTarget = false;
                VLayout(row, 2f, new RectOffset(10, 8, 8, 8)).childAlignment = TextAnchor.UpperLeft;
                Flex(row.gameObject, 1f);
            }
            StrokeChild(row, CRim, 10f);
            TextMeshProUGUI txt = Txt(row, label, 14f, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            // Label spacing is also set during a version upgrade, not only on a fresh build.
            if (_fresh || _upgrade)
                txt.lineSpacing = 6f;
            txt.text = P(label);
            TextMeshProUGUI txt2 = Txt(row, "", size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Value");
            if (_fresh)
            {
                txt2.lineSpacing = 0f;
                txt2.textWrappingMode = TextWrappingModes.NoWrap;
            }
            return new Fact { value = txt2 };
        }

        /// <summary>
        /// Creates count pills in a wrapping flow; clicking pill i calls click(i).
        /// </summary>
        private List<Pill> PillFlow(Transform parent, string objName, int count, int style, float size, Action<int> click)
        {
            RectTransform row = Flow(parent, 7f, 7f, objName);
            LayoutElement le = Get<LayoutElement>(row.gameObject);
            le.minWidth = 0f;
            le.preferredWidth = 1f;
            List<Pill> list = new List<Pill>();
            for (int i = 0; i < count; i++)
            {
                // Copies the index so each closure keeps its own value; capturing the shared loop
                // variable would make every pill report count.
                int idx = i;
                Pill pill = MakePill(row, "", style, delegate
                {
                    click(idx);
                }, size);
                pill.label.textWrappingMode = TextWrappingModes.Normal;
                list.Add(pill);
            }
            return list;
        }

        private TextMeshProUGUI Big(Transform parent, string s, float size, Color c, string objName)
        {
            TextMeshProUGUI result = Txt(parent, s, size, c, FontStyles.Bold, TextAlignmentOptions.TopLeft, objName);
            if (_fresh)
                result.lineSpacing = 4f;
            return result;
        }

        private RectTransform NoteCard(Transform parent, out TextMeshProUGUI text)
        {
            RectTransform card = Card(parent, "Note Card", CAccentSoft, 12f, new RectOffset(14, 14, 12, 14), 6f);
            text = InfoText(card, "", 18f, CInk, "Note");
            return card;
        }

        /// <summary>
        /// Formats with at most four decimals, drops trailing zeros and uses the invariant culture,
        /// so the separator is always '.': 0.12345 gives "0.1235" and 2.5 gives "2.5".
        /// </summary>
        private static string Pct(double v)
        {
            return v.ToString("0.####", CultureInfo.InvariantCulture);
        }
        //================= เครื่องมือ =================

        public static string[] PartLabels => EquilibriumContent.PartLabels;

        /// <summary>
        /// Runs once after the first scene loads. Unsubscribing first keeps the handler from being
        /// added twice. The loop then covers scenes already loaded, because sceneLoaded does not
        /// fire for them.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            for (int i = 0; i < SceneManager.sceneCount; i++)
                Attach(SceneManager.GetSceneAt(i));
        }

        // ড্রপ করা প্রতিটি অংশ এখানেই পায় — নতুন Environment কে লিখতে হবে না।
        public static int PartOf(Transform t)
        {
            // Find with a plain name searches only direct children. Returns -1 for null, for no
            // "Target" child, or for a name not in PartObjects.
            if (t == null || t.Find("Target") == null) return -1;
            return Array.IndexOf(PartObjects, t.name.Trim());
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Attach(scene);

        private static void Attach(Scene scene)
        {
            // Inactive transforms are scanned too. Objects that already carry the component are
            // skipped, so repeated attaches do not add duplicates.
            if (!scene.isLoaded) return;
            foreach (var root in scene.GetRootGameObjects())
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                {
                    int p = PartOf(t);
                    if (p >= 0 && t.GetComponent<EquilibriumLab>() == null)
                        t.gameObject.AddComponent<EquilibriumLab>().part = p;
                }
        }

        /// <summary>
        /// Caches Camera.main and queries it again once the cached camera is destroyed or disabled.
        /// </summary>
        private Camera Cam
        {
            get
            {
                if (_cam == null || !_cam.isActiveAndEnabled) _cam = Camera.main;
                return _cam;
            }
        }

        /// <summary>
        /// Only in play mode: switches the panner's pivot to the screen centre when
        /// orbitAroundTarget is set.
        /// </summary>
        private void Awake()
        {
            if (!Application.isPlaying) return;
            var cp = GetComponent<CameraPanner>();
            if (cp != null && orbitAroundTarget)
                cp.rotateAround = CameraPanner.RotationPivot.ScreenCenter;
        }
        /// <summary>
        /// The part is synced before building so the build uses the correct part, and OpenTab needs
        /// the built objects.
        /// </summary>
        private void OnEnable()
        {
            SyncPart();
            EnsureBuilt();
            OpenTab();                                // ফিরে এসে শেষ ধাপে আটকে না থেকে ১ম ধাপ
        }

        private void SyncPart()
        {
            int p = PartOf(transform);
            if (p >= 0) part = p;
        }

        /// <summary>
        /// Edit-mode counterpart of OnEnable; it exits in play mode or when the object is destroyed
        /// or disabled.
        /// </summary>
        private void DeferredEnable()
        {
            if (this == null || !isActiveAndEnabled || Application.isPlaying) return;
            SyncPart();
            EnsureBuilt();
            OpenTab();
        }

        /// <summary>
        /// A piston drag always ends; the flash and result are hidden only in play mode with the UI
        /// built.
        /// </summary>
        private void OnDisable()
        {
            EndPistonDrag();
            if (_uiRoot == null || !Application.isPlaying) return;
            HideFlash();
            HideResult();
        }

        /// <summary>
        /// Clearing _built forces a full rebuild if EnsureBuilt runs again.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var o in _owned) if (o) Zap(o);
            _owned.Clear();
            _built = false;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame and is for play mode; the editor needs
        /// DestroyImmediate.
        /// </summary>
        private static void Zap(UnityEngine.Object o)
        {
            if (!o) return;
            if (Application.isPlaying) Destroy(o);
            else DestroyImmediate(o);
        }

        //================= সাজানো সম্পর্ক =================

        private void ResolveFont()
        {
            // An assigned font is kept; otherwise the first loaded TMP font asset whose name
            // contains the fixed substring is taken.
            if (banglaFont) return;
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f && f.name.Contains("SUTOM")) { banglaFont = f; return; }
        }

        /// <summary>
        /// Destroys every descendant flagged DontSave and every owned object, then empties all
        /// registries and references so a rebuild starts from nothing.
        /// </summary>
        private void ClearBuilt()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t && t != transform && (t.gameObject.hideFlags & HideFlags.DontSave) != 0)
                    Zap(t.gameObject);
            foreach (var o in _owned) if (o) Zap(o);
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
            ClearEqRefs();
			ClearGuideRefs();
            for (int t = 0; t < 1; t++) { _ctrlRoots[t] = null; _panes[t] = null; }
        }

        private void EnsureBuilt()
        {
            // Skips the build only when the flag is set and all three roots still exist; any
            // missing root, such as one deleted in the editor, triggers a full rebuild.
            if (_built && _stage != null && _view != null && _uiRoot != null) return;
            ClearBuilt();
            ResolveFont();
            _layer = gameObject.layer;
            _sceneChanged = false;
            // Below version 1, the stored nodes are dropped first. Only an edit-mode build raises
            // the version and marks the scene changed, so in play mode the upgrade path repeats on
            // every build.
            _upgrade = buildVersion < 1;
            if (buildVersion < 1) DropPersisted();
            BuildStage();
            BuildUI();
            Ch3Layout.Polish(_uiRoot);
            _built = true;
            if (_upgrade && !Application.isPlaying) { buildVersion = 1; _sceneChanged = true; }
            _upgrade = false;
        }
        /// <summary>
        /// Removes the stored UI root, the sky and the stage under Target, looked up by path.
        /// </summary>
        private void DropPersisted()
        {
            foreach (var n in new[] { UiName, SkyName, "Target/" + StageName })
            {
                var t = transform.Find(n);
                if (t != null) DestroyImmediate(t.gameObject);
            }
        }

        /// <summary>
        /// The stage goes under Target when present, otherwise under this transform. The sky is a
        /// child of this transform, not of the stage, which is why LateUpdate copies the stage
        /// position into it. ApplyStage rotates and scales View.
        /// </summary>
        private void BuildStage()
        {
            var target = transform.Find("Target");
            _stage = Node(StageName, target != null ? target : transform, true).transform;
            _sky = Node(SkyName, transform, true).transform;
            BuildBackdrop(_sky);
            _view = Node("View", _stage, true).transform;
            if (addStageLights)
            {
                AddLight(_view, "Key Light", new Vector3(8f, 12f, -10f), Color.white, 1.1f);
                AddLight(_view, "Rim Light", new Vector3(-10f, -6f, 8f), Hex("f8a5c8"), 0.55f);
                AddLight(_view, "Fill Light", new Vector3(0f, 3f, -14f), Hex("ffe8c2"), 0.4f);
            }
            BuildConfetti();
            BuildSparks();
            BuildMotes(26, new Vector3(4.2f, 3.2f, 1.6f), Vector3.zero, Hex("f8a5c8"));
            BuildEqStage();
            // The 3D title stays hidden; MirrorTitle shows its text in the UI line.
            _title3D = Label(_view, "", CLabel, 4.4f, "Title Label", keep: false);
            _title3D.gameObject.SetActive(false);
        }

        private void SetTitle(string s, Color c) => SetLabel(_title3D, s, c);

        private void BuildControls(Transform content) { BuildGuideCard(content); BuildEqControls(content); }

        private void BuildInfo(Transform content) { BuildEqInfo(content); }

        //================= অবস্থা / ফ্রেম =================

        private void OpenTab()
        {
            // প্রতিবার ১ম ধাপ থেকে শুরু — আগের থাকা দেখালে শেষে আটকে যাও, শেষ ধাপ স্কিপ হয় না
            _tab = 0;
            // Clears pause, flash, result, tip, effects and simulation before showing the first
            // tab's UI.
            ResetModels();
            ShowModeUI(_tab);
            // A vertical normalized position of 1 scrolls the input panel to the top.
            if (_inputScroll != null) _inputScroll.verticalNormalizedPosition = 1f;
            UpdateBadge();
            // Lets ApplyStage refit for its next six calls.
            RefitSoon();
            ApplyStage(0f);
        }

        private void ResetModels()
        {
            _paused = false;
            UpdatePauseUI();
            HideFlash();
            HideResult();
            ShowTip("");
            ClearConfetti();
            ClearSparks();
            ResetEq();
        }

        private void UpdateBadge() => SetText(_badge, EqBadge());

        private void RefitSoon() => _fitFrames = 6;

        /// <summary>
        /// Stores the content's half width and height, which FitToFreeArea divides by.
        /// </summary>
        private void SetExtents(float hw, float hh) { _hw = hw; _hh = hh; RefitSoon(); }

        //================= প্রতি ফ্রেম =================

        private void Update()
        {
            if (!_built) return;
            if (!Application.isPlaying)
            {
                // In edit mode only the stage placement and fitting run.
                ApplyStage(0f);
                return;
            }
            // The delta is capped at 0.05 s so a hitch cannot jump the simulation. undt still
            // drives timers, drag and confetti while paused; dt is zero then, which freezes the
            // clock, the simulation and sparks.
            float undt = Mathf.Min(Time.deltaTime, 0.05f);
            float dt = _paused ? 0f : undt;
            TwinkleStars(Time.time);
            // Each countdown hides its element on the frame it reaches zero.
            if (_flashT > 0f) { _flashT -= undt; if (_flashT <= 0f) HideFlash(); }
            if (_resultT > 0f) { _resultT -= undt; if (_resultT <= 0f) HideResult(); }
            _clock += dt;
            PistonDrag();
            UpdateEq(dt);
            StepGuide();
            StepSparks(dt);
            StepMotes(Time.time);
            StepConfetti(undt);
            // A screen size change triggers a refit.
            var scr = new Vector2(Screen.width, Screen.height);
            if (scr != _lastScreen) { _lastScreen = scr; RefitSoon(); }
            ApplyStage(undt);
        }

        private void LateUpdate()
        {
            if (!_built) return;
            if (Application.isPlaying)
            {
                Ch3Layout.KeepCaptions(_mid);
                Ch3Layout.KeepInFree(_resultBox, _mid, 20f);
                Ch3Layout.KeepInFree(_titleBlock, _mid, 20f);
            }
            MirrorTitle();
            if (_sky != null && _stage != null)
                _sky.position = _stage.position;
            FaceCamera();
            PlaceLetters();
            PlaceTagGlow();
        }

        /// <summary>
        /// Checks the default pointer first, then the primary touch by its id, but only while it is
        /// pressed.
        /// </summary>
        private static bool OverUI()
        {
            var es = EventSystem.current;
            if (es == null) return false;
            if (es.IsPointerOverGameObject()) return true;
            var touch = UnityEngine.InputSystem.Touchscreen.current;
            return touch != null && touch.primaryTouch.press.isPressed
                   && es.IsPointerOverGameObject(touch.primaryTouch.touchId.ReadValue());
        }

        private void ContentExtents(out float hw, out float hh)
        {
            hw = _hw;
            hh = _hh;
        }

        /// <summary>
        /// Places View at the stage offset in the facing rotation. Dividing by the stage's lossy x
        /// keeps the world scale at _fit*stageScale whatever the parent scale; for example, _fit
        /// 0.5, stageScale 2 and a parent scale of 0.25 give local 4 and world 1.
        /// </summary>
        private void ApplyStage(float dt)
        {
            if (_stage == null || _view == null) return;
            if (Application.isPlaying) CenterOnModelArea();
            var cam = Cam;
            // In edit mode the fit runs on every call; in play mode it runs only while _fitFrames
            // counts down.
            if (cam != null && (_fitFrames > 0 || !Application.isPlaying))
            {
                if (_fitFrames > 0) _fitFrames--;  // সব নড়াচড়ার সময় লাগাতার মেপে জিটার করা যাবে না
                FitToFreeArea(cam);
            }
            _view.rotation = _face;
            _view.position = _stage.position + _face * stageOffset;
            float boss = Mathf.Max(0.0001f, _stage.lossyScale.x);
            float eff = _fit * stageScale;
            _view.localScale = Vector3.one * (eff / boss);
            UpdateLights(eff);
            UpdateWidths(eff);
        }

        /// <summary>
        /// Computes _face as the camera's forward flattened to yaw, falling back to the full
        /// forward when looking straight up or down. _fit is the largest scale at which the
        /// content's half extents fit inside the free rect, with a 6% margin.
        /// </summary>
        private void FitToFreeArea(Camera cam)
        {
            Transform cT = cam.transform;
            Vector3 origin = _stage.position;
            float d = Mathf.Max(0.05f, Vector3.Dot(origin - cT.position, cT.forward));
            Vector3 flat = Vector3.ProjectOnPlane(cT.forward, Vector3.up);
            _face = flat.sqrMagnitude > 1e-4f ? Quaternion.LookRotation(flat.normalized, Vector3.up) : Quaternion.LookRotation(cT.forward, cT.up);
            Rect full = cam.pixelRect;
            float left = full.xMin, right = full.xMax, bottom = full.yMin, top = full.yMax;
            // Forces canvas layout so FreeRect reads current rects.
            Canvas.ForceUpdateCanvases();
            Rect free;
            if (Ch3Layout.FreeRect(_mid, out free))
            {
                left = free.xMin; right = free.xMax;
                bottom = free.yMin; top = free.yMax;
            }
            float cardW = Mathf.Max(50f, right - left);
            // Reserves are in canvas units, so the UI root's scale (at least 0.1) converts them to
            // pixels.
            float rb = bottomReserve * (_uiRoot != null ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float rt = topReserve * (_uiRoot != null ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f);
            float cardH = Mathf.Max(50f, top - bottom - rb - rt - 20f);
            // Gives world units per pixel at depth d. With fov 60, d 10 and a height of 1000,
            // halfH is 0.577, so one pixel is 0.01155. A free half-height of 300 px is then 3.46
            // world units, and for hh 2 that gives 1.73 before the margin. For orthographic
            // cameras d cancels out.
            float halfH = cam.orthographic ? cam.orthographicSize / d : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float pxPerWorld = d * halfH / (full.height * 0.5f);
            ContentExtents(out float hw, out float hh);
            _fit = Mathf.Min(cardH * 0.5f * pxPerWorld / hh, cardW * 0.5f * pxPerWorld / hw) * 0.94f;
        }

        // ৩D শিরোনামের লেখা নিচে তার নিজের ক্যামেরায় দেখাও — দুই জায়গায় মিলিয়ে লেখার দরকার নেই
        private void MirrorTitle()
        {
            // Keeps the 3D title hidden and writes text and colour only when they change.
            if (_title3D == null || _titleLine == null) return;
            if (_title3D.gameObject.activeSelf) _title3D.gameObject.SetActive(false);
            if (_titleLine.text != _title3D.text) _titleLine.text = _title3D.text;
            if (_titleLine.color != _title3D.color) _titleLine.color = _title3D.color;
        }

        // ক্যামেরা মডেলটিকে তানেই যেন কেন্দ্রে রাখে: তলা লুকালে শূন্য-তল মাঝের নিচে সরে যেত
        // স্ক্রিন দিক মাপা হয় প্রতিটি ফ্রেমে তাই হঠাৎ বড় নড়াচড়াও এক ফ্রেমেই ধরা পড়ে — দেরি করে কপি করে চওড়া করলে স্ক্রিনের বাইরে চলে যেত
        private void CenterOnModelArea()
        {
            // Moves the Cinemachine composer's screen position to the centre of the free rect,
            // minus the reserves. For example, a centre x of 1200 on a 1920 px width gives 0.125,
            // and a band from 100 to 700 on 1080 px gives 0.5 - 400/1080, about 0.130.
            Rect card;
            if (!Ch3Layout.FreeRect(_mid, out card)) return;   // ক্যামেরা আগেরটায় পড়ে থাকলে দৃশ্য উধাও করতে পারি না
            if (_pan == null) _pan = GetComponent<CameraPanner>();
            CinemachineCamera cine = _pan != null ? _pan.cam : null;
            if (cine == null) return;
            if (_composer == null || _composer.gameObject != cine.gameObject)
                _composer = cine.GetComponent<CinemachinePositionComposer>();
            CinemachinePositionComposer co = _composer;
            if (co == null) return;
            float scrW = Screen.width, scrH = Screen.height;
            if (scrW < 1f || scrH < 1f) return;
            float k = _uiRoot != null ? Mathf.Max(0.1f, _uiRoot.lossyScale.x) : 1f;
            float low = card.yMin + bottomReserve * k;
            float high = card.yMax - topReserve * k;
            // If the reserves leave less than 20 px, they are ignored and the whole rect is used.
            if (high - low < 20f)
            { low = card.yMin; high = card.yMax; }
            var target = new Vector2(card.center.x / scrW - 0.5f, 0.5f - (low + high) * 0.5f / scrH);
            var c = co.Composition;
            // Skips the write when the position is effectively unchanged.
            if ((c.ScreenPosition - target).sqrMagnitude < 1e-8f) return;
            c.ScreenPosition = target;
            co.Composition = c;
        }

        /// <summary>
        /// Returns a point far off screen when there is no camera or the point is behind it
        /// (negative z).
        /// </summary>
        private Vector2 ToScreen(Vector3 world)
        {
            Camera cam = Cam;
            if (cam == null) return new Vector2(-9999f, -9999f);
            Vector3 sp = cam.WorldToScreenPoint(world);
            return sp.z < 0f ? new Vector2(-9999f, -9999f) : new Vector2(sp.x, sp.y);
        }
        //================= ধারক নির্মাণ =================

        private void GridRow(Transform parent, string[] cells, bool header, out List<TextMeshProUGUI> list)
        {
            // Styling is applied only on a fresh build. Header rows have a transparent background
            // and smaller muted bold text. In body rows, column 1 is bold in its own colour, and
            // column 2 uses smaller text with flex weight 2.2 so it takes more width.
            RectTransform row = UiRect(header ? "Header" : "Row", parent, true);
            bool fresh = _fresh;
            Image img = Get<Image>(row.gameObject);
            if (fresh)
            {
                img.sprite = Round;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 3.5555556f;
                img.color = header ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0.03f);
                img.raycastTarget = false;
                HorizontalLayoutGroup h = Get<HorizontalLayoutGroup>(row.gameObject);
                h.padding = new RectOffset(6, 6, 6, 6);
                h.spacing = 6f;
                h.childAlignment = TextAnchor.UpperLeft;
                h.childControlWidth = h.childControlHeight = true;
                h.childForceExpandWidth = true;
                h.childForceExpandHeight = false;
            }
            list = new List<TextMeshProUGUI>();
            for (int i = 0; i < cells.Length; i++)
            {
                TextMeshProUGUI t = Txt(row, cells[i], header ? 13f : i == 2 ? 13f : 15f, header ? CMuted : (i == 1 ? CGold : CStageInk), header || i == 1 ? FontStyles.Bold : FontStyles.Normal, TextAlignmentOptions.TopLeft, "Cell");
                if (fresh)
                {
                    t.lineSpacing = 4f;
                    Flex(t.gameObject, i == 2 ? 2.2f : 1f);
                }
                list.Add(t);
            }
        }
        //================= সাধারণ =================

        private static void ClearChildren(Transform t)
        {
            // Children are collected first so destroying them does not disturb the enumeration.
            // Each is deactivated so it drops out of layout at once, even though Destroy is
            // deferred.
            if (t == null) return;
            List<GameObject> dead = new List<GameObject>();
            foreach (Transform c in t) dead.Add(c.gameObject);
            foreach (var d in dead) { d.SetActive(false); Zap(d); }
        }

        /// <summary>
        /// Quadratic ease-in-out: 0.25 gives 0.125, 0.5 gives 0.5 and 0.75 gives 0.875.
        /// </summary>
        private static float Smooth(float t) => t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;

        /// <summary>
        /// Float Random.Range; both ends are inclusive.
        /// </summary>
        private static float Rnd(float a, float b) => UnityEngine.Random.Range(a, b);

        /// <summary>
        /// Each axis is drawn independently.
        /// </summary>
        private static Vector3 RndV(float a, float b) => new Vector3(Rnd(a, b), Rnd(a, b), Rnd(a, b));

        /// <summary>
        /// Before the reveal, all pills are enabled and clickable. After it, buttons are off, pills
        /// other than the right and the picked one are dimmed, and the two get distinct fills; if
        /// picked equals right, the right fill wins.
        /// </summary>
        private void MarkPills(List<Pill> pills, bool revealed, int right, int picked)
        {
            if (pills == null) return;
            for (int i = 0; i < pills.Count; i++)
            {
                SetPillOn(pills[i], false);
                SetPillDisabled(pills[i], revealed && i != right && i != picked);
                if (pills[i].button) pills[i].button.interactable = !revealed;
                if (revealed)
                {
                    if (i == right) pills[i].fill.color = Hex("2f9e44");
                    else if (i == picked) pills[i].fill.color = Hex("6b2027");
                }
            }
        }

        /// <summary>
        /// Wraps the text in a TMP rich-text colour tag.
        /// </summary>
        private static string Q(string s) => "<color=#A9CFC9>" + s + "</color>";
    }
}
