using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch11.Fossils
{
    public partial class FossilLab
    {
        // ==========================================================
        //  Nucleus builder (shared by the chamber model and the big
        //  carbon-14 stage model).
        //  Balls are placed on a Fibonacci spiral filling a sphere,
        //  with protons and neutrons evenly interleaved.
        //  C-14 is 6p + 8n (Z = 6, A = 14).
        // ==========================================================

        void NucleonMats()
        {
            _pMat = Lit("proton", CProton, 0.62f, 0.08f, Hex("5a0012") * 0.6f);
            _nMat = Lit("neutron", CNeutron, 0.58f, 0.1f, Hex("101420") * 0.6f);
        }
        // Positions for n balls: Fibonacci spiral with a cube-root radius,
        // so the balls fill the sphere evenly at any count.
        static List<Vector3> Slots(int a, float r0)
        {
            var pos = new List<Vector3>();
            // The outer radius grows with the cube root of the count, which keeps the packing
            // density even. For a = 14 and r0 = 1 it is about 2.77.
            float shell = r0 * 1.15f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int k = 0; k < a; k++)
            {
                float ph = Mathf.Acos(1f - 2f * (k + 0.5f) / a);
                float th = Mathf.PI * (1f + Mathf.Sqrt(5f)) * k;
                // The radius follows the cube root of k/a so that equal volumes hold equal counts;
                // a single ball sits at the centre.
                float rr = (a == 1) ? 0f : shell * Mathf.Pow((k + 0.5f) / a, 1f / 3f);
                pos.Add(rr * new Vector3(Mathf.Sin(ph) * Mathf.Cos(th), Mathf.Cos(ph),
                    Mathf.Sin(ph) * Mathf.Sin(th)));
            }
            return pos;
        }
        // Builds the balls of a nucleus under the given parent.
        List<Nucleon> MakeNucleus(Transform parent, int protons, int count, float r)
        {
            var list = new List<Nucleon>();
            List<Vector3> pos = Slots(count, r);

            for (int i = 0; i < count; i++)
            {
                // Interleave protons and neutrons evenly.
                bool isP = Mathf.FloorToInt((i + 1f) * protons / count) > Mathf.FloorToInt((float)i * protons / count);
                MeshRenderer mr = Ball(parent, (isP ? "Proton " : "Neutron ") + (i + 1).ToString("00"), r,
                    () => isP ? _pMat : _nMat, true);
                mr.transform.localPosition = pos[i];
                list.Add(new Nucleon { r = mr, home = pos[i], p = isP, ph = i * 1.7f });
            }
            return list;
        }
        // Restores every ball to its home position, material, size and tint.
        void ResetNucleus(List<Nucleon> list, float r)
        {
            foreach (Nucleon n in list)
            {
                if (!n.r)
                {
                    continue;
                }
                // The proton flag is read back from the name that MakeNucleus gave, so renaming a
                // ball changes its type.
                n.p = n.r.name.StartsWith("Proton");
                n.gone = false;
                n.flash = 0f;
                n.r.gameObject.SetActive(true);
                n.r.sharedMaterial = n.p ? _pMat : _nMat;
                n.r.transform.localPosition = n.home;
                n.r.transform.localScale = Vector3.one * (r * 2f);
                Tint(n.r, n.p ? CProton : CNeutron, n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f);
            }
        }

        void JiggleNucleus(List<Nucleon> list, float t, float amp, float dt)
        {
            foreach (Nucleon n in list)
            {
                if (!n.r || n.gone)
                {
                    continue;
                }
                n.r.transform.localPosition = n.home + new Vector3(
                    Mathf.Sin(t * 9f + n.ph), Mathf.Cos(t * 11f + n.ph), Mathf.Sin(t * 7f + n.ph * 2f)) * amp;
                if (n.flash <= 0f)
                {
                    continue;
                }
                // The flash fades from 1 to 0 in about 0.71 s; a ball with no flash skips the
                // retint.
                n.flash = Mathf.Max(0f, n.flash - dt * 1.4f);
                Color col = n.p ? CProton : CNeutron;
                Tint(n.r, col, Color.Lerp(n.p ? Hex("5a0012") * 0.6f : Hex("101420") * 0.6f, Hex("ff2b55") * 2.2f, n.flash));
            }
        }
    }
}
