/*
 * Runs the titration stage of the acid lab: it builds a bench scene with a burette, conical flask
 * and a data logger graph, then simulates NaOH being added drop by drop to HCl or H₂SO₄. UpdateNt
 * is driven every frame: it releases drops from the stopcock or a queued amount, and each drop
 * that lands calls NtLand, which adds volume and runs NtCheck. NtPh computes the pH from the added
 * volume and is shared by painting, plotting, row logging and endpoint detection. NtRestart and
 * ResetNt clear the shared _nt state, and NtUI refreshes the buttons and guide after every change.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        #region Titration

        /// <summary>
        /// Builds the whole titration scene under _ntRoot and stores the parts that later code
        /// moves or recolours: the key, the burette liquid, the flask, the drops, the labels and
        /// the curve.
        /// </summary>
        void BuildNtStage()
        {
            _ntRoot = Node("Titration Model", _view).transform;
            _ntRoot.localPosition = NtOff;
            Transform r = _ntRoot;
            LabBench(r, 10f, 4.4f, Vector3.zero);
            Transform st = RetortStand(r, new Vector3(-0.4f, 0f, 0.30f), 6.1f);
            Clamp(st, 4.7f, 1.0f);
            Clamp(st, 3f, 1.0f);
            Transform burette = Node("Burette", r).transform;
            burette.localPosition = new Vector3(NtBx, 0f, NtBz);
            // Lathe profile as (radius, height) pairs, running from the narrow tip up the outer
            // wall to the lip, then down the inner wall to 2.52 and in to the axis, so the glass
            // has thickness and a closed bottom inside.
            List<Vector2> prof = new List<Vector2>
            {
                new Vector2(0.012f, NtTip),
                new Vector2(0.03f, NtTip),
                new Vector2(0.05f, 2.15f), new Vector2(0.05f, 2.35f),
                new Vector2(0.12f, 2.5f), new Vector2(0.12f, NtTopY),
                new Vector2(0.15f, 6.0f), new Vector2(0.14f, 6.03f),
                new Vector2(0.10f, 6.0f),
                new Vector2(0.10f, 2.52f),
                new Vector2(0f, 2.52f)
            };
            // Persist caches the lathed mesh under its key, so the lathe only runs when that key
            // has no cached mesh.
            Solid(burette, "Glass", Persist("mesh_burette", () => Lathe("Burette", prof.ToArray(), 40)),
                RealGlass, Vector3.zero);
            Cyl(burette, "Stopcock Barrel",
                Glass("stopcock_glass", Hex("f1f3f5", 0.5f), 0.8f, Color.black),
                new Vector3(0f, NtCock, 0f), new Vector3(0.16f, 0.36f, 0.16f),
                Quaternion.Euler(0f, 0f, 90f));
            _ntKey = Node("Stopcock Key", burette).transform;
            _ntKey.localPosition = new Vector3(0.22f, NtCock, 0f);
            Box(_ntKey, "Key",
                Lit("ptfe_blue", Hex("1c7ed6", 1f), 0.35f, 0f, Color.black),
                Vector3.zero, new Vector3(0.06f, 0.36f, 0.10f));
            // Uses a unit cylinder whose position and scale NtPaint rewrites each sample to show
            // the remaining liquid.
            _ntBurLiq = Solid(burette, "Burette Liquid", CylMesh, RealWater,
                Vector3.zero).transform;
            TintColor(_ntBurLiq.GetComponent<MeshRenderer>(), Hex("eef6ff", 0.32f));
            Solid(burette, "Burette Tip Liquid", CylMesh, RealWater,
                new Vector3(0f, 2.075f, 0f),
                new Vector3(0.04f, 0.33f, 0.04f));
            // graduation 0 ml at the top: reading n is (50 - n) down
            Material grad = Unlit("grad_mark_dark", Hex("1b1e23", .9f), false, null, true);
            // Only even readings and multiples of 5 get a mark. Multiples of 5 get the long mark
            // and multiples of 10 also get a number, so 50 mL spans 3 units below NtZero; reading
            // 25 sits at NtZero - 1.5.
            for (int v = 0; v <= 50; v++)
            {
                if (v % 1 != 0) continue;
                float f = NtZero - 3f * v / 50f;
                bool big = v % 5 == 0;
                if (!big && v % 1 == 0 && v % 2 == 1) continue;
                Solid(burette, "Graduation", BoxMesh, grad,
                    new Vector3(0f, f, -0.122f),
                    new Vector3(big ? 0.14f : 0.07f, 0.008f, 0.004f));
                if (v % 10 == 0) NoOutline(Flat(Tag3D(burette, AcidContent.Bn(v),
                    Hex("212529", 1f), 1.7f, new Vector3(-0.2f, f, -0.13f))));
            }
            Solid(burette, "Funnel",
                Persist("mesh_small_funnel", () => Lathe("Funnel",
                    new Vector2[]
                    {
                        new Vector2(0.06f, 0f), new Vector2(0.08f, 0f),
                        new Vector2(0.08f, 0.2f),
                        new Vector2(0.32f, 0.5f), new Vector2(0.3f, 0.5f),
                        new Vector2(0.06f, 0.21f)
                    }, 32)),
                Glass("funnel_glass", Hex("ffffff", 0.3f), 0.85f, Color.black),
                new Vector3(0f, 5.85f, 0f));
            _ntRead3D = Tag3D(r, "", Hex("ffe066", 1f), 3.2f, new Vector3(-1.05f, 5.5f, NtBz));
            _ntRead3D.fontStyle = TMPro.FontStyles.Bold;
            Box(r, "White Tile", PlasticWhite,
                new Vector3(NtBx, 0.02f, NtBz), new Vector3(1.8f, 0.04f, 1.8f));
            _ntFlask = MakeFlask(r, "Conical Flask", new Vector3(NtBx, 0.04f, NtBz),
                NtFlaskScale, Hex("eef6ff", .25f));
            ShadowBlob(r, new Vector3(NtBx, 0.045f, NtBz), 1.6f, 1.6f);
            // Drops start just below the tip and call NtLand when they land, so volume is counted
            // when a drop reaches the flask, not when it leaves the burette.
            _ntDrops = MakeDrops(r, 14, 0.04f);
            _ntDrops.from = new Vector3(NtBx, 1.86f, NtBz);
            _ntDrops.land = NtLand;
            ReagentBottle(r, "HCl Bottle", "HCl", Hex("eef6ff", 0.25f), new Vector3(-4.1f, 0f, 1.3f), 0.85f);
            ReagentBottle(r, "H2SO4 Bottle", "H₂SO₄", Hex("eef6ff", 0.25f), new Vector3(-3.2f, 0f, 1.3f), 0.85f);
            ReagentBottle(r, "NaOH Bottle", "NaOH", Hex("eef6ff", 0.25f), new Vector3(-2.3f, 0f, 1.3f), 0.85f);
            DropperBottle(r, "Phenolphthalein", "ফেনলফথালিন", Hex("f8f9fa", 0.3f), new Vector3(-1.5f, 0f, 1.4f));
            // data logger with a live pH curve
            Transform logger = Node("Data Logger", r).transform;
            logger.localPosition = new Vector3(3.35f, 0f, 0.4f);
            Box(logger, "Stand", PlasticDark, new Vector3(0f, 0.6f, 0.25f), new Vector3(0.25f, 1.2f, 0.25f));
            Box(logger, "Foot", PlasticDark, new Vector3(0f, 0.04f, 0.2f), new Vector3(1.2f, 0.08f, 0.8f));
            Box(logger, "Bezel", Lit("logger_bezel", Hex("212529", 1f), 0.4f, 0f, Color.black),
                new Vector3(0f, 2.15f, 0.1f), new Vector3(3f, 2.2f, 0.16f));
            Box(logger, "Screen", Lit("logger_screen", Hex("0c1a24", 1f), 0.3f, 0f, Hex("0c1a24", 1f) * 0.4f),
                new Vector3(0f, 2.15f, 0f), new Vector3(2.8f, 2f, 0.02f));
            _ntGraphRoot = Node("Graph", logger).transform;
            _ntGraphRoot.localPosition = new Vector3(-1.2f, 1.35f, -0.03f);
            // The axes polyline runs from the top of the y axis (1.6) down to the origin and out
            // to x = 2.4; NtPlot scales points into this same 2.4 by 1.6 box.
            LineRenderer axes = Line(_ntGraphRoot, "Axes", Hex("adb5bd", 0.9f), 0.014f, false);
            axes.useWorldSpace = false;
            axes.positionCount = 3;
            axes.SetPosition(0, new Vector3(0f, 1.6f, 0f));
            axes.SetPosition(1, Vector3.zero);
            axes.SetPosition(2, new Vector3(2.4f, 0f, 0f));
            LineRenderer neutral = Line(_ntGraphRoot, "pH 7", Hex("8ce99a", 0.5f), 0.008f, false);
            neutral.useWorldSpace = false;
            neutral.positionCount = 2;
            // The pH 7 line sits at 0.8, which is 7/14 of the 1.6 height, matching NtPlot's y
            // scaling.
            neutral.SetPosition(0, new Vector3(0f, 0.8f, 0f));
            neutral.SetPosition(1, new Vector3(2.4f, 0.8f, 0f));
            _ntCurve = Line(_ntGraphRoot, "Curve", Hex("ffd43b", 1f), 0.022f, false);
            _ntCurve.useWorldSpace = false;
            // The curve starts empty and NtPlot appends points to it; NtRestart empties it again.
            _ntCurve.positionCount = 0;
            NoOutline(Flat(Tag3D(_ntGraphRoot, "pH", Hex("ced4da", 1f), 2f, new Vector3(-0.18f, 1.55f, 0f))));
            NoOutline(Flat(Tag3D(_ntGraphRoot, "NaOH (mL)", Hex("ced4da", 1f), 1.8f, new Vector3(2f, -0.16f, 0f))));
            NoOutline(Flat(Tag3D(_ntGraphRoot, "৭", Hex("8ce99a", 1f), 1.8f, new Vector3(-0.12f, 0.8f, 0f))));
            _ntPh3D = Flat(Tag3D(logger, "", Hex("ffe066", 1f), 2.60f, new Vector3(0.8f, 2.95f, -0.04f)));
            NoOutline(_ntPh3D);
            NoOutline(Flat(Tag3D(logger, "ডেটা লগার", Hex("ced4da", 1f), 2.2f, new Vector3(-0.8f, 2.95f, -0.04f))));
            Vector3 probeTop = new Vector3(0.28f, 2.4f, 0.5f);
            Cyl(r, "Flask Probe", Lit("probe_body", Hex("212529", 1f), 0.4f, 0f, Color.black),
                new Vector3(0.22f, 1.25f, 0.5f), new Vector3(0.06f, 1.90f, 0.06f),
                Quaternion.Euler(0f, 0f, -4f));
            Cable(r, Lit("probe_cable", Hex("212529", 1f), 0.4f, 0f, Color.black), 0.025f,
                new Vector3[]
                {
                    probeTop, new Vector3(1.4f, 2.9f, 0.1f),
                    new Vector3(2.60f, 1.6f, 0.5f), new Vector3(3.35f, 1f, 0.6f)
                });
            Realize(r);
        }

        /// <summary>
        /// Returns the pH after vb mL of base. Acid H⁺ is 2 for HCl and 4 for H₂SO₄ (the same units
        /// as vb × NtConc), and the net excess is divided by the total volume. The H⁺ case solves
        /// h² − excess·h − Kw = 0 for its positive root. For example, an excess of 0.01 gives h ≈
        /// 0.01 and pH ≈ 2. At zero excess h is √Kw. Past equivalence, the same root is taken for
        /// OH⁻ and h is then Kw / oh.
        /// </summary>
        float NtPh(float vb)
        {
            float acid = 2f * (_ntAcid == 0 ? 1f : 2f);
            float added = vb * NtConc;
            float volume = NtAcidMl + vb;
            double excess = (double)(acid - added) / volume;
            double h;
            if (excess >= 0d)
            {
                h = excess / 2d + System.Math.Sqrt(excess * excess / 4d + Kw);
            }
            else
            {
                double extra = -excess;
                double oh = extra / 2d + System.Math.Sqrt(extra * extra / 4d + Kw);
                h = Kw / oh;
            }
            return (float)(-System.Math.Log10(h));
        }

        /// <summary>
        /// Pink strength rises linearly from pH 8.2 to 11, so pH 9.6 gives 0.5. A flash gives at
        /// most 0.55 even while the pH is still below 8.2. Near zero it keeps the pale unmixed
        /// colour rather than lerping.
        /// </summary>
        Color NtLiquid()
        {
            float ph = NtPh(_ntVb);
            float pink = Mathf.Max(ph < 8.2f ? 0f : Mathf.Clamp01((ph - 8.2f) / 2.8f), _ntFlash * 0.55f);
            if (pink <= 0.001f) return Hex("eef6ff", 0.25f);
            return Color.Lerp(Hex("fbe4ee", 0.45f), Hex("d6336c", 0.85f), pink);
        }

        /// <summary>
        /// Each landed drop adds 0.05 mL, so 20 drops make 1 mL. Past 80% of NtVeq, a drop that
        /// leaves the pH under 8.2 sets a full flash, which UpdateNt fades, so the brief local pink
        /// seen before the endpoint is shown.
        /// </summary>
        void NtLand()
        {
            _ntVb += 0.05f;
            _ntSwirl = 1f;
            if (_ntVb > NtVeq * 0.8f && NtPh(_ntVb) < 8.2f) _ntFlash = 1f;
            NtCheck();
        }

        /// <summary>
        /// Applies the effects of the new volume. The endpoint block runs once, at the first pH of
        /// 8.2 or above: it records the volume, shuts the stopcock, drops any queued drops, marks
        /// this acid as done and logs row 3. The overshoot block needs the endpoint first and then
        /// 1.5 mL past NtVeq. Rows 1 and 2 log the first volume that reaches half of NtVeq and 1 mL
        /// before NtVeq.
        /// </summary>
        void NtCheck()
        {
            float ph = NtPh(_ntVb);
            if (!_ntEndShown && ph >= 8.2f)
            {
                _ntEndShown = true;
                _ntEndV = _ntVb;
                _ntOpen = false;
                _ntQueue = 0;
                _ntDoneAcid[_ntAcid] = true;
                ShowResult("<b>প্রশমন বিন্দু!</b> " + AcidContent.B1(_ntVb)
                    + " mL NaOH-এ দ্রবণ হালকা গোলাপি হলো, ঝাঁকালেও থাকছে। "
                    + (_ntAcid == 0
                        ? "HCl + NaOH → NaCl + H<sub>2</sub>O"
                        : "H<sub>2</sub>SO<sub>4</sub> + 2NaOH → Na<sub>2</sub>SO<sub>4</sub> + 2H<sub>2</sub>O"), 1);
                Celebrate(new Vector3(0f, 1.5f, 0f));
                NtRow(3, _ntVb);
                NtUI();
            }
            if (!_ntOver && _ntEndShown && _ntVb > NtVeq + 1.5f)
            {
                _ntOver = true;
                NtRow(4, _ntVb);
                ShowResult("প্রশমন বিন্দু পেরিয়ে গেছে: এখন NaOH বেশি, দ্রবণ <b>ক্ষারীয়</b>, তাই গোলাপি গাঢ় হচ্ছে। টাইট্রেশনে এক ফোঁটা বেশিও ভুল ফল দেয়।", 2);
                NtUI();
            }
            if (_ntVb >= NtVeq * 0.5f && !NtRowSet(1)) NtRow(1, _ntVb);
            if (_ntVb >= NtVeq - 1f && !NtRowSet(2)) NtRow(2, _ntVb);
        }

        /// <summary>
        /// Reports whether table row i has already been filled since the last restart.
        /// </summary>
        bool NtRowSet(int i)
        {
            return _ntRowSet[i];
        }

        /// <summary>
        /// Fills columns 1 to 3 of table row i once; column 0 holds the step name from BuildNtInfo.
        /// Indexes past the built rows, or rows already set, are ignored, so repeated calls from
        /// NtCheck keep the first reading. The colour word changes at pH 8.2 and 10.
        /// </summary>
        void NtRow(int i, float vb)
        {
            if (i >= _ntRows.Count || _ntRowSet[i]) return;
            _ntRowSet[i] = true;
            float ph = NtPh(vb);
            SetText(_ntRows[i][1], AcidContent.B1(vb) + " mL");
            SetText(_ntRows[i][2], AcidContent.B2(ph));
            SetText(_ntRows[i][3], ph < 8.2f ? "বর্ণহীন"
                : ph < 10f ? "<color=#F783AC>হালকা গোলাপি</color>"
                : "<color=#E64980>গাঢ় গোলাপি</color>");
        }

        /// <summary>
        /// Switching acid always restarts the run, because NtPh's acid amount depends on _ntAcid
        /// and a partial run would otherwise mix both acids.
        /// </summary>
        void NtPick(int k)
        {
            _ntAcid = k;
            MarkChoice(_ntPills, k);
            NtRestart();
            NtUI();
        }

        /// <summary>
        /// Puts the run back to 0 mL for the current acid. Row flags must be cleared before the
        /// texts are blanked and before NtRow(0, 0f) logs the starting row; otherwise NtRow would
        /// skip it. The done flags and the quiz are kept.
        /// </summary>
        void NtRestart()
        {
            _ntVb = 0f;
            _ntFlash = 0f;
            _ntEndV = -1f;
            _ntOpen = false;
            _ntOver = false;
            _ntEndShown = false;
            _ntQueue = 0;
            _ntPts.Clear();
            if (_ntCurve) _ntCurve.positionCount = 0;
            for (int i = 0; i < _ntRowSet.Length; i++) _ntRowSet[i] = false;
            for (int i = 0; i < _ntRows.Count; i++)
            {
                SetText(_ntRows[i][1], "–");
                SetText(_ntRows[i][2], "–");
                SetText(_ntRows[i][3], "–");
            }
            NtRow(0, 0f);
            ClearDrops(_ntDrops);
            HideResult();
            NtPaint();
            Note(_ntMsg, "ফ্লাস্কে " + NtAcids[_ntAcid]
                + " আর দুই ফোঁটা ফেনলফথালিন আছে। ব্যুরেটে ০.১ M NaOH, পাঠ ০.০ mL।", 0);
        }

        /// <summary>
        /// Full reset used when the stage is entered or reset: unlike NtRestart it also goes back
        /// to HCl, clears both done flags and restarts the question flow.
        /// </summary>
        void ResetNt()
        {
            _ntAcid = 0;
            _ntDoneAcid[0] = _ntDoneAcid[1] = false;
            MarkChoice(_ntPills, 0);
            NtRestart();
            SetExtents(5.2f, 3.5f);
            SetTitle("কখন প্রশমন সম্পূর্ণ?", Color.white);
            QRestart(_ntQ);
            NtUI();
        }

        /// <summary>
        /// Pushes the current volume into every visual. The burette level uses the same 3 units per
        /// 50 mL scale as the marks, clamped to 0 to 50. The liquid column spans from the fixed
        /// bottom at 2.37 up to that level, with a height of at least 0.01 so it never reaches zero
        /// scale.
        /// </summary>
        void NtPaint()
        {
            float level = NtZero - 3f * Mathf.Clamp(_ntVb, 0f, 50f) / 50f;
            if (_ntBurLiq)
            {
                float bottom = 2.37f;
                float height = Mathf.Max(0.01f, level - bottom);
                _ntBurLiq.localPosition = new Vector3(0f, bottom + height * 0.5f, 0f);
                _ntBurLiq.localScale = new Vector3(0.2f, height, 0.2f);
            }
            if (_ntFlask != null)
                SetFlask(_ntFlask, 0.32f + (NtAcidMl + _ntVb) / 80f * 0.75f, NtLiquid());
            if (_ntKey)
                _ntKey.localRotation = Quaternion.Euler(_ntOpen || _ntQueue > 0 ? 90f : 0f, 0f, 0f);
            float ph = NtPh(_ntVb);
            SetLabel(_ntRead3D, AcidContent.B2(_ntVb) + " mL", Hex("ffe066", 1f));
            SetLabel(_ntPh3D, "pH " + AcidContent.B2(ph),
                ph < 6.5f ? Hex("ff8787", 1f) : ph > 7.5f ? Hex("f783ac", 1f) : Hex("8ce99a", 1f));
            float acid = 2f * (_ntAcid == 0 ? 1f : 2f);
            // Remaining H⁺ is clamped at zero, so past equivalence the meter reads empty instead
            // of negative. Acid is 2 or 4, so the ratio never divides by zero.
            float left = Mathf.Max(0f, acid - _ntVb * NtConc);
            SetMeter(_ntMH, left / acid, AcidContent.B2(left) + " mmol");
            SetMeter(_ntMPh, ph / 14f, AcidContent.B2(ph));
            SetText(_ntCalc, "এসিড থেকে H<sup>+</sup> = " + AcidContent.B1(acid)
                + " mmol\nযোগ হওয়া OH<sup>−</sup> = " + AcidContent.B2(_ntVb * NtConc)
                + " mmol\nবাকি H<sup>+</sup> = " + AcidContent.B2(left) + " mmol");
        }

        /// <summary>
        /// Adds the current (volume, pH) point to the logger curve in the graph's 2.4 by 1.6 box. A
        /// point within about 0.003 units of the last one is dropped, so idle frames do not pile up
        /// duplicates.
        /// </summary>
        void NtPlot()
        {
            if (!_ntCurve) return;
            Vector3 p = new Vector3(Mathf.Clamp(_ntVb, 0f, 50f) / 50f * 2.4f, NtPh(_ntVb) / 14f * 1.6f, -0.01f);
            if (_ntPts.Count > 0 && (_ntPts[_ntPts.Count - 1] - p).sqrMagnitude < 1e-05f) return;
            _ntPts.Add(p);
            _ntCurve.positionCount = _ntPts.Count;
            _ntCurve.SetPositions(_ntPts.ToArray());
        }

        /// <summary>
        /// Per-frame step. It advances the quiz and the drops, then keeps the drop landing height
        /// on the flask liquid surface: the surface point is converted from flask space into root
        /// space, so drops land at the liquid as it rises.
        /// </summary>
        void UpdateNt(float dt)
        {
            if (!_ntRoot) return;
            QTick(_ntQ, dt);
            StepDrops(_ntDrops, dt);
            if (_ntDrops != null && _ntFlask != null)
                _ntDrops.floor = _ntRoot.InverseTransformPoint(
                    _ntFlask.g.TransformPoint(new Vector3(0f, _ntFlask.h, 0f))).y;
            // Queued drops release at 18 per second, and an open stopcock at 12 per second while
            // under 50 mL. With neither, the rate is 0 and nothing is released.
            float msRate = 0f;
            if (_ntQueue > 0) msRate = 18f;
            else if (_ntOpen && _ntVb < 50f) msRate = 12f;
            // The accumulator turns fractional time into whole drops: at 12 per second and dt 0.1
            // it gains 1.2, releases one drop and carries 0.2 over.
            _ntAcc += dt * msRate;
            while (_ntAcc >= 1f)
            {
                _ntAcc--;
                if (_ntQueue <= 0 && !_ntOpen) break;
                // At 49.95 mL the burette counts as empty, so all flow stops and the user is told
                // to restart.
                if (_ntVb >= 49.95f)
                {
                    _ntOpen = false;
                    _ntQueue = 0;
                    Note(_ntMsg, "ব্যুরেট খালি হয়ে গেছে। \"আবার শুরু\" চাপুন।", 2);
                    NtUI();
                    break;
                }
                // The queue only counts down when DropOne reports that it released a drop.
                if (DropOne(_ntDrops, Hex("eef6ff", 0.5f)) && _ntQueue > 0) _ntQueue--;
            }
            // Clearing the leftover while idle stops a partial count from releasing an early drop
            // when flow starts again.
            if (msRate <= 0f) _ntAcc = 0f;
            _ntFlash = Mathf.MoveTowards(_ntFlash, 0f, dt * 1.4f);
            _ntSwirl = Mathf.MoveTowards(_ntSwirl, 0f, dt * 1.5f);
            // The swirl wobble is scaled by _ntSwirl, which each landing sets to 1 and which then
            // fades over about two thirds of a second.
            if (_ntFlask != null && _ntFlask.g)
                _ntFlask.g.localRotation = Quaternion.Euler(Mathf.Sin(_clock * 9f) * 2.2f * _ntSwirl,
                    0f, Mathf.Cos(_clock * 9f) * 2.2f * _ntSwirl);
            // Painting and plotting run at most about every 0.06 seconds, not every frame.
            _ntSampleT += dt;
            if (_ntSampleT < 0.06f) return;
            _ntSampleT = 0f;
            NtPaint();
            NtPlot();
        }

        /// <summary>
        /// Refreshes the button states, the stopcock label and the guidance. At 49.95 mL all three
        /// dispense buttons take the over state. While the question flow is running it drives the
        /// guide; otherwise the step is 3 after the endpoint, 1 past 85% of NtVeq, and 0 before
        /// that. The pointer moves from the stopcock button to the single-drop button at that same
        /// 85% mark.
        /// </summary>
        void NtUI()
        {
            bool over = _ntVb >= 49.95f;
            SetPillText(_ntCockBtn, _ntOpen ? "স্টপকক বন্ধ করুন" : "স্টপকক খুলুন");
            SetPillOn(_ntCockBtn, _ntOpen);
            ButtonState(_ntDropBtn, false, over);
            ButtonState(_ntMlBtn, false, over);
            ButtonState(_ntCockBtn, _ntOpen, over);
            ShowActions(new Pill[] { _ntDropBtn, _ntMlBtn, _ntCockBtn, _ntAgain });
            if (_ntQ != null && !_ntQ.Over)
                QGuide(_ntQ);
            else
            {
                Guide(new string[]
                    {
                        "স্টপকক খুলে NaOH ঢালুন",
                        "প্রশমন বিন্দুর কাছে এক ফোঁটা করে দিন",
                        "হালকা গোলাপি হলে থামুন"
                    },
                    _ntEndShown ? 3 : _ntVb > NtVeq * 0.85f ? 1 : 0);
                PointAll(new Pill[] { _ntVb > NtVeq * 0.85f ? _ntDropBtn : _ntCockBtn }, null);
            }
            UpdateBadge();
        }

        /// <summary>
        /// Status text naming the acid and the burette reading, with a neutralised tag once the
        /// endpoint is reached.
        /// </summary>
        string NtBadge()
        {
            return (_ntAcid == 0 ? "HCl" : "H₂SO₄") + " · ব্যুরেট পাঠ " + AcidContent.B2(_ntVb) + " mL"
                + (_ntEndShown ? " · প্রশমিত" : "");
        }

        #endregion

        #region panels

        /// <summary>
        /// Builds the control panel: an acid choice that calls NtPick, the question buttons, a
        /// message card and the four action buttons.
        /// </summary>
        void BuildNtControls(Transform content)
        {
            RectTransform panel = VBox(
                content, 10f, "Titration Panel");
            _ntPills = Choices(panel, "ফ্লাস্কে কোন এসিড", NtAcids, 15f,
                k => NtPick(k), out _ntBox);
            _ntAsk = MakeAsk(panel, "Titration Ask", 3, k => QPick(_ntQ, k));
            NoteCard(panel, out _ntMsg);
            Pause(panel);
            _ntDropBtn = ActionButton("এক ফোঁটা দিন",
                () => { if (_ntVb < 49.95f) DropOne(_ntDrops, Hex("eef6ff", 0.5f)); NtUI(); });
            _ntMlBtn = ActionButton("১ mL ঢালুন", () => {
                // Queues 20 drops, which at 0.05 mL per landing is 1 mL; UpdateNt releases them at
                // the faster queued rate.
                _ntQueue += 20;
                NtUI();
            });
            _ntCockBtn = ActionButton("স্টপকক খুলুন",
                () => { _ntOpen = !_ntOpen; NtUI(); });
            _ntAgain = ActionButton("আবার শুরু",
                () => { NtRestart(); NtUI(); });
            _ctrlRoots[2] = panel.gameObject;
        }

        // ---------------------------- info ----------------------------

        void BuildNtInfo(Transform content)
        {
            RectTransform panel = VBox(content, 12f, "Titration Info");
            InfoHeader(panel, "৯.৩ · Titration", AcidContent.PartTags[2],
                "ব্যুরেট থেকে ক্ষার ঢেলে প্রশমন বিন্দু খুঁজি");
            RectTransform body = InfoBlock(panel, "Body");
            InfoText(body, "কনিক্যাল ফ্লাস্কে মাপা এসিড আর দুই ফোঁটা <b>ফেনলফথালিন</b> থাকে। ব্যুরেট থেকে NaOH ফোঁটা ফোঁটা পড়ে। এসিড যতক্ষণ বাকি, দ্রবণ বর্ণহীন থাকে। ঠিক যে ফোঁটায় সব এসিড প্রশমিত হয়, দ্রবণ হালকা গোলাপি হয়ে যায়: এটাই <b>প্রশমন বিন্দু</b>।", 16f, CInk, "Body");
            RectTransform block = Block(panel, "Live", "এখন ফ্লাস্কে");
            _ntCalc = InfoText(block, "", 15f, CInk, "Calc");
            _ntMH = MakeMeter(block, "বাকি H<sup>+</sup>", Hex("ff8787", 1f));
            _ntMPh = MakeMeter(block, "pH", Hex("f783ac", 1f));
            RectTransform books = Block(panel, "Readings", "টাইট্রেশনের খাতা");
            GridRow(books, new string[] { "ধাপ", "NaOH", "pH", "রং" }, true, out _);
            string[] steps = new string[]
            {
                "শুরু", "অর্ধেক", "বিন্দুর আগে", "প্রশমন বিন্দু",
                "বেশি দিলে"
            };
            // Rows are added in the order of steps, so _ntRows indexes 0 to 4 are start, half,
            // before endpoint, endpoint and overshoot, which are the indexes NtRestart and NtCheck
            // pass to NtRow.
            for (int q = 0; q < steps.Length; q++)
            {
                GridRow(books, new string[] { steps[q], "–",
                    "–", "–" }, false, out List<TMPro.TextMeshProUGUI> row);
                _ntRows.Add(row);
            }
            RectTransform rule = Block(panel, "Moles", "মোলের হিসাব");
            InfoText(rule, "মোল সমতা: <b>এসিডের H<sup>+</sup> মোল = ক্ষারের OH<sup>−</sup> মোল</b>। HCl একটি H<sup>+</sup> দেয়, H<sub>2</sub>SO<sub>4</sub> দেয় দুটি, তাই একই আয়তন ও ঘনমাত্রার H<sub>2</sub>SO<sub>4</sub> প্রশমনে দ্বিগুণ NaOH লাগে।", 15f, CInk, "Body");
            InfoText(rule, "C<sub>এসিড</sub> × V<sub>এসিড</sub> × (H<sup>+</sup> সংখ্যা) = C<sub>ক্ষার</sub> × V<sub>ক্ষার</sub>", 15f, CTeal, "Formula");
            Memo(panel);
            // Each question's chk lambda reads live titration state. The first is met at the
            // endpoint, the second only at an endpoint with H₂SO₄ chosen, and the third once the
            // overshoot row is logged. Dock points to the button the user needs next.
            _ntQ = NewFlow(_ntAsk, _ntMsg, "প্রশমনের তিনটি প্রশ্ন শেষ! অন্য এসিড নিয়ে আবার টাইট্রেশন করে দেখুন।",
                () => NtUI(), new Qs[]
            {
                new Qs {
                    q = "প্রশমন বিন্দুতে ফ্লাস্কের দ্রবণ কেমন দেখাবে?",
                    o = new string[] { "হালকা গোলাপি, ঝাঁকালেও থাকে", "গাঢ় লাল", "বর্ণহীনই থাকে" },
                    c = 0,
                    how = "স্টপকক খুলে NaOH ঢালুন, কাছে এলে এক ফোঁটা করে দিন।",
                    chk = () => _ntEndShown,
                    dock = () => new Pill[] { _ntVb > NtVeq * 0.85f ? _ntDropBtn : _ntCockBtn },
                    ex = "এসিড যতক্ষণ বাকি, ফেনলফথালিন বর্ণহীন। শেষ এসিডটুকু প্রশমিত হওয়ার পর প্রথম বাড়তি ফোঁটায় দ্রবণ সামান্য ক্ষারীয় হয়, তাই হালকা গোলাপি রং স্থায়ী হয়।"
                },
                new Qs {
                    q = "একই আয়তন ও ঘনমাত্রার H<sub>2</sub>SO<sub>4</sub> প্রশমনে কত NaOH লাগবে?",
                    o = new string[] { "৪০ mL", "২০ mL", "১০ mL" },
                    c = 0,
                    how = "বাঁয়ে H₂SO₄ বেছে আবার টাইট্রেশন করুন।",
                    chk = () => _ntAcid == 1 && _ntEndShown,
                    panel = () => new RectTransform[] { _ntBox },
                    dock = () => new Pill[] { _ntVb > NtVeq * 0.85f ? _ntDropBtn : _ntCockBtn },
                    ex = "H<sub>2</sub>SO<sub>4</sub>-এর প্রতি অণু দুটি H<sup>+</sup> দেয়, তাই দ্বিগুণ OH<sup>−</sup> লাগে: ২ × ২ mmol = ৪ mmol, মানে ৪০ mL ০.১ M NaOH।"
                },
                new Qs {
                    q = "প্রশমন বিন্দুর পরেও NaOH ঢাললে কী হবে?",
                    o = new string[] { "গোলাপি গাঢ় হবে, দ্রবণ ক্ষারীয়", "আবার বর্ণহীন হবে", "কিছুই বদলাবে না" },
                    c = 0,
                    how = "প্রশমন বিন্দুর পরে আরও ২ mL ঢালুন।",
                    chk = () => _ntOver,
                    dock = () => new Pill[] { _ntMlBtn },
                    ex = "সব H<sup>+</sup> শেষ হওয়ার পর যোগ করা OH<sup>−</sup> আর কিছুর সাথে বিক্রিয়া করে না, জমতে থাকে। তাই pH দ্রুত বাড়ে, গোলাপি রং গাঢ় হয়।"
                }
            });
            _panes[2] = panel.gameObject;
        }
        #endregion
        #region shared geometry

        /// <summary>
        /// These properties call PersistSprite on every access, with the key and the texture
        /// builder for each sprite.
        /// </summary>
        Sprite Round => PersistSprite("sprite_round", () => RoundTexture(32, 0f), 34f);
        Sprite Bevel => PersistSprite("sprite_bevel", () => BevelTexture(), 34f);
        Sprite CardGlow => PersistSprite("sprite_card_glow", () => CardGlowTexture(), 0f);
        #endregion
    }
}
