/*
 * Builds ball-and-stick models of NH3, HCl, H2, CO2, H2O and CH4 under a new empty root
 * GameObject, placing every part in the root's local space. Each builder places atoms through Atom
 * and links them through Bond. Both helpers create Unity primitives, strip their colliders and
 * colour each renderer through a MaterialPropertyBlock, so all atoms can share one material. The
 * root is returned without a parent or added scripts, and the caller positions and scales it.
 */
using UnityEngine;

namespace DalnoTo.Diffusion3D
{
    /// <summary>Builds simple ball-and-stick molecule models from primitives.</summary>
    public static class MoleculeFactory
    {
        /// <summary>
        /// Nitrogen sits at the origin with three hydrogens 0.10 below it, 0.28 out from the
        /// vertical and about 120° apart around it, forming a low pyramid.
        /// </summary>
        public static GameObject BuildAmmonia(Material atomMat, Material bondMat)
        {
            var root = new GameObject("NH3");
            Atom(root, "N", Vector3.zero, 0.20f, N_COL, atomMat);
            Vector3[] hs = { new Vector3(0.28f, -0.10f, 0f), new Vector3(-0.14f, -0.10f, 0.24f), new Vector3(-0.14f, -0.10f, -0.24f) };
            foreach (var h in hs)
            {
                Atom(root, "H", h, 0.20f, H_COL, atomMat);
                Bond(root, Vector3.zero, h, 0.045f, bondMat);
            }
            return root;
        }

        public static GameObject BuildHCl(Material atomMat, Material bondMat)
        {
            var root = new GameObject("HCl");
            // Cl and H sit 0.38 apart on the x axis; the Cl sphere is about twice the size of the
            // H sphere.
            Vector3 cl = new Vector3(0.16f, 0, 0), h = new Vector3(-0.22f, 0, 0);
            Atom(root, "Cl", cl, 0.36f, CL_COL, atomMat);
            Atom(root, "H",  h,  0.17f, H_COL, atomMat);
            Bond(root, cl, h, 0.045f, bondMat);
            return root;
        }

        public static GameObject BuildHydrogen(Material atomMat, Material bondMat)
        {
            var root = new GameObject("H2");
            Vector3 a = new Vector3(0.15f, 0,0), b = new Vector3(-0.15f,0,0);
            Atom(root, "H", a, 0.19f, H_COL, atomMat);
            Atom(root, "H", b, 0.19f, H_COL, atomMat);
            Bond(root, a,b,0.05f, bondMat);
            return root;
        }

        public static GameObject BuildCarbonDioxide(Material atomMat, Material bondMat)
        {
            var root = new GameObject("CO2");
            // Linear layout: both oxygens sit 0.30 from carbon on opposite sides along x.
            Vector3 c = new Vector3(0,0,0), o1 = new Vector3(0.30f,0,0), o2 = new Vector3(-0.30f,0,0);
            Atom(root, "C", c,  0.24f, C_COL, atomMat);
            Atom(root, "O", o1, 0.27f, O_COL, atomMat);
            Atom(root, "O", o2, 0.27f, O_COL, atomMat);
            Bond(root, c,o1,0.055f,bondMat);
            Bond(root, c,o2,0.055f,bondMat);
            return root;
        }

        public static GameObject BuildWater(Material atomMat, Material bondMat)
        {
            var root = new GameObject("H2O");
            // Each hydrogen is placed at plus or minus this angle from the x axis, so the H–O–H
            // angle is about 104.5°, with both hydrogens 0.28 from oxygen.
            float angle = 0.91193455f; // ~52.25 degrees
            Vector3 o = new Vector3(0,0,0);
            Vector3 h1 = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 0.28f;
            Vector3 h2 = new Vector3(Mathf.Cos(angle), -Mathf.Sin(angle), 0f) * 0.28f;
            Atom(root, "O", o, 0.28f, O_COL, atomMat);
            Atom(root, "H", h1, 0.17f, H_COL, atomMat);
            Atom(root, "H", h2, 0.17f, H_COL, atomMat);
            Bond(root, o, h1, 0.045f, bondMat);
            Bond(root, o, h2, 0.045f, bondMat);
            return root;
        }

        public static GameObject BuildMethane(Material atomMat, Material bondMat)
        {
            var root = new GameObject("CH4");
            // Four alternating corners of a cube, normalized, point to the corners of a regular
            // tetrahedron around the carbon.
            Vector3[] dirs = {
                new Vector3(1, 1, 1).normalized, new Vector3(1, -1, -1).normalized,
                new Vector3(-1, 1, -1).normalized, new Vector3(-1, -1, 1).normalized
            };
            Atom(root, "C", Vector3.zero, 0.24f, C_COL, atomMat);
            foreach (var d in dirs)
            {
                Vector3 p = d * 0.30f;
                Atom(root, "H", p, 0.17f, H_COL, atomMat);
                Bond(root, Vector3.zero, p, 0.045f, bondMat);
            }
            return root;
        }

        private static void Atom(GameObject parent, string label, Vector3 pos, float radius, Color color, Material baseMat)
        {
            // Unity's primitive sphere has diameter 1, so the radius value used as scale becomes
            // the sphere's diameter in root units.
            var a = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            a.name = label;
            a.transform.SetParent(parent.transform, false);
            a.transform.localPosition = pos;
            a.transform.localScale = Vector3.one * radius * 1f; 
            // Colliders are removed so the models take no part in physics or raycasts.
            SafeDestroy(a.GetComponent<Collider>());
            var r = a.GetComponent<MeshRenderer>();
            // Without a material, the primitive keeps its default material, but the colour block
            // is still applied.
            if (baseMat != null) r.sharedMaterial = baseMat;
            // A property block colours this renderer alone without instancing the shared material.
            // _BaseColor and _EmissionColor are URP Lit property names, and emission is set to 30%
            // of the base colour.
            var mpb = new MaterialPropertyBlock();
            mpb.SetColor("_BaseColor", color);
            mpb.SetColor("_EmissionColor", color * 0.30f);
            r.SetPropertyBlock(mpb);
        }

        private static void Bond(GameObject parent, Vector3 a, Vector3 b, float radius, Material bondMat)
        {
            // Unity's cylinder primitive is 2 units tall along local Y with diameter 1, which is
            // why the y scale is length × 0.5 and the x/z scale is radius × 2.
            var bond = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            bond.name = "bond";
            bond.transform.SetParent(parent.transform, false);
            SafeDestroy(bond.GetComponent<Collider>());
            Vector3 m = (a + b) * 0.5f;
            float length = Vector3.Distance(a,b);
            bond.transform.localPosition = m;
            bond.transform.localScale = new Vector3(radius * 2f, length * 0.5f, radius * 2f);
            // Turns local Y onto the a→b direction; the length guard avoids normalizing a zero
            // vector when both ends coincide.
            if (length > 0.0001f) bond.transform.localRotation = Quaternion.FromToRotation(Vector3.up, (b-a).normalized);
            // Bonds are tinted only when a bond material is given; otherwise they keep the
            // primitive's default material and colour.
            if (bondMat != null)
            {
                var r = bond.GetComponent<MeshRenderer>();
                r.sharedMaterial = bondMat;
                var mpb = new MaterialPropertyBlock();
                mpb.SetColor("_BaseColor", BOND);
                r.SetPropertyBlock(mpb);
            }
        }

        private static void SafeDestroy(Object o)
        {
            if (o == null) return;
            // Destroy is deferred and meant for play mode; in edit mode DestroyImmediate removes
            // the component at once.
            if (Application.isPlaying) Object.Destroy(o);
            else Object.DestroyImmediate(o);
        }

        /// <summary>
        /// Per-element colours applied through property blocks; BOND tints every cylinder.
        /// </summary>
        private static readonly Color N_COL = new Color(0.20f, 0.34f, 0.96f);
        private static readonly Color H_COL = new Color(0.95f, 0.96f, 1.00f);
        private static readonly Color CL_COL = new Color(0.28f, 0.92f, 0.32f);
        private static readonly Color C_COL  = new Color(0.22f, 0.23f, 0.26f);
        private static readonly Color O_COL  = new Color(0.92f, 0.24f, 0.22f);
        private static readonly Color BOND = new Color(0.72f, 0.75f, 0.82f);
    }
}
