/*
 * Runs a Unity lab where the player makes a solution of a set molarity by filling a volumetric
 * flask, with each "dot" standing for a fixed number of moles. Player input (hold buttons, a pinch
 * button, a drop button and a draggable boat) changes three shared quantities: moles n, volume V
 * in ml, and grams waiting in the boat. Every Update turns held buttons into additions scaled by
 * frame time, then rebuilds the text, liquid, flask dots, tray, per-litre windows, gauge and
 * particles from that state. Seal checks volume and concentration against tolerances, and success
 * locks input and shows the worked formula. LoadOrder resets all state, and EnsureInit must run
 * before anything else.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TexDrawLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry.ChapterSix
{
    /// <summary>
    /// ঘনমাত্রা ল্যাব — “ভিড়” রূপক।
    /// </summary>
    public class MolarityLab : MonoBehaviour
    {
        /// <summary>
        /// One lab task. molar is in g/mol, targetC in mol/L, targetV in ml, and dotUnit is the
        /// moles one dot stands for. startFrac is the share of targetV already in the flask at
        /// load. stockC and stockV matter only when dilution is true.
        /// </summary>
        public sealed class Order
        {
            public string title;
            public string formula;
            public string jarName;
            public double molar;
            public double targetC;
            public double targetV;
            public double dotUnit;       // ১ বিন্দু = কত মোল
            public double startFrac;
            public double stockC, stockV;
            public bool dilution;
            public Color liquid, dot, powder;

            /// <summary>
            /// Grams of solute per dot. NaOH: 40 × 0.005 = 0.2 g. Copper sulfate: 249.5 × 0.005 =
            /// 1.2475 g.
            /// </summary>
            public double DotGrams { get { return molar * dotUnit; } }
        }

        /// <summary>
        /// The order of the array is the order index used by buttons, the done flags and LoadOrder.
        /// The done array has a fixed length of 3 that matches it. Order 1 needs 0.2 × 250 / 1000 =
        /// 0.05 mol (10 dots, 2 g). Order 3 needs 0.1 × 200 / 0.4 = 50 ml of stock.
        /// </summary>
        public static readonly Order[] Orders = new Order[]
        {
            new Order { title = "অর্ডার ১: কস্টিক সোডা", formula = "NaOH", jarName = "কস্টিক সোডা",
                molar = 40, targetC = 0.2, targetV = 250, dotUnit = 0.005, startFrac = 0.2,
                liquid = new Color(0.45f, 0.82f, 1f), dot = new Color(1f, 0.62f, 0.18f), powder = new Color(0.93f, 0.95f, 0.97f) },
            new Order { title = "অর্ডার ২: তুঁতের দ্রবণ", formula = "CuSO₄·5H₂O", jarName = "তুঁতে",
                molar = 249.5, targetC = 0.1, targetV = 200, dotUnit = 0.005, startFrac = 0.2,
                liquid = new Color(0.08f, 0.42f, 1f), dot = new Color(0.8f, 0.96f, 1f), powder = new Color(0.3f, 0.62f, 1f) },
            new Order { title = "অর্ডার ৩: পাতলা করার জাদু", formula = "NaOH", jarName = "স্টক দ্রবণ",
                molar = 40, targetC = 0.1, targetV = 200, dotUnit = 0.005, startFrac = 0, stockC = 0.4, stockV = 250, dilution = true,
                liquid = new Color(0.45f, 0.82f, 1f), dot = new Color(1f, 0.62f, 0.18f), powder = new Color(0.93f, 0.95f, 0.97f) },
        };

        /// <summary>
        /// Formats with invariant culture and up to four decimals, so TEXDraw formulas always get
        /// '.' as the decimal point.
        /// </summary>
        static string F(double x) { return x.ToString("0.####", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Formats with invariant culture, then passes the string through
        /// MoleCountMathController.Bn before display.
        /// </summary>
        static string N(double x, string fmt = "0.###") { return MoleCountMathController.Bn(x.ToString(fmt, CultureInfo.InvariantCulture)); }

        /// <summary>
        /// Overshoot easing. It returns 0 at t = 0 and 1 at t = 1, and rises past 1 in between (t =
        /// 0.8 gives about 1.046), which makes scale-ins pop.
        /// </summary>
        static float Ease(float t)
        {
            const float s = 1.70158f;
            float s1 = s + 1f;
            t -= 1f;
            return 1f + s1 * t * t * t + s * t * t;
        }

        // ---------- Flask geometry ----------
        public const int MaxDots = 90;
        /// <summary>
        /// Flask visuals. Dot and liquid positions are computed in a 256 × 512 source-pixel space
        /// and scaled by K into these rects.
        /// </summary>
        [Header("Flask")] public RectTransform flaskClip, dotLayer, liquid, markLine, fxLayer;
        public Image liquidImage, surfaceImage, glassImage, markImage;
        public TMP_Text flaskLabel, markLabel;
        [Header("Bench")] public TMP_Text jarFormula, jarName, scaleText, trayCaption, powderHoldLabel, pinchLabel;
        public MolarityHold powderHold, waterHold;
        public Button pinchButton, dropButton, sealButton, emptyButton, hintButton;
        public MolarityBoat boat;
        public RectTransform boatPile, boatTarget, jarSpout, waterSpout, powderStream, waterStream, jarFill;
        public GameObject boatObject;
        public Image[] traySlots;
        [Header("Orders")] public Button[] orderButtons; public TMP_Text[] orderLabels;
        public TMP_Text orderBody, hintText;
        /// <summary>
        /// One completion flag per entry of Orders. It survives LoadOrder, so finished orders stay
        /// marked.
        /// </summary>
        readonly bool[] done = new bool[3];
        [Header("Notebook")] public TMP_Text nText, vText, cText, nowCountText, targetCountText, feedback, gaugeText;
        public RectTransform windowNow, windowTarget, gaugeBar, gaugeZone, gaugeNeedle;
        public Image gaugeNeedleImage;
        [Header("Reveal")] public GameObject reveal;
        public CanvasGroup revealGroup;
        public RectTransform revealTitle;
        public TMP_Text revealTitleText, revealPlain, revealConclusion;
        public TEXDraw revealFormula, revealSubstitution;
        public Button nextButton, replayButton;
        [Header("Sprites")] public Sprite dotSprite, glowSprite;

        /// <summary>
        /// Core simulation state. n is moles in the flask, V is ml in the flask, boatG is grams
        /// waiting in the boat, and poured is ml of stock taken so far. dispV is the smoothed
        /// volume that drives the drawn liquid height.
        /// </summary>
        Order cur;
        int idx;
        int hintLevel;
        /// <summary>
        /// V is in millilitres throughout. Conc divides by 1000 to get litres.
        /// </summary>
        double n, V, boatG, poured;
        float dispV;
        float slosh, T;
        /// <summary>
        /// Time stamps in unscaled time, used to throttle tick sounds, plop sounds and overflow
        /// warnings.
        /// </summary>
        float lastTick, lastPlop, lastSpill, revealT;
        bool sealedFlag;

        /// <summary>
        /// Last string written to each text. Txt uses it to skip rewriting unchanged text, since
        /// RefreshLive runs every frame.
        /// </summary>
        readonly Dictionary<TMP_Text, string> cache = new Dictionary<TMP_Text, string>();
        readonly List<FlaskDot> dots = new List<FlaskDot>();
        readonly List<Bit> bits = new List<Bit>();
        /// <summary>
        /// The 99-slot arrays back the two 10 × 10 per-litre windows. winPos is shared by both, so
        /// the current and target windows fill their dots in the same layout.
        /// </summary>
        readonly Image[] nowDots = new Image[99], tgtDots = new Image[99];
        readonly float[] nowScale = new float[99], tgtScale = new float[99];
        readonly Vector2[] winPos = new Vector2[99];

        public bool Sealed { get { return sealedFlag; } }
        public double Moles { get { return n; } }
        public double Volume { get { return V; } }
        public double BoatGrams { get { return boatG; } }
        public int OrderIndex { get { return idx; } }
        public int DotCount { get { return dots.Count; } }
        public bool IsDone(int i) { return done[i]; }
        static readonly Color Cyan = new Color(0.22f, 0.9f, 0.92f);
        static readonly Color Green = new Color(0.55f, 1f, 0.65f), Amber = new Color(1f, 0.8f, 0.4f);

        bool ready;
        AudioSource sfx, loopPowder, loopWater;
        float trayShown;
        /// <summary>
        /// Index of the last tick step in AddPowder or AddStock. A new tick sounds only when the
        /// step index changes.
        /// </summary>
        double lastTickKey;

        /// <summary>
        /// Molarity in mol/L from n moles and V ml. It returns 0 at 0.5 ml or less, so an empty
        /// flask (order 3 starts at V = 0) never divides by zero. Example: 0.05 mol in 250 ml gives
        /// 0.2.
        /// </summary>
        public double Conc { get { return V <= 0.5 ? 0 : n / (V / 1000.0); } }

        /// <summary>
        /// Falls back to the first order before LoadOrder has set cur.
        /// </summary>
        public Order Current { get { return cur ?? Orders[0]; } }

        bool overMsg, markMsg;

        // ---------- liquid surface ----------
        // The fill rate below the mark differs from the rate above it, so the surface height is piecewise linear.
        // Breakpoints: (fraction, anchored y in source px).
        static readonly float[] HF = { 0f, 0.9f, 1f, 1.15f };
        /// <summary>
        /// Surface height in source pixels for each breakpoint in HF.
        /// </summary>
        static readonly float[] HY = { 34f, 268f, 400f, 470f };

        /// <summary>
        /// Piecewise-linear lookup of surface height from the fill fraction. f = 0.45 lies in the
        /// first segment and gives halfway from 34 to 268, which is 151. f = 0.95 gives halfway
        /// from 268 to 400, which is 334. Anything at or above 1.15 returns 470.
        /// </summary>
        public static float SurfacePx(float f)
        {
            f = Mathf.Clamp(f, 0f, 1.15f);
            for (int i = 1; i < HF.Length; i++)
                if (f <= HF[i]) return Mathf.Lerp(HY[i - 1], HY[i], (f - HF[i - 1]) / (HF[i] - HF[i - 1]));
            return HY[HY.Length - 1];
        }

        /// <summary>
        /// Scale from the 512-tall source space to the flask rect. It uses 0.82 when no flaskClip
        /// is assigned.
        /// </summary>
        float K { get { return flaskClip ? flaskClip.rect.height / 512f : 0.82f; } }

        void Txt(TMP_Text t, string s)
        {
            if (!t) return;
            string prev;
            // Returns early when the cached string matches, so MoleCountMathController.Set runs
            // only on a real change.
            if (cache.TryGetValue(t, out prev) && prev == s) return;
            cache[t] = s;
            MoleCountMathController.Set(t, s);
        }

        void Play(AudioClip c, float vol = 1f, float pitch = 1f)
        {
            // Silently does nothing before EnsureInit has created sfx, or when the clip is
            // missing.
            if (!sfx || !c) return;
            sfx.pitch = pitch;
            sfx.PlayOneShot(c, vol);
        }

        /// <summary>
        /// tone 0 is the default pale colour, 1 is green for success, and 2 is amber for warnings.
        /// </summary>
        void Say(string s, int tone = 0)
        {
            if (feedback) feedback.color = tone == 2 ? Amber : (tone == 1 ? Green : new Color(0.78f, 0.93f, 0.96f));
            Txt(feedback, s);
        }

        /// <summary>
        /// Looping sources are created stopped. SetLoop starts and stops them from Update.
        /// </summary>
        AudioSource AddLoop(AudioClip c)
        {
            var a = gameObject.AddComponent<AudioSource>();
            a.clip = c; a.loop = true; a.playOnAwake = false; a.spatialBlend = 0; a.volume = 0.55f;
            return a;
        }

        void Start() { EnsureInit(); }

        /// <summary>
        /// Loops are stopped on disable so the pour and fill sounds don't keep playing while the
        /// lab is hidden.
        /// </summary>
        void OnDisable() { StopLoops(); }

        void StopLoops()
        {
            if (loopPowder && loopPowder.isPlaying) loopPowder.Stop();
            if (loopWater && loopWater.isPlaying) loopWater.Stop();
        }

        /// <summary>
        /// Called from both Start and LoadOrder. The ready flag makes the first caller do the setup
        /// and later calls return at once, so LoadOrder from outside before Start still finds its
        /// audio and windows.
        /// </summary>
        void EnsureInit()
        {
            if (ready) return;
            ready = true;

            sfx = gameObject.AddComponent<AudioSource>();
            sfx.playOnAwake = false; sfx.spatialBlend = 0f;
            loopPowder = AddLoop(MolaritySfx.Grain());
            loopWater = AddLoop(MolaritySfx.Water());

            // Must run first. Only this call fills winPos, which the target window then reuses.
            BuildWindow(windowNow, nowDots, true);
            BuildWindow(windowTarget, tgtDots, false);

            // Adds a click sound to every button, including inactive ones, except those carrying a
            // MolarityHold.
            foreach (var b in GetComponentsInChildren<Button>(true))
                if (!b.GetComponent<MolarityHold>()) b.onClick.AddListener(() => Play(MolaritySfx.Click(), 0.6f, 1f));

            pinchButton.onClick.AddListener(Pinch);
            dropButton.onClick.AddListener(Drop);
            sealButton.onClick.AddListener(Seal);
            // Emptying the flask is a reload of the same order. Replay does the same. Next wraps
            // to the first order after the last.
            emptyButton.onClick.AddListener(() => LoadOrder(idx));
            hintButton.onClick.AddListener(Hint);
            nextButton.onClick.AddListener(() => LoadOrder((idx + 1) % Orders.Length));
            replayButton.onClick.AddListener(() => LoadOrder(idx));
            // Copies the loop index into k so each lambda captures its own order index rather than
            // the final value of i.
            for (int i = 0; i < orderButtons.Length; i++) { int k = i; orderButtons[i].onClick.AddListener(() => LoadOrder(k)); }

            boat.target = boatTarget;
            boat.onTip = TipBoat;
            boat.onGrab = () => Play(MolaritySfx.Click(), 0.8f, 0.8f);
            boat.onSnap = () => Play(MolaritySfx.Snap(), 0.5f, 1f);

            // Starts on the first order. This also does the first refresh of all text and colours.
            LoadOrder(0);
        }

        /// <summary>
        /// Creates 99 hidden dot images in a 10 × 10 grid over the window rect. Their scale starts
        /// at zero, and UpdateWindow grows them in.
        /// </summary>
        void BuildWindow(RectTransform win, Image[] arr, bool computePositions)
        {
            if (!win) return;
            var sz = win.rect;
            int grid = 10;
            float cw = sz.width / grid, ch = sz.height / grid;

            if (computePositions)
            {
                var slots = new List<int>();
                for (int i = 0; i < 100; i++) slots.Add(i);
                // The fixed seed gives the same scattered layout every session. The cells are
                // shuffled with Fisher–Yates, the first 99 of the 100 cells are used, and each dot
                // is jittered by up to ±0.275 of a cell.
                var rnd = new System.Random(7);
                for (int i = slots.Count - 1; i > 0; i--) { int j = rnd.Next(i + 1), t = slots[i]; slots[i] = slots[j]; slots[j] = t; }
                for (int i = 0; i < 99; i++)
                {
                    int s = slots[i];
                    int col = s % grid, row = s / grid;
                    float x = (col + 0.5f + (float)(rnd.NextDouble() - 0.5) * 0.55f) * cw - sz.width / 2f;
                    float y = (row + 0.5f + (float)(rnd.NextDouble() - 0.5) * 0.55f) * ch - sz.height / 2f;
                    winPos[i] = new Vector2(x, y);
                }
            }

            for (int i = 0; i < 99; i++)
            {
                var go = new GameObject("Dot " + i, typeof(RectTransform), typeof(Image));
                go.transform.SetParent(win, false);
                var rt = (RectTransform)go.transform;
                rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = winPos[i];
                rt.sizeDelta = new Vector2(15f, 15f);
                rt.localScale = Vector3.zero;
                var img = go.GetComponent<Image>();
                img.sprite = dotSprite;
                img.raycastTarget = false;
                arr[i] = img;
            }
        }

        /// <summary>
        /// Full reset for order i. The index is clamped into range. Moles, boat, poured stock,
        /// hints, seal state and messages are cleared, and V starts at startFrac × targetV (order
        /// 1: 0.2 × 250 = 50 ml).
        /// </summary>
        public void LoadOrder(int i)
        {
            EnsureInit();
            idx = Mathf.Clamp(i, 0, Orders.Length - 1);
            cur = Orders[idx];
            n = 0; boatG = 0; poured = 0; hintLevel = 0; revealT = 0;
            V = cur.startFrac * cur.targetV;
            dispV = (float)V;
            sealedFlag = false; overMsg = false; markMsg = false;
            slosh = 0f;
            // A negative value forces UpdateDots to treat the surface as moved on its first frame.
            lastHomeTop = -1f;
            lastTickKey = 0;

            // Destroys every flask dot and particle from the previous attempt. UpdateDots then
            // respawns dots from n, which is now 0.
            foreach (var d in dots) if (d.rt) Destroy(d.rt.gameObject);
            dots.Clear();
            foreach (var bit in bits) if (bit.rt) Destroy(bit.rt.gameObject);
            bits.Clear();

            if (boat) { boat.ResetPose(); boat.locked = false; }
            if (powderHold) { powderHold.interactable = true; powderHold.Release(); }
            if (waterHold) { waterHold.interactable = true; waterHold.Release(); }
            if (sealButton) sealButton.interactable = true;
            if (reveal) reveal.SetActive(false);
            if (glassImage) glassImage.color = new Color(0.82f, 0.96f, 1f, 1f);
            if (powderStream) powderStream.gameObject.SetActive(false);
            if (waterStream) waterStream.gameObject.SetActive(false);
            // The target zone is 3% of the gauge width. The bar spans a ratio of 0 to 2, so this
            // width equals a ratio span of 0.06.
            if (gaugeZone) gaugeZone.sizeDelta = new Vector2(gaugeBar.rect.width * 0.03f, gaugeZone.sizeDelta.y);

            RefreshStatic();
            ApplyColors();
            trayShown = 0f;
            Say("বোতামটি ধরে রাখো আর ফ্লাস্কের ভিড় লক্ষ্যের সমান করো।");
            // One visual pass with a nominal frame time so the liquid reflects the new V before
            // the next Update.
            Visuals(0.016f);
        }

        /// <summary>
        /// Tints the tray, jar, boat pile and both windows with the current order's colours. In
        /// dilution the jar shows the liquid colour instead of the powder colour.
        /// </summary>
        void ApplyColors()
        {
            for (int i = 0; i < traySlots.Length; i++) if (traySlots[i]) traySlots[i].color = cur.dot;
            if (jarFill)
            {
                var fi = jarFill.GetComponent<Image>();
                var c = cur.dilution ? cur.liquid : cur.powder;
                if (fi) fi.color = new Color(c.r, c.g, c.b, cur.dilution ? 0.6f : 0.55f);
            }
            if (boatPile)
            {
                var pi = boatPile.GetComponent<Image>();
                if (pi) pi.color = cur.powder;
            }
            for (int i = 0; i < 99; i++)
            {
                if (nowDots[i]) nowDots[i].color = cur.dot;
                if (tgtDots[i]) tgtDots[i].color = cur.dot;
            }
        }

        /// <summary>
        /// Rewrites text that changes only per order: order buttons (highlight for the current one,
        /// green for done), order description, bench labels and the target dot count. It then calls
        /// RefreshLive.
        /// </summary>
        public void RefreshStatic()
        {
            var o = Current;
            for (int i = 0; i < orderButtons.Length && i < Orders.Length; i++)
            {
                string t = Orders[i].title + (done[i] ? "  •  সম্পন্ন" : "");
                Txt(orderLabels[i], t);
                var bg = orderButtons[i].GetComponent<Image>();
                if (bg) bg.color = i == idx ? new Color(0.035f, 0.45f, 0.52f) : (done[i] ? new Color(0.08f, 0.42f, 0.22f) : new Color(0.055f, 0.14f, 0.19f));
            }

            if (o.dilution)
            {
                // Dilution orders describe stock concentration and volume instead of molar mass.
                Txt(orderBody, "স্টক দ্রবণ: NaOH, " + N(o.stockC, "0.###") + " মোল/লিটার, " + N(o.stockV, "0") +
                    " মি.লি.\nলক্ষ্য: " + N(o.targetC, "0.###") + " মোল/লিটার\nফ্লাস্ক: " + N(o.targetV, "0") + " মি.লি. দাগ পর্যন্ত\nস্টক থেকে কতটুকু নেবে? বাকিটা পানি।");
            }
            else
            {
                Txt(orderBody, "দ্রব: " + o.formula + "\nমোলার ভর M = " + N(o.molar, "0.#") + " গ্রাম/মোল\n" +
                    "লক্ষ্য: " + N(o.targetC, "0.###") + " মোল/লিটার\nফ্লাস্ক: " + N(o.targetV, "0") + " মি.লি. দাগ পর্যন্ত");
            }

            Txt(flaskLabel, N(o.targetV, "0") + " মি.লি. মাপন ফ্লাস্ক");
            Txt(markLabel, "দাগ");
            Txt(jarFormula, o.dilution ? "NaOH" : o.formula);
            Txt(jarName, o.dilution ? "স্টক " + N(o.stockC, "0.###") + " মোল/লিটার" : o.jarName);
            Txt(powderHoldLabel, o.dilution ? "ধরে রাখো: স্টক ঢালো" : "ধরে রাখো: ঢালো");
            Txt(pinchLabel, o.dilution ? "১ মি.লি. যোগ" : "এক চিমটি");
            // Dots per litre at the target. For order 1, 0.2 / 0.005 = 40.
            Txt(targetCountText, "লক্ষ্য: " + N(o.targetC / o.dotUnit, "0") + "টি বিন্দু");
            Txt(hintText, "ইঙ্গিত চাইলে নিচের বোতাম চাপো।");
            // The boat is hidden in dilution orders because stock is poured straight into the
            // flask.
            if (boatObject) boatObject.SetActive(!o.dilution);
            // Restores the jar to full height. UpdateTray shrinks it again during dilution orders.
            if (jarFill) jarFill.localScale = Vector3.one;
            RefreshLive();
        }

        /// <summary>
        /// Per-frame text from n, V and Conc, called every Update. The Txt cache keeps unchanged
        /// strings from being resent.
        /// </summary>
        void RefreshLive()
        {
            var o = Current;
            double c = Conc;
            Txt(nText, "দ্রব  n = " + N(n, "0.000") + " মোল  (" + N(n / o.dotUnit, "0.#") + "টি বিন্দু)");
            Txt(vText, "আয়তন  V = " + N(V, "0.#") + " মি.লি. = " + N(V / 1000.0, "0.000") + " লিটার");
            Txt(cText, "ঘনমাত্রা  = n ÷ V = " + N(c, "0.000") + " মোল/লিটার");
            // The current window count is concentration expressed in dots per litre, not the
            // number of dots in the flask.
            Txt(nowCountText, "এখন: " + N(c / o.dotUnit, "0") + "টি বিন্দু");
            if (o.dilution) Txt(scaleText, "নেওয়া: " + N(poured, "0") + " মি.লি.");
            else Txt(scaleText, N(boatG, "0.00") + " গ্রাম");
            // Dots still available. In dilution it is what remains in the stock bottle: 250 ml ×
            // 0.4 / 1000 / 0.005 = 20 dots at the start of order 3. Otherwise it is the grams in
            // the boat divided by grams per dot.
            double fullBoat = o.dilution ? Math.Max(0, o.stockV - poured) / 1000.0 * o.stockC / o.dotUnit
                                         : boatG / o.DotGrams;
            if (o.dilution) Txt(trayCaption, "স্টক বোতলে বিন্দু: " + N(fullBoat, "0") + "  (১ বিন্দু = " + N(o.dotUnit, "0.###") + " মোল)");
            else Txt(trayCaption, "১টি বিন্দু = " + N(o.dotUnit, "0.###") + " মোল = " + N(o.DotGrams, "0.###") + " গ্রাম");
            // Concentration as a fraction of the target. It is guarded so a zero target reads as
            // 0%.
            double conc = o.targetC > 0 ? c / o.targetC : 0;
            Txt(gaugeText, "ভিড় = লক্ষ্যের " + N(conc * 100, "0") + "%");
        }

        // ---------- actions ----------
        public void AddPowder(double grams)
        {
            if (sealedFlag || cur.dilution || grams <= 0) return;
            boatG = Math.Min(boatG + grams, cur.DotGrams * 20);
            // Tick steps are quarter dots (0.05 g for NaOH), limited to one per 45 ms. Pitch rises
            // from 0.9 to 1.8 as the boat fills.
            double key = Math.Floor(boatG / (cur.DotGrams * 0.25));
            if (key != lastTickKey && Time.unscaledTime - lastTick > 0.045f)
            {
                lastTickKey = key; lastTick = Time.unscaledTime;
                Play(MolaritySfx.Click(), 0.35f, 0.9f + (float)(boatG / (cur.DotGrams * 20)) * 0.9f);
            }
        }

        /// <summary>
        /// Moves stock straight into the flask. The amount is capped by the stock left and by the
        /// room below 115% of targetV (230 ml for order 3). Each ml adds 0.4 / 1000 = 0.0004 mol,
        /// which is 0.08 dots.
        /// </summary>
        public void AddStock(double ml)
        {
            if (sealedFlag || !cur.dilution || ml <= 0) return;
            double room = Math.Min(ml, cur.stockV - poured);
            room = Math.Min(room, cur.targetV * 1.15 - V);
            if (room <= 0)
            {
                // Zero room means either the bottle is empty or the flask is at its 115% cap.
                if (cur.stockV - poured <= 0) Say("স্টক বোতল খালি।", 2);
                else OverflowWarn();
                return;
            }
            poured += room; V += room;
            n += room / 1000.0 * cur.stockC;
            // Ticks every 5 ml of stock poured, with the same 45 ms throttle as AddPowder.
            double key = Math.Floor(poured / 5.0);
            if (key != lastTickKey && Time.unscaledTime - lastTick > 0.045f)
            {
                lastTickKey = key; lastTick = Time.unscaledTime;
                Play(MolaritySfx.Click(), 0.35f, 1.1f);
            }
            CheckMark();
        }

        /// <summary>
        /// Adds water up to the 115% cap. Moles are unchanged, so concentration falls as V rises.
        /// </summary>
        public void AddWater(double ml)
        {
            if (sealedFlag || ml <= 0) return;
            double room = cur.targetV * 1.15 - V;
            if (room <= 0) { OverflowWarn(); return; }
            V += Math.Min(ml, room);
            CheckMark();
        }

        /// <summary>
        /// Throttled to once per 1.4 s, because the hold buttons call this every frame while the
        /// flask is full.
        /// </summary>
        void OverflowWarn()
        {
            if (Time.unscaledTime - lastSpill < 1.4f) return;
            lastSpill = Time.unscaledTime;
            Say("ফ্লাস্ক উপচে পড়ছে! ‘ফ্লাস্ক খালি করো’ চেপে আবার শুরু করো।", 2);
            Play(MolaritySfx.Splash(), 0.8f, 1f);
            slosh = 1.2f;
        }

        /// <summary>
        /// The mark band is ±1.2% of targetV (197.6 to 202.4 ml for 200 ml). Each message fires
        /// once per attempt. Overshooting also sets markMsg, so the at-mark message is not shown
        /// afterwards.
        /// </summary>
        void CheckMark()
        {
            double f = V / cur.targetV;
            if (f > 1.012 && !overMsg)
            {
                overMsg = true; markMsg = true;
                Say("দাগ পেরিয়ে গেল! জায়গা বেড়েছে, কিন্তু বিন্দু বাড়েনি, তাই ভিড় কমেছে। ফ্লাস্ক খালি করে আবার করো।", 2);
                Play(MolaritySfx.Buzz(), 0.7f, 1f);
            }
            else if (f >= 0.988 && f <= 1.012 && !markMsg)
            {
                markMsg = true;
                Say("পানি দাগে পৌঁছেছে। ভিড় ঠিক মনে হলে ‘দাগে সিল’ চাপো।");
                Play(MolaritySfx.Click(), 0.9f, 1.6f);
            }
        }

        /// <summary>
        /// In dilution a pinch adds 1 ml of stock. Otherwise it adds an eighth of a dot to the
        /// boat, 0.025 g for NaOH.
        /// </summary>
        void Pinch()
        {
            if (cur.dilution) { AddStock(1); return; }
            AddPowder(cur.DotGrams / 8);
            Play(MolaritySfx.Click(), 0.5f, 1.3f);
        }

        /// <summary>
        /// Adds one millilitre of water and adds a little slosh, capped at 1.
        /// </summary>
        void Drop() { AddWater(1); Play(MolaritySfx.Plop(), .5f, 1.4f); slosh = Mathf.Min(1, slosh + .25f); }

        // ---------- the pour ----------
        public void TipBoat()
        {
            if (sealedFlag) return;
            if (boatG <= 1e-6) { Say("বোট খালি। আগে ঢালার বোতামটি ধরে রাখো।", 2); Play(MolaritySfx.Buzz(), 0.4f, 1f); return; }
            double e = boatG / cur.DotGrams;
            n += boatG / cur.molar;
            boatG = 0;
            Play(MolaritySfx.Splash(), 0.45f, 1);
            slosh = Mathf.Min(1.2f, slosh + 0.7f);
            Say(N(e, "0.#") + "টি বিন্দু ফ্লাস্কের পানিতে মিশে গেল।");
        }

        // ---------- hints (physical statements only) ----------
        void Hint()
        {
            // The level stops at 2, so every click after the first shows the full worked hint.
            hintLevel = Mathf.Min(hintLevel + 1, 2);
            var o = cur;
            double total, needDots;
            if (o.dilution)
            {
                total = o.targetC * o.targetV / 1000.0;
                // The stock volume in ml that holds the needed moles: 0.1 × 200 / 0.4 = 50.
                needDots = o.targetC * o.targetV / o.stockC;
                if (hintLevel == 1) Txt(hintText, "পাতলা করলে বিন্দুর সংখ্যা বদলায় না, শুধু জায়গা বাড়ে। শেষ ফ্লাস্কে কতটি বিন্দু লাগবে আগে ভাবো।");
                else Txt(hintText, "শেষে " + N(total / o.dotUnit, "0.#") + "টি বিন্দু লাগবে। স্টকের প্রতি লিটারে " + N(o.stockC / o.dotUnit, "0") + "টি বিন্দু, তাই " + N(needDots, "0.#") + " মি.লি. স্টক নাও, তারপর দাগ পর্যন্ত পানি দাও।");
                return;
            }
            total = o.targetC * o.targetV / 1000.0;
            if (hintLevel == 1) Txt(hintText, "লক্ষ্যের জানালায় ১ লিটারে " + N(o.targetC / o.dotUnit, "0") + "টি বিন্দু। ফ্লাস্ক " + N(o.targetV / 1000.0, "0.###") + " লিটারের, তাই কতটি বিন্দু লাগবে?");
            else Txt(hintText, "ভিড় × লিটার = " + N(o.targetC / o.dotUnit, "0") + " × " + N(o.targetV / 1000.0, "0.###") + " = " + N(total / o.dotUnit, "0.#") + "টি বিন্দু। প্রতি বিন্দু " + N(o.DotGrams, "0.###") + " গ্রাম, তাই স্কেলে " + N(total * o.molar, "0.##") + " গ্রাম।");
        }

        // ---------- seal ----------
        public void Seal()
        {
            if (sealedFlag) return;
            double f = V / cur.targetV;
            if (f < 0.988) { Say("দ্রবণ এখনো দাগে পৌঁছায়নি। আরও পানি দাও।", 2); Play(MolaritySfx.Buzz(), 0.6f, 1); return; }
            if (f > 1.012) { Say("দাগ পেরিয়ে গেছে। আয়তন বেশি হলে ঘনমাত্রা কমে যায়; ফ্লাস্ক খালি করে আবার করো।", 2); Play(MolaritySfx.Buzz(), 0.6f, 1); return; }
            double ratio = Conc / cur.targetC;
            if (ratio < 0.97) { Say(cur.dilution ? "ভিড় কম: স্টক থেকে কম নিয়েছ। ফ্লাস্ক খালি করে আবার করো।" : "খুব পাতলা: ভিড় লক্ষ্যের চেয়ে কম। আরও বিন্দু (দ্রব) যোগ করো।", 2); Play(MolaritySfx.Buzz(), .6f, 1); return; }
            if (ratio > 1.03) { Say(cur.dilution ? "ভিড় বেশি: স্টক বেশি নিয়েছ। ফ্লাস্ক খালি করে আবার করো।" : "খুব ঘন: ভিড় বেশি, দ্রব বেশি হয়ে গেছে। ফ্লাস্ক খালি করে আবার করো।", 2); Play(MolaritySfx.Buzz(), .6f, 1); return; }
            Succeed();
        }

        /// <summary>
        /// Locks all input for this attempt and marks the order done. RefreshStatic shows the done
        /// marker, then the reveal and a 44-piece confetti burst follow.
        /// </summary>
        void Succeed()
        {
            sealedFlag = true;
            done[idx] = true;
            if (powderHold) { powderHold.interactable = false; powderHold.Release(); }
            if (waterHold) { waterHold.interactable = false; waterHold.Release(); }
            if (boat) boat.locked = true;
            if (sealButton) sealButton.interactable = false;
            if (glassImage) glassImage.color = new Color(0.7f, 1f, 0.8f, 1f);
            Play(MolaritySfx.Chime(), 0.9f, 1);
            Say("ঠিক ভিড়! অর্ডার সম্পন্ন।", 1);
            RefreshStatic();
            ShowReveal();

            // Converts the flask target's world position into fxLayer local space so the burst
            // starts at the flask.
            Vector2 c = fxLayer ? (Vector2)fxLayer.InverseTransformPoint(boatTarget.position) : Vector2.zero;
            Burst(c, 44);
        }

        /// <summary>
        /// Starts the reveal panel transparent. Update fades it in using revealT. The formula and
        /// substitution lines go to TEXDraw as LaTeX built with F.
        /// </summary>
        void ShowReveal()
        {
            var o = cur;
            reveal.SetActive(true);
            revealGroup.alpha = 0;
            revealT = 0;
            if (o.dilution)
            {
                // v1 is the stock volume in ml (50 for order 3). need is the dot count it carries
                // (0.02 mol / 0.005 = 4).
                double v1 = o.targetC * o.targetV / o.stockC, need = o.targetC * o.targetV / 1000.0 / o.dotUnit;
                Txt(revealTitleText, "ঠিক " + N(v1, "0.#") + " মি.লি. স্টক — দারুণ!");
                Txt(revealPlain, "স্টক থেকে " + N(v1, "0.#") + " মি.লি. নিতেই " + N(need, "0.#") + "টি বিন্দু এল। পানি মেশালে বিন্দু বাড়ে না, কমেও না; শুধু জায়গা বাড়ে, তাই ভিড় পাতলা হয়।");
                revealFormula.text = "$S_1V_1=S_2V_2$";
                revealSubstitution.text = "$V_1=\\frac{" + F(o.targetC) + "\\times" + F(o.targetV) + "}{" + F(o.stockC) + "}=" + F(v1) + "$";
                Txt(revealConclusion, "পাতলা করার আগে ও পরে দ্রবের মোল সমান। সূত্রটি এই কথাই লেখে।");
            }
            else
            {
                // Order 1: 0.2 × 250 / 1000 = 0.05 mol, × 40 = 2 g. Order 2: 0.02 mol × 249.5 =
                // 4.99 g.
                double total = o.targetC * o.targetV / 1000.0, grams = total * o.molar;
                Txt(revealTitleText, N(grams, "0.##") + " গ্রাম — দারুণ!");
                Txt(revealPlain, "১ লিটারে " + N(o.targetC / o.dotUnit, "0") + "টি বিন্দু। ফ্লাস্ক " + N(o.targetV / 1000.0, "0.###") + " লিটার, তাই " + N(total / o.dotUnit, "0.#") + "টি বিন্দু (" + N(total, "0.###") + " মোল)। প্রতি বিন্দু " + N(o.DotGrams, "0.###") + " গ্রাম, মোট " + N(grams, "0.##") + " গ্রাম।");
                revealFormula.text = "$W=\\frac{S\\times V\\times M}{1000}$";
                revealSubstitution.text = "$W=\\frac{" + F(o.targetC) + "\\times" + F(o.targetV) + "\\times" + F(o.molar) + "}{1000}=" + F(grams) + "$";
                Txt(revealConclusion, "সূত্রের ১০০০ শুধু মি.লি.-কে লিটারে বদলায়। মূল কথা: ঘনমাত্রা মানে প্রতি লিটারের ভিড়।");
            }
        }

        // ---------- loops ----------
        void Update()
        {
            // Nothing runs until EnsureInit and LoadOrder have set up state.
            if (!ready || cur == null) return;
            // The frame time is capped at 50 ms so a hitch can't pour a large amount in one step.
            // Unscaled time keeps the lab running when timeScale is 0.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            T += dt;

            // Powder pours only when the boat is idle and within 60 units of its home spot.
            // Dilution has no boat, so it always counts as at the flask.
            bool atFlask = cur.dilution || (boat && !boat.Busy && Vector2.Distance(boat.Position, boat.Home) < 60f);
            bool pouring = !sealedFlag && powderHold && powderHold.Held && atFlask;
            bool filling = !sealedFlag && waterHold && waterHold.Held;

            if (pouring)
            {
                // Holding ramps the rate over 1.5 s. Stock goes from 14 to 60 ml/s, powder from
                // 0.6 to 4 dots per second.
                float ramp = Mathf.Clamp01(powderHold.HeldTime / 1.5f);
                if (cur.dilution) AddStock((14f + 46f * ramp) * dt);
                else AddPowder(cur.DotGrams * (0.6 + 3.4 * ramp) * dt);
            }
            if (filling)
            {
                float ramp = Mathf.Clamp01(waterHold.HeldTime / 1.2f);
                // Water ramps over 1.2 s from 10% to 35% of targetV per second (25 to 87.5 ml/s
                // for 250 ml).
                AddWater(cur.targetV * (0.10 + 0.25 * ramp) * dt);
                slosh = Mathf.Min(1, slosh + dt * 1.2f);
            }

            SetLoop(loopPowder, pouring && !cur.dilution, 0.9f + 0.4f * (powderHold ? Mathf.Clamp01(powderHold.HeldTime / 1.5f) : 0));
            // Stock pouring uses the water loop, since it is a liquid.
            SetLoop(loopWater, filling || (pouring && cur.dilution), 1f);
            Streams(pouring, filling);

            slosh = Mathf.MoveTowards(slosh, 0, dt * 0.9f);

            // Runs after the additions so text and visuals show this frame's n and V.
            RefreshLive();
            Visuals(dt);
            UpdateDots(dt);
            UpdateTray(dt);
            UpdateWindows(dt);
            UpdateGauge(dt);
            UpdateBits(dt);

            if (reveal && reveal.activeSelf)
            {
                // The reveal fades in over about 0.29 s. The title shrinks from 2.3× to 1× with
                // overshoot over about 0.45 s.
                revealT = Mathf.Min(1, revealT + dt * 2.2f);
                revealGroup.alpha = Mathf.Clamp01(revealT * 1.6f);
                if (revealTitle) revealTitle.localScale = Vector3.one * Mathf.Lerp(2.3f, 1f, Ease(revealT));
            }
        }

        /// <summary>
        /// Sets the pitch every frame while on, but only starts the source if it is not already
        /// playing, so the loop is not restarted.
        /// </summary>
        void SetLoop(AudioSource a, bool on, float pitch)
        {
            if (!a) return;
            if (on) { a.pitch = pitch; if (!a.isPlaying) a.Play(); }
            else if (a.isPlaying) a.Stop();
        }

        // ---------- streams ----------
        static void PlaceStream(RectTransform s, Vector2 from, Vector2 to, float width)
        {
            s.anchorMin = s.anchorMax = new Vector2(0.5f, 0.5f);
            s.pivot = new Vector2(0.5f, 1f);
            s.anchoredPosition = from;
            Vector2 d = to - from;
            s.sizeDelta = new Vector2(width, d.magnitude);
            s.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(d.x, -d.y) * Mathf.Rad2Deg);
        }

        void Streams(bool pp, bool pw)
        {
            if (powderStream)
            {
                powderStream.gameObject.SetActive(pp);
                if (pp)
                {
                    // In dilution the stream aims just below the flask target, otherwise just
                    // above the boat.
                    Vector2 target = cur.dilution ? boatTarget.anchoredPosition + new Vector2(0, -55) : boat.Position + new Vector2(0, 30);
                    // Perlin noise over time makes the stream's width and alpha waver smoothly.
                    float flicker = Mathf.PerlinNoise(T * 22f, 0.3f);
                    PlaceStream(powderStream, jarSpout.anchoredPosition, target, cur.dilution ? 7f + 3f * flicker : 4f + 3f * flicker);
                    var img = powderStream.GetComponent<Image>();
                    var c = cur.dilution ? cur.liquid : cur.dot;
                    img.color = new Color(c.r, c.g, c.b, 0.55f + 0.4f * flicker);
                }
            }
            if (waterStream)
            {
                waterStream.gameObject.SetActive(pw);
                if (pw)
                {
                    float flicker = Mathf.PerlinNoise(T * 18f, 1.7f);
                    PlaceStream(waterStream, waterSpout.anchoredPosition, boatTarget.anchoredPosition + new Vector2(0, -50), 8f + 4f * flicker);
                    waterStream.GetComponent<Image>().color = new Color(0.55f, 0.85f, 1f, 0.55f + 0.35f * flicker);
                }
            }
        }

        // ---------- liquid ----------
        void Visuals(float dt)
        {
            if (!liquid) return;
            float target = (float)V;
            dispV = Mathf.Lerp(dispV, target, 1f - Mathf.Exp(-10f * Mathf.Max(dt, 0.0001f)));
            float frac = dispV / (float)cur.targetV;
            float top = SurfacePx(frac) * K;

            liquid.anchoredPosition = new Vector2(0f, top);
            liquid.sizeDelta = new Vector2(380f, top + 40f);
            // Slosh tilts the liquid up to 3.5° per unit of slosh. Update decays slosh toward 0.
            liquid.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(T * 7f) * slosh * 3.5f);

            double c = Conc;
            // Opacity goes from 0.22 for pure water to 0.84 at 0.4 mol/L and above, with a 0.7
            // power curve.
            float alpha = 0.22f + 0.62f * Mathf.Pow(Mathf.Clamp01((float)(c / 0.4)), 0.7f);
            var lc = cur.liquid;
            liquidImage.color = new Color(lc.r, lc.g, lc.b, alpha);
            surfaceImage.color = new Color(1, 1, 1, 0.3f);

            double f = V / cur.targetV;
            bool atMark = f >= 0.988 && f <= 1.012;
            // The mark turns green once sealed, pale green while V is inside the ±1.2% band, and
            // cyan otherwise.
            if (markImage) markImage.color = sealedFlag ? Green : (atMark ? new Color(0.7f, 1f, 0.75f) : Cyan);
            if (markLabel) markLabel.color = markImage ? markImage.color : Cyan;
        }

        // ---------- dots ----------
        sealed class FlaskDot { public RectTransform rt; public Image img; public Vector2 p, v, home; public float delay; public bool falling; }

        /// <summary>
        /// Flask shape test. It is a bulb of radius 108 (108² = 11664) centred at (128, 150), plus
        /// a neck 24 wide above y = 150, limited to between y = 42 and 5 px under the surface.
        /// </summary>
        static bool Inside(Vector2 p, float top)
        {
            if (p.y < 42f || p.y > top - 5f) return false;
            float dx = p.x - 128f, dy = p.y - 150f;
            if (dx * dx + dy * dy <= 11664f) return true;
            return Mathf.Abs(dx) <= 12f && p.y >= 150f;
        }

        /// <summary>
        /// Rejection-samples a point inside the liquid, up to 40 tries. If every try misses, it
        /// falls back to the bulb centre or just below a low surface.
        /// </summary>
        static Vector2 SampleHome(float top)
        {
            for (int k = 0; k < 40; k++)
            {
                var c = new Vector2(UnityEngine.Random.Range(26f, 230f), UnityEngine.Random.Range(46f, Mathf.Max(48f, top - 8f)));
                if (Inside(c, top)) return c;
            }
            return new Vector2(128f, Mathf.Min(150f, top - 10f));
        }

        /// <summary>
        /// New dots start hidden at the top of the neck (y = 506), moving down at 120 px/s.
        /// UpdateDots shows them once their delay runs out.
        /// </summary>
        void SpawnDot(float delay)
        {
            var go = new GameObject("Dot", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(dotLayer, false);
            var rt = (RectTransform)go.transform;
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(14f, 14f);

            var img = go.GetComponent<Image>();
            img.sprite = dotSprite;
            img.raycastTarget = false;
            img.color = cur.dot;
            img.enabled = false;

            var d = new FlaskDot { rt = rt, img = img, delay = delay, falling = true };
            d.p = new Vector2(128f + UnityEngine.Random.Range(-5f, 5f), 506f);
            d.v = new Vector2(0f, -120f);
            d.home = d.p;
            dots.Add(d);
        }

        /// <summary>
        /// Surface height at which homes were last resampled. LoadOrder resets it to -1.
        /// </summary>
        float lastHomeTop = -1f;

        /// <summary>
        /// Keeps one flask dot per whole dot of moles and animates them. Dots fall down the neck,
        /// land, then wander around a home point inside the liquid.
        /// </summary>
        void UpdateDots(float dt)
        {
            if (!dotLayer) return;
            float K2 = K;
            // Uses the smoothed volume so dots follow the drawn surface. The floor of 64 keeps a
            // small area even in a nearly empty flask.
            float liquidTop = Mathf.Max(64f, SurfacePx(dispV / (float)cur.targetV));

            // A partial dot above a quarter adds one: 10.2 dots gives ceil(9.95) = 10, and 10.3
            // gives 11. The count is capped at MaxDots.
            int want = n <= 1e-9 ? 0 : Mathf.Min(MaxDots, Mathf.CeilToInt((float)(n / cur.dotUnit) - 0.25f));
            float stagger = 0f;
            // New dots enter 0.12 s apart so a tipped boat rains them in one by one.
            while (dots.Count < want) { SpawnDot(stagger); stagger += 0.12f; }
            // Surplus dots are removed from the end of the list.
            while (dots.Count > want)
            {
                var last = dots[dots.Count - 1];
                if (last.rt) Destroy(last.rt.gameObject);
                dots.RemoveAt(dots.Count - 1);
            }

            // Homes are resampled only when the surface moves more than 4 px, so small smoothing
            // steps don't make every dot jump.
            bool topMoved = Mathf.Abs(liquidTop - lastHomeTop) > 4f;
            if (topMoved) lastHomeTop = liquidTop;

            for (int i = 0; i < dots.Count; i++)
            {
                var d = dots[i];
                if (d.delay > 0) { d.delay -= dt; d.img.enabled = false; continue; }
                d.img.enabled = true;

                if (d.falling)
                {
                    d.v.y -= 700f * dt;
                    d.p += d.v * dt;
                    // Above y = 268 (the neck) a falling dot is held within 10 px of the centre
                    // line.
                    if (d.p.y > 268f) d.p.x = Mathf.Clamp(d.p.x, 118f, 138f);
                    // Landing happens 8 px under the surface. It gives the dot a small random
                    // drift, a home, a puff and a throttled plop, and adds a little slosh.
                    if (d.p.y <= liquidTop - 8f)
                    {
                        d.falling = false;
                        d.v = new Vector2(UnityEngine.Random.Range(-30f, 30f), -20f);
                        d.home = SampleHome(liquidTop);
                        Puff(d.p);
                        if (Time.unscaledTime - lastPlop > 0.07f)
                        {
                            lastPlop = Time.unscaledTime;
                            Play(MolaritySfx.Plop(), 0.5f, UnityEngine.Random.Range(0.85f, 1.25f));
                        }
                        slosh = Mathf.Min(1.2f, slosh + 0.08f);
                    }
                }
                else
                {
                    if (topMoved) d.home = SampleHome(liquidTop);
                    // A spring toward home plus strong random jitter, then damping and an 85 px/s
                    // speed cap, makes a jittery crowd.
                    var steer = (d.home - d.p) * 3f + new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * 420f;
                    d.v += steer * dt;
                    d.v *= Mathf.Exp(-2.2f * dt);
                    d.v = Vector2.ClampMagnitude(d.v, 85f);
                    Vector2 np = d.p + d.v * dt;
                    if (Inside(np, liquidTop)) d.p = np;
                    else
                    {
                        // A step that would leave the liquid is rejected and the dot bounces back.
                        // A dot already outside, for example after the surface fell, is pulled
                        // toward the bulb centre.
                        d.v = -d.v * 0.6f;
                        if (!Inside(d.p, liquidTop)) d.p = Vector2.MoveTowards(d.p, new Vector2(128f, Mathf.Min(150f, liquidTop - 12f)), 90f * dt);
                    }
                }

                // Converts source space (centre at 128, 256) to dotLayer space scaled by K.
                d.rt.anchoredPosition = new Vector2((d.p.x - 128f) * K2, (d.p.y - 256f) * K2);
            }
        }

        // ---------- tray + bowl ----------
        void UpdateTray(float dt)
        {
            if (traySlots == null) return;
            double fullBoat = cur.dilution ? Math.Max(0, cur.stockV - poured) / 1000.0 * cur.stockC / cur.dotUnit
                                           : boatG / cur.DotGrams;
            for (int i = 0; i < traySlots.Length; i++)
            {
                if (!traySlots[i]) continue;
                double partial = fullBoat - i;
                // With 2.5 dots available, slots 0 and 1 are full and slot 2 shows 0.5. Slot 3 and
                // later are hidden. A visible partial is never below 0.35, and anything under 0.03
                // is hidden.
                float target = partial >= 1 ? 1f : (partial > 0.03 ? Mathf.Max(0.35f, (float)partial) : 0f);
                var t = traySlots[i].rectTransform;
                float cur2 = Mathf.MoveTowards(t.localScale.x, target, dt * 7f);
                t.localScale = Vector3.one * cur2;
            }

            if (jarFill && cur.dilution)
                jarFill.localScale = new Vector3(1f, Mathf.Clamp01((float)((cur.stockV - poured) / cur.stockV)), 1f);

            if (boatPile)
            {
                // The pile reaches full size at 12 dots. Width grows with the square root and
                // height linearly, so small piles read as wide and flat.
                float portion = cur.dilution ? 0 : Mathf.Clamp01((float)(boatG / (cur.DotGrams * 12)));
                boatPile.sizeDelta = new Vector2(Mathf.Lerp(0f, 104f, Mathf.Sqrt(portion)), Mathf.Lerp(0f, 30f, portion));
            }
        }

        // ---------- windows + gauge ----------
        void UpdateWindows(float dt)
        {
            int fill = Mathf.Clamp(Mathf.RoundToInt((float)(Conc / cur.dotUnit)), 0, 99);
            int goal = Mathf.Clamp(Mathf.RoundToInt((float)(cur.targetC / cur.dotUnit)), 0, 99);
            UpdateWindow(nowDots, nowScale, fill, dt);
            UpdateWindow(tgtDots, tgtScale, goal, dt);
        }

        /// <summary>
        /// Each dot eases toward shown or hidden at 5 per second. Dots that are fully hidden and
        /// meant to stay hidden are skipped. Visible ones drift slightly around their slot.
        /// </summary>
        void UpdateWindow(Image[] arr, float[] sc, int count, float dt)
        {
            for (int i = 0; i < 99; i++)
            {
                if (!arr[i]) continue;
                float goal = i < count ? 1f : 0f;
                if (sc[i] == 0 && goal == 0) continue;
                sc[i] = Mathf.MoveTowards(sc[i], goal, dt * 5f);
                var rt = arr[i].rectTransform;
                rt.localScale = Vector3.one * Ease(sc[i]);
                rt.anchoredPosition = winPos[i] + new Vector2(Mathf.Sin(T * 1.7f + i) * 1.6f, Mathf.Cos(T * 1.3f + i * 1.7f) * 1.6f);
            }
        }

        void UpdateGauge(float dt)
        {
            if (!gaugeBar || !gaugeNeedle) return;
            double ratio = cur.targetC > 0 ? Conc / cur.targetC : 0;
            float w = gaugeBar.rect.width;
            // Ratio 0 to 2 maps across the bar, with ratio 1 at the centre. Values above 2 pin the
            // needle to the right end.
            float x = (Mathf.Clamp((float)ratio, 0f, 2f) / 2f - 0.5f) * w;
            Vector2 p = gaugeNeedle.anchoredPosition;
            p.x = Mathf.Lerp(p.x, x, 1f - Mathf.Exp(-9f * dt));
            gaugeNeedle.anchoredPosition = p;

            double err = Math.Abs(ratio - 1.0);
            // Green within 3% of the target (the seal tolerance), amber within 15%, red beyond.
            gaugeNeedleImage.color = err <= 0.03 ? Green : (err <= 0.15 ? Amber : new Color(1f, 0.45f, 0.35f));

            if (windowNow)
            {
                var img = windowNow.GetComponent<Image>();
                if (img) // correctness flash in the window itself
                {
                    // Requires n > 0, so the window doesn't turn green while the flask is empty.
                    var a = err <= 0.03 && n > 0 ? new Color(0.06f, 0.32f, 0.16f, 1f) : new Color(0.03f, 0.11f, 0.15f, 1f);
                    img.color = Color.Lerp(img.color, a, 1f - Mathf.Exp(-8f * dt));
                }
            }
        }

        // ---------- little particle FX ----------
        sealed class Bit
        {
            public RectTransform rt; public Image img; public Vector2 v; public float life, max, grow; public bool gravity;
        }

        /// <summary>
        /// Every particle goes into bits, so UpdateBits ages it and LoadOrder can clear it.
        /// </summary>
        Bit NewBit(RectTransform parent, Sprite s, float size)
        {
            var go = new GameObject("Bit", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);
            var img = go.GetComponent<Image>();
            img.sprite = s;
            img.raycastTarget = false;
            var bit = new Bit { rt = rt, img = img };
            bits.Add(bit);
            return bit;
        }

        void Burst(Vector2 local, int count)
        {
            if (!fxLayer) return;
            for (int i = 0; i < count; i++)
            {
                var bit = NewBit(fxLayer, dotSprite, UnityEngine.Random.Range(12f, 22f));
                bit.rt.anchoredPosition = local;
                // Launch angles of 25° to 155° give an upward fan of confetti at 260 to 700 px/s.
                float ang = UnityEngine.Random.Range(25f, 155f) * Mathf.Deg2Rad;
                float sp = UnityEngine.Random.Range(260f, 700f);
                bit.v = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * sp;
                bit.max = UnityEngine.Random.Range(1.1f, 1.9f);
                bit.gravity = true;
                bit.img.color = Confetti[i % Confetti.Length];
            }
        }

        static readonly Color[] Confetti = { new Color(1f, 0.62f, 0.18f), new Color(0.3f, 0.9f, 1f), new Color(0.6f, 1f, 0.5f), new Color(1f, 0.45f, 0.6f), new Color(1f, 0.9f, 0.35f) };

        /// <summary>
        /// Converts the source-space landing point the same way UpdateDots places dots, so the puff
        /// sits where the dot landed.
        /// </summary>
        void Puff(Vector2 px)
        {
            if (!dotLayer || !glowSprite) return;
            var bit = NewBit(dotLayer, glowSprite, 34f);
            bit.rt.anchoredPosition = new Vector2((px.x - 128f) * K, (px.y - 256f) * K);
            bit.max = 0.35f; bit.grow = 1.6f;
            bit.img.color = new Color(cur.dot.r, cur.dot.g, cur.dot.b, 0.8f);
        }

        /// <summary>
        /// Iterates backwards so removing finished or externally destroyed particles doesn't skip
        /// entries.
        /// </summary>
        void UpdateBits(float dt)
        {
            for (int i = bits.Count - 1; i >= 0; i--)
            {
                var bit = bits[i];
                if (!bit.rt) { bits.RemoveAt(i); continue; }
                bit.life += dt;
                if (bit.life >= bit.max) { Destroy(bit.rt.gameObject); bits.RemoveAt(i); continue; }
                float t = bit.life / bit.max;
                if (bit.gravity)
                {
                    bit.v.y -= 900f * dt;
                    bit.rt.anchoredPosition += bit.v * dt;
                    bit.rt.localRotation = Quaternion.Euler(0, 0, bit.life * 360f);
                }
                if (bit.grow > 0) bit.rt.localScale = Vector3.one * Mathf.Lerp(0.3f, bit.grow, t);
                var c = bit.img.color;
                // Alpha fades as 1 − t², slow at first and faster near the end. Puffs are capped
                // at 0.8.
                c.a = (1f - t * t) * (bit.gravity ? 1f : 0.8f);
                bit.img.color = c;
            }
        }
    }
}
