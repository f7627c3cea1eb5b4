/*
 * Builds a 3D resistivity lab scene out of Unity primitives and lays out its wires for each lesson
 * mode. BuildStage runs once and creates every fixed prop, the microscope view, the spool rack,
 * the measuring instruments and a disabled glow light under one root transform, then hands off to
 * PlaceStage. On each update, BuildSpecs turns the current mode, the animation progress and the
 * lesson values into a list of WireSpec entries in _specs. PlaceWire then draws each spec using
 * parts that GetWire builds once per id and caches. Hints, HudText and WireLabel read the same
 * mode and _specs to produce on-screen guidance and labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace TorsaTra._SSC.Scripts.Physics.Chapter11
{
    public partial class ResistivityLab : MonoBehaviour
    {
        private void BuildStage()
        {
            // Every later Prim and MeshPartOf part hangs off this root, so it has to exist before
            // anything else is built.
            _stage = new GameObject("ResistivityLab_Auto").transform;
            var tp = FindDeep("TargetPoint");
            // The root attaches to the TargetPoint object when FindDeep returns one, and to this
            // component's own transform otherwise; passing false keeps the local values that
            // PlaceStage sets later.
            _stage.SetParent(tp ? tp : transform, false);
            // Look-at height that PlaceStage uses as the anchor for the whole stage.
            _look = Vector3.up * 1.42f;

            // These meshes are made once here and shared: the two zoom rims use the same torus,
            // and the jockey tip uses the cone.
            _cone = Own(ConeMesh());
            _torus = Own(TorusMesh(0.5f, 0.025f, 48, 8));
            _thinTorus = Own(TorusMesh(0.25f, 0.035f, 32, 8));

            // ---- স্থির স্টাফ ----
            _bench = Prim(PrimitiveType.Cube, "Bench", Shiny(new Color32(58, 44, 34, 255), 0f, 0.35f));
            _meterBody = Prim(PrimitiveType.Cube, "Ohmmeter", Shiny(new Color32(245, 179, 1, 255), 0f, 0.4f));
            _meterScreen = Prim(PrimitiveType.Cube, "OhmmeterScreen", Glow(new Color32(11, 74, 64, 255), 1.2f));
            _meterKnob = Prim(PrimitiveType.Cylinder, "OhmmeterKnob", Shiny(new Color32(34, 34, 34, 255), .3f, .5f));
            _leads[0] = Prim(PrimitiveType.Cylinder, "LeadRed", Shiny(new Color32(200, 30, 30, 255), 0f, 0.55f));
            _leads[1] = Prim(PrimitiveType.Cylinder, "LeadBlack", Shiny(new Color32(22, 22, 24, 255), 0f, .5f));

            // ---- অণুবীক্ষণ দৃশ্য ----
            _microMat = Glass(new Color(.85f, .5f, .30f, .16f), 0.9f);
            _microMatB = Glass(new Color(.85f, .5f, .30f, .16f), 0.9f);
            _micro = Prim(PrimitiveType.Cylinder, "MicroTube", _microMat);
            _microB = Prim(PrimitiveType.Cylinder, "MicroTubeB", _microMatB);
            var haloMat = Halo(new Color(1f, .78f, .34f, .9f));
            _rimA = MeshPartOf("MicroRimA", _torus, haloMat);
            _rimB = MeshPartOf("MicroRimB", _torus, haloMat);
            var cMat = Halo(new Color(1f, .78f, .34f, .7f));
            _coneA = Prim(PrimitiveType.Cylinder, "ZoomLineA", cMat);
            _coneB = Prim(PrimitiveType.Cylinder, "ZoomLineB", cMat);
            // Each ion lattice and the electron swarm is a pool of dots with a fixed size (400 per
            // lattice, 60 electrons); the electrons also get a translucent halo material.
            _ionPure = MakeDots(400, Shiny(new Color32(255, 122, 106, 255), 0.2f, .5f), null, 1.8f);
            _ionA = MakeDots(400, Shiny(new Color32(185, 199, 216, 255), 0.3f, .5f), null, 1.8f);
            _ionB = MakeDots(400, Shiny(new Color32(167, 139, 250, 255), 0.3f, .5f), null, 1.8f);
            _electrons = MakeDots(60, Glow(ElectronGlow, glowStrength), Halo(new Color(.22f, .74f, 1f, .25f)), 1.8f);

            // ---- স্পুল র‍্যাক ----
            for (int i = 0; i < Mats.Length; i++)
            {
                // Builds one rack spool per entry in Mats and spaces them 1.5 units apart starting
                // at x = -3.75, so five materials span -3.75 to 2.25.
                var m = Mats[i];
                var rOut = Shiny(new Color32(91, 70, 54, 255), 0f, 0.3f); var rOut2 = Shiny(new Color32(124, 90, 66, 255), 0f, 0.3f);
                // The spool keeps the material key k, and Hints later finds a spool by that key.
                this._rack[i] = new Spool3
                {
                    k = m.k,
                    x = -3.75f + i * 1.5f, z = -1.75f,
                    core = Prim(PrimitiveType.Cylinder, "RackCore" + i, rOut),
                    coil = Prim(PrimitiveType.Cylinder, "RackCoil" + i, NewLit(m.c, 0.75f, 0.7f)),
                    flangeA = Prim(PrimitiveType.Cylinder, "RackFlangeA" + i, rOut2),
                    flangeB = Prim(PrimitiveType.Cylinder, "RackFlangeB" + i, rOut2)
                };
            }

            // ---- কাটা টুকরো, মিটার স্কেল ও জকি ----
            _fallMat = Glass(new Color(.85f, .5f, .30f, 1f), .7f);
            _fall = Prim(PrimitiveType.Cylinder, "CutPiece", _fallMat);
            _rule = Prim(PrimitiveType.Cube, "MeterRule", Shiny(new Color32(232, 211, 160, 255), 0f, .35f));
            var tickMat = Solid(new Color32(34, 34, 34, 255));
            // Builds one tick mark per slot that _ticks already holds; the count comes from that
            // array's length.
            for (int i = 0; i < _ticks.Length; i++)
                _ticks[i] = Prim(PrimitiveType.Cube, "RuleTick" + i, tickMat);
            _jockeyTip = MeshPartOf("JockeyTip", _cone, Shiny(new Color32(239, 68, 68, 255), .3f, .6f));
            _jockeyHandle = Prim(PrimitiveType.Cylinder, "JockeyHandle", Shiny(new Color32(17, 24, 39, 255), .2f, .5f));

            _ammeter = Prim(PrimitiveType.Cube, "Ammeter", Shiny(new Color32(37, 99, 235, 255), .1f, .5f));
            _voltmeter = Prim(PrimitiveType.Cube, "Voltmeter", Shiny(new Color32(220, 38, 38, 255), .1f, .5f));
            _battery = Prim(PrimitiveType.Cylinder, "Battery", Shiny(new Color32(31, 41, 55, 255), .4f, .6f));
            _rheo = Prim(PrimitiveType.Cylinder, "Rheostat", Shiny(new Color32(161, 98, 7, 255), .5f, .6f));
            _rheoSlider = Prim(PrimitiveType.Cube, "RheostatSlider", Shiny(new Color32(17, 24, 39, 255), .2f, .5f));

            // ---- স্ক্রু গেজ ----
            var frame = Shiny(new Color32(51, 65, 85, 255), 0.6f, 0.6f);
            _sgFrameA = Prim(PrimitiveType.Cube, "GaugeFrameA", frame);
            _sgFrameB = Prim(PrimitiveType.Cube, "GaugeFrameB", frame);
            var iron = Shiny(new Color32(203, 213, 225, 255), 0.9f, 0.8f);
            _sgAnvil = Prim(PrimitiveType.Cylinder, "GaugeAnvil", iron);
            _sgSleeve = Prim(PrimitiveType.Cylinder, "GaugeSleeve", Shiny(new Color32(156, 163, 175, 255), .8f, .7f));
            _sgSpindle = Prim(PrimitiveType.Cylinder, "GaugeSpindle", iron);
            _sgThimble = Prim(PrimitiveType.Cylinder, "GaugeThimble", Shiny(new Color32(107, 114, 128, 255), .7f, .6f));
            _sgWire = Prim(PrimitiveType.Cylinder, "GaugeWire", Shiny(new Color32(163, 168, 176, 255), .8f, .7f));

            // ---- ব্যবহারিকের সংযোগ তার ----
            var lead = Shiny(new Color32(250, 204, 21, 255), .2f, .5f);
            // Builds one connecting lead per slot in _pLeads, and all of them share a single
            // yellow material.
            for (int i = 0; i < _pLeads.Length; i++) _pLeads[i] = Prim(PrimitiveType.Cylinder, "PracLead" + i, lead);

            // ---- তারের আভা ----
            var glowGO = new GameObject("WireGlow");
            // Sits 0.8 units up in stage space, so the glow stays over the wire bench whatever
            // transform PlaceStage applies.
            glowGO.transform.SetParent(_stage, false);
            glowGO.transform.localPosition = L(0f, .8f, 0f);
            _glowLight = glowGO.AddComponent<Light>();
            _glowLight.type = LightType.Point;
            _glowLight.color = new Color(1f, .42f, .16f);
            // The light starts switched off with zero intensity, and 6 is the base range that
            // PlaceStage multiplies by stageScale.
            _glowLight.range = 6f; _glowLight.intensity = 0f; _glowLight.enabled = false;

            // World labels fall back to the sample label's font only when no font has been
            // assigned.
            if (!worldLabelFont && exampleLabel) worldLabelFont = exampleLabel.font;

            // OnValidate checks this flag, so placement only runs after every part above exists.
            _stageReady = true;
            PlaceStage();
        }

        private void PlaceStage()
        {
            if (!_stage) return;
            var rot = Quaternion.Euler(stageTilt, 0, 0);
            _stage.localRotation = rot;
            _stage.localScale = Vector3.one * stageScale;
            // The offset subtracts the tilted, scaled stage point L(0, .9, .3), so rotation and
            // scaling pivot about that point and leave it at _look + stageOffset.
            _stage.localPosition = _look + stageOffset - rot * L(0f, .9f, .3f) * stageScale;
            // The light's reach scales with the stage, so at stageScale 0.5 the range becomes 3.
            if (_glowLight) _glowLight.range = 6f * stageScale;
        }
        /// <summary>
        /// Lets inspector edits to tilt, scale or offset show up live during play; before
        /// BuildStage runs there is no stage to move.
        /// </summary>
        private void OnValidate() { if (Application.isPlaying && _stageReady) PlaceStage(); }

        private Wire3 GetWire(string id)
        {
            // Parts are created only on the first request for an id, and every later call returns
            // the same Wire3, so each id maps to one set of scene objects.
            if (_wires3.TryGetValue(id, out var c)) return c;
            var mat = NewLit(new Color32(216, 129, 78, 255), 0.75f, 0.7f);
            var clear = Glass(new Color(.85f, .5f, .3f, .25f), .7f);
            var clMat = Shiny(new Color32(148, 163, 184, 255), .85f, .7f);
            var rOut = Shiny(new Color32(91, 70, 54, 255), 0f, 0.3f); var rOut2 = Shiny(new Color32(124, 90, 66, 255), 0f, 0.3f);
            // Each wire owns its mat and clear materials, and PlaceWire recolours these per spec.
            c = new Wire3
            {
                mat = mat, clear = clear,
                body = Prim(PrimitiveType.Cylinder, "Wire_" + id, mat),
                clampA = Prim(PrimitiveType.Cube, "ClampA_" + id, clMat),
                clampB = Prim(PrimitiveType.Cube, "ClampB_" + id, clMat),
                core = Prim(PrimitiveType.Cylinder, "SpoolCore_" + id, rOut),
                flangeA = Prim(PrimitiveType.Cylinder, "SpoolFlangeA_" + id, rOut2),
                flangeB = Prim(PrimitiveType.Cylinder, "SpoolFlangeB_" + id, rOut2),
                leadA = Prim(PrimitiveType.Cylinder, "SpoolLeadA_" + id, mat),
                leadB = Prim(PrimitiveType.Cylinder, "SpoolLeadB_" + id, mat),
                coilMesh = Own(new Mesh { name = "Coil_" + id }),
            };
            // The coil mesh starts empty; PlaceWire fills it the first time the wire is drawn as a
            // spool.
            c.coil = MeshPartOf("SpoolCoil_" + id, c.coilMesh, mat);
            _wires3[id] = c; return c;
        }

        // মিমি ব্যাসার্ধ ↔ 3D তারের ব্যাসার্ধ
        private static float VisR(double rmm) { return 0.035f + 0.14f * Mathf.Sqrt(Mathf.Max(0.01f, (float)rmm)); }
        private static float GlowCol(double pl)
        {
            // The floor of .001 keeps Log10 finite when pl is zero or negative.
            var g = Mathf.Log10(Mathf.Max((float)pl, .001f));
            // Maps log10(pl) from 1 to 2.6 onto 0 to 1, so pl ≤ 10 gives no glow and pl = 100
            // gives (2 - 1) / 1.6 = 0.625.
            return Mathf.Clamp01((g - 1f) / 1.6f);
        }

        /// <summary>
        /// Rebuilds _specs from scratch for the current mode; p is the playback progress and only
        /// matters while _playing is true.
        /// </summary>
        private void BuildSpecs(float p)
        {
            // Log-compressed visual length capped at 7.5; for example lx = 1 gives 1 + log10(11) ×
            // 2.2 ≈ 3.29, and the cap is reached near lx ≈ 90.
            float Vl(double lx) { return Mathf.Min(7.5f, 1f + Mathf.Log10(1f + (float)lx * 10f) * 2.2f); }
            _specs.Clear();
            switch (_cur.mode)
            {
                case "findL":
                    {
                        // Progress is smoothed over the first 70% of playback; when not playing
                        // the coil is shown complete.
                        var u = _playing ? Smooth(p / .70f) : 1f;
                        // About one turn per 3 m, clamped to 2 to 90 turns and grown by u, and the
                        // wire is drawn as a spool only when _len > 6; for example _len = 30 gives
                        // 10 turns and a visual length of min(7, 8.7) = 7.
                        _specs.Add(new WireSpec { id = "w", label = "R₁", len = Mathf.Min(7f, 1.2f + (float)_len * .25f), r = VisR(Val("rmm")), z = 0f, mat = MatOf(_mat), spool = _len > 6, turns = Mathf.RoundToInt(Mathf.Min(90, Mathf.Max(2, (float)_len / 3f)) * u), L = _len, R = Val("R") });
                        break;
                    }
                case "stretch":
                    {
                        // The stretch animation starts at 15% of playback.
                        var t = _playing ? Smooth((p - .15f) / .7f) : 1f;
                        // k and a ease from 1 toward the target length factor and area factor as t
                        // rises.
                        var k = Mathf.Lerp(1, (float)Val("k"), t);
                        var a = Mathf.Lerp(1, (float)_af, t);
                        // Radius scales with √a because area goes as r², and R = R1·k/a follows R
                        // ∝ L/A; for example k = 2 and a = 0.5 give R = 4·R1.
                        _specs.Add(new WireSpec { id = "w", label = "R", len = 3.2f * k, r = VisR(.5) * Mathf.Sqrt(a), z = .3f, mat = MatOf("copper"), R = Val("R1") * k / a });
                        // An untouched ghost copy behind the stretched wire keeps the starting
                        // length and R1 for comparison.
                        _specs.Add(new WireSpec { id = "g", ghost = true, len = 3.2f, r = VisR(.5), z = -1.1f, mat = MatOf("copper"), R = Val("R1"), label = "শুরুর তার" });
                        break;
                    }
                case "compare":
                    // The radius comes from the area through r = √(A/π) before VisR compresses it,
                    // and the visual length grows 0.9 units per metre of L1.
                    _specs.Add(new WireSpec { id = "ab", label = "AB", len = 1.6f + (float)Val("L1") * .9f, r = VisR(System.Math.Sqrt(Val("A1") * 1e-4 / System.Math.PI) * 12), z = -.7f, mat = _m1, R = Val("R1"), rho = _rho1, sig = _sig1, lm = Val("L1") });
                    _specs.Add(new WireSpec { id = "cd", label = "CD", len = 1.6f + (float)Val("L2") * .9f, r = VisR(System.Math.Sqrt(Val("A2") * 1e-3 / System.Math.PI) * 12), z = 1.1f, mat = _m2, R = Val("R2"), rho = _rho2, sig = _sig2, lm = Val("L2") });
                    break;
                case "prac":
                    {
                        var m = MatOf(_mat);
                        // The 6-unit length spans x = -3 to 3, which the jockey hint maps onto the
                        // 100 cm scale; the material is copied with a fixed grey colour but keeps
                        // its name, alloy and rho.
                        _specs.Add(new WireSpec { id = "pw", prac = true, label = "অজানা তার", len = 6f, r = VisR(Val("d") / 2) * 0.8f, z = .1f, mat = new Mat { nm = m.nm, c = new Color32(163, 168, 176, 255), alloy = m.alloy, rho = m.rho }, R = PrR(100) });
                        break;
                    }
                default:
                    {
                        // Glow fades in over the first 60% of playback, with its strength taken
                        // from GlowCol of _pl.
                        var s = _playing ? Smooth(p / .60f) : 1f; float h = GlowCol(_pl) * s;
                        // A folded wire becomes two half-length strands side by side at z = ±0.2,
                        // and each strand carries the same R.
                        if (_fold)
                        {
                            _specs.Add(new WireSpec { id = "w", label = "তার (ভাঁজ করা)", len = Vl(Val("L") / 2), r = VisR(Val("dmm")), z = -.2f, mat = MatOf(_mat), R = _R, glow = h });
                            _specs.Add(new WireSpec { id = "w2", label = "", len = Vl(Val("L") / 2), r = VisR(Val("dmm")), z = .2f, mat = MatOf(_mat), R = _R, glow = h });
                        }
                        else _specs.Add(new WireSpec { id = "w", label = "তার", len = Vl(Val("L")), r = VisR(Val("dmm")), z = 0f, mat = MatOf(_mat), R = _R, glow = h });
                        break;
                    }
            }
        }

        private void PlaceWire(WireSpec s)
        {
            var w = GetWire(s.id);
            // Ghost specs draw with the translucent clear material, and all other specs use the
            // opaque one.
            var m = s.ghost ? w.clear : w.mat;
            float len = s.len, a = -len / 2, b = len / 2;

            if (s.ghost)
            {
                // The ghost keeps its material's hue at a fixed alpha of 0.25.
                SetColor(w.clear, new Color(s.mat.c.r, s.mat.c.g, s.mat.c.b, 0.25f));
            }
            else
            {
                // Glow below 0.02 counts as none and restores the plain colour; otherwise the
                // colour blends toward orange by s.glow.
                SetColor(w.mat, s.glow > .02f
                    ? Color.Lerp(s.mat.c, new Color(1f, 0.45f, 0.2f), s.glow)
                    : s.mat.c);
                // Emission is orange scaled by glow; for example glow 0.5 gives (0.5, 0.16, 0.03)
                // × 2.4 = (1.2, 0.384, 0.072), and black switches it off.
                SetEmission(w.mat, s.glow > .02f
                    ? new Color(s.glow, s.glow * .32f, s.glow * .06f) * 2.4f
                    : Color.black);
            }
            SetMat(w.body, m);

            if (s.spool)
            {
                // A spool sets the bare core across x = -0.75 to 0.75 with radius 0.42, and the
                // coil wraps just outside it.
                Seg(w.core, L(-.75f, WY, s.z), L(.75f, WY, s.z), .42f);
                // The coil tube is capped at 0.07 so thick wires still fit between the flanges.
                float tr = Mathf.Min(s.r, .07f);
                // Up to 22 turns fit in one layer, so 30 turns need 2 layers.
                int lr = Mathf.CeilToInt(Mathf.Max(2, s.turns) / 22f);
                // Outer coil radius is base plus one tube radius per side plus 2.1 tube radii per
                // extra layer; SpoolTop repeats this formula, so the two must change together.
                float ur = .44f + tr + (lr - 1) * tr * 2.1f + tr;
                // Flanges reach 0.08 past the outermost layer and are never smaller than 0.62.
                Seg(w.flangeA, L(-.84f, WY, s.z), L(-.76f, WY, s.z), Mathf.Max(.62f, ur + .08f));
                Seg(w.flangeB, L(.76f, WY, s.z), L(.84f, WY, s.z), Mathf.Max(.62f, ur + .08f));
                // The coil mesh is regenerated only when the turn count or tube radius changes,
                // which avoids rebuilding it every frame.
                if (w.turns != Mathf.Max(2, s.turns) || Mathf.Abs(w.coilR - s.r) > 1e-4f)
                {
                    w.turns = Mathf.Max(2, s.turns); w.coilR = s.r;
                    var path = new List<UnityEngine.Vector3>();
                    // 16 path samples per turn; for example 30 turns give n = 480 and 2 layers.
                    int layers = Mathf.CeilToInt(w.turns / 22f), n = w.turns * 16;
                    for (int i = 0; i <= n; i++)
                    {
                        float ang = i / 16f * Mathf.PI * 2f;
                        // t runs 0 to 1 along the whole coil, li is the current layer and u is the
                        // fraction through that layer; at i = 240 of 480, ln = 1, so li = 1 and u
                        // = 0.
                        float t = (float)i / n, ln = t * layers, li = Mathf.FloorToInt(ln);
                        float u = ln % 1f;
                        // Even layers wind from -0.72 to 0.72 and odd layers wind back, which
                        // makes the zigzag of a real spool.
                        float cx = Mathf.Lerp(-.72f, .72f, li % 2 == 1 ? 1f - u : u);
                        // Each layer sits 2.1 tube radii further out, matching the flange sizing
                        // above.
                        float ring = .44f + tr + li * tr * 2.1f;
                        path.Add(new Vector3(cx, Mathf.Cos(ang) * ring, Mathf.Sin(ang) * ring));
                    }
                    var m2 = TubeMesh(path, Mathf.Min(s.r, .07f), 6);
                    // The index format is copied before the vertices so the persistent mesh can
                    // hold as many vertices as the generated one.
                    w.coilMesh.Clear(); w.coilMesh.indexFormat = m2.indexFormat;
                    w.coilMesh.SetVertices(m2.vertices); w.coilMesh.SetTriangles(m2.triangles, 0); w.coilMesh.SetNormals(m2.normals);
                    w.coilMesh.RecalculateBounds();
                    // The temporary mesh is destroyed once its data has been copied into the
                    // wire's own coil mesh.
                    UnityEngine.Object.Destroy(m2);
                }
                var tr2 = Use(w.coil);
                tr2.localPosition = L(0, WY, s.z); tr2.localRotation = UnityEngine.Quaternion.identity; tr2.localScale = Vector3.one;
                float cr = Mathf.Min(s.r, .07f);
                // The leads run from the wire's nominal ends to the flanges at x = ±0.85, so the
                // spool still reads as one wire of length len.
                Seg(w.leadA, L(a, WY, s.z), L(-.85f, WY, s.z), cr);
                Seg(w.leadB, L(.85f, WY, s.z), L(b, WY, s.z), cr);
            }
            else Seg(w.body, L(a, WY, s.z), L(b, WY, s.z), s.r);

            if (!s.ghost)
            {
                // Each clamp is 0.26 wide and centred 0.13 past its end, so its inner face sits
                // exactly at the wire end.
                Box(w.clampA, L(a - .13f, WY, s.z), new Vector3(.26f, .42f, .42f), Quaternion.identity);
                Box(w.clampB, L(b + .13f, WY, s.z), new Vector3(.26f, .42f, .42f), Quaternion.identity);
            }
        }

        // কুণ্ডলীর উচ্চতম বিন্দুর y
        private static float SpoolTop(WireSpec s) { float tr = Mathf.Min(s.r, .07f); int lr = Mathf.CeilToInt(Mathf.Max(2, s.turns) / 22f); return Mathf.Max(.62f, .44f + tr + (lr - 1) * tr * 2.1f + tr + .08f); }

        private void Hints()
        {
            var mode = _cur.mode;
            // No hints appear while something is being dragged.
            if (_drag != null) return;
            if (mode == "stretch" && !_hintDone.Contains("stretchclamp"))
            {
                var w = _specs.FirstOrDefault(s => !s.ghost);
                // The label sits above the right clamp, using the same len/2 + 0.13 position that
                // PlaceWire gives clampB.
                if (w != null) ShowLabel("h_clamp", "ধরে টানুন", L(w.len / 2f + .13f, WY + .6f, w.z), Gold, 1f, true);
            }
            if (mode == "prac")
            {
                // Maps the jockey reading from 0–100 cm onto x = -3 to 3, the span of the
                // practical wire; L = 50 gives x = 0.
                float jx = -3f + 6f * (float)Val("L") / 100f;
                if (!_hintDone.Contains("pracjockey"))
                    ShowLabel("h_jockey", "টেনে সরান · ট্যাপে পাঠ", L(jx, 1.75f, .1f), Gold, 1f, true);
                // The thimble hint moves right with the gauge opening, taken as the larger of the
                // gap value and SgContact().
                float open = (float)System.Math.Max(Val("gap"), SgContact()) * .12f;
                if (!_hintDone.Contains("practhimble"))
                    ShowLabel("h_thimble", "টেনে ঘোরান", L(-3.8f + open + .75f + .3f, 1.2f, 1.7f), Gold, 1f, true);
            }
            if (mode == "explore")
            {
                if (!_hintDone.Contains("explorespool"))
                {
                    // Suggests a spool of a different material from the current one: tungsten when
                    // the wire is aluminium, aluminium otherwise.
                    var k = _mat == "aluminium" ? "tungsten" : "aluminium";
                    // First throws if the rack has no spool with that key, so Mats must include
                    // both materials.
                    var sp = _rack.First(r => r.k == k);
                    ShowLabel("h_spool", "কুণ্ডলীতে ক্লিক করুন", L(sp.x, 1.29f, sp.z), Gold, 1f, true);
                }
                if (!_hintDone.Contains("explorewire"))
                    ShowLabel("h_wire", _tool == "cut" ? "তারে ট্যাপ করে কাটুন" : "তারে ট্যাপ করুন", L(-2.3f, 1.05f, 0f), Gold, 1f, true);
            }
        }

        private string HudText()
        {
            switch (_cur.mode)
            {
                case "prac":
                    return "জকি টেনে সরান, ক্লিক করলে পাঠ নেবে · থিম্বল টানলে বন্ধ/খোলে";
                case "stretch":
                    return "ডান ক্ল্যাম্প ধরে টেনে তার লম্বা করুন";
                case "explore":
                    // In explore mode with the cut tool selected, the switch falls through to the
                    // scissors text after it.
                    if (_tool != "cut") return "তারে ক্লিক করে টাচ করুন · ওহমমিটারে ক্লিক: বাস্তব তার ও হাতিয়ার";
                    break;
                case "findL": return "তারটি এত লম্বা যে স্পুলে পেঁচানো \u00b7 তারে ক্লিক: উপাদান ও R বদলাও";
                default:
                    return "উপরে অণুবীক্ষণ দৃশ্য: লাল = আয়ন, নীল = মুক্ত ইলেকট্রন";
            }
            return "কাঁচি: তারের যেখানে ক্লিক করবেন সেখানে কাটবে";
        }

        private string WireLabel(WireSpec s)
        {
            // The practical wire gets a fixed caption, and the ghost shows only its starting
            // resistance.
            if (s.prac) return "অজানা তার (100 cm মিটার স্কেলের উপর)";
            if (s.ghost) return "শুরুর তার · " + N(s.R, 3) + " Ω";
            // Only the compare wires set rho, so only they get the multi-line readout with ρ, σ
            // and the nearest material name.
            if (s.rho > 0)
                return s.label + " · R = " + N(s.R, 3) + " Ω, L = " + N(s.lm, 3) + " m\nρ = " + N(s.rho, 3) + " Ω·m\nσ = " + N(s.sig, 3) + " · প্রায় " + s.mat.nm;
            // Spooled wires show their true length instead of R, since the drawn length is capped.
            return s.label + (s.spool ? " · " + N(s.L, 3) + " m পেঁচানো (প্রতি প্যাঁচে ≈ 3 m)" : " · " + N(s.R, 3) + " Ω");
        }
    }
}
