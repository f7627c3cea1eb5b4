/*
 * Builds and runs the dry-cell stage of PowerLab: a cutaway battery made of sector-shaped shell
 * meshes, a lamp, a lever switch and a wire loop with moving electron dots. One discharge value,
 * _drU (0 fresh to 1 spent), drives everything. It sets DrVolt and bulb brightness, tints the MnO2
 * grains and zinc can, and reveals leak blobs. BuildDrStage and BuildDrControls create the scene
 * objects and panel buttons. ResetDr puts the stage back to a fresh cutaway state. UpdateDr
 * advances the discharge each frame and does nothing until BuildDrStage has set _drRoot.
 */
using System;
using System.Collections.Generic;
using TorsaTra.Core.SimpleBootstrap;
using TorsaTra.Nav;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        // ================= DRY CELL =================

        static Mesh DrShell(string meshName, float rIn, float rOut, float y0, float y1, float a0, float a1, int seg)
        {
            // Builds a cylindrical shell sector (radii rIn..rOut, heights y0..y1, angles a0..a1 in
            // degrees) from seg angular steps; every face is a separate quad with its own flat
            // normal, so segments shade as facets.
            List<Vector3> v = new List<Vector3>(); List<Vector3> n = new List<Vector3>(); List<int> t = new List<int>();
            void Quad(Vector3 a, Vector3 p, Vector3 q, Vector3 r, Vector3 nn)
            {
                int b0 = v.Count;
                v.Add(a); v.Add(p); v.Add(q); v.Add(r);
                for (int i = 0; i < 4; i++) n.Add(nn);
                // Two triangles per quad (a,p,q) and (a,q,r); corner order decides which side
                // faces out, so callers pass corners so the quad is seen from its normal side.
                t.Add(b0); t.Add(b0 + 1); t.Add(b0 + 2); t.Add(b0); t.Add(b0 + 2); t.Add(b0 + 3);
            }
            for (int i = 0; i < seg; i++)
            {
                float t1 = Mathf.Deg2Rad * Mathf.Lerp(a0, a1, i / (float)seg), t2 = Mathf.Deg2Rad * Mathf.Lerp(a0, a1, (i + 1) / (float)seg);
                Vector3 c0 = new Vector3(Mathf.Cos(t1), 0, Mathf.Sin(t1)), c1 = new Vector3(Mathf.Cos(t2), 0, Mathf.Sin(t2));
                // One averaged radial normal per segment: the outer wall uses it and the inner
                // wall uses its negation.
                Vector3 nm = (c0 + c1).normalized;
                Quad(c0 * rOut + Vector3.up * y0, c0 * rOut + Vector3.up * y1, c1 * rOut + Vector3.up * y1, c1 * rOut + Vector3.up * y0, nm);
                // A solid disc (rIn near 0) has no inner wall; the top and bottom quads then
                // collapse to triangles meeting at the axis.
                if (rIn > 1e-3f) Quad(c1 * rIn + Vector3.up * y0, c1 * rIn + Vector3.up * y1, c0 * rIn + Vector3.up * y1, c0 * rIn + Vector3.up * y0, -nm);
                Quad(c0 * rIn + Vector3.up * y1, c1 * rIn + Vector3.up * y1, c1 * rOut + Vector3.up * y1, c0 * rOut + Vector3.up * y1, Vector3.up);
                Quad(c0 * rOut + Vector3.up * y0, c1 * rOut + Vector3.up * y0, c1 * rIn + Vector3.up * y0, c0 * rIn + Vector3.up * y0, Vector3.down);
            }
            // Only a partial sweep needs flat end faces closing the cut; a full 360° ring is
            // closed by itself.
            if (a1 - a0 < 359.9f)
            {
                float ta = Mathf.Deg2Rad * a0, tb = Mathf.Deg2Rad * a1;
                Vector3 c0 = new Vector3(Mathf.Cos(ta), 0, Mathf.Sin(ta)), c1 = new Vector3(Mathf.Cos(tb), 0, Mathf.Sin(tb));
                // up×c0 points toward decreasing angle and -(up×c1) toward increasing angle, so
                // both end faces point away from the solid.
                Vector3 u = Vector3.Cross(Vector3.up, c0), v2 = -Vector3.Cross(Vector3.up, c1);
                Quad(c0 * rIn + Vector3.up * y0, c0 * rOut + Vector3.up * y0, c0 * rOut + Vector3.up * y1, c0 * rIn + Vector3.up * y1, u);
                Quad(c1 * rOut + Vector3.up * y0, c1 * rIn + Vector3.up * y0, c1 * rIn + Vector3.up * y1, c1 * rOut + Vector3.up * y1, v2);
            }
            Mesh mesh = new Mesh(); mesh.name = meshName; mesh.SetVertices(v); mesh.SetNormals(n); mesh.SetTriangles(t, 0); mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Makes one battery layer under p; cut selects the DrA0..DrA1 sweep for the cutaway,
        /// otherwise a full 360° ring, always at 72 segments.
        /// </summary>
        MeshRenderer DrLayer(Transform p, string nm, float rIn, float rOut, float y0, float y1, Material mat, bool cut)
        {
            // The key includes the cut flag so a cut and a full layer of the same name get
            // separate cached meshes.
            string key = "dr_" + nm + (cut ? "_cut" : "_full");
            Mesh mesh = Persist("mesh_" + key, () => DrShell(key, rIn, rOut, y0, y1, cut ? DrA0 : 0f, cut ? DrA1 : 360f, 72));
            return Solid(p, nm, mesh, mat);
        }
        /// <summary>
        /// Hotspots are registered in creation order, and DrClick uses their index in _drHot as the
        /// part number.
        /// </summary>
        Transform DrHotspot(string nm, Vector3 at) { Transform h = Node(nm, _drRoot).transform; h.localPosition = at; _drHot.Add(h); return h; }

        /// <summary>
        /// Builds every dry-cell object under _drRoot and fills the lists UpdateDr and DrPaint
        /// animate: grains, leaks, tags, hotspots, wire path and dots.
        /// </summary>
        void BuildDrStage()
        {
            _drRoot = Node("Dry Cell Model", _view).transform; _drRoot.localPosition = DrOff;
            Transform R = _drRoot;
            Box(R, "Bench", Bench, new Vector3(.4f, -.12f, 0), new Vector3(8.6f, .22f, 3.4f));
            ShadowBlob(R, new Vector3(0.4f, -0.24f, 0), 9.2f, 4.2f);
            Transform bat = Node("Battery", R).transform; bat.localPosition = new Vector3(DrX, 0.02f, 0);
            ShadowBlob(R, new Vector3(DrX, 0.012f, 0), 2.6f, 2.6f);
            Material jacket = Lit("dr_jacket", Hex("c92a2a"), .62f, .15f), zinc = Lit("dr_zinc", Hex("aeb8c2"), .7f, .9f), paper = Lit("dr_paper", Hex("f3e9d2"), .2f),
                     paste = Lit("dr_paste", Hex("1f1d1b"), .18f), seal = Lit("dr_seal", Hex("343a40"), .35f);
            // ---- cutaway ----
            _drCut = Node("Cutaway", bat).transform;
            // Radii nest from outside in: jacket 0.92–0.98, zinc 0.86–0.92, paper 0.83–0.86, paste
            // 0.15–0.83, so adjacent layers share a boundary radius.
            DrLayer(_drCut, "Jacket", 0.92f, 0.98f, 0.06f, 4.20f, jacket, true);
            _drZn = DrLayer(_drCut, "Zinc Can", 0.86f, 0.92f, 0.10f, 4.12f, zinc, true);
            DrLayer(_drCut, "Paper", 0.83f, 0.86f, 0.18f, 3.90f, paper, true);
            // The paste's 0.15 inner radius leaves an empty core along the axis, where the Carbon
            // Rod is placed.
            DrLayer(_drCut, "Paste", 0.15f, 0.83f, 0.18f, 3.82f, paste, true);
            DrLayer(_drCut, "Seal", 0.15f, 0.92f, 3.82f, 4.02f, seal, true);
            DrLayer(_drCut, "Zinc Bottom", 0f, 0.92f, 0.06f, 0.18f, zinc, true);
            // 70 grains scattered between -31° and 211° at radius 0.22–0.8, inside the paste;
            // DrPaint turns them brown as the cell discharges.
            for (int k = 0; k < 70; k++)
            {
                float a = Mathf.Deg2Rad * Rnd(-31, 211), rr = Rnd(.22f, .8f);
                MeshRenderer gr = Ball(_drCut, "MnO2 Grain", Rnd(.03f, .05f), () => Lit("dr_grain", Hex("3b3b3b"), .3f, .2f)); gr.transform.localPosition = new Vector3(Mathf.Cos(a) * rr, Rnd(0.3f, 3.7f), Mathf.Sin(a) * rr); _drGrains.Add(gr);
            }
            for (int k = 0; k < 26; k++)
            {
                // Even k goes at -34°, odd k at 214°, each nudged 0.02 sideways in opposite
                // directions, so these grains sit at the two cut faces.
                float a = (k % 2 == 0 ? -34f : 214f) * Mathf.Deg2Rad, rr = Rnd(.2f, .8f);
                MeshRenderer gr = Ball(_drCut, "Face Grain", 0.035f, () => Lit("dr_grain", Hex("3b3b3b"), .3f, .2f)); gr.transform.localPosition = new Vector3(Mathf.Cos(a) * rr, Rnd(0.3f, 3.7f), Mathf.Sin(a) * rr) + new Vector3(Mathf.Sin(a), 0, -Mathf.Cos(a)) * (k % 2 == 0 ? 0.02f : -0.02f); _drGrains.Add(gr);
            }
            // ---- revealed full body ----
            _drFull = Node("Full Body", bat).transform;
            // A solid (rIn 0) full-sweep jacket replaces the cutaway when the whole battery is
            // shown; it starts hidden.
            DrLayer(_drFull, "Jacket Full", 0f, 0.98f, 0.06f, 4.20f, jacket, false);
            Solid(_drFull, "Label Band", CylMesh, Lit("dr_band", Hex("f1f3f5"), .55f, .1f), new Vector3(0, 2.1f, 0), new Vector3(1.985f, 1.1f, 1.985f));
            Tag3D(_drFull, "1.5 V", Hex("c92a2a"), 9f, new Vector3(0, 2.1f, -1.1f)).fontStyle = FontStyles.Bold;
            _drFull.gameObject.SetActive(false);
            Solid(bat, "Carbon Rod", CylMesh, Graphite, new Vector3(0, 2.3f, 0), new Vector3(0.30f, 4.3f, 0.30f));
            Material brass = Lit("brass", Hex("c9a227"), .8f, .9f);
            Solid(bat, "Brass Cap", CylMesh, brass, new Vector3(0, 4.42f, 0), new Vector3(0.44f, 0.22f, 0.44f));
            Solid(bat, "Cap Dome", SphereMesh, brass, new Vector3(0, 4.52f, 0), new Vector3(0.36f, 0.16f, 0.36f));
            Solid(bat, "Top Rim", CylMesh, Steel, new Vector3(0, 4.24f, 0), new Vector3(1.98f, 0.08f, 1.98f));
            Solid(bat, "Base Plate", CylMesh, Steel, new Vector3(0, 0.03f, 0), new Vector3(1.80f, 0.06f, 1.80f));
            _drLeaks = Node("Leaks", bat).transform;
            for (int k = 0; k < 6; k++)
            {
                float a = Mathf.Deg2Rad * Rnd(30, 150);
                // Six blobs just outside the jacket radius (1 vs 0.98), squashed to 0.6 height and
                // hidden; DrPaint reveals them one by one near the end of discharge.
                MeshRenderer lk = Ball(_drLeaks, "Leak", Rnd(0.06f, 0.11f), () => Lit("dr_leak", Hex("e9d8a6"), .85f)); lk.transform.localPosition = new Vector3(Mathf.Cos(a) * 1f, Rnd(0.1f, 0.5f), Mathf.Sin(a) * 1f - 0.2f); lk.transform.localScale = new Vector3(lk.transform.localScale.x, lk.transform.localScale.y * 0.6f, lk.transform.localScale.z); lk.gameObject.SetActive(false); _drLeak.Add(lk);
            }
            // ---------- hotspots & labels ----------
            Vector3[] hs = { new Vector3(DrX, 4.55f, 0), new Vector3(DrX, 3.2f, -0.05f), new Vector3(DrX - 0.50f, 2.0f, -0.30f), new Vector3(DrX + 0.62f, 1.3f, -0.55f), new Vector3(DrX - 0.75f, 3.1f, 0.4f), new Vector3(DrX, 0.05f, -0.6f) };
            // hs holds the hotspot points and lp the label positions, one pair per part; both must
            // stay in step with DrPartNames, which the loop indexes 0–5.
            Vector3[] lp = { new Vector3(DrX - 2.1f, 4.75f, 0), new Vector3(DrX + 2.0f, 3.75f, 0), new Vector3(DrX - 2.2f, 2.35f, 0), new Vector3(DrX + 2.0f, 1.6f, 0), new Vector3(DrX - 2.2f, 3.55f, 0), new Vector3(DrX - 2.0f, 0.35f, 0) };
            for (int k = 0; k < 6; k++)
            {
                DrHotspot("Part " + k, hs[k]);
                TextMeshPro tag = Tag3D(R, DrPartNames[k], Hex("e9ecef"), 3.1f, lp[k]); _drTags.Add(tag);
                LineRenderer wl = Line(R, "Leader", Hex("ced4da", .6f), .012f); wl.useWorldSpace = false; wl.positionCount = 2;
                // The leader starts 0.75 from the label toward the battery side (x+ for labels
                // left of DrX, x- otherwise) and 0.08 lower, and ends at the hotspot.
                wl.SetPosition(0, lp[k] + new Vector3(lp[k].x < DrX ? 0.75f : -0.75f, -0.08f, 0)); wl.SetPosition(1, hs[k]);
                Glowing(R, "Leader Dot", .045f, Hex("ffd43b"), 1.2f).transform.localPosition = hs[k];
            }
            // ---------- lamp ----------
            float LX = 2.55f;
            Box(R, "Lamp Board", Wood, new Vector3(LX, 0.10f, 0), new Vector3(1.9f, .18f, 1.30f));
            Solid(R, "Lamp Post", CylMesh, Steel, new Vector3(LX, 1.1f, 0), new Vector3(.12f, 1.9f, .12f));
            Solid(R, "Reflector", Own(Lathe("Reflector", new[] { new Vector2(.12f, 0), new Vector2(.5f, .32f), new Vector2(.72f, 0.62f), new Vector2(.69f, 0.62f), new Vector2(.47f, .33f), new Vector2(.1f, .02f) })), Lit("reflector", Hex("e9ecef"), .95f, 1f), new Vector3(LX, 2.1f, 0));
            Vector3 bulbAt = new Vector3(LX, 2.48f, 0);
            _drBulb = Ball(R, "Bulb", .30f, () => Glass("bulb_glass", Hex("fff3bf", .35f), .95f));
            _drBulb.transform.localPosition = bulbAt;
            GameObject ring = Ring(R, "Filament", 0.09f, 0.018f, Hex("ffa94d"));
            ring.transform.localPosition = bulbAt; ring.transform.localRotation = Quaternion.Euler(90, 0, 0);
            _drFil = ring.GetComponent<MeshRenderer>();
            _drGlow = Glow(R, Hex("ffd43b"), 3f, "Bulb Glow");
            _drGlow.localPosition = bulbAt;
            // The light's intensity is read through a callback, so it is lit only while _tab is 1,
            // at 3× the current brightness.
            AddFxLight(R, bulbAt + new Vector3(0, 0.2f, -0.4f), 6f, () => _tab == 1 ? 3f * DrBright() : 0, () => Hex("ffd98a"));
            // ---------- switch ----------
            Vector3 swBase = new Vector3(0.75f, 0.24f, 0.4f);
            Box(R, "Switch Base", Lit("switch_base", Hex("212529"), .45f, .1f), swBase, new Vector3(.6f, .12f, .32f));
            // The arm node sits at the lever's left end, so UpdateDr's z rotation swings the lever
            // about that end.
            _drSwArm = Node("Switch Arm", R).transform; _drSwArm.localPosition = swBase + new Vector3(-0.22f, 0.1f, 0);
            _drSwLever = Box(_drSwArm, "Lever", brass, new Vector3(0.24f, 0, 0), new Vector3(0.5f, 0.04f, 0.08f));
            // ---------- wiring ----------
            Vector3 topbat = new Vector3(DrX, 3.55f, 0) + new Vector3(0, 1.05f, 0);
            List<Vector3> wRed = Cable(R, WireRed, 0.045f, new[] { topbat, new Vector3(-1.5f, 5.2f, 0), new Vector3(0.6f, 5.1f, .2f), new Vector3(LX - 0.1f, 3.5f, 0.1f), bulbAt + new Vector3(0, 0.3f, 0) });
            List<Vector3> wBlk = Cable(R, WireBlack, 0.045f, new[] { bulbAt + new Vector3(0, -0.4f, 0.05f), new Vector3(LX - 0.3f, 0.5f, 0.3f), swBase + new Vector3(0.30f, 0.06f, 0) });
            List<Vector3> wBlk2 = Cable(R, WireBlack, 0.045f, new[] { swBase + new Vector3(-0.3f, 0.06f, 0), new Vector3(-0.3f, 0.12f, .6f), new Vector3(DrX + 0.4f, 0.06f, -0.8f), new Vector3(DrX, 0.04f, -0.92f) });
            // Each cable's points are added back to front, joining base cable, switch-to-lamp
            // cable, then red cable into one path from the battery base through the switch and
            // bulb to its top.
            _drWire = new List<Vector3>();
            for (int k = wBlk2.Count - 1; k >= 0; k--) _drWire.Add(wBlk2[k]);
            for (int k = wBlk.Count - 1; k >= 0; k--) _drWire.Add(wBlk[k]);
            for (int k = wRed.Count - 1; k >= 0; k--) _drWire.Add(wRed[k]);
            // Along at distance 0 is called here only for the total path length it returns.
            Along(_drWire, 0, out _drWireLen);
            // 18 dots start evenly spaced: dot k at k/18 of the path length.
            for (int k = 0; k < 18; k++) { _drDots.Add(Glowing(R, "Electron", 0.055f, Hex("ffd43b"), 1.4f)); _drDotS.Add(k / 18f * _drWireLen); }
            _drV3D = Tag3D(R, "", Hex("ffe066"), 4.4f, new Vector3(LX, 3.35f, 0)); _drV3D.fontStyle = FontStyles.Bold;
            Realize(R);
        }
        /// <summary>
        /// Voltage falls 0.3 V over full discharge plus a steep 6 V-per-unit drop past 0.85.
        /// Example: u=0.5 gives 1.35 V, u=0.85 gives 1.245 V, u=1 gives 1.5−0.3−0.9 = 0.3 V.
        /// </summary>
        float DrVolt { get { return Mathf.Max(0f, 1.5f - 0.30f * _drU - (_drU > .85f ? (_drU - .85f) * 6f : 0f)); } }
        /// <summary>
        /// Brightness is voltage as a fraction of 1.5 V while switched on, e.g. 0.2 at full
        /// discharge, and 0 when off.
        /// </summary>
        float DrBright() { return _drOn ? Mathf.Clamp01(DrVolt / 1.5f) : 0f; }

        void DrClick(Vector2 pos)
        {
            // Pick returns a negative index for a miss, which leaves the selection unchanged.
            int h = Pick(pos, _drHot); if (h >= 0) DrSelect(h);
        }
        void DrSelect(int k)
        {
            _drSel = k;
            // Part 3 sets a flag that only a new selection here or ResetDr changes.
            if (k == 3) _drPickedZn = true;
            MarkChoice(_drPartPills, k);
            for (int k2 = 0; k2 < _drTags.Count; k2++)
                SetLabel(_drTags[k2], DrPartNames[k2], k2 == k ? Hex("ffd43b") : Hex("e9ecef"));
            // The burst is guarded because part pills can be clicked even if fewer hotspots exist.
            if (_drHot.Count > k) Burst(VP(_drRoot, _drHot[k].localPosition), Hex("ffd43b"), 12, 1.2f, 0.08f, .5f);
            Note(_drPartMsg, DrPartInfo[k], 0);
            ShowResult(DrPartInfo[k], 1);
            // Parts 1–3 are inside the can, so the view switches to the cutaway; DrView toggles,
            // so it is called only when the cutaway is off.
            if ((k == 1 || k == 2 || k == 3) && !_drCutOn) DrView();
            DrUI();
        }
        void DrView()
        {
            // The cutaway and full body are always shown exclusively, driven by the single
            // _drCutOn flag.
            _drCutOn = !_drCutOn;
            if (_drCut) _drCut.gameObject.SetActive(_drCutOn);
            if (_drFull) _drFull.gameObject.SetActive(!_drCutOn);
            DrUI();
        }
        void ResetDr()
        {
            _drU = 0f; _drOn = false; _drFast = false; _drSel = -1; _drPickedZn = false;
            // Forces the cutaway view back on, then clears the part highlight.
            if (!_drCutOn) DrView(); MarkChoice(_drPartPills, -1);
            for (int k = 0; k < _drTags.Count; k++) SetLabel(_drTags[k], DrPartNames[k], Hex("e9ecef"));
            SetExtents(4.6f, 3.1f); SetTitle("ড্রাই সেলের ভেতরে", Color.white); QRestart(_drQ); DrPaint();
            Note(_drMsg, "", 0); Note(_drPartMsg, "ব্যাটারির কোনো অংশে চাপ দিন, বা বাঁয়ের তালিকা থেকে বেছে নিন।", 0);
            DrUI();
        }
        void DrPaint()
        {
            // Clamped so values above 1 never tint more than all grains.
            float u = Mathf.Clamp01(_drU);
            for (int k = 0; k < _drGrains.Count; k++)
            {
                MeshRenderer gr = _drGrains[k]; if (!gr) continue;
                bool face = k / (float)_drGrains.Count < 1f;
                // k*37 mod 100 spreads thresholds across grains (k=1→0.37, k=2→0.74, k=3→0.11), so
                // about a u fraction of the grains turn brown.
                Tint(gr, k * 37 % 100 / 100f < u ? Hex("7a4a24") : Hex("3b3b3b"), Color.black);
                gr.gameObject.SetActive(face);
            }
            // The zinc fades from bright metal to dull grey linearly with u.
            if (_drZn) Tint(_drZn, Color.Lerp(Hex("aeb8c2"), Hex("6c6f6a"), u), Color.black);
            // Leak k shows once u exceeds 0.9 + 0.015k: thresholds 0.90, 0.915, … 0.975.
            for (int k = 0; k < _drLeak.Count; k++)
                if (_drLeak[k]) _drLeak[k].gameObject.SetActive(u > .9f + k * 0.015f);
        }
        void DrUI()
        {
            SetPillText(_drSw, _drOn ? "সুইচ বন্ধ করুন" : "সুইচ চালু করুন");
            SetPillOn(_drSw, _drOn);
            SetPillText(_drFastBtn, _drFast ? "স্বাভাবিক গতি" : "দ্রুত ব্যবহার"); SetPillOn(_drFastBtn, _drFast);
            SetPillText(_drViewBtn, _drCutOn ? "পুরো ব্যাটারি দেখুন" : "ভেতর দেখুন");
            ShowActions(_drSw, _drFastBtn, _drViewBtn, _drNew);
            // The question guide takes priority until the quiz is over; afterwards a two-step
            // guide shows, and the switch is pointed at only while it is off.
            if (_drQ != null && !_drQ.Over) QGuide(_drQ); else { Guide(new[] { "অংশে চাপ দিয়ে নাম পড়ুন", "সুইচ চালু করে বাতি জ্বালান" }, _drOn ? 2 : 1); PointAll(_drOn ? null : new[] { _drSw }, _drPartBox); }
            UpdateBadge();
        }
        string DrBadge() { return "ড্রাই সেল · " + PowerContent.B2(DrVolt) + " V" + (_drOn ? " · বাতি জ্বলছে" : ""); }
        void UpdateDr(float dt)
        {
            if (!_drRoot) return;
            _drClk += dt; QTick(_drQ, dt);
            if (_drOn && _drU < 1f)
            {
                float before = _drU;
                // Drain rate is 0.008 per second (125 s to empty) or 14× that when fast (about 8.9
                // s).
                _drU = Mathf.Min(1f, _drU + dt * 0.008f * (_drFast ? 14f : 1f));
                // Grain, zinc and leak tints are repainted only when u crosses a 1/40 step, not
                // every frame.
                if (Mathf.FloorToInt(before * 40f) != Mathf.FloorToInt(_drU * 40f)) DrPaint();
                // The warning fires once, on the frame u crosses 0.97.
                if (before < .97f && _drU >= .97f) Note(_drMsg, "<b>সেল প্রায় শেষ!</b> দস্তা আর MnO<sub>2</sub> খরচ হয়ে গেছে, তাই ভোল্টেজ পড়ে গেছে, বাতি নিভু নিভু। কৌটা পাতলা হয়ে কাই চুঁইয়ে বেরোচ্ছে। \"নতুন ব্যাটারি\" চাপুন।", 2);
            }
            float b = DrBright();
            Tint(_drBulb, Hex("fff3bf", .35f + .4f * b), Hex("ffd43b") * 1.6f * b * glowStrength);
            Tint(_drFil, Color.Lerp(Hex("5c5f66"), Hex("ffa94d"), b), Hex("ffa94d") * 2.0f * b);
            if (_drGlow) TintColor(_drGlow.GetComponent<MeshRenderer>(), new Color(1, .83f, .23f, .85f * b * glowStrength));
            // The lever eases toward 0° when on and 28° when off, by a fraction dt*10 of the gap
            // each frame.
            if (_drSwArm) _drSwArm.localRotation = Quaternion.Slerp(_drSwArm.localRotation, Quaternion.Euler(0, 0, _drOn ? 0 : 28f), dt * 10f);
            // While on, brightness never drops below 0.2, so dots stay visible; they hide only
            // when switched off.
            bool flow = b > .02f;
            for (int k = 0; k < _drDots.Count; k++)
            {
                // Dots advance at 1.5×brightness units per second and wrap around the loop's
                // length.
                _drDotS[k] = Mathf.Repeat(_drDotS[k] + dt * 1.5f * b, _drWireLen);
                float len; _drDots[k].transform.localPosition = Along(_drWire, _drDotS[k], out len);
                _drDots[k].gameObject.SetActive(flow);
            }
            if (_drSel >= 0 && _drSel < _drTags.Count) _drTags[_drSel].alpha = 0.75f + 0.25f * Mathf.Sin(_clock * 5f);
            // Text, meters and tip refresh at most every 0.2 s.
            _drAcc += dt; if (_drAcc < .2f) return;
            _drAcc = 0f;
            SetLabel(_drV3D, PowerContent.B2(DrVolt) + " V", DrVolt > 1f ? Hex("ffe066") : Hex("ff8787"));
            SetMeter(_drMV, DrVolt / 1.5f, PowerContent.B2(DrVolt) + " V");
            // The zinc meter bottoms at 10% while the MnO2 meter reaches 0 at full discharge.
            SetMeter(_drMZn, 1f - _drU * .9f, BnPct(1f - _drU * .9f));
            SetMeter(_drMMn, 1f - _drU, BnPct(1f - _drU));
            ShowTip("<b>ড্রাই সেল</b> · " + PowerContent.B2(DrVolt) + " V · " + (_drOn ? _drU > .9f ? "প্রায় শেষ" : "বাতি জ্বলছে" : "সুইচ বন্ধ"));
        }
        void BuildDrControls(Transform content)
        {
            RectTransform panel = VBox(content, 10, "Dry Panel");
            // Part pills call DrSelect with the picked index, the same path hotspot clicks use.
            _drPartPills = Choices(panel, "ব্যাটারির অংশ (চাপ দিন)", DrPartNames, 15, DrSelect, out _drPartBox);
            NoteCard(panel, out _drPartMsg);
            _drAsk = MakeAsk(panel, "Dry Ask", 3, k => QPick(_drQ, k));
            NoteCard(panel, out _drMsg);
            Pause(panel);
            _drSw = ActionButton("সুইচ চালু করুন", () => { _drOn = !_drOn; DrUI(); });
            _drFastBtn = ActionButton("দ্রুত ব্যবহার", () => { _drFast = !_drFast; DrUI(); });
            _drViewBtn = ActionButton("পুরো ব্যাটারি দেখুন", DrView);
            // A new battery only resets u and its visuals; switch, fast mode and view keep their
            // states.
            _drNew = ActionButton("নতুন ব্যাটারি", () => { _drU = 0f; DrPaint(); Note(_drMsg, "নতুন ব্যাটারি বসানো হলো: ১.৫ ভোল্ট।", 0); HideResult(); DrUI(); });
            // Stored in slot 1, the same tab index the lamp light checks.
            _ctrlRoots[1] = panel.gameObject;
        }
    }
}
