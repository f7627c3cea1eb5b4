/*
 * Builds the reactor chain-reaction scene and the tokamak fusion scene for PowerLab, and runs the
 * U-235 fission animation and the pool of chain-reaction neutrons. The build methods store the
 * transforms, lists and materials they create in shared fields such as _chRoot, _chFuel, _chRods,
 * _chGraph and _fuRoot, which the per-frame code reads later. Fission is a small state machine in
 * _fiState. FiShoot moves it from 0 to 1 and resets it from any other state, and UpdateFi advances
 * it through 1, 2 and 3 with _fiT as the per-state timer. Chain-reaction neutrons come from a
 * reusable list capped at 170. ChClear hides them and zeroes the counters and graph history.
 */
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear {

    public partial class PowerLab : MonoBehaviour {

        // ------------------------------------------------------------------
        //  CHAIN REACTION — the heart of a nuclear reactor
        // ------------------------------------------------------------------
        private void BuildChStage() {
            // ChFree parents new neutrons under _chRoot and returns null while it is unset, so
            // this stage must be built before any neutron can be emitted.
            _chRoot = Node("Reactor", _nkRoot).transform;
            Transform o = _chRoot;

            // Reinforced-concrete floor pad
            Box(o, "Floor", Lit("nk_concrete", Hex("6c757d"), 0.25f), new Vector3(0.5f, -0.12f, 0f), new Vector3(9.6f, 0.22f, 3.6f));
            ShadowBlob(o, new Vector3(0.5f, -0.24f, 0f), 10f, 4.2f);

            // Shield slab under the vessel
            Vector3 c = ChCore;
            // Every vessel part is offset from the core centre c, so moving ChCore moves the whole
            // vessel with it.
            Box(o, "Shield", Lit("nk_shield", Hex("495057"), 0.3f, 0.1f), c + new Vector3(0f, -1.6f, 0.3f),
                new Vector3(ChW + 0.6f, 0.4f, 1.4f));

            // Reactor vessel: a back wall, water around the core, and a glass lid.
            Box(o, "Vessel Back", Lit("nk_vessel", Hex("343a40"), 0.6f, 0.7f), c + new Vector3(0f, 0f, 0.45f),
                new Vector3(ChW + 0.4f, ChH + 0.4f, 0.1f));
            _chWater = Box(o, "Moderator Water", Glass("nk_water", Hex("228be6", 0.28f), 0.95f, Hex("1c7ed6", 1f) * 0.15f),
                c + new Vector3(0f, 0f, 0.1f), new Vector3(ChW + 0.2f, ChH + 0.2f, 0.6f));
            Box(o, "Vessel Glass", Glass("nk_glass", Hex("e7f5ff", 0.12f), 0.98f), c + new Vector3(0f, 0f, -0.25f),
                new Vector3(ChW + 0.4f, ChH + 0.4f, 0.06f));
            // Side walls sit at ±(ChW/2 + 0.22) from the core centre, just outside the back wall,
            // whose half-width is ChW/2 + 0.2.
            foreach (float sx in new float[] { -1f, 1f })
                Box(o, "Vessel Side", Lit("nk_vessel", Hex("343a40"), 0.6f, 0.7f), c + new Vector3(sx * (ChW * 0.5f + 0.22f), 0f, 0.1f),
                    new Vector3(0.1f, ChH + 0.5f, 0.8f));

            // Cherenkov blue light
            _chGlow = Glow(o, Hex("4dabf7"), 5f, "Cherenkov Glow");
            _chGlow.localPosition = c + new Vector3(0f, 0f, 0.2f);

            // The 10x6 fuel lattice
            Material fuelMat = Lit("u235", Hex("51cf66"), 0.7f, 0.2f, Hex("2b8a3e") * 0.4f);
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 6; j++) {
                    // The 10 by 6 grid spans x from -0.45·ChW to +0.45·ChW in steps of 0.1·ChW,
                    // and y from -1.1 to +1.1 in steps of 0.44. Pellet i=0, j=0 sits at
                    // (-0.45·ChW, -1.1) and i=9, j=5 at (+0.45·ChW, +1.1), giving 60 pellets.
                    Vector3 gp = c + new Vector3(-(ChW * 0.45f) + i * (ChW * 0.9f) / 9f, -1.1f + j * (2.2f / 5f), 0f);
                    // The lambda returns the one fuelMat created above, so all 60 pellets share a
                    // single material.
                    MeshRenderer fr = Ball(o, "U-235", 0.1f, () => fuelMat);
                    fr.transform.localPosition = gp;
                    // Each entry keeps both the renderer and its lattice position p, so code
                    // elsewhere can find a pellet's home spot without reading the transform.
                    _chFuel.Add(new NkFuel() { r = fr, p = gp });
                }

            // Five control rods that lower into the core.
            Material rodMat = Lit("nk_rod", Hex("212529"), 0.55f, 0.6f);
            for (int k = 0; k < 5; k++) {
                // Rod k sits 0.17 to the right of lattice column 2k, so rods are 0.2·ChW apart.
                // For k=0 that is c.x - 0.45·ChW + 0.17. Only the x is stored here, and the rod
                // node itself is not positioned in this method.
                _chRodX[k] = c.x - (ChW * 0.5f) + 0.17f + (2 * k + 0.5f) * (ChW * 0.9f) / 9f;
                _chRods[k] = Node("Control Rod", o).transform;
                // The rod body is centred 1.35 above its node. RodTip uses the same 1.35 offset.
                Solid(_chRods[k], "Rod", CylMesh, rodMat, new Vector3(0f, 1.35f, 0f), new Vector3(0.09f, ChH, 0.09f));
                Solid(_chRods[k], "Rod Head", CylMesh, Steel, new Vector3(0f, 2.75f, 0f), new Vector3(0.16f, 0.1f, 0.16f));
            }
            // Drive beam along the ceiling
            Box(o, "Drive Beam", Steel, c + new Vector3(0f, 2.9f, 0f), new Vector3(ChW, 0.1f, 0.2f));
            Tag3D(o, "চুল্লির কোর", Hex("ced4da"), 3.4f, c + new Vector3(0f, -2f, -0.6f));
            // The count tag starts empty, and its text is filled in elsewhere.
            _chCountTag = Tag3D(o, "", Hex("a5d8ff"), 3.6f, c + new Vector3(0f, 3.3f, 0f));

            Material pipe = Lit("pipe_hot", Hex("e8590c"), 0.6f, 0.6f);
            Material cold = Lit("pipe_cold", Hex("1c7ed6"), 0.6f, 0.6f);
            // The hot pipe leaves the vessel's right side 0.8 above the core centre. The cold pipe
            // returns at 0.9 below it, after passing the boiler at x = 1.45.
            Solid(o, "Hot Pipe", Own(TubeAlong(new[] { c + new Vector3(ChW * 0.5f + 0.25f, 0.8f, 0f), new Vector3(0.9f, 3.1f, 0f),
                new Vector3(1.45f, 2.6f, 0f) }, 0.08f, 0.08f, 30, 10, false)), pipe);
            Solid(o, "Cold Pipe", Own(TubeAlong(new[] { new Vector3(1.45f, 0.6f, 0f), new Vector3(0.9f, 0.5f, 0f),
                c + new Vector3(ChW * 0.5f + 0.25f, -0.9f, 0f) }, 0.08f, 0.08f, 30, 10, false)), cold);

            // Boiler + steam pipe to the turbine
            Material boiler = Lit("boiler", Hex("adb5bd"), 0.7f, 0.8f);
            Solid(o, "Boiler", CylMesh, boiler, new Vector3(1.75f, 1.6f, 0f), new Vector3(0.8f, 2.4f, 0.8f));
            Solid(o, "Boiler Top", SphereMesh, boiler, new Vector3(1.75f, 2.8f, 0f), new Vector3(0.8f, 0.45f, 0.8f));
            Tag3D(o, "বয়লার", Hex("ced4da"), 3f, new Vector3(1.75f, 0.35f, -0.6f));
            Solid(o, "Steam Pipe", Own(TubeAlong(new[] { new Vector3(1.75f, 2.95f, 0f), new Vector3(2.1f, 3.5f, 0f),
                new Vector3(2.75f, 3.4f, 0f), new Vector3(2.95f, 2.6f, 0f) }, 0.07f, 0.07f, 30, 10, false)), Steel);
            // The steam vent is an empty marker placed just above the steam pipe's second point
            // (2.1, 3.5).
            _chSteamAt = Node("Steam Vent", o).transform;
            _chSteamAt.localPosition = new Vector3(2.1f, 3.55f, 0f);

            // Turbine (an 8-blade rotor) + casing
            Solid(o, "Turbine Case", CylMesh, Glass("turb_case", Hex("dee2e6", 0.22f), 0.9f), new Vector3(2.95f, 2.1f, 0f),
                new Vector3(1f, 0.5f, 1f), Quaternion.Euler(90f, 0f, 0f));
            _chTurb = Node("Turbine", o).transform;
            _chTurb.localPosition = new Vector3(2.95f, 2.1f, 0f);
            for (int i = 0; i < 8; i++) {
                Transform bl = Box(_chTurb, "Blade", Lit("turb", Hex("ced4da"), 0.8f, 0.9f), Vector3.zero, new Vector3(0.1f, 0.42f, 0.04f)).transform;
                // Each blade is turned i·45° about z and then pitched 25° about y, which gives the
                // rotor its angled blades.
                bl.localRotation = Quaternion.Euler(0, 0, i * 45f) * Quaternion.Euler(0, 25f, 0);
                // The same z rotation swings the 0.22 offset around the hub. For i=2 (90°), up (0,
                // 0.22, 0) becomes (-0.22, 0, 0).
                bl.localPosition = Quaternion.Euler(0, 0, i * 45f) * new Vector3(0f, 0.22f, 0f);
            }
            Tag3D(o, "টারবাইন", Hex("ced4da"), 3f, new Vector3(2.95f, 1.45f, -0.6f));
            Solid(o, "Shaft", CylMesh, Steel, new Vector3(2.95f, 2.1f, 0.6f), new Vector3(0.08f, 0.5f, 0.08f), Quaternion.Euler(90f, 0f, 0f));

            // Generator at the right, with a link belt, the wires, and the bulb
            Box(o, "Generator", Lit("gen", Hex("2f9e44"), 0.55f, 0.4f), new Vector3(3.95f, 1.2f, 0.3f), new Vector3(0.9f, 1f, 0.9f));
            Box(o, "Gen Link", Steel, new Vector3(3.45f, 1.7f, 0.5f), new Vector3(1f, 0.08f, 0.08f));
            Tag3D(o, "জেনারেটর", Hex("ced4da"), 3f, new Vector3(3.95f, 0.45f, -0.4f));
            Vector3 lamp = new Vector3(3.95f, 2.6f, 0.3f);
            Cable(o, WireRed, 0.04f, new[] { new Vector3(3.95f, 1.7f, 0.3f), new Vector3(3.95f, 2.1f, 0.3f), lamp + new Vector3(0f, -0.28f, 0f) });
            _chBulb = Ball(o, "Bulb", 0.28f, () => Glass("bulb_glass", Hex("fff3bf", 0.35f), 0.95f));
            _chBulb.transform.localPosition = lamp;
            _chBulbGlow = Glow(o, Hex("ffd43b"), 2.6f, "Bulb Glow");
            _chBulbGlow.localPosition = lamp;
            // The bulb light is dark unless tab 3 is open in chain-reaction mode (_nkMode 1). Then
            // its intensity is 3·_chPow, so _chPow = 0.5 gives 1.5.
            AddFxLight(o, lamp + new Vector3(0f, 0f, -0.4f), 6f, () => _tab == 3 && _nkMode == 1 ? 3f * _chPow : 0f, () => Hex("ffd98a"));

            // Neutron count graph, on a panel above the reactor
            Vector3 pl = new Vector3(-1.55f, 5.05f, 0f);
            // The graph panel is centred at pl, and the safe band, line origin and caption below
            // are all offsets from it.
            Box(o, "Graph Panel", Lit("graph_bg", Hex("12162a"), 0.4f), pl, new Vector3(ChW, 1.1f, 0.05f));
            // the 'safe band' (thin green strip behind the line)
            Box(o, "Safe Band", Unlit("safe_band", Hex("2f9e44", 0.35f)), pl + new Vector3(0f, -0.32352942f, -0.03f),
                new Vector3(ChW - 0.1f, 0.2647059f, 0.01f));
            _chGraph = Line(o, "Neutron Graph", Hex("74c0fc"), 0.03f);
            // Local space lets the graph points be written as offsets within the reactor hierarchy
            // rather than in world coordinates.
            _chGraph.useWorldSpace = false;
            // There is one line vertex per history sample, so the length of _chHist sets the
            // graph's resolution.
            _chGraph.positionCount = _chHist.Length;
            // lay the line along the panel
            _chGraphO = pl + new Vector3(-1.65f, -0.5f, -0.04f);
            Tag3D(o, "নিউট্রন সংখ্যা (সবুজ = নিরাপদ)", Hex("ced4da"), 2.6f, pl + new Vector3(0f, 0.7f, 0f));
        }

        // ------------------------------------------------------------------
        //  FUSION — a tokamak with D + T nuclei
        // ------------------------------------------------------------------
        private void BuildFuStage() {
            _fuRoot = Node("Fusion", _nkRoot).transform;
            Transform o = _fuRoot;

            // Torus chamber, tilted toward the viewer
            Mesh torus = Persist<Mesh>("mesh_tokamak", () => TubeAlong(Circle(2.3f, 64), 0.85f, 0.85f, 128, 32, true));
            // The chamber centre (0, 2.3, 0.9) and the -72° x tilt are the values the coil holders
            // below copy.
            Solid(o, "Chamber", torus, Glass("tok_glass", Hex("e7f5ff", 0.1f), 0.95f), new Vector3(0f, 2.3f, 0.9f),
                new Vector3(1f, 1f, 1f), Quaternion.Euler(-72f, 0f, 0f));

            // Twelve field coils around the torus
            Material coil = Lit("coil", Hex("c9a227"), 0.7f, 0.9f);
            for (int k = 0; k < 12; k++) {
                // The coils sit every 30°. For k=3, a = 90° and at = (0, 0, 2.3).
                float a = k * Mathf.PI * 2f / 12f;
                Vector3 at = new Vector3(Mathf.Cos(a) * 2.3f, 0f, Mathf.Sin(a) * 2.3f);
                Transform ring = Solid(o, "Coil", Persist<Mesh>("mesh_coil", () => TubeAlong(Circle(1.05f, 32), 0.09f, 0.09f, 64, 10, true)),
                    coil, Vector3.zero, Vector3.one).transform;
                Transform holder = Node("Coil Holder", o).transform;
                holder.localPosition = new Vector3(0f, 2.3f, 0.9f);
                holder.localRotation = Quaternion.Euler(-72f, 0f, 0f);
                // Each coil is parented under a holder carrying the chamber's position and -72°
                // tilt, so ring positions on the circle of radius 2.3 line up with the tilted
                // torus.
                ring.SetParent(holder, false);
                ring.localPosition = at;
                // The ring's up axis is turned onto the circle's tangent (-sin a, 0, cos a), so
                // each coil wraps around the tube. At k=0 the tangent is (0, 0, 1).
                ring.localRotation = Quaternion.FromToRotation(Vector3.up, new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a)));
            }
            Solid(o, "Base", CylMesh, Lit("tok_base", Hex("343a40"), 0.5f, 0.6f), new Vector3(0f, -0.05f, 0.9f), new Vector3(5.6f, 0.2f, 2.6f));

            // Plasma glow + sparks
            _fuPlasma = Glow(o, Hex("ff922b"), 7f, "Plasma");
            // The plasma glow sits at z 0 while the chamber centre is at z 0.9, and it is not
            // tilted with the chamber.
            _fuPlasma.localPosition = new Vector3(0f, 2.3f, 0f);
            for (int i = 0; i < 60; i++) {
                MeshRenderer sp = Glowing(o, "Plasma Spark", 0.035f, Hex("ffa94d"), 1.8f);
                // v packs three random values: an angle in [0, 6.28], a value in [0.6, 1.6] and
                // one in [-0.4, 0.4]. They are only stored here.
                _fuSparks.Add(new NkN() { t = sp.transform, v = new Vector3(Rnd(0f, 6.28f), Rnd(0.6f, 1.6f), Rnd(-0.4f, 0.4f)) });
            }

            // Deuterium, tritium, and the products: helium + a neutron
            _fuD = Node("Deuterium", o).transform;
            // The integer pairs passed to NkNuc match the labels' atomic and mass numbers: 1,2 for
            // ²H, 1,3 for ³H and 2,4 for ⁴He.
            _fuDN = NkNuc(_fuD, 1, 2, 0.17f);
            _fuT = Node("Tritium", o).transform;
            _fuTN = NkNuc(_fuT, 1, 3, 0.17f);
            _fuDLab = Tag3D(_fuD, "<sup>2</sup>H (ডিউটেরিয়াম)", Hex("ffc9c9"), 3.4f, new Vector3(0f, 0.55f, 0f));
            _fuTLab = Tag3D(_fuT, "<sup>3</sup>H (ট্রিটিয়াম)", Hex("ffc9c9"), 3.4f, new Vector3(0f, 0.6f, 0f));
            _fuHe = Node("Helium", o).transform;
            // Unlike deuterium and tritium, the helium nucleus returned by NkNuc is not kept in a
            // field.
            NkNuc(_fuHe, 2, 4, 0.17f);
            Tag3D(_fuHe, "<sup>4</sup>He", Hex("ffe066"), 4.4f, new Vector3(0f, 0.6f, 0f));
            _fuN = NkNeutron(o, "Fusion Neutron");

            // Messages shown inside the device
            _fuMsg3D = Tag3D(o, "", Hex("ff8787"), 4.2f, new Vector3(0f, 3.6f, -0.6f));
            _fuMsg3D.fontStyle = FontStyles.Bold;
            _fuTemp3D = Tag3D(o, "", Hex("ffa94d"), 3.6f, new Vector3(0f, 4.55f, 0f));
            // The light is zero unless tab 3 is in fusion mode (_nkMode 2). Otherwise it is
            // 1.2·_fuTemp, plus 5·clamp01(1 - _fuT0) in state 3. For example, _fuTemp 2 and _fuT0
            // 0.4 in state 3 give 2.4 + 3 = 5.4.
            AddFxLight(o, new Vector3(0f, 2.3f, -0.8f), 8f,
                () => _tab != 3 || _nkMode != 2 ? 0f : 1.2f * _fuTemp + (_fuState == 3 ? 5f * Mathf.Clamp01(1f - _fuT0) : 0f),
                () => Hex("ffa94d"));
        }

        // ------------------------------------------------------------------
        //  U-235 FISSION
        // ------------------------------------------------------------------
        private void FiReset() {
            // FiReset undoes what states 1 to 3 show. The null checks let it run even before the
            // fission objects exist.
            _fiState = 0;
            _fiT = 0f;
            if (_fiU) {
                _fiU.gameObject.SetActive(true);
                // Scale must be restored because state 2 stretches the nucleus.
                _fiU.localScale = Vector3.one;
            }
            if (_fiUN != null) ResetNucleus(_fiUN, 0.13f);
            // restore atom label while we're there
            SetLabel(_fiULab, "U-235", Hex("8ce99a"));
            if (_fiULab) _fiULab.gameObject.SetActive(true);
            // The neutron is parked at the same start point that FiShoot uses.
            if (_fiIn)  { _fiIn.gameObject.SetActive(false); _fiIn.localPosition = new Vector3(-3.1f, 2.4f, 0); }
            foreach (Transform t in new[] { _fiBa, _fiKr })
                if (t) t.gameObject.SetActive(false);
            for (int i = 0; i < _fiOut.Length; i++)
                if (_fiOut[i]) _fiOut[i].gameObject.SetActive(false);
            if (_fiOutLab) _fiOutLab.gameObject.SetActive(false);
            if (_fiEnergy) _fiEnergy.alpha = 0f;
            if (_fiFlash) _fiFlash.gameObject.SetActive(false);
            NkUI();
        }

        private void FiShoot() {
            // Pressing again at any point after waiting resets the demo instead of firing a second
            // neutron.
            if (_fiState != 0) { FiReset(); return; }
            _fiState = 1;
            _fiT = 0f;
            _fiIn.gameObject.SetActive(true);
            _fiIn.localPosition = new Vector3(-3.1f, 2.4f, 0);
            NkUI();
        }

        // 0 waiting · 1 neutron flying in · 2 U-236 wobbling · 3 split apart
        private void UpdateFi(float dt) {
            // The quiz tick runs every frame, whatever the state.
            QTick(_fiQ, dt);
            _fiT += dt;
            // u is read once per frame and falls back to the origin if the uranium transform is
            // missing.
            Vector3 u = _fiU ? _fiU.localPosition : Vector3.zero;
            switch (_fiState) {
                case 0:
                    if (_fiUN != null) JiggleNucleus(_fiUN, _clock, 0.008f, dt);
                    break;
                case 1:
                    if (_fiUN != null) JiggleNucleus(_fiUN, _clock, 0.008f, dt);
                    // The neutron moves 1.3 units per second. Capture happens once the squared
                    // distance is below 0.6, about 0.77 units away.
                    _fiIn.localPosition = Vector3.MoveTowards(_fiIn.localPosition, u, dt * 1.3f);
                    if ((_fiIn.localPosition - u).sqrMagnitude < 0.6f) {
                        _fiIn.gameObject.SetActive(false);
                        _fiState = 2;
                        _fiT = 0f;
                        SetLabel(_fiULab, "U-236 (অস্থির)", Hex("ff8787"));
                    }
                    break;
                case 2: {
                    // The jiggle runs at 2.5× clock speed, and its amplitude grows by 0.03 per
                    // second.
                    if (_fiUN != null) JiggleNucleus(_fiUN, _clock * 2.5f, 0.03f + _fiT * 0.03f, dt);
                    float wob = Mathf.Sin(_fiT * 14f) * 0.08f * (1f + _fiT);
                    // Width grows 0.35 per second and height shrinks 0.15 per second, plus a
                    // wobble of sin(14t)·0.08·(1+t). At t = 1.3 the base scale is (1.455, 0.805,
                    // 1) before the wobble.
                    _fiU.localScale = new Vector3(1f + _fiT * 0.35f + wob, 1f - _fiT * 0.15f - wob * 0.5f, 1f - wob * 0.3f);
                    if (_fiT >= 1.3f) {
                        _fiState = 3;
                        _fiT = 0f;
                        _fiU.gameObject.SetActive(false);
                        _fiULab.gameObject.SetActive(false);
                        _fiBa.gameObject.SetActive(true);
                        _fiKr.gameObject.SetActive(true);
                        // The fragments start just 0.25 either side of the nucleus, and state 3
                        // eases them outward from there.
                        _fiBa.localPosition = u + new Vector3(-0.25f, 0.05f, 0f);
                        _fiKr.localPosition = u + new Vector3(0.25f, -0.05f, 0f);
                        for (int i = 0; i < 3; i++) {
                            _fiOut[i].gameObject.SetActive(true);
                            _fiOut[i].localPosition = u;
                            float ang = Mathf.Deg2Rad * (35f + i * 55f);
                            // The three neutrons head at 35°, 90° and 145°, with their vertical
                            // part squashed by 0.7, z from -0.25 to 0.25, and a scale of 2.6.
                            // Neutron 0 gets about (2.13, 1.04, -0.65).
                            _fiOutV[i] = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang) * 0.7f, -0.25f + i * 0.25f) * 2.6f;
                        }
                        _fiFlash.gameObject.SetActive(true);
                        Burst(VP(_fiRoot, u), Hex("ffe066"), 40, 3.5f, 0.1f, 0.9f);
                        Burst(VP(_fiRoot, u), Hex("ffffff"), 20, 5f, 0.06f, 0.6f);
                        _fiDone = true;
                    }
                    break;
                }
                case 3: {
                    float p = Mathf.Min(1f, _fiT / 1.6f);
                    // This is an ease-out over 1.6 s: e = 1 - (1-p)². At p = 0.5, e = 0.75. Ba
                    // ends at (-2.35, 0.6) from u and Kr at (1.85, -1.0).
                    float e = 1f - (1f - p) * (1f - p);
                    _fiBa.localPosition = u + new Vector3(-0.25f - 2.1f * e, 0.05f + 0.55f * e, 0f);
                    _fiKr.localPosition = u + new Vector3(0.25f + 1.6f * e, -0.05f - 0.95f * e, 0f);
                    _fiBa.Rotate(0f, dt * 40f, 0f);
                    _fiKr.Rotate(0f, -dt * 50f, 0f);
                    for (int i = 0; i < 3; i++)
                        if (_fiT < 1.25f) _fiOut[i].localPosition += _fiOutV[i] * dt;
                    float fl = FiFlashAmt();
                    // The flash scale is 6·(0.4 + fl), so fl = 0 still leaves a size of 2.4. Its
                    // alpha is fl times glowStrength.
                    _fiFlash.localScale = Vector3.one * (6f * (0.4f + fl));
                    TintColor(_fiFlash.GetComponent<MeshRenderer>(), new Color(1f, 0.95f, 0.75f, fl * glowStrength));
                    // The energy text fades in over 0.5 s, holds until 3 s, then fades out by 4 s.
                    // At t = 3.5 the alpha is 0.5.
                    _fiEnergy.alpha = Mathf.Clamp01(_fiT * 2f) * (_fiT < 3f ? 1f : Mathf.Max(0f, 1f - (_fiT - 3f)));
                    // The label's active flag acts as a once-per-split guard, because the label
                    // stays on until FiReset.
                    if (_fiT > 1.2f && !_fiOutLab.gameObject.activeSelf) {
                        _fiOutLab.gameObject.SetActive(true);
                        Note(_fiMsg, "<b>ফিশন!</b> U-235 একটি ধীর নিউট্রন নিয়ে অস্থির U-236 হলো, তারপর ভেঙে Ba-141 আর Kr-92 হলো, সাথে ৩টি নতুন নিউট্রন আর প্রচুর শক্তি। ডানে ভরসংখ্যা মিলিয়ে দেখুন।",
                            _fiQ == null || _fiQ.Over || _fiQ.pick >= 0 ? 0 : 1);
                        NkUI();
                    }
                    break;
                }
            }
            // The tip is rebuilt every frame. Any state past 2 shows the split text.
            ShowTip("<b>নিউক্লিয়ার ফিশন</b> · " + (_fiState == 0 ? "নিউট্রন ছোড়ার অপেক্ষা"
                : _fiState == 1 ? "নিউট্রন যাচ্ছে"
                : _fiState == 2 ? "U-236 কাঁপছে"
                : "দুই ভাগ হলো"));
        }

        // ------------------------------------------------------------------
        //  CHAIN REACTION
        // ------------------------------------------------------------------
        private void ChClear() {
            // Neutrons are only hidden, not removed, so the pool keeps its objects for reuse.
            foreach (NkN n in _chN) if (n.t) n.t.gameObject.SetActive(false);
            foreach (NkFuel f in _chFuel) { f.cool = 0; f.flash = 0; }
            _chCount = _chFisNow = _chFisPrev = 0;
            _chPow = 0f;
            _chK = 1f;
            _chStable = 0f;
            _chWon = false;
            // Zeroing the history flattens the neutron graph back to its baseline.
            for (int i = 0; i < _chHist.Length; i++) _chHist[i] = 0f;
        }

        // reuse an idle neutron, or make a new one (up to 170)
        private NkN ChFree() {
            // The first neutron whose on flag is false is reused before any new one is created.
            foreach (NkN n in _chN) if (!n.on) return n;
            // Past 170 neutrons, or before the reactor is built, no neutron is available, and
            // ChEmit then stops early.
            if (_chN.Count >= 170 || !_chRoot) return null;
            Transform t = Glowing(_chRoot, "Neutron", 0.045f, Hex("d0ebff"), 1.8f).transform;
            NkN m = new NkN() { t = t };
            _chN.Add(m);
            return m;
        }

        private void ChEmit(Vector3 at, int n) {
            // With a moderator the speed is 1.5, and without it 4.2.
            float spd = _chMod ? 2.0f * 0.75f : 4.2f;   // a moderator slows the neutrons
            for (int i = 0; i < n; i++) {
                NkN m = ChFree();
                if (m == null) return;
                float a = Rnd(0f, Mathf.PI * 2f);
                m.on = true;
                m.life = 0f;
                // Each neutron gets a random direction in the xy plane and a speed of 0.8 to 1.2
                // times the base speed, so 1.2 to 1.8 with the moderator.
                m.v = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * spd * Rnd(0.8f, 1.2f);
                // Starting 0.12 out along its own direction keeps the neutron from appearing
                // exactly on the emitter.
                m.t.localPosition = at + m.v.normalized * 0.12f;
                m.t.gameObject.SetActive(true);
            }
        }

        // 'Shoot' -> a burst of 4 neutrons at random spots in the core
        private void ChShoot() {
            // Each of the four neutrons starts within ±1.2 by ±0.8 of the core centre. Fewer
            // appear if the pool is full.
            for (int i = 0; i < 4; i++) ChEmit(ChCore + new Vector3(Rnd(-1.2f, 1.2f), Rnd(-0.8f, 0.8f), 0f), 1);
            NkUI();
        }

        // height of the rod tips; _chRod = 1 lowers them to the bottom of the core
        private float RodTip { get { return ChCore.y + 1.35f - _chRod * ChH; } }
    }
}
