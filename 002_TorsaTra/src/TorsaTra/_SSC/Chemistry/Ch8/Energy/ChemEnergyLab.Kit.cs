/*
 * Holds the shared state, data tables and helpers of a four-part lab component, and builds the 3D
 * model for the bond-energy calculation part. The static tables supply each part's reactions,
 * bonds, substances and devices; several of them are parallel arrays that must stay aligned by
 * index. For a chosen reaction, CcLoad lays out reactant and product molecules with CcLay, matches
 * each product atom to a reactant atom, and hands the bonds to AddCcBond, which files each one as
 * kept, broken or formed and looks up its energy. Atom builds each atom as a scaled mesh with a
 * symbol label, and records the pair in _letters so that PlaceLetters can move the label toward
 * the camera.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy
{
    // The fields, tables and helpers that the lab's pieces use.
    public partial class ChemEnergyLab
    {
        // Which of the four parts this lab shows (the Energy menu sets it on the component).
        public int part;
        [SerializeField] int buildVersion;
        [SerializeField] TMP_FontAsset banglaFont;

        const string StageName = "Chemical Energy Stage", UiName = "Chemical Energy UI", SkyName = "Chemical Energy Sky";
        const float CaptionY = 124f;
        const int SparkCount = 220;

        bool _fresh, _srBroken, _htDone, _unWon, _paused, _built, _upgrade, _down, _sceneChanged, _gMute, _gPending, _gClosed;
        RectTransform _resultBox, _gTag, _mid, _uiRoot, _titleBlock, _actionBar, _srTableBox, _htMolInfo, _htOwnBox, _unCalBox, _unChBox, _ccLinkBox, _unTrBox, _unEqBox, _srEnergyBox, _srTempBox, _srLogBox, _srWarnBox;
        int _htI, _ccQ, _srBi, _tab, _unJoules, _srGasCount, _unCalories, _fitFrames, _sparkNext, _gScrollFrames, _layer, _gCur;
        Transform _view, _unTorch, _stage, _unCandle, _unTube, _srInter, _srA, _srB, _unTr, _unCal, _htOwn, _srBondRoot, _unCracker, _htEx, _unFuse, _sky, _htRoot, _srRoot, _unRoot, _confettiRoot, _htAura, _unCandleGlow, _unBulbGlow, _sparkRoot, _unWax, _unBattery;
        CanvasGroup _resultGroup;
        Reactor _htR;
        EnergyGraph _htGraph, _ccGraph, _ccLink;
        MaterialPropertyBlock _mpb;
        TextMeshPro _title3D, _result3D;
        TextMeshProUGUI _unMsg, _htMsg, _gTagText, _resultLine, _tip, _hint, _srMsg, _titleLine, _ccMsg, _ccDhText, _htDhText, _flash, _unChState, _gTitle, _result, _htReText, _htPrText, _srEgText, _srTempText, _srBody, _badge, _ccLinkText, _htTot, _htGraphCap, _htH1Text, _htH2Text, _unBody, _ccEq;
        Ask _ccAsk, _srAsk, _htAsk, _unAsk;
        float _srEg, _resultT, _clock, _unPulse, _srFly, _flashT;
        Image _resultBg, _resultStroke;
        Mesh _starMesh;
        List<Pill> _unModes, _htMolPills, _srBondPills, _htExPills, _srModes, _htModes, _ccModes, _ccRxPills;
        Color32[] _starCols;
        Thermo _htTh, _unTh, _htTh2;
        Vessel _htBeaker, _unBeaker;
        Pill _htPlay, _unCandleBtn, _unTorchBtn, _srAdd, _srHeat, _htBook1, _htBook2, _unCrackerBtn, _unAddJ, _unAddJ10, _unReset, _ccNext, _srRejoin, _srCool, _htReset, _unAddCal, _ccReset;
        Slider _htH1Slider, _htH2Slider, _srEgSlider, _srTempSlider;
        Flame _unFlame;
        GameObject _gCard;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        Fact _unFactCal, _unFactJ, _unFactT;
        Camera _cam;
        float[] _starPhase, _starSpeed, _starBase;
        ScrollRect _inputScroll, _sideScroll;
        Material _pMat, _nMat;
        RectTransform _htExBox, _htMolBox, _srBondBox, _ccRxBox;
        MeshRenderer _unBulb, _unBeam, _unHeater, _srPlate;
        Meter _ccM1, _ccM2;
        Vector2 _lastScreen, _downPos;
        Pill[] _gPendDock;
        RectTransform[] _gPendPanel;

        /// <summary>
        /// _ccMeth is 0 or 1, and 1 makes CcLoad break every reactant bond and form every product
        /// bond. CcLoad sets _ccKeepCount to the number of bonds shared by both sides under either
        /// method, and resets _ccB1, _ccB2, _ccQ and _ccPending to zero or null each time a
        /// reaction loads.
        /// </summary>
        int _htMode, _srMode, _unMode, _ccB1, _ccB2, _ccRight, _ccMeth, _ccKeepCount;
        MeshRenderer _htAuraR, _unCandleGlowR, _unBulbGlowR;
        CBond _ccPending;
        /// <summary>
        /// Parent of every atom and bond mesh of the calculation stage; CcLoad empties it before it
        /// builds a new reaction.
        /// </summary>
        Transform _ccModel;

        static readonly string[] PartObjects = { "Bond and State Energy", "Energy Conversion and Units", "Exothermic and Endothermic", "Bond Energy Calculation" };

        // ৮.১.২ — the book's reactions (ΔH in kJ/mol; tt is the temperature a lab solution
        // reaches, NaN where ΔH sets it) and the mole choices.
        static readonly HeatEx[] HtEx =
        {
            new HeatEx { name = "মিথেনের দহন", eq = "CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O", re = "CH4,O2:2", pr = "CO2,H2O:2", why = "রান্নার গ্যাস পুড়লে তাপ বেরোয়।", dh = -890f, tt = float.NaN },
            new HeatEx { name = "হাইড্রোজেন ক্লোরাইড", eq = "H<sub>2</sub> + Cl<sub>2</sub> → 2HCl", re = "H2,Cl2", pr = "HCl:2", why = "দুটি পুরোনো বন্ধন ভাঙার চেয়ে নতুন দুটি গড়তে বেশি শক্তি বেরোয়।", dh = -185f, tt = float.NaN },
            new HeatEx { name = "নাইট্রিক অক্সাইড", eq = "N<sub>2</sub> + O<sub>2</sub> → 2NO", re = "N2,O2", pr = "NO:2", why = "N≡N বন্ধন খুব শক্ত, ভাঙতে বাইরে থেকে তাপ লাগে।", dh = 180f, tt = float.NaN },
            new HeatEx { name = "চুনাপাথরের বিয়োজন", eq = "CaCO<sub>3</sub> → CaO + CO<sub>2</sub>", re = "CaCO3", pr = "CaO,CO2", why = "চুনাপাথর ভাঙতে অনবরত তাপ দিতে হয়।", dh = 178f, tt = float.NaN },
            new HeatEx { name = "NH<sub>4</sub>Cl দ্রবীভবন", eq = "NH<sub>4</sub>Cl(s) + পানি → NH<sub>4</sub>Cl(aq)", re = "NH4Cl", pr = "NH4Cl", why = "গোলার সময় পানি থেকে তাপ শোষিত হয়, দ্রবণ ঠান্ডা হয়।", dh = 15f, tt = 15f, lab = true }
        };
        /// <summary>
        /// Parallel to HtMoleNames: index i is both the amount and its label, so the two arrays
        /// must keep the same length and order.
        /// </summary>
        static readonly float[] HtMoles = { 0.5f, 1f, 2f, 8f };
        static readonly string[] HtMoleNames = { "০.৫ মোল", "১ মোল", "২ মোল", "৮ মোল" };

        // ৮.১.১ — bonds to break (the last is the strongest) and substances to heat (melting and
        // boiling points in °C; an ionic solid has no molecule).
        static readonly BondKind[] SrBonds =
        {
            new BondKind { key = "I–I", a = "I", b = "I", order = 1, be = 151 },
            new BondKind { key = "Cl–Cl", a = "Cl", b = "Cl", order = 1, be = 243 },
            new BondKind { key = "H–Cl", a = "H", b = "Cl", order = 1, be = 432 },
            new BondKind { key = "H–H", a = "H", b = "H", order = 1, be = 436 },
            new BondKind { key = "O=O", a = "O", b = "O", order = 2, be = 498 },
            new BondKind { key = "N≡N", a = "N", b = "N", order = 3, be = 946 }
        };
        /// <summary>
        /// In every entry mp is below bp; sodium chloride is the one entry whose sp is null.
        /// </summary>
        static readonly Substance[] SrSubs =
        {
            new Substance { name = "অক্সিজেন", sp = "O2", why = "অণুর মধ্যে আকর্ষণ খুব দুর্বল।", mp = -218, bp = -183 },
            new Substance { name = "পানি", sp = "H2O", why = "অণুগুলো হাইড্রোজেন বন্ধনে জোড়া।", mp = 0, bp = 100 },
            new Substance { name = "আয়োডিন", sp = "I2", why = "বড় অণু, আকর্ষণ বেশি।", mp = 114, bp = 184 },
            new Substance { name = "সোডিয়াম ক্লোরাইড", sp = null, why = "আয়নগুলো প্রবল আকর্ষণে বাঁধা।", mp = 801, bp = 1413 }
        };
        /// <summary>
        /// Ordered from solid to liquid to gas, so a higher index means a state reached at a higher
        /// temperature.
        /// </summary>
        static readonly string[] SrState = { "কঠিন", "তরল", "গ্যাস" };

        // ৮.১ — the three devices that turn chemical energy into other forms.
        static readonly Device[] UnDev =
        {
            new Device { name = "মোমবাতি", flow = "রাসায়নিক → তাপ + আলো", why = "মোম পুড়ে তাপ ও আলো দেয়।" },
            new Device { name = "টর্চ", flow = "রাসায়নিক → বিদ্যুৎ → আলো", why = "ব্যাটারির রাসায়নিক শক্তি বিদ্যুৎ হয়ে বাল্ব জ্বালায়।" },
            new Device { name = "আতশবাজি", flow = "রাসায়নিক → তাপ + আলো + শব্দ", why = "বারুদ এক ঝটকায় পুড়ে তাপ, আলো আর শব্দ দেয়।" }
        };

        // ৮.১.৩ — the bond-energy table 8.01 (kJ/mol), the two counting methods and the
        // reactions to work through (re/pr as species:count lists).
        static readonly string[] BeKeys = { "H–H", "C–H", "C–C", "C–Cl", "O=O", "O–H", "C=O", "N≡N", "N–H", "H–Cl", "Cl–Cl", "H–I", "I–I" };
        /// <summary>
        /// Parallel to BeKeys: BondKey and AddCcBond find a key's index in BeKeys and read its
        /// energy here, so "O=O" at index 4 gives 498. Reordering one array without the other gives
        /// bonds the wrong energies.
        /// </summary>
        static readonly int[] BeVals = { 436, 414, 347, 339, 498, 464, 804, 946, 391, 432, 243, 299, 151 };
        /// <summary>
        /// Two labels for the two counting methods, in the order of _ccMeth's values 0 and 1.
        /// </summary>
        static readonly string[] CcMethod = { "পদ্ধতি ১", "পদ্ধতি ২" };
        /// <summary>
        /// CcLay expands each re/pr list into one molecule per count, so "N2,H2:3" lays out one N2
        /// and three H2, giving four molecules on the reactant side.
        /// </summary>
        static readonly CalcRx[] CcRx =
        {
            new CalcRx { eq = "H<sub>2</sub> + Cl<sub>2</sub> → 2HCl", re = "H2,Cl2", pr = "HCl:2", book = true, meas = -185f },
            new CalcRx { eq = "CH<sub>4</sub> + 2O<sub>2</sub> → CO<sub>2</sub> + 2H<sub>2</sub>O", re = "CH4,O2:2", pr = "CO2,H2O:2", book = true, meas = -890f },
            new CalcRx { eq = "CH<sub>4</sub> + Cl<sub>2</sub> → CH<sub>3</sub>Cl + HCl", re = "CH4,Cl2", pr = "CH3Cl,HCl", meas = -99f },
            new CalcRx { eq = "N<sub>2</sub> + 3H<sub>2</sub> → 2NH<sub>3</sub>", re = "N2,H2:3", pr = "NH3:2", meas = -92f, nh3 = true },
            new CalcRx { eq = "H<sub>2</sub> + I<sub>2</sub> → 2HI", re = "H2,I2", pr = "HI:2", meas = -9f }
        };

        // The calls that leave out trailing values get the plain defaults.
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        /// <summary>
        /// The null is cast to RectTransform[] so the call binds to the overload that takes that
        /// array type.
        /// </summary>
        void PointAll() => PointAll(null, (RectTransform[])null);
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts, int highlight) => ShowAsk(a, eyebrow, q, opts, highlight, -1);
        void Burst(Vector3 local, Color c) => Burst(local, c, 26, 2.2f, .18f, .8f);
        /// <summary>
        /// The cast to IList&lt;Transform&gt; is required because a Transform[] argument would
        /// otherwise bind back to this same params method and recurse without end.
        /// </summary>
        int Pick(Vector2 pos, params Transform[] list) => Pick(pos, (IList<Transform>)list);
        List<Pill> PillFlow(Transform parent, string objName, int count, float font, Action<int> pick)
            => PillFlow(parent, objName, count, 0, font, pick);
        Pill ModeCard(Transform parent, string text, UnityAction onClick) => ModeCard(parent, text, 0, onClick);

        /// <summary>
        /// The material is named "atom_" plus the symbol, and its emission colour is the element
        /// colour scaled down to 4%.
        /// </summary>
        Material ElMat(string s)
        {
            Color c = ElColor(s);
            return Lit("atom_" + s, c, 0.80f, 0.04f, c * 0.04f);
        }

        /// <summary>
        /// The mesh is scaled to r * 2, and PlaceLetters later reads the radius back as half of
        /// lossyScale.x. The label ink is chosen by weighted brightness (0.30 R, 0.59 G, 0.11 B):
        /// hydrogen's near-white F1F3F5 scores above 0.72 and gets dark ink, while carbon's 5C636A
        /// scores about 0.38 and gets white. Two-letter symbols use a smaller font (r * 7.8 instead
        /// of r * 9.2) so they fit the same sphere.
        /// </summary>
        private MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            m.transform.localScale = Vector3.one * (r * 2f);
            MeshFilter mf = m.GetComponent<MeshFilter>();
            // The mesh is replaced only when it differs, so every atom ends up sharing AtomMesh
            // whatever Ball assigned.
            if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;
            Color c = ElColor(sym);
            bool dark = c.r * 0.30f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            TextMeshPro t = Label(parent, sym, dark ? Hex("1B2430") : Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f),
                objName + " Symbol");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }
        /// <summary>
        /// The loop runs backward so that entries whose label or host was destroyed can be removed
        /// in place without skipping the next entry. Inactive labels keep their slot but are not
        /// moved.
        /// </summary>
        private void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 cp = cam.transform.position;
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TMP_Text t = _letters[i].Key;
                Transform host = _letters[i].Value;
                if (!t || !host) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 c = host.position;
                float rr = host.lossyScale.x * 0.5f;
                // Each label sits on the line from the atom's centre to the camera, at 1.15 radii.
                // An atom scaled to 0.6 has rr 0.3, so its label lands 0.345 units toward the
                // camera, just outside the surface.
                t.transform.position = c + (cp - c).normalized * (rr * 1.15f);
            }
        }
        /// <summary>
        /// Any symbol not listed falls back to grey ADB5BD. Some pairs share a colour: K and Mn, Cl
        /// and Cr, Mg and Ba.
        /// </summary>
        private static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("F1F3F5");
                case "Li": return Hex("CC5DE8");
                case "Be": return Hex("94D82D");
                case "B": return Hex("FFC078");
                case "C": return Hex("5C636A");
                case "N": return Hex("4DABF7");
                case "O": return Hex("FF4D6D");
                case "F": return Hex("8CE99A");
                case "Ne": return Hex("FFC9C9");
                case "Na": return Hex("B197FC");
                case "Mg": return Hex("63E6BE");
                case "Al": return Hex("C0C8D4");
                case "Si": return Hex("E0C097");
                case "P": return Hex("FFA94D");
                case "S": return Hex("FFD43B");
                case "Cl": return Hex("51CF66");
                case "Ar": return Hex("D0BFFF");
                case "K": return Hex("9775FA");
                case "Ca": return Hex("DEE2E6");
                case "He": return Hex("C3FAE8");
                case "Kr": return Hex("A5D8FF");
                case "Xe": return Hex("91A7FF");
                case "Rn": return Hex("E599F7");
                case "Fe": return Hex("E8590C");
                case "Cu": return Hex("D9773A");
                case "Zn": return Hex("9FB3C8");
                case "Ag": return Hex("E9ECEF");
                case "Pb": return Hex("7D8590");
                case "I": return Hex("9C36B5");
                case "Mn": return Hex("9775FA");
                case "Cr": return Hex("51CF66");
                case "Ba": return Hex("63E6BE");
                default: return Hex("ADB5BD");
            }
        }

        // ───────────────── ৮.১.৩ bond-energy calculation stage ─────────────────
        void BuildCalcStage()
        {
            // The model node sits under _view, and the 3D result label is parented to that node,
            // so clearing the node's children also affects anything placed beside it.
            _ccModel = Node("Calc Model", _view, true).transform;
            _result3D = ResultLabel(_ccModel, 2.8f, 8f);
        }

        /// <summary>
        /// Drops every reference into the calculation stage's objects and lists. It leaves _ccRes
        /// and _ccKnown alone, because ResetCalc clears those.
        /// </summary>
        void ClearCalcRefs()
        {
            _ccAtoms.Clear(); _ccKept.Clear(); _ccBrk.Clear(); _ccFrm.Clear();
            _ccSteps.Clear(); _ccStepKeys.Clear(); _ccTable.Clear();
            _ccPending = null; _ccModel = null; _ccGraph = _ccLink = null; _ccAsk = null;
            _ccModes = _ccRxPills = null; _ccNext = _ccReset = null;
        }

        /// <summary>
        /// Clearing results and switching to method 0 also reloads the current reaction, because
        /// SetCcMethod calls CcLoad.
        /// </summary>
        void ResetCalc()
        {
            _ccRes.Clear(); _ccKnown.Clear();
            _ccMeth = 0;
            SetCcMethod(0);
        }

        /// <summary>
        /// Changing the method reloads the same reaction (_ccI) so the kept, broken and formed
        /// lists are rebuilt for the new counting rule.
        /// </summary>
        void SetCcMethod(int m)
        {
            _ccMeth = m;
            MarkModes(_ccModes, m);
            CcLoad(_ccI);
        }

        /// <summary>
        /// Tries the a-then-b spelling first and otherwise returns the reversed one, even when that
        /// is missing too. ("Cl","H",1) gives "H–Cl", and ("H","C",1) gives "C–H". A key absent
        /// both ways is priced at 0 by AddCcBond.
        /// </summary>
        static string BondKey(string a, string b, int o)
        {
            string s = o == 3 ? "≡" : o == 2 ? "=" : "–";
            string k = a + s + b;
            return Array.IndexOf(BeKeys, k) >= 0 ? k : b + s + a;
        }

        /// <summary>
        /// C and Si give 4, N and P give 3, O and S give 2, and every other symbol, including H and
        /// the halogens, gives 1.
        /// </summary>
        static int Valence(string e) => e == "C" || e == "Si" ? 4 : e == "N" || e == "P" ? 3 : e == "O" || e == "S" ? 2 : 1;

        // Lays out the molecules of a species list side by side; returns their atoms and bonds
        // (bond orders filled from the atoms' valences).
        static List<LA> CcLay(string list, out List<LaidBond> bonds)
        {
            var atoms = new List<LA>();
            bonds = new List<LaidBond>();
            var mols = new List<List<LA>>();
            foreach (var sp in ParseSp(list)) for (int i = 0; i < sp.Value; i++) mols.Add(LayoutSp(sp.Key));
            float w = 0f;
            var widths = new List<float>();
            foreach (var m in mols)
            {
                float r = 0.4f;
                // A molecule's half-width is its farthest atom's |x| plus 0.35, never less than
                // 0.4.
                foreach (var a in m) r = Mathf.Max(r, Mathf.Abs(a.p.x) + 0.35f);
                widths.Add(r); w += 2f * r;
            }
            // The start x centres the whole row on 0, with 0.4 gaps between molecules. Two
            // molecules of half-width 0.5 give w = 2 and a start of -1.2; the first is centred at
            // -0.7 and the second, after x advances by 0.5 + 0.4 + 0.5, at 0.7.
            float x = -(w + 0.4f * (mols.Count - 1)) * 0.5f;
            for (int k = 0; k < mols.Count; k++)
            {
                int start = atoms.Count;
                x += widths[k];
                var free = new int[mols[k].Count];
                for (int i = 0; i < mols[k].Count; i++)
                {
                    var a = mols[k][i];
                    free[i] = Valence(a.e);
                    // A molecule's own parent index is shifted by start to point into the combined
                    // atom list; -1 marks a root atom with no parent.
                    atoms.Add(new LA { e = a.e, p = a.p + new Vector3(x, 0f, 0f), pa = a.pa < 0 ? -1 : a.pa + start });
                }
                var mb = new List<LaidBond>();
                for (int i = 0; i < mols[k].Count; i++)
                    if (mols[k][i].pa >= 0) { mb.Add(new LaidBond { a = mols[k][i].pa + start, b = i + start, o = 1 }); free[mols[k][i].pa]--; free[i]--; }
                // Raise the order of a bond while both its atoms still have free valence (O=O,
                // N≡N, the C=O of CO2).
                for (int j = 0; j < mb.Count; j++)
                {
                    var b = mb[j];
                    // The free array is indexed by the atom's position within its molecule, hence
                    // the subtraction of start. Bonds are raised in list order, so an earlier bond
                    // takes spare valence first. In CO2, C starts with 2 spare and each O with 1:
                    // the first C–O rises to double, leaving C with 1, and the second then takes
                    // the last. In CH4, no valence is spare, so every bond stays single.
                    while (b.o < 3 && free[b.a - start] > 0 && free[b.b - start] > 0) { b.o++; free[b.a - start]--; free[b.b - start]--; }
                    mb[j] = b;
                }
                bonds.AddRange(mb);
                x += widths[k] + 0.4f;
            }
            return atoms;
        }

        // Lays out the reaction's reactant and product molecules, matches each product atom to a
        // reactant atom of the same element (one bonded to its parent's match first), and sorts
        // the bonds: in both, kept; only in the reactants, broken; only in the products, formed.
        // The second method breaks every old bond and forms every new one.
        void CcLoad(int i)
        {
            // Out-of-range indices are clamped to the first or last reaction rather than rejected.
            _ccI = Mathf.Clamp(i, 0, CcRx.Length - 1);
            var rx = CcRx[_ccI];
            if (_ccModel) ClearChildren(_ccModel);
            _ccAtoms.Clear(); _ccKept.Clear(); _ccBrk.Clear(); _ccFrm.Clear();
            _ccSteps.Clear(); _ccStepKeys.Clear();
            _ccB1 = _ccB2 = 0; _ccStage = 1; _ccQ = 0; _ccPending = null;

            var re = CcLay(rx.re, out var rb);
            var pr = CcLay(rx.pr, out var pb);
            var map = new int[pr.Count];
            var used = new bool[re.Count];
            bool Bonded(int p, int q) { foreach (var b in rb) if ((b.a == p && b.b == q) || (b.a == q && b.b == p)) return true; return false; }
            // Product atoms are matched in order. The first loop prefers an unused reactant atom
            // of the same element that is bonded to the match of the product atom's parent, so a
            // group stays on its original atom. The second loop takes any unused atom of that
            // element. With no candidate, the match stays -1.
            for (int k = 0; k < pr.Count; k++)
            {
                int pick = -1;
                int parent = pr[k].pa >= 0 ? map[pr[k].pa] : -1;
                for (int r = 0; r < re.Count && pick < 0; r++)
                    if (!used[r] && re[r].e == pr[k].e && parent >= 0 && Bonded(r, parent)) pick = r;
                for (int r = 0; r < re.Count && pick < 0; r++)
                    if (!used[r] && re[r].e == pr[k].e) pick = r;
                map[k] = pick;
                if (pick >= 0) used[pick] = true;
            }
            var pp = new Vector3[re.Count];
            // Each matched reactant atom gets its product position, 1.1 below the row; unmatched
            // atoms keep Vector3.zero as their product position.
            for (int k = 0; k < pr.Count; k++) if (map[k] >= 0) pp[map[k]] = pr[k].p + new Vector3(0f, -1.1f, 0f);

            for (int r = 0; r < re.Count; r++)
            {
                Vector3 rp = re[r].p + new Vector3(0f, 1.1f, 0f);
                var t = Atom(_ccModel, "Atom " + re[r].e + " " + r, re[r].e, AR(re[r].e) * 1.6f).transform;
                t.localPosition = rp;
                // Reactant atoms sit 1.1 above the row. spread is the midpoint between the
                // reactant and product positions, pushed outward by 1.35, and the target starts at
                // the reactant position.
                _ccAtoms.Add(new CAtom { e = re[r].e, t = t, rp = rp, pp = pp[r], spread = Vector3.Lerp(rp, pp[r], 0.5f) * 1.35f, tgt = rp });
            }

            var formed = new List<LaidBond>();
            // Formed bonds are rewritten in reactant-atom indices, so both sides refer to the same
            // atom objects.
            foreach (var b in pb) formed.Add(new LaidBond { a = map[b.a], b = map[b.b], o = b.o });
            // Two bonds match only when their order is equal and they join the same atom pair in
            // either direction.
            int Find(List<LaidBond> l, LaidBond x) { for (int k = 0; k < l.Count; k++) if (l[k].o == x.o && ((l[k].a == x.a && l[k].b == x.b) || (l[k].a == x.b && l[k].b == x.a))) return k; return -1; }
            var kept = new List<LaidBond>();
            // In H2 + Cl2 → 2HCl, no product H–Cl joins the two atoms of an H–H or Cl–Cl bond, so
            // nothing is kept and _ccKeepCount is 0.
            foreach (var b in rb) if (Find(formed, b) >= 0) kept.Add(b);
            _ccKeepCount = kept.Count;
            bool all = _ccMeth == 1;
            // Kind 0 is kept, 1 is broken and 2 is formed. Under method 1 every reactant bond is
            // broken and every product bond is formed, including the ones the two sides share.
            foreach (var b in rb) AddCcBond(b, all || Find(kept, b) < 0 ? 1 : 0);
            foreach (var b in formed) if (all || Find(kept, b) < 0) AddCcBond(b, 2);

            MarkChoice(_ccRxPills, _ccI);
            SetText(_ccEq, rx.eq);
            SetTitle(rx.eq, Color.white);
            Note(_ccMsg, "গোলাপি বন্ধনে চাপ দিন বা \"পরের বন্ধন ভাঙুন\" বোতাম চাপুন।", 0);
            HideResult(); ResultTo3D("", 0);
            CcTable();
            CcUI();
        }

        void AddCcBond(LaidBond l, int kind)
        {
            // The key is built from the two atoms' element symbols and the bond order, and a key
            // missing from the table is valued at 0.
            var b = new CBond { a = l.a, b = l.b, o = l.o, kind = kind, key = BondKey(_ccAtoms[l.a].e, _ccAtoms[l.b].e, l.o) };
            int at = Array.IndexOf(BeKeys, b.key);
            b.v = at >= 0 ? BeVals[at] : 0;
            // One cylinder is made per unit of bond order, so a double bond gets two.
            for (int k = 0; k < l.o; k++)
            {
                var r = MeshObj(_ccModel, "Bond " + b.key, CylMesh, BondLight, Vector3.one, false);
                // Formed bonds start hidden, since they do not exist until the reactant bonds are
                // broken.
                if (kind == 2) r.gameObject.SetActive(false);
                b.cs.Add(r);
            }
            (kind == 0 ? _ccKept : kind == 1 ? _ccBrk : _ccFrm).Add(b);
            // Formed bonds are placed with 0.13 and the others with 0.18.
            CcPlace(b, kind == 2 ? 0.13f : 0.18f);
        }

        /// <summary>
        /// Cached shader property IDs for the base colour, the legacy colour and the emission
        /// colour.
        /// </summary>
        static readonly int ColorId = Shader.PropertyToID("_BaseColor"), LegacyColorId = Shader.PropertyToID("_Color"), EmissionId = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// Four unit vectors toward alternate cube corners, which point to the vertices of a
        /// tetrahedron, about 109.5° apart.
        /// </summary>
        static readonly Vector3[] T4 = { Vector3.one.normalized, new Vector3(-1, -1, 1).normalized, new Vector3(-1, 1, -1).normalized, (Vector3.right - Vector3.up - Vector3.forward).normalized };
        /// <summary>
        /// Three unit vectors 120° apart in the XY plane (0.866 is √3⁄2), giving a trigonal planar
        /// arrangement.
        /// </summary>
        static readonly Vector3[] PL3 = { Vector3.right, new Vector3(-0.5f, 0.866f, 0), new Vector3(-0.5f, -0.866f, 0) };
        /// <summary>
        /// Three near-unit vectors tilted below the XZ plane (y = -0.33) and spaced 120° around the
        /// Y axis, giving a pyramidal arrangement.
        /// </summary>
        static readonly Vector3[] PYR = { new Vector3(0.94f, -0.33f, 0), new Vector3(-0.47f, -0.33f, 0.82f), new Vector3(-0.47f, -0.33f, -0.82f) };
        /// <summary>
        /// These arrays are static, so every instance shares the same two four-element arrays.
        /// </summary>
        static readonly Vector3[] GCorners = new Vector3[4], GCorners2 = new Vector3[4];
        static readonly Color[] StarTints = { new Color(0.75f, 0.82f, 1f), new Color(1f, 0.95f, 0.85f), new Color(0.9f, 0.92f, 1f) };
        static Dictionary<string, Sp> _spec;

        // The shared colours (as the other chapter 8 labs hold them); hot and cold are the lab's
        // own exothermic and endothermic tints.
        static readonly Color CStage = Hex("0b0f22", .94f), CStageInk = Hex("e6e8f7"), CGood = Hex("5fd394"), CBad = Hex("ff8a80"),
          CInfoCard = Hex("141a36"), CPanelCard = Hex("11162d"), CTeal = Hex("e9c46a");
        static readonly Color CCard = Hex("151a33"), CInk = Hex("f4f2fb"), CMuted = Hex("aeb4d4"), CLine = Hex("2c3150"), CAccent = Hex("a78bfa"), CAccentSoft = Hex("251f45");
        static readonly Color CRim = Hex("c4b5fd", .2f), CDrop = new Color(.01f, .02f, .07f, .6f),
          CardIdle = Hex("141a35"), CardActive = Hex("2e2463"), CPause = Hex("2a2560");
        static readonly Color[] LCol = { Hex("4dabf7"), Hex("51cf66"), Hex("ff922b"), Hex("b197fc") };
        static readonly Color CProton = Hex("e8365a"), CNeutron = Hex("aab3c5"), CElectron = Hex("4dabf7"), CHalo = Hex("ffb300");
        static readonly Color CGold = Hex("ffd43b"), CPink = Hex("f06aa8"), CLabel = Hex("ffe8d6");
        static readonly Color CHot = Hex("ff8787"), CCold = Hex("74c0fc");
    }
}
