/*
 * Builds the lab's info pane and the 3D fission scene, along with shared scene helpers for
 * lighting, shadows, cables, clips, vessel markings and ember particles. The info pane holds the
 * LED-cell and thermal text, an observation table, and three quiz flows. Each question's chk
 * lambda combines live lab state such as LedOn, _ldRev, _lbMode and _thState. BuildNkStage
 * prepares nucleon materials, builds the fission stage and the other two nuclear sub-stages under
 * one root, then turns on shadows for every opaque mesh below it. ClearNkRefs drops the lists and
 * references those stages fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

using CBP.Core;

using CBP.Quiz;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Builds the pane stored at _panes[4], which matches the PartTags[4] header. Inside one
        /// root it places an LED-cell section, a thermal section with an observation grid, and
        /// Memo, then creates the three experiment quiz flows.
        /// </summary>
        private void BuildLbInfo(Transform content)
        {
            var root = VBox(content, 12f, "Lab Info");
            InfoHeader(root, "পরীক্ষণ ১ · ২ · ৩", PowerContent.PartTags[4],
                "ভার্চুয়াল ল্যাব: ধাপে ধাপে নিজে করুন");

            _ledInfo = VBox(root, 12f, "LED Info");
            var p1 = Block(_ledInfo, "LED Cell", "পরীক্ষণ ১: গ্যালভানিক কোষে LED জ্বালানো");
            InfoText(p1, "<b>উপকরণ:</b> দুটি বিকার, ZnSO<sub>4</sub> ও CuSO<sub>4</sub> দ্রবণ, দস্তা ও কপারের পাত, KNO<sub>3</sub>-ভেজা ছাঁকন কাগজ, তার, LED।\n<b>মূলনীতি:</b> দস্তা কপারের চেয়ে সক্রিয়, তাই দস্তা ইলেকট্রন ছাড়ে, সেই ইলেকট্রন তার দিয়ে কপারের দিকে যায়।",
                fontSize: 15);
            InfoText(p1, "<color=#FF8787><b>অ্যানোড (Zn):</b></color> Zn → Zn<sup>2+</sup> + 2e<sup>−</sup>\n<color=#74C0FC><b>ক্যাথোড (Cu):</b></color> Cu<sup>2+</sup> + 2e<sup>−</sup> → Cu", fontSize: 15, font: "Rx");
            InfoText(p1, "LED একমুখী: লম্বা পা (+) কপারে (ক্যাথোড, +), ছোট পা (−) দস্তায় (অ্যানোড, −) না লাগালে জ্বলে না।",
                ccol: CMuted, fontSize: 14, font: "Note");

            _thInfo = VBox(root, 12f, "Thermal Info");
            var p2 = Block(_thInfo, "Principle", "মূলনীতি ও কার্যপ্রণালী");
            _thIntro = InfoText(p2, "<b>মূলনীতি:</b> অ্যামোনিয়াম ক্লোরাইডের কেলাস ভাঙতে আর আয়নিত হতে শক্তি লাগে; সেই শক্তি আসে পানি থেকে।\n<b>কার্যপ্রণালী:</b> ৫০ g পাতিত পানি নিন, তাপমাত্রা মাপুন, ১০ g NH<sub>4</sub>Cl যোগ করে নাড়ুন, আবার তাপমাত্রা মাপুন।\n<color=#FFD43B>NH<sub>4</sub>Cl(s) → NH<sub>4</sub><sup>+</sup>(aq) + Cl<sup>−</sup>(aq)</color>", fontSize: 15);
            var p2t = Block(_thInfo, "Observations", "পর্যবেক্ষণের ছক");
            // The header row is flagged true and its row handle is discarded. The four dash rows
            // below are flagged false, and each one is kept in _thRows in order.
            GridRow(p2t, new[] { "পদার্থ", "ভর", "শুরুতে", "শেষে", "ΔT" }, true, out _);
            for (var r = 0; r < 4; r++)
            {
                GridRow(p2t, new[] { "–", "–", "–", "–", "–" }, false, out var rr);
                _thRows.Add(rr);
            }
            InfoText(_thInfo, "<b>তাপহারী:</b> পরিবেশ থেকে তাপ নেয়, তাপমাত্রা কমে।  <b>তাপোৎপাদী:</b> পরিবেশে তাপ ছাড়ে, তাপমাত্রা বাড়ে।", ccol: CMuted, fontSize: 14, font: "Note");

            // In the LED flow that follows, the first question's chk reads _ldQ.tA inside a
            // lambda, so the field is read only when the lambda runs, after the assignment has
            // finished. The after lambdas clear _ldRev or _ldDry and call LedPaint, so the circuit
            // is returned to its normal look once those questions end.
            Memo(root);

            // কুইজ
            _ldQ = NewFlow(_ldAsk, _ldMsg, "পরীক্ষণ ১ শেষ! এবার \"পানিতে NH<sub>4</sub>Cl\" করুন।", LbUI,
                new Qs { q = "ছয়টি ধাপ ঠিকভাবে শেষ হলে LED কি জ্বলবে?", o = new[] { "হ্যাঁ, জ্বলবে", "না, ব্যাটারি লাগবে" }, c = 0,
                    how = "এই মুহূর্তের বর্তনী দেখুন, LED জ্বলছে কিনা।", chk = () => LedOn && _ldQ.tA > 1f,
                    ex = "দুই ধাতু, দুই দ্রবণ আর আয়ন চলার পথ মিলে নিজেই একটি গ্যালভানিক কোষ: প্রায় ১.১ ভোল্ট, LED জ্বালানোর মতো (লাল LED-এর জন্য দুটি কোষ সিরিজে দিলে আরও উজ্জ্বল)।" },
                new Qs { q = "LED উল্টো করে লাগালে কী হবে?", o = new[] { "নিভে যাবে", "আরও উজ্জ্বল হবে", "একই থাকবে" }, c = 0,
                    how = "নিচের \"LED উল্টে দিন\" চাপুন।", chk = () => LedReady && _ldRev,
                    dock = () => new[] { _ldRevBtn },
                    ex = "LED শুধু একদিকে বিদ্যুৎ চলতে দেয়। ইলেকট্রন দস্তা থেকে কপারে যায়, তাই লম্বা পা (+) কপারে লাগাতে হয়। উল্টালে বিদ্যুৎ আটকে যায়।",
                    after = () => { _ldRev = false; LedPaint(); } },
                new Qs { q = "কাগজের সেতু শুকনো হলে কী হবে?", o = new[] { "LED নিভে যাবে", "LED জ্বলতেই থাকবে" }, c = 0,
                    how = "নিচের \"কাগজ শুকনো করুন\" চাপুন।", chk = () => LedReady && _ldDry && !_ldRev,
                    dock = () => new[] { _ldRevBtn != null && _ldRev ? _ldRevBtn : _ldDryBtn },
                    ex = "শুকনো কাগজে আয়ন চলতে পারে না, তাই দুই দ্রবণের মধ্যে আধানের ভারসাম্য থাকে না: লবণ সেতু না থাকার মতো, বিদ্যুৎ বন্ধ।",
                    after = () => { _ldDry = false; LedPaint(); } });
            // Every Qs here sets c = 0, so the correct answer is the first option listed. The dock
            // lambdas pick a control from the current state: for the first question this is _thAdd
            // while _thState is 0, otherwise _thStirBtn. The second question needs _thRanHalf
            // together with a finished run (_thState 3).
            _nhQ = NewFlow(_lbNhAsk, _thMsg, "পরীক্ষণ ২ শেষ! এবার \"পানিতে চুন (CaO)\" করুন।", LbUI,
                new Qs { q = "পানিতে NH<sub>4</sub>Cl দিয়ে নাড়লে থার্মোমিটারের পাঠ কী হবে?", o = new[] { "কমবে", "বাড়বে", "একই থাকবে" }, c = 0,
                    how = "\"চামচে পদার্থ দিন\" চাপুন, তারপর নাড়ুন।", chk = () => _lbMode == 1 && _thState == 3,
                    dock = () => new[] { _thState == 0 ? _thAdd : _thStirBtn },
                    ex = "NH<sub>4</sub>Cl-এর কেলাস ভাঙতে শক্তি লাগে, সেই শক্তি আসে পানি থেকে। পানি তাপ হারায়, তাই তাপমাত্রা কমে: তাপহারী প্রক্রিয়া।" },
                new Qs { q = "১০ g-এর বদলে ৫ g NH<sub>4</sub>Cl দিলে তাপমাত্রার পরিবর্তন কেমন হবে?", o = new[] { "প্রায় অর্ধেক", "একই", "দ্বিগুণ" }, c = 0,
                    how = "\"নতুন পরীক্ষা\" চাপুন, ভর ৫ g করে আবার করুন।", chk = () => _thRanHalf && _thState == 3,
                    dock = () => new[] { _thState == 0 ? _thAdd : _thNew },
                    panel = () => new[] { _thCtrl },
                    ex = "শোষিত তাপ পদার্থের পরিমাণের সমানুপাতিক। অর্ধেক NH<sub>4</sub>Cl মানে প্রায় অর্ধেক তাপ শোষণ, তাই তাপমাত্রা প্রায় অর্ধেক কমে।" });
            // The stirring question is satisfied only after both _thRunStir and _thRunNoStir are
            // set, so both kinds of run must have been done. Its dock steps through _thAdd, then
            // _thStirBtn, then _thNew as _thState goes from 0 to 3.
            _caQ = NewFlow(_lbCaAsk, _thMsg, "পরীক্ষণ ৩ শেষ! দুটো পরীক্ষার গ্রাফ মিলিয়ে দেখুন: একটায় নিচে, একটায় ওপরে।", LbUI,
                new Qs { q = "পানিতে চুন (CaO) দিলে তাপমাত্রা কী হবে?", o = new[] { "বাড়বে", "কমবে", "একই থাকবে" }, c = 0,
                    how = "\"চামচে পদার্থ দিন\" চাপুন।", chk = () => _lbMode == 2 && _thState == 3,
                    dock = () => new[] { _thState == 0 ? _thAdd : _thStirBtn },
                    ex = "CaO + H<sub>2</sub>O → Ca(OH)<sub>2</sub> বিক্রিয়ায় বন্ধন তৈরি হয়ে শক্তি বেরোয়, পানি গরম হয়: তাপোৎপাদী বিক্রিয়া। চুন ভেজালে এজন্যই ধোঁয়া ওঠে।" },
                new Qs { q = "কাচদণ্ড দিয়ে নাড়লে সর্বোচ্চ তাপমাত্রার কী হয়?", o = new[] { "একই থাকে, শুধু দ্রুত পৌঁছায়", "আরও বেশি হয়", "কম হয়" }, c = 0,
                    how = "একবার না নেড়ে, একবার নেড়ে পরীক্ষা করুন (প্রতিবার \"নতুন পরীক্ষা\")।", chk = () => _thRunStir && _thRunNoStir,
                    dock = () => new[] { _thState == 0 ? _thAdd : (_thState == 3 ? _thNew : _thStirBtn) },
                    ex = "মোট তাপ নির্ভর করে কতটা চুন বিক্রিয়া করল তার ওপর। নাড়লে বিক্রিয়া দ্রুত হয়, তাই দ্রুত সর্বোচ্চে পৌঁছায়, কিন্তু সর্বোচ্চ মান একই থাকে। খাতায় দুই সারি মিলিয়ে দেখুন।" });

            _panes[4] = root.gameObject;
        }
        private void AddKeySpot()
        {
            var s = Node("Key Spot", _view, false);
            s.transform.localPosition = KeySpotPos;
            // LookRotation aims the light along the direction from KeySpotPos toward the point (0,
            // 0.8, 0) in _view's local space.
            s.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, 0.8f, 0f) - KeySpotPos, Vector3.up);
            var l = Get<Light>(s);
            l.type = LightType.Spot;
            // An inner angle of 46° inside an outer angle of 78° gives the beam a soft falloff
            // band at its edge. ForcePixel makes the light always render per pixel.
            l.spotAngle = 78f;
            l.innerSpotAngle = 46f;
            l.color = Hex("fff2df");
            l.shadows = LightShadows.Soft;
            l.shadowStrength = 0.72f;
            l.shadowBias = 0.04f;
            l.shadowNormalBias = 0.3f;
            l.renderMode = LightRenderMode.ForcePixel;
            _keySpot = l;
        }
        private static void Realize(Transform root)
        {
            if (!root) return;
            // Passing true includes inactive children, so parts that are hidden at build time
            // still get shadow settings.
            foreach (var r in root.GetComponentsInChildren<MeshRenderer>(true)) CastShadow(r);
        }

        private static void CastShadow(MeshRenderer r)
        {
            if (!r) return;
            var m = r.sharedMaterial;
            // Renderers with no material are skipped. So are materials at render queue 2500 or
            // above, which Unity sorts as transparent, so only opaque geometry casts and receives
            // shadows.
            if (!m || m.renderQueue >= 2500) return;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = true;
        }

        private List<Vector3> Cable(Transform parent, Material mat, float radius, params Vector3[] pts)
        {
            // The tube gets 24 segments per control point, so a 4-point cable is built from 96
            // segments.
            var mesh = Own(TubeAlong(pts, radius, radius, 24 * pts.Length, 10, false));
            CastShadow(Solid(parent, "Cable", mesh, mat, Vector3.zero, Vector3.one, Quaternion.identity, false));
            var wire = new List<Vector3>();
            // Samples the same spline at 31 evenly spaced parameters, from t = 0 through 1/30 up
            // to t = 1. The caller gets this polyline rather than the mesh.
            for (var i = 0; i <= 30; i++) wire.Add(Spline(pts, i / 30f, false));
            var plug = Lit("plug_steel", Hex("ced4da"), 0.85f, 0.9f);
            // Caps both ends with steel balls 1.5 times the cable radius, placed at the first and
            // last control points.
            foreach (var e in new[] { pts[0], pts[pts.Length - 1] })
            {
                var tip = Ball(parent, "Cable End", radius * 1.5f, () => plug, false);
                tip.transform.localPosition = e;
            }
            return wire;
        }
        private void Clip(Transform parent, Vector3 top, bool red)
        {
            var metal = Lit("clip_steel", Hex("ced4da"), 0.85f, 0.9f);
            var sleeve = Lit(red ? "sleeve_red" : "sleeve_black",
                red ? Hex("c92a2a") : Hex("212529"), 0.45f);
            var r = Node("Crocodile Clip", parent, false).transform;
            r.localPosition = top;
            // With s = -1 and then 1, the two jaws are mirrored at z = ±0.13 and tilted ±8°. Each
            // jaw gets four teeth at x = -0.12, -0.04, 0.04 and 0.12.
            for (var s = -1; s <= 1; s += 2)
            {
                var jaw = Box(r, "Jaw", metal, new Vector3(0f, -0.05f, s * 0.13f), new Vector3(0.36f, 0.30f, 0.05f));
                jaw.transform.localRotation = Quaternion.Euler(s * 8f, 0f, 0f);
                for (var t = 0; t < 4; t++)
                    Box(r, "Tooth", metal, new Vector3(-0.12f + t * 0.08f, -0.20f, s * 0.10f), new Vector3(0.03f, 0.05f, 0.03f));
            }
            Cyl(r, "Spring", Lit("spring_steel", Hex("868e96"), 0.7f, 0.9f),
                new Vector3(0f, 0.12f, 0f), new Vector3(0.08f, 0.32f, 0.08f), Quaternion.Euler(90f, 0f, 0f));
            Cyl(r, "Sleeve", sleeve, new Vector3(0f, 0.26f, 0f), new Vector3(0.24f, 0.30f, 0.24f), Quaternion.identity);
        }
        private void Graduate(Vessel v, float scale)
        {
            // Nothing is done when the vessel or its g object is missing.
            if (v == null || !v.g) return;
            var mark = Unlit("grad_mark", Hex("ffffff", 0.75f));
            // 24.064226° is 0.42 rad, the same angle used below to place the marks around the
            // wall, so each mark's yaw matches its position.
            var rot = Quaternion.Euler(0f, 24.064226f, 0f);
            // Sets the marks 3.5% outside the vessel radius so they sit just in front of the wall.
            var radius = v.r * 1.035f;
            for (var k = 1; k <= 8; k++)
            {
                // Eight marks rise from 0.08 + 0.1h (k = 1) to 0.08 + 0.8h (k = 8).
                var levelY = 0.08f + v.h * 0.10f * k;
                var major = k % 2 == 0;
                var len = (major ? 0.32f : 0.18f) * scale;
                var pos = new Vector3(Mathf.Sin(-0.42f) * radius, levelY, -Mathf.Cos(-0.42f) * radius);
                Solid(v.g, "Graduation", BoxMesh, mark, pos, new Vector3(len, 0.016f, 0.006f), rot, false);
                // Only even k values are major marks. They are longer (0.32 rather than 0.18,
                // scaled) and are labelled k × 50 through PowerContent.Bn, which gives 100, 200,
                // 300 and 400.
                if (major) Tag3D(v.g, PowerContent.Bn(k * 50), Hex("ffffff", 0.8f), 1.9f * scale,
                        new Vector3(pos.x + 0.32f * scale, levelY, pos.z - 0.02f));
            }
            Tag3D(v.g, "mL", Hex("ffffff", 0.8f), 2f * scale,
                new Vector3(Mathf.Sin(-0.42f) * radius + 0.25f * scale, 0.08f + v.h * 0.92f,
                    -Mathf.Cos(-0.42f) * radius - 0.02f));
            v.top = Solid(v.g, "Meniscus", CylMesh, Glass("liquid_surface", Hex("ffffff", 0.16f), 0.98f),
                Vector3.zero, Vector3.one, Quaternion.identity, false);
            // Runs after v.top has been assigned, so the vessel's current level is applied again
            // with the new meniscus.
            SetLevel(v, v.level);
        }
        private void Embers(ECell c, float dt)
        {
            // Spawns with probability dt × 7 per call, about 7 embers per second. For example, dt
            // = 0.016 gives an 11.2% chance. Any dt of 1/7 or more always spawns, and dt of zero
            // or less never does.
            if (c == null || dt <= 0f || UnityEngine.Random.value > dt * 7f) return;
            // The start point is local to the cell, with random x in [-1, 1] and z in [-0.5, 0.5],
            // just above liqTop. VP turns it into the position passed to Spawn, which also gets an
            // upward velocity and an orange or yellow colour chosen with equal odds.
            var lp = new Vector3(Rnd(-1f, 1f), c.liqTop + 0.05f, Rnd(-0.5f, 0.5f));
            Spawn(VP(c.g, lp), new Vector3(Rnd(-0.15f, 0.15f), Rnd(0.5f, 1.1f), 0f),
                UnityEngine.Random.value < 0.5f ? Hex("ff922b") : Hex("ffd43b"), 0.07f, 1.2f, 0.985f);
        }
        private void ClearNkRefs()
        {
            // Empties the nucleon, fuel and spark lists and nulls the nuclear-stage buttons, quiz
            // flows and nucleon lists.
            _chN.Clear(); _chFuel.Clear(); _fuSparks.Clear();
            _nkModes = null;
            _fiAsk = _chAsk = _fuAsk = null;
            _fiShoot = _fiAgain = _chShoot = _chModBtn = _chReset = _fuGo = null;
            _fiQ = _chQ = _fuQ = null;
            _fiUN = _fuDN = _fuTN = null;
        }
        private List<Nucleon> NkNuc(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            // Gets one position from Slots for each nucleon, and index i uses slots[i].
            var slots = Slots(count, r);
            for (var i = 0; i < count; i++)
            {
                // Protons spread evenly among the slots.
                var isP = Mathf.FloorToInt((i + 1) * (float)protons / count)
                          > Mathf.FloorToInt(i * (float)protons / count);
                var m = Ball(parent, isP ? "Proton" : "Neutron", r, () => isP ? _pMat : _nMat);
                m.transform.localPosition = slots[i];
                // Each Nucleon keeps its home slot, its type, and a phase of i × 1.7.
                list.Add(new Nucleon { r = m, home = slots[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }
        private Transform NkNeutron(Transform parent, string nm)
        {
            // Uses the nucleon radius of 0.13 with the neutron material, and centres a pale-blue
            // halo glow on the ball.
            var m = Ball(parent, nm, 0.13f, () => _nMat);
            Glow(m.transform, Hex("a5d8ff"), 0.9f, "Halo").localPosition = Vector3.zero;
            return m.transform;
        }
        // ---------- NUCLEAR MODEL STAGE ----------
        private void BuildNkStage()
        {
            // Sets up the nucleon materials before any sub-stage creates proton or neutron balls.
            // Realize comes last, so it reaches the meshes of all three sub-stages.
            NucleonMats();
            _nkRoot = Node("Nuclear Model", _view).transform;
            _nkRoot.localPosition = NkOff;
            BuildFiStage();
            BuildChStage();
            BuildFuStage();
            Realize(_nkRoot);
        }

        /// <summary>
        /// Lays out the fission scene. A neutron source on a stand points along +x at a U-235
        /// model, with Ba-141 and Kr-92 fragment groups, three outgoing neutrons, labels, an energy
        /// flash glow and a flash light.
        /// </summary>
        private void BuildFiStage()
        {
            _fiRoot = Node("Fission", _nkRoot).transform;
            var f = _fiRoot;
            Solid(f, "Platform", CylMesh, Lit("nk_floor", Hex("1c2340"), 0.7f, 0.4f), new Vector3(0f, -0.1f, 0f), new Vector3(8.6f, 0.12f, 3.6f));
            // A ring of radius 4.3 matches the platform's 8.6 width. Its z scale of 0.42 squashes
            // the ring to roughly the platform's 3.6/8.6 depth ratio.
            Solid(f, "Platform Ring", Own(TubeAlong(Circle(4.3f, 64), 0.035f, 0.035f, 128, 8, true)), Unlit("nk_ring", Hex("4dabf7", 0.8f), true),
                new Vector3(0f, -0.03f, 0f), new Vector3(1f, 1f, 0.42f));
            // Rotating the cylinder 90° about z lays its axis along x. The mouth at x = -3.13
            // faces the nucleus at x = 0.6.
            Solid(f, "Source", CylMesh, Lit("nk_src", Hex("495057"), 0.7f, 0.8f),
                new Vector3(-3.6f, 2.4f, 0f), new Vector3(0.55f, 0.9f, 0.55f), Quaternion.Euler(0f, 0f, 90f));
            Solid(f, "Source Mouth", CylMesh, Lit("nk_mouth", Hex("12162a"), 0.4f),
                new Vector3(-3.13f, 2.4f, 0f), new Vector3(0.36f, 0.04f, 0.36f), Quaternion.Euler(0f, 0f, 90f));
            Solid(f, "Source Stand", CylMesh, Steel, new Vector3(-3.6f, 1.05f, 0f), new Vector3(0.12f, 2.2f, 0.12f));
            Tag3D(f, "ধীর নিউট্রন উৎস", Hex("ced4da"), 3f, new Vector3(-3.6f, 3.05f, 0f));

            _fiU = Node("U Nucleus", f).transform;
            _fiU.localPosition = new Vector3(0.6f, 2.4f, 0f);
            // The nucleus model has 60 balls, 26 of them protons. Its list is kept in _fiUN, but
            // the fragment lists built below are not kept.
            _fiUN = NkNuc(_fiU, 26, 60, 0.13f);
            _fiULab = Tag3D(f, "U-235", Hex("8ce99a"), 5f, new Vector3(0.6f, 3.65f, 0f)); _fiULab.fontStyle = FontStyles.Bold;

            _fiIn = NkNeutron(f, "Incoming Neutron");

            _fiBa = Node("Ba", f).transform;
            NkNuc(_fiBa, 15, 20, 0.13f);
            _fiKr = Node("Kr", f).transform;
            NkNuc(_fiKr, 11, 14, 0.13f);
            _fiBaLab = Tag3D(_fiBa, "Ba-141", Hex("ffc078"), 4.4f, new Vector3(0f, 0.75f, 0f));
            _fiKrLab = Tag3D(_fiKr, "Kr-92", Hex("74c0fc"), 4.4f, new Vector3(0f, 0.65f, 0f));

            // Fills the three _fiOut slots with separate neutron objects.
            for (var i = 0; i < 3; i++) _fiOut[i] = NkNeutron(f, "Fast Neutron");
            _fiOutLab = Tag3D(f, "৩টি নিউট্রন", Hex("a5d8ff"), 3.4f, new Vector3(3.2f, 3.9f, 0f));

            _fiFlash = Glow(f, Hex("fff3bf"), 6f, "Energy Flash");
            // The flash glow starts centred on the nucleus.
            _fiFlash.localPosition = _fiU.localPosition;
            _fiEnergy = Tag3D(f, "প্রচুর শক্তি!", Hex("ffe066"), 5f, new Vector3(0.6f, 4.3f, 0f));
            _fiEnergy.fontStyle = FontStyles.Bold;
            // The light is offset 0.8 along -z from the nucleus. Its intensity is zero unless _tab
            // is 3 and _nkMode is 0, and otherwise it is 6 × FiFlashAmt, so it peaks at 6.
            AddFxLight(f, _fiU.localPosition + new Vector3(0f, 0f, -0.8f), 8f,
                () => _tab == 3 && _nkMode == 0 ? 6f * FiFlashAmt() : 0f, () => Hex("fff3bf"));
        }
        // Fission flash strength: fades out after the split.
        private float FiFlashAmt()
        {
            // Returns a value only in state 3. It falls linearly across 1.2 units of _fiT: _fiT =
            // 0.6 gives 0.5, and 1.2 or more gives 0. Negative _fiT clamps to 1.
            if (_fiState != 3) return 0f;
            return Mathf.Clamp01(1f - _fiT / 1.2f);
        }
    }
}
