/*
 * Builds two 3D benches under _apRoot, a hydrogen fuel cell driving a propeller motor and a
 * glucose meter with a finger and magnifier, and keeps the transforms, labels and paths that the
 * animation code later moves or rewrites. BuildFcStage has to run before FcSpawn and FcCup, which
 * use _fcParts, _fcCupVessel and _fcWaterTag. BuildGlStage has to run before GlMakeHex, which
 * parents molecules to _glLensIn. The fuel-cell simulation keeps every live particle in _fcList,
 * with counters for the hydrogen and oxygen pools and for water made. FcReset clears all of them
 * and redraws the water cup through FcCup.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    /// <summary>
    /// Builds the two side workstations:
    ///
    ///   • Fuel cell — an H₂ tank feeding a membrane cell (anode, membrane,
    ///     cathode) with an air intake fan, a drain into a water cup, and a
    ///     motor with a propeller wired to the electrodes.
    ///
    /// Glucose meter — a handheld meter with a test strip, a finger carrying a
    /// blood drop, and a magnifying lens showing the inside of the strip.
    /// </summary>
    public partial class PowerLab : MonoBehaviour
    {
        /// <summary>
        /// Lays out the fuel-cell bench in _fcRoot's local space: a hydrogen tank on the left, the
        /// stacked cell in the middle, an air fan on the right, a water cup in front and a motor
        /// above. It finishes by creating twelve electron dots spread along the motor wiring.
        /// </summary>
        private void BuildFcStage()
        {
            // Everything below hangs from this node, so moving or hiding _fcRoot moves or hides
            // the whole fuel-cell bench.
            _fcRoot = Node("Fuel Cell", _apRoot).transform;
            Transform r = _fcRoot;
            Box(r, "Bench", Bench, new Vector3(0, -0.12f, 0), new Vector3(9.4f, 0.22f, 3.4f));
            ShadowBlob(r, new Vector3(0, -0.24f, 0), 10f, 4.2f);

            Material gasM = Lit("h2_tank", Hex("4dabf7", 1f), 0.7f, 0.6f, Color.black);
            Solid(r, "H2 Tank", CylMesh, gasM, new Vector3(-3.3f, 1.4f, 0.2f), new Vector3(1.1f, 2.4f, 1.1f));
            Solid(r, "Tank Dome", SphereMesh, gasM, new Vector3(-3.3f, 2.6f, 0.2f), new Vector3(1.1f, 0.7f, 1.1f));
            Solid(r, "Tank Base", SphereMesh, gasM, new Vector3(-3.3f, 0.2f, 0.2f), new Vector3(1.1f, 0.5f, 1.1f));
            Solid(r, "Valve", CylMesh, Lit("brass", Hex("c9a227", 1f), 0.8f, 0.9f, Color.black), new Vector3(-3.3f, 3.05f, 0.2f), new Vector3(0.22f, 0.3f, 0.22f));
            Solid(r, "Valve Wheel", Own(TubeAlong(Circle(0.22f, 24), 0.03f, 0.03f, 48, 8, true)),
                Lit("valve_red", Hex("e03131", 1f), 0.5f, 0.2f, Color.black), new Vector3(-3.3f, 3.25f, 0.2f));
            Tag3D(r, "H<sub>2</sub>", Color.white, 7f, new Vector3(-3.3f, 1.5f, -0.65f)).fontStyle = FontStyles.Bold;
            // The pipe runs from the valve top to (-1.62, 2.0, 0), where 2.6 - 0.6 = 2.0, which is
            // the x of the left end plate, so the hydrogen line enters the anode side of the
            // stack.
            Solid(r, "H2 Pipe", Own(TubeAlong(new[] {
                new Vector3(-3.3f, 3.1f, 0.2f), new Vector3(-3.0f, 3.4f, 0.1f), new Vector3(-2.2f, 3.2f, 0f), new Vector3(-1.75f, 2.4f, 0f), new Vector3(-1.62f, 2.6f - 0.6f, 0f),
            }, 0.07f, 0.07f, 40, 10, false)), Steel);

            Material endM = Lit("fc_end", Hex("495057", 1f), 0.6f, 0.7f, Color.black);
            // The stack is symmetric about x = 0: end plates at ±1.62, chambers at ±1.1 and the
            // membrane at 0. The electrodes use FcAnX and FcCaX, which should stay between the
            // chamber and the membrane.
            Box(r, "End Plate L", endM, new Vector3(-1.62f, 1.6f, 0), new Vector3(0.14f, 2.6f, 1.7f));
            Box(r, "End Plate R", endM, new Vector3(1.62f, 1.6f, 0), new Vector3(0.14f, 2.6f, 1.7f));
            Box(r, "Chamber L", Glass("fc_chamber", Hex("e7f5ff", 0.18f), 0.95f, Color.black), new Vector3(-1.1f, 1.6f, 0), new Vector3(0.9f, 2.4f, 1.5f));
            Box(r, "Chamber R", Glass("fc_chamber", Hex("e7f5ff", 0.18f), 0.95f, Color.black), new Vector3(1.1f, 1.6f, 0), new Vector3(0.9f, 2.4f, 1.5f));
            Box(r, "Anode", Graphite, new Vector3(FcAnX, 1.6f, 0), new Vector3(0.12f, 2.4f, 1.5f));
            Box(r, "Cathode", Graphite, new Vector3(FcCaX, 1.6f, 0), new Vector3(0.12f, 2.4f, 1.5f));
            Box(r, "Membrane", Glass("fc_membrane", Hex("ffd43b", 0.55f), 0.7f, Hex("ffd43b", 1f) * 0.15f), new Vector3(0, 1.6f, 0), new Vector3(0.18f, 2.4f, 1.5f));
            for (int i = 0; i < 4; i++)
            {
                // The index picks a corner of the plates. i=0 gives (y 0.45, z -0.75), i=1 gives
                // (0.45, 0.75), i=2 gives (2.75, -0.75) and i=3 gives (2.75, 0.75).
                float y = i < 2 ? 0.45f : 2.75f, z = i % 2 == 0 ? -0.75f : 0.75f;
                // A cylinder stands along y by default, and rolling it 90° about z lays it along
                // x, so each 3.5-long rod spans both end plates. Its bolts sit at x = ±1.73, just
                // outside the plates.
                Solid(r, "Tie Rod", CylMesh, Steel, new Vector3(0, y, z), new Vector3(0.07f, 3.5f, 0.07f), Quaternion.Euler(0, 0, 90f));
                foreach (float x in new[] { -1.73f, 1.73f }) Solid(r, "Bolt", CylMesh, Steel, new Vector3(x, y, z), new Vector3(0.16f, 0.08f, 0.16f), Quaternion.Euler(0, 0, 90f));
            }
            Tag3D(r, "অ্যানোড (−)", Hex("ff8787", 1f), 3.2f, new Vector3(-1.1f, 3.15f, -0.4f));
            Tag3D(r, "ঝিল্লি", Hex("ffd43b", 1f), 3.2f, new Vector3(0, 0.12f, -0.9f));
            Tag3D(r, "ক্যাথোড (+)", Hex("74c0fc", 1f), 3.2f, new Vector3(1.1f, 3.15f, -0.4f));

            // Air intake fan beside the right chamber
            Solid(r, "Air Duct", Own(TubeAlong(new[] { new Vector3(3.1f, 1.6f, 0f), new Vector3(1.7f, 1.6f, 0f) }, 0.4f, 0.4f, 10, 24, false)),
                Glass("duct", Hex("dee2e6", 0.25f), 0.9f, Color.black));
            // The fan is its own node, centred on the outer end of the duct, so it can be spun
            // without moving the duct.
            _fcFan = Node("Fan", r).transform;
            _fcFan.localPosition = new Vector3(3.1f, 1.6f, 0);
            for (int i = 0; i < 4; i++)
            {
                // The same X-axis rotation is applied to the offset and to the blade. For i=1, (0,
                // 0.18, 0) becomes (0, 0, 0.18), so the four blades point up, forward, down and
                // back around the fan's local x axis, which is the duct's axis.
                Box(_fcFan, "Blade", Lit("fan", Hex("adb5bd", 1f), 0.6f, 0.5f, Color.black), Quaternion.Euler(i * 90f, 0, 0) * new Vector3(0, 0.18f, 0), new Vector3(0.03f, 0.32f, 0.1f))
                    .transform.localRotation = Quaternion.Euler(i * 90f, 0, 0);
            }
            Tag3D(r, "বাতাস (O<sub>2</sub>)", Hex("e9ecef", 1f), 3.4f, new Vector3(3.1f, 2.35f, 0f));

            // Water drain + collection cup
            Solid(r, "Drain", Own(TubeAlong(new[] { new Vector3(1.1f, 0.4f, 0f), new Vector3(1.3f, 0.25f, -0.5f), new Vector3(1.9f, 0.85f, -0.95f) }, 0.05f, 0.05f, 30, 8, false)),
                Glass("drain", Hex("e7f5ff", 0.4f), 0.9f, Color.black));
            // The cup sits at the end of the drain tube, (2.15, 0, -0.95), and the water tag is
            // placed directly above it at the same x and z.
            Vessel cup = MakeBeaker(r, "Water Cup", 0.30f, 0.05f, Hex("74c0fc", 0.45f));
            cup.g.localPosition = new Vector3(2.15f, 0, -0.95f);
            // The beaker may not have a liquid renderer, so the transform is stored as null in
            // that case and later code must check it.
            _fcCupWater = cup.liquid ? cup.liquid.transform : null;
            _fcCupVessel = cup;
            // The label starts empty and gets its text from FcCup.
            _fcWaterTag = Tag3D(r, "", Hex("a5d8ff", 1f), 3.2f, new Vector3(2.15f, 1.35f, -0.95f));

            // Motor + propeller: wired to the cell's electrodes
            Vector3 mot = new Vector3(0, 4.05f, 0);
            Box(r, "Motor Stand", endM, new Vector3(0, 3.05f, 0), new Vector3(0.18f, 0.4f, 0.4f));
            Solid(r, "Motor", CylMesh, Lit("motor", Hex("ced4da", 1f), 0.75f, 0.85f, Color.black), mot, new Vector3(0.7f, 0.9f, 0.7f), Quaternion.Euler(90, 0, 0));
            Solid(r, "Motor Cap", CylMesh, Lit("motor_cap", Hex("c92a2a", 1f), 0.6f, 0.2f, Color.black), mot + new Vector3(0, 0, 0.42f), new Vector3(0.6f, 0.08f, 0.6f), Quaternion.Euler(90, 0, 0));
            Solid(r, "Shaft", CylMesh, Steel, mot + new Vector3(0, 0, -0.55f), new Vector3(0.06f, 0.3f, 0.06f), Quaternion.Euler(90, 0, 0));
            // The propeller node sits just past the shaft tip (z -0.72 from the motor centre), so
            // spinning the node turns every blade together about the shaft axis.
            _fcProp = Node("Propeller", r).transform;
            _fcProp.localPosition = mot + new Vector3(0, 0, -0.72f);
            for (int i = 0; i < 3; i++)
            {
                MeshRenderer p = Box(_fcProp, "Blade", Lit("prop", Hex("fab005", 1f), 0.55f, 0.1f, Color.black),
                    Vector3.zero, new Vector3(0.18f, 0.95f, 0.03f));
                // Blades are spaced 120° apart about the shaft and each is given an 18° pitch
                // about its own long axis.
                p.transform.localRotation = Quaternion.Euler(0, 0, i * 120f) * Quaternion.Euler(0, 18f, 0);
                // Each blade is pushed out along its rotated y by 0.47, about half its 0.95
                // length, so its root meets the hub instead of the blade centre sitting on it.
                p.transform.localPosition = p.transform.localRotation * new Vector3(0, 0.47f, 0);
            }
            Ball(_fcProp, "Hub", 0.11f, () => Lit("prop", Hex("fab005", 1f), 0.55f, 0.1f, Color.black), false);
            // The RPM readout starts with empty text and floats above the motor at y 5.05.
            _fcRpm = Tag3D(r, "", Hex("ffe066", 1f), 3.6f, new Vector3(0, 5.05f, 0));

            // Wires
            List<Vector3> w1 = Cable(r, WireBlack, 0.045f, new Vector3(FcAnX, 2.85f, 0f), new Vector3(-0.72f, 3.6f, 0.1f), mot + new Vector3(-0.38f, 0, 0.1f));
            List<Vector3> w2 = Cable(r, WireRed, 0.045f, mot + new Vector3(0.38f, 0, 0.1f), new Vector3(0.72f, 3.6f, 0.1f), new Vector3(FcCaX, 2.85f, 0f));
            // Joining the two cables gives one polyline from anode through the motor to cathode,
            // which the electron dots follow.
            _fcWire = new List<Vector3>(w1); _fcWire.AddRange(w2);
            // Only the out value is used here. The whole-wire length it stores sets the dot
            // spacing below.
            Along(_fcWire, 0f, out _fcWireLen);
            for (int i = 0; i < 12; i++)
            {
                _fcDots.Add(Glowing(r, "Electron", 0.055f, Hex("ffd43b", 1f), 1.4f));
                // Dot i starts i/12 of the way along the wire. For a 6-unit wire the starting
                // distances are 0, 0.5, 1.0 and so on up to 5.5.
                _fcDotS.Add(i / 12f * _fcWireLen);
            }
            _fcParts = Node("Particles", r).transform;
        }

        /// <summary>
        /// Returns n points evenly spaced on a circle of radius r in the XZ plane, starting on +x.
        /// With n=24 and r=0.22 the step is 15°, and point 6 is (0, 0, 0.22).
        /// </summary>
        private static Vector3[] Circle(float r, int n)
        {
            Vector3[] a = new Vector3[n];
            for (int i = 0; i < n; i++) { float t = i * Mathf.PI * 2f / n; a[i] = new Vector3(Mathf.Cos(t) * r, 0, Mathf.Sin(t) * r); }
            return a;
        }

        /// <summary>
        /// Lays out the glucose bench: a meter body tilted 8° back, a strip in its top slot, a
        /// finger that moves between a parked pose and a touch pose, and a lens that holds an
        /// enlarged view where electrons travel along _glEPath.
        /// </summary>
        private void BuildGlStage()
        {
            _glRoot = Node("Glucose Meter", _apRoot).transform;
            Transform r = _glRoot;
            Box(r, "Bench", Bench, new Vector3(0, -0.12f, 0), new Vector3(9.4f, 0.22f, 3.4f));
            ShadowBlob(r, new Vector3(-1f, -0.24f, 0), 6f, 3.4f);

            // Handheld meter body
            Transform body = Node("Meter Body", r).transform;
            body.localPosition = new Vector3(-1.4f, 1.55f, 0);
            body.localRotation = Quaternion.Euler(-8f, 0, 0);
            Solid(body, "Shell", Persist("mesh_gl_shell", () => RoundBox(1.7f, 3.0f, 0.50f, 0.22f)),
                Lit("gl_shell", Hex("343a40", 1f), 0.65f, 0.1f, Color.black));
            Solid(body, "Bezel", Persist("mesh_gl_bezel", () => RoundBox(1.4f, 1.15f, 0.06f, 0.08f)),
                Lit("gl_bezel", Hex("111315", 1f), 0.9f, 0f, Color.black), new Vector3(0, 0.55f, -0.25f));
            Box(body, "LCD", Unlit("gl_lcd_lit", Hex("b9d6a8", 1f)), new Vector3(0, 0.55f, -0.27f), new Vector3(1.22f, 0.95f, 0.02f));
            // The reading starts blank and is written by other code.
            _glScreen = Label(body, "", Hex("10200a", 1f), 9f, "Screen", false);
            _glScreen.transform.localPosition = new Vector3(0, 0.62f, -0.30f);
            _glScreen.fontStyle = FontStyles.Bold;
            _glScreen.alignment = TextAlignmentOptions.Center;
            _glScreen.outlineWidth = 0f;
            TextMeshPro unit = Label(body, "mg/dL", Hex("10200a", 1f), 3f, "Unit", false);
            unit.transform.localPosition = new Vector3(0.28f, 0.22f, -0.30f);
            unit.outlineWidth = 0f;
            // The screen texts stay flat on the meter face instead of turning to face the camera.
            foreach (Transform t in new[] { _glScreen.transform, unit.transform }) { _billboards.Remove(t); t.localRotation = Quaternion.identity; }
            for (int i = 0; i < 2; i++)
                Solid(body, "Button", CylMesh, Lit("gl_btn", Hex("868e96", 1f), 0.6f, 0.3f, Color.black),
                    new Vector3(i == 0 ? -0.35f : 0.35f, -0.65f, -0.26f), new Vector3(0.36f, 0.06f, 0.36f), Quaternion.Euler(90f, 0, 0));
            // Electrode slot + the strip assembly
            Box(body, "Slot", Lit("gl_slot", Hex("0b0c0d", 1f), 0.3f, 0, Color.black), new Vector3(0, 1.5f, 0), new Vector3(0.5f, 0.03f, 0.12f));
            _glStripT = Node("Strip", body).transform;
            _glStripT.localPosition = new Vector3(0, 1.5f, 0);
            Box(_glStripT, "Strip Base", Lit("gl_strip", Hex("f8f9fa", 1f), 0.35f, 0, Color.black), new Vector3(0, 0.55f, 0), new Vector3(0.38f, 1.2f, 0.025f));
            Box(_glStripT, "Electrode A", Lit("gold", Hex("e8b923", 1f), 0.85f, 1f, Color.black), new Vector3(-0.08f, 0.5f, -0.014f), new Vector3(0.04f, 1.05f, 0.005f));
            Box(_glStripT, "Electrode B", Lit("gold", Hex("e8b923", 1f), 0.85f, 1f, Color.black), new Vector3(0.08f, 0.5f, -0.014f), new Vector3(0.04f, 1.05f, 0.005f));
            Box(_glStripT, "Channel", Lit("gl_channel", Hex("74c0fc", 1f), 0.6f, 0, Color.black), new Vector3(0, 1.1f, -0.015f), new Vector3(0.3f, 0.06f, 0.006f));
            // The drop point is taken in world space because the strip is nested in the tilted
            // body. It is then converted into _glRoot space with InverseTransformPoint wherever
            // the finger, path and zoom line need it, so changing the body's tilt keeps them
            // aligned.
            Vector3 drop = _glStripT.TransformPoint(new Vector3(0, 1.12f, 0));

            // Finger: rigged so the drop sits at its tip, parked beside the meter
            _glFinger = Node("Finger", r).transform;
            Material skin = Lit("skin", Hex("e0a982", 1f), 0.35f, 0, Hex("3a1d10", 1f) * 0.1f);
            Solid(_glFinger, "Finger", CylMesh, skin, new Vector3(1.1f, 0, 0), new Vector3(0.5f, 2.2f, 0.5f), Quaternion.Euler(0, 0, 90f));
            Solid(_glFinger, "Tip", SphereMesh, skin, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f));
            Solid(_glFinger, "Nail", SphereMesh, Lit("nail", Hex("f3d1c2", 1f), 0.8f, 0, Color.black), new Vector3(0.22f, 0.19f, 0), new Vector3(0.45f, 0.1f, 0.36f));
            // The drop is a child of the finger, so it travels with the finger between the home
            // and touch positions.
            _glDropT = Ball(_glFinger, "Blood Drop", 0.11f, () => Lit("blood", Hex("a51111", 1f), 0.95f, 0, Hex("3a0000", 1f) * 0.4f), false).transform;
            _glDropT.localPosition = new Vector3(-0.05f, -0.27f, 0);
            // Both finger poses are offsets from the strip's drop point. The finger's own drop
            // child sits at (-0.05, -0.27, 0), so the touch offset places that bead close to the
            // strip's channel.
            _glFingerHome = _glRoot.InverseTransformPoint(drop) + new Vector3(1.4f, 0.9f, -0.30f);
            _glFingerTouch = _glRoot.InverseTransformPoint(drop) + new Vector3(0.22f, 0.36f, -0.05f);
            // The finger starts parked at the home pose, up and to the right of the strip.
            _glFinger.localPosition = _glFingerHome;

            // Handheld magnifying lens: up and to the side of the meter
            Vector3 lens = new Vector3(2.6f, 2.75f, 0);
            // The rim is a closed tube around a 1.35-radius circle in XZ, and rotating it 90°
            // about x stands it upright to face the camera along z.
            Solid(r, "Lens Rim", Own(TubeAlong(Circle(1.35f, 48), 0.07f, 0.07f, 96, 12, true)),
                Steel, lens, Vector3.one, Quaternion.Euler(90, 0, 0));
            Solid(r, "Lens Back", CylMesh, Lit("lens_back", Hex("12162a", 1f), 0.3f, 0, Color.black), lens + new Vector3(0, 0, 0.15f),
                new Vector3(2.6f, 0.02f, 2.6f), Quaternion.Euler(90, 0, 0));
            Solid(r, "Lens Glass", CylMesh, Glass("lens", Hex("e7f5ff", 0.12f), 0.98f, Color.black), lens + new Vector3(0, 0, -0.12f),
                new Vector3(2.6f, 0.02f, 2.6f), Quaternion.Euler(90, 0, 0));
            Solid(r, "Lens Handle", CylMesh, Lit("lens_handle", Hex("212529", 1f), 0.5f, 0.1f, Color.black), lens + new Vector3(0.9f, -1.6f, 0), new Vector3(0.18f, 0.9f, 0.18f), Quaternion.Euler(0, 0, 35f));

            // Lens world: the enlarged inside of the strip with its anode film
            _glLensIn = Node("Lens Inside", r).transform;
            // Only a position is set on this node, so a point local to the lens plus lens gives
            // the same point in _glRoot space, which _glEPath relies on.
            _glLensIn.localPosition = lens;
            Box(_glLensIn, "Anode Film", Lit("gold", Hex("e8b923", 1f), 0.85f, 1f, Color.black), new Vector3(0, -0.85f, 0), new Vector3(1.9f, 0.1f, 0.12f));
            Tag3D(_glLensIn, "অ্যানোড (এনজাইম স্তর)", Hex("ffe066", 1f), 3f, new Vector3(-0.2f, -1.75f, -0.30f));
            Tag3D(_glLensIn, "স্ট্রিপের ভেতরে (বড় করে)", Hex("ced4da", 1f), 3f, new Vector3(0, 2.05f, -0.30f));
            _glECount = Tag3D(_glLensIn, "", Hex("ffd43b", 1f), 3.4f, new Vector3(0, 1.62f, -0.30f));
            // The path runs in _glRoot space. It starts at two points beside the anode film inside
            // the lens, then goes to just below the blood drop and ends at the meter's screen.
            _glEPath = new List<Vector3> {
                new Vector3(-0.6f, -0.85f, -0.08f) + lens, new Vector3(-1.2f, -1.15f, -0.08f) + lens,
                _glRoot.InverseTransformPoint(drop) + new Vector3(0.05f, -0.2f, -0.06f),
                _glRoot.InverseTransformPoint(body.TransformPoint(new Vector3(0, 0.6f, -0.30f))),
            };
            // The out value stores the path's total length in _glEPathLen.
            Along(_glEPath, 0f, out _glEPathLen);
            // The faint line links the real drop on the strip to the left edge of the lens rim (x
            // -1.3 against a 1.35 radius) to show what the lens enlarges.
            Line(r, "Zoom Line", Hex("ced4da", 0.35f), 0.015f, false).SetPositions2(_glRoot.InverseTransformPoint(drop), lens + new Vector3(-1.3f, -0.4f, 0));
        }

        // Glucose molecule: C₆H₁₂O₆ — a hexagonal ring with six oxygen beads around it.
        private Transform GlMakeHex()
        {
            // Each call creates a new molecule under the lens node, so molecules exist only once
            // BuildGlStage has set _glLensIn.
            Transform g = Node("Glucose", _glLensIn).transform;
            // Turning this rectangle profile (radius 0 to 0.16, thickness 0.1) through six
            // segments gives a flat hexagonal disc.
            Mesh ring = Persist("mesh_hex", () => Lathe("Hex", new[] {
                new Vector2(0f, -0.05f), new Vector2(0.16f, -0.05f), new Vector2(0.16f, 0.05f), new Vector2(0f, 0.05f),
            }, 6));
            // The 90° x rotation turns the disc into the XY plane, the same plane the oxygen beads
            // are placed in.
            Solid(g, "Ring", ring, Lit("glucose", Hex("f8f9fa", 1f), 0.7f, 0, Color.black), Vector3.zero, Vector3.one, Quaternion.Euler(90f, 0, 0));
            for (int a = 0; a < 6; a++)
            {
                // The beads sit 60° apart at radius 0.22, just outside the ring's 0.16 edge. For
                // a=1 the bead is at (0.11, 0.19, 0).
                float an = a * Mathf.PI / 3f;
                Ball(g, "OH", 0.04f, () => Lit("oxygen", Hex("e03131", 1f), 0.8f, 0, Color.black), false).transform.localPosition = new Vector3(Mathf.Cos(an) * 0.22f, Mathf.Sin(an) * 0.22f, 0);
            }
            Label(g, "C<sub>6</sub>H<sub>12</sub>O<sub>6</sub>", Hex("e9ecef", 1f), 1.9f, "Label").transform.localPosition = new Vector3(0, 0.33f, -0.05f);
            Realize(g);
            return g;
        }

        // ================= fuel-cell simulation =================

        private void FcSpawn(int kind, Vector3 at, Vector3 to, float sp)
        {
            // The kind code picks the model and its scale. 0 is an H2 molecule, 1 is a hydrogen
            // ion, 2 is an O2 molecule, and any other value is water, scaled to 0.42 for kind 3
            // and 0.5 otherwise.
            Transform t;
            switch (kind)
            {
                case 1:
                    { EIon a = MakeIon(_fcParts, "H", 2.2f); a.t.localScale = Vector3.one * 0.8f; t = a.t; break; }
                // Molecules get a random starting rotation so repeated spawns do not look
                // identical, while ions keep their default orientation.
                case 0: { Mol m = MkMol(_fcParts, "H2"); m.g.localScale = Vector3.one * 0.5f; t = m.g; t.localRotation = Random.rotation; break; }
                case 2: { Mol m = MkMol(_fcParts, "O2"); m.g.localScale = Vector3.one * 0.5f; t = m.g; t.localRotation = Random.rotation; break; }
                default: { Mol m = MkMol(_fcParts, "H2O"); m.g.localScale = Vector3.one * (kind == 3 ? 0.42f : 0.5f); t = m.g; t.localRotation = Random.rotation; break; }
            }
            // The at position is local to _fcParts, which sits at the fuel-cell origin, so it uses
            // the same coordinates as the stack layout above.
            t.localPosition = at;
            Realize(t);
            // The new record keeps its transform, kind, target point and speed so the per-frame
            // code can move it toward the target.
            _fcList.Add(new FcP { t = t, kind = kind, to = to, sp = sp });
        }

        /// <summary>
        /// Counts the particles of one kind whose wait flag matches, for example how many O2
        /// molecules are parked versus still moving.
        /// </summary>
        private int FcCount(int kind, bool wait)
        {
            int n = 0;
            foreach (FcP p in _fcList) if (p.kind == kind && p.wait == wait) n++;
            return n;
        }

        private void FcReset()
        {
            // The transform is checked first because an entry's object may already have been
            // destroyed.
            foreach (FcP p in _fcList) if (p.t) Zap(p.t.gameObject);
            _fcList.Clear();
            // The hydrogen pool, oxygen pool and water counter are all zeroed, and _fcI is zeroed
            // as well, so a restart begins from an empty cell.
            _fcHPool = _fcOPool = _fcWater = 0;
            _fcI = 0f;
            // Redrawing the cup after zeroing the water count drains it back to its base level.
            FcCup();
        }

        private void FcCup()
        {
            // The level rises 0.035 per water molecule from a base of 0.05 and stops at 0.85. With
            // 10 molecules it is 0.40, and from 23 molecules on it stays at 0.85.
            if (_fcCupVessel != null) SetLevel(_fcCupVessel, Mathf.Min(0.85f, 0.05f + _fcWater * 0.035f));
            // The label shows the same _fcWater count as the cup level, with the number passed
            // through PowerContent.Bn.
            SetLabel(_fcWaterTag, "পানি: " + PowerContent.Bn(_fcWater) + " অণু", Hex("a5d8ff", 1f));
        }
    }
}
