using UnityEngine;
using System.Collections.Generic;

namespace TorsaTra._SSC.Chemistry.Ch8.EnergyUse
{
    // Helpers that the lab's pieces call.
    public partial class EnergyUseLab
    {
        // The values of the static fields that the pieces declare and read but never set.
        static EnergyUseLab()
        {
            CPink = Hex("f1a7b4", 1f); CPos = Hex("ff6b6b", 1f); CNeg = Hex("74c0fc", 1f); CLeaf = Hex("8ce99a", 1f); CLabel = Hex("342025", 1f);
            T4 = new[] { new Vector3(0f, 2.05f, 0f), new Vector3(-1.75f, -1.95f, 0.9f), new Vector3(1.75f, -1.95f, 0.9f), new Vector3(0f, -1.95f, -1.9f) };
            PL3 = new[] { new Vector3(0f, 2.1f, 0f), new Vector3(-1.85f, -1.9f, 0f), new Vector3(1.85f, -1.9f, 0f) };
            PYR = new[] { new Vector3(0f, 2.1f, 0f), new Vector3(-1.8f, -1.85f, 0.75f), new Vector3(1.8f, -1.85f, 0.75f),
                          new Vector3(-1.8f, -1.85f, -0.75f), new Vector3(1.8f, -1.85f, -0.75f) };
            CProton = Hex("e8365a"); CNeutron = Hex("aab3c5"); CAlpha = Hex("ff9f43"); CBeta = Hex("4dabf7"); CGamma = Hex("8ce99a");
            CHalo = Hex("ffb300");
            GCorners = new Vector3[4]; GCorners2 = new Vector3[4];
            ColorId = Shader.PropertyToID("_BaseColor"); LegacyColorId = Shader.PropertyToID("_Color"); EmissionId = Shader.PropertyToID("_EmissionColor");
            StarTints = new[] { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
            LCol = new[] { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
            LSoft = new[] { Hex("16304f"), Hex("17361f"), Hex("40280f"), Hex("2c2350") };
            CElectron = Hex("4dabf7"); CIsoA = Hex("4dabf7"); CIsoB = Hex("ff922b"); COrange = Hex("ffa94d");
            // The six exhaust gases in FuFrac.g order: complete burning, water, the two of
            // incomplete burning, then the impurities' oxides.
            FuGas = new[] { "CO2", "H2O", "CO", "C", "SO2", "NO2" };
            FuGasName = new[] { "CO<sub>2</sub>", "জলীয় বাষ্প", "CO (বিষাক্ত)", "কালি (ঝুল)", "SO<sub>2</sub> (বিষাক্ত)", "NO<sub>x</sub> (বিষাক্ত)" };
            FuGasCol = new[] { "ced4da", "a5d8ff", "ff8787", "343a40", "ffd43b", "e8590c" };
            EnStroke = new[] { "১ · গ্রহণ", "২ · সংকোচন", "৩ · দহন ও কাজ", "৪ · নির্গমন" };
        }

        // Solid with the defaults its callers leave out: at the origin, unit scale, no rotation.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat)
            => Solid(parent, objName, mesh, mat, Vector3.zero, Vector3.one, Quaternion.identity);
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);

        // A hidden pool of n molecules of one species for the photosynthesis model to fly.
        void PoolN(List<PhFly> pool, string sp, int n, float scale)
        {
            for (int i = 0; i < n; i++)
            {
                Mol m = MkMol(_phRoot, sp);
                m.g.localScale = Vector3.one * scale;
                m.g.gameObject.SetActive(false);
                pool.Add(new PhFly { t = m.g });
            }
        }

        // The greenhouse model: the Earth with its ice caps, the atmosphere shell, the Sun, a pool
        // of light rays and the CO2 molecules that the ppm setting shows.
        void BuildGreenhouse()
        {
            _grRoot = Node("Greenhouse Model", _view, false).transform;
            _grRoot.localPosition = GrOff;
            _grEarth = Ball(_grRoot, "Earth", GrER, () => Lit("gr_earth", Hex("2f9e44"), 0.4f)).transform;
            _grAtm = Ball(_grRoot, "Atmosphere", GrAR, () => Glass("gr_atm", Hex("74c0fc", 0.15f)));
            _grIce = Lit("gr_ice", Hex("f1f3f5"), 0.7f);
            _grCapNR = Solid(_grEarth, "North Cap", SphereMesh, _grIce);
            _grCapSR = Solid(_grEarth, "South Cap", SphereMesh, _grIce, Vector3.zero, Vector3.one, Quaternion.Euler(180f, 0f, 0f));
            _grCapN = _grCapNR.transform; _grCapS = _grCapSR.transform;
            Glow(_grRoot, Hex("ffe066"), 1.4f, "Sun").localPosition = GrSun;
            for (int i = 0; i < 24; i++)
            {
                Transform g = Glow(_grRoot, Hex("ffe066"), 0.4f, "Photon");
                g.gameObject.SetActive(false);
                _grPh.Add(new Photon { t = g, r = g.GetComponent<MeshRenderer>() });
            }
            for (int i = 0; i < 12; i++)
            {
                Mol m = MkMol(_grRoot, "CO2");
                m.g.localPosition = Random.onUnitSphere * Random.Range(GrER + 0.15f, GrAR - 0.1f);
                m.g.gameObject.SetActive(false);
                _grCo2.Add(m);
                _grWig.Add(0f);
            }
        }
    }
}
