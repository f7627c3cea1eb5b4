using System.Collections.Generic;
using UnityEngine;

namespace PhysicsSim
{
    /// <summary>
    /// day 10/10/2026: placeholder procedural car
    /// </summary>
    [RequireComponent(typeof(CarController))]
    public class ProceduralCar : MonoBehaviour
    {
        [Header("Body")]
        public Vector3 bodySize = new Vector3(2.2f, 0.6f, 1.0f);
        public Vector3 cabinSize = new Vector3(1.1f, 0.55f, 0.85f);
        public Color bodyColor = new Color(0.15f, 0.83f, 0.88f);   // cyan
        public Color cabinColor = new Color(0.74f, 0.96f, 0.98f);  // light

        [Header("Wheels")]
        public float wheelRadius = 0.35f;
        public float wheelWidth = 0.22f;
        public Color wheelColor = new Color(0.04f, 0.08f, 0.15f);

        void Awake()
        {
            BuildCar();
        }

        void BuildCar()
        {
            var wheelTransforms = new List<Transform>();

            // --- body (flat box) ---
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Body";
            body.transform.SetParent(transform, worldPositionStays: false);
            // The body sits on top of the wheels: its base is at the wheel height wheelRadius, so
            // its centre is raised by a further half its height.
            body.transform.localPosition = new Vector3(0f, wheelRadius + bodySize.y * 0.5f, 0f);
            body.transform.localScale = bodySize;
            Paint(body, bodyColor);

            // --- cabin (smaller box on top, slightly towards the back) ---
            var cabin = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cabin.name = "Cabin";
            cabin.transform.SetParent(transform, worldPositionStays: false);
            // The cabin sits on top of the body, shifted 0.15 toward -X, which is taken here as
            // the rear.
            cabin.transform.localPosition = new Vector3(-0.15f,
                                                        wheelRadius + bodySize.y + cabinSize.y * 0.5f,
                                                        0f);
            cabin.transform.localScale = cabinSize;
            Paint(cabin, cabinColor);

            // --- 4 wheels (CYLINDERS, not spheres even if to a blob) ---
            // Wheel centres sit on the GROUND (y = wheelRadius) so the car's own
            // root origin -- where the spline driver is parked -- is already
            // grounded and path-centred. Children sit at local y = wheelRadius.
            float halfBodyW = bodySize.x * 0.32f;    // front/rear axle distance from centre
            // This is the offset along Z, the width axis; 0.55 × 1.0 puts the wheels slightly
            // outside the body's half-width of 0.5.
            float halfBodyL = bodySize.z * 0.55f;    // left/right axle distance from centre
            // A Unity cylinder's axis is Y, so it needs one 90 deg turn about X
            // to lie on its side (wheel axle along Z) -- see MakeWheel().
            wheelTransforms.Add(MakeWheel("Wheel_FR",
                new Vector3(halfBodyW, wheelRadius, halfBodyL)));
            wheelTransforms.Add(MakeWheel("Wheel_FL",
                new Vector3(halfBodyW, wheelRadius, -halfBodyL)));
            wheelTransforms.Add(MakeWheel("Wheel_RR",
                new Vector3(-halfBodyW, wheelRadius, halfBodyL)));
            wheelTransforms.Add(MakeWheel("Wheel_RL",
                new Vector3(-halfBodyW, wheelRadius, -halfBodyL)));

            // Hand the wheels over to the CarController component.
            var cc = GetComponent<CarController>();
            // CarController receives the four wheel transforms in FR, FL, RR, RL order and the
            // same radius, presumably for rolling them.
            cc.wheels = wheelTransforms.ToArray();
            cc.wheelRadius = wheelRadius;
        }

        Transform MakeWheel(string name, Vector3 localPos)
        {
            var w = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            w.name = name;
            w.transform.SetParent(transform, worldPositionStays: false);
            w.transform.localPosition = localPos;
            // The 90° turn about X turns the cylinder's Y axis onto Z, which puts the wheel axle
            // across the car's length rather than along it.
            w.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            // Cylinder diameter = 2 * wheelRadius so it rests on the ground
            // (its origin is at y = wheelRadius in local space); thin width.
            w.transform.localScale = new Vector3(wheelRadius * 2f,
                                                 wheelWidth * 0.5f,
                                                 wheelRadius * 2f);
            Paint(w, wheelColor);
            return w.transform;
        }

        static void Paint(GameObject go, Color c)
        {
            var renderer = go.GetComponent<MeshRenderer>();
            // Use the URP Lit shader if available, fall back to Standard.
            Shader sh = Shader.Find("Universal Render Pipeline/Lit") ??
                        Shader.Find("Standard") ??
                        Shader.Find("Sprites/Default");
            var mat = new Material(sh) { color = c };
            // Some shaders use _BaseColor
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
            // Each part gets its own new material, so the materials are not shared and are not
            // destroyed here.
            renderer.sharedMaterial = mat;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }
}
