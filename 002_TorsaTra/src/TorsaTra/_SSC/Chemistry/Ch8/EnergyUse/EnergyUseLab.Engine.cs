/*
 * Builds the engine half of the engine and photosynthesis stage and resets that stage's
 * references. ClearEpRefs empties the lists and nulls the fields the engine and photosynthesis
 * parts keep, such as stripes, meters, leaves, question flows and buttons. BuildEpStage runs
 * BuildEngine and then BuildPhoto. BuildEngine places every part under one root at EnOff. It keeps
 * handles to the moving parts (piston, rod, flywheel, crank pin, gas, spark, glow, wheel, stripes)
 * in fields. Rubber, DarkSteel and LeafM fetch a material or mesh by name key on each access.
 */
using UnityEngine;
using static TorsaTra._SSC.Chemistry.Ch8.EnergyUse.UseContent;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    public partial class EnergyUseLab
    {
        // ================================================================ reset
        void ClearEpRefs()
        {
            // BuildEngine appends to _enStripes, so clearing first keeps a second build from
            // adding to the old list.
            _enStripes.Clear();
            _enSankM.Clear();
            _phMeters.Clear();
            _phP.Clear();
            _phC.Clear();
            _phW.Clear();
            _phO.Clear();
            _phG.Clear();
            _phLeaves.Clear();
            _phLeafR.Clear();
            _phRoots.Clear();
            _phTbl.Clear();
            _enQ = _phQ = null;
            _epAsk = null;
            _epModes = _enFuelPills = null;
            _enDown = _enUp = _phLightBtn = _phWaterBtn = _phEatBtn = null;
        }

        Material Rubber { get { return Lit("rubber_tire", Hex("212529"), 0.2f); } }
        Material DarkSteel { get { return Lit("dark_steel", Hex("5c5f66"), 0.6f, 0.7f); } }

        // =====================================================================================
        //  ইঞ্জিন + সালোকসংশ্লেষণ মডেল বানানো
        // =====================================================================================
        void BuildEpStage()
        {
            BuildEngine();
            BuildPhoto();
        }

        void BuildEngine()
        {
            // Every part below is parented to this root, so EnOff shifts the whole model.
            _enRoot = Node("Engine Model", _view).transform;
            _enRoot.localPosition = EnOff;
            Transform er = _enRoot;
            // মেঝে
            Box(er, "Floor", Lit("bench", Hex("2b2f36"), 0.35f, 0.1f), new Vector3(0.4f, -2.45f, 0f), new Vector3(10f, 0.2f, 3f));

            // সিলিন্ডার + সিলিন্ডার হেড
            Cyl(er, "Cylinder", Glass("cyl_glass", Hex("d0e4ff", 0.16f), 0.95f), new Vector3(EnCX, 1.65f, 0f), new Vector3(1.76f, 3f, 1.76f), Quaternion.identity);
            Box(er, "Cylinder Head", Steel, new Vector3(EnCX, 3.3f, 0f), new Vector3(2.1f, 0.35f, 1.9f));
            Cyl(er, "Spark Plug", Lit("ceramic", Hex("f1f3f5"), 0.7f), new Vector3(EnCX, 3.7f, 0f), new Vector3(0.2f, 0.6f, 0.2f), Quaternion.identity);
            _enSpark = Glow(er, Hex("74c0fc"), 1.4f, "Spark", false);
            _enSpark.localPosition = new Vector3(EnCX, 3f, 0f);
            _enHeadGlow = Glow(er, Hex("ff922b"), 3.2f, "Combustion Glow", false);
            _enHeadGlow.localPosition = new Vector3(EnCX, 2.6f, 0.6f);

            // পিস্টন ও পিস্টন রিং
            _enPiston = Cyl(er, "Piston", Lit("piston", Hex("adb5bd"), 0.8f, 0.85f), Vector3.zero, new Vector3(1.68f, 0.5f, 1.68f), Quaternion.identity).transform;
            for (int i = 0; i < 2; i++)
            {
                GameObject ring = Ring(_enPiston, "Piston Ring", 0.505f, 0.02f, Hex("495057"), false);
                ring.transform.localPosition = new Vector3(0f, 0.2f - i * 0.28f, 0f);
                ring.transform.localScale = Vector3.one;
            }
            // The gas column's radius of 1.64 sits just inside the 1.76 cylinder.
            _enGas = Cyl(er, "Gas", Unlit("gas_add", Color.white, true, null, true), new Vector3(EnCX, 2f, 0f), new Vector3(1.64f, 1f, 1.64f), Quaternion.identity);

            // সংযোগকারী দণ্ড + ফ্লাইহুইল + ক্র্যাঙ্কপিন
            _enRod = MeshObj(er, "Connecting Rod", CylMesh, Steel, Vector3.one, false).transform;
            _enFly = Node("Flywheel", er).transform;
            _enFly.localPosition = new Vector3(EnCX, EnCY, -0.45f);
            // A 90° turn about X makes the disc face along Z. The five holes sit 72° apart on
            // radius 0.95.
            Cyl(_enFly, "Disc", Lit("flywheel", Hex("9aa3ad"), 0.7f, 0.8f), Vector3.zero, new Vector3(2.9f, 0.28f, 2.9f), Quaternion.Euler(90f, 0f, 0f));
            for (int i = 0; i < 5; i++)
            {
                float ang = i / 5f * Mathf.PI * 2f;
                Cyl(_enFly, "Hole", Lit("hole", Hex("212529"), 0.2f), new Vector3(Mathf.Cos(ang) * 0.95f, Mathf.Sin(ang) * 0.95f, -0.02f), new Vector3(0.4f, 0.3f, 0.4f), Quaternion.Euler(90f, 0f, 0f));
            }
            _enPin = Ball(er, "Crank Pin", 0.14f, () => Steel).transform;

            // পাইপ: ধোঁয়া বেরোনোর পাইপ ও জ্বালানি-বাতাস দেওয়ার পাইপ
            Rods(er, "Exhaust Pipe", DarkSteel, 0.26f, new Vector3(-0.79999995f, 3.3f, 0f), new Vector3(0.100000024f, 3.3f, 0f), new Vector3(0.100000024f, 4.3f, 0f));
            Rods(er, "Intake Pipe", Lit("intake", Hex("2f9e44"), 0.5f, 0.4f), 0.2f, new Vector3(-2.8f, 3.3f, 0f), new Vector3(-3.6f, 3.3f, 0f), new Vector3(-3.6f, 4.1f, 0f));
            Tag3D(er, "স্পার্ক প্লাগ", Hex("a5d8ff"), 3.6f, new Vector3(EnCX, 4.25f, 0f));
            Tag3D(er, "জ্বালানি + বাতাস", Hex("8ce99a"), 3.6f, new Vector3(-3.6f, 4.45f, 0f));
            Tag3D(er, "ধোঁয়া", Hex("ced4da"), 3.6f, new Vector3(0.100000024f, 4.75f, 0f));
            Tag3D(er, "পিস্টন", Hex("dee2e6"), 3.6f, new Vector3(-0.3499999f, 1.2f, 0f));
            Tag3D(er, "ফ্লাইহুইল", Hex("dee2e6"), 3.6f, new Vector3(EnCX, -2.55f, 1.3f));

            // গাড়ির চাকা + বেল্ট
            _enWheel = Node("Car Wheel", er).transform;
            _enWheel.localPosition = new Vector3(2.7f, -1.25f, 0f);
            Solid(_enWheel, "Tire", Persist("mesh_tire", () => TubeMesh(0.85f, 0.85f, 0.3f, 64, 16)), Rubber, Vector3.zero, Vector3.one, Quaternion.Euler(90f, 0f, 0f), false);
            Cyl(_enWheel, "Hub", Lit("hub", Hex("ced4da"), 0.85f, 0.9f), Vector3.zero, new Vector3(1.1f, 0.2f, 1.1f), Quaternion.Euler(90f, 0f, 0f));
            for (int i = 0; i < 5; i++)
            {
                float ang = i / 5f * Mathf.PI * 2f;
                // Turning each spoke's long Y axis by ang+90° lines it up with the radius at angle
                // ang. Spoke centres lie on radius 0.3.
                Solid(_enWheel, "Spoke", BoxMesh, DarkSteel, new Vector3(Mathf.Cos(ang) * 0.3f, Mathf.Sin(ang) * 0.3f, 0f), new Vector3(0.1f, 0.62f, 0.24f), Quaternion.Euler(0f, 0f, ang * Mathf.Rad2Deg + 90f), false);
            }
            // The belt runs to the wheel root's position, at z −0.45, the same depth as the
            // flywheel.
            Rods(er, "Belt", Rubber, 0.1f, new Vector3(-1.5f, EnCY, -0.45f), new Vector3(2.7f, -1.25f, -0.45f));
            // চাকার সামনে রাস্তার দাগ
            for (int i = 0; i < 7; i++)
            {
                // Seven stripes sit from x 0.3 to 6.9, 1.1 apart, and are kept in _enStripes.
                Transform st = Box(er, "Road Stripe", Lit("stripe", Hex("ffe066"), 0.3f, 0f, Hex("ffe066") * 0.3f), new Vector3(0.3f + i * 1.1f, -2.33f, 0.9f), new Vector3(0.6f, 0.03f, 0.12f)).transform;
                _enStripes.Add(st);
            }
        }

        Mesh LeafM { get { return Persist("mesh_leaf", () => LeafMesh(1.15f, 0.7f, 0.18f, 12)); } }
    }
}
