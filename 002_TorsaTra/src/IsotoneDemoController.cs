/*
 * Drives a two-atom isotone demo: a dropdown picks a reference element from a built-in table of
 * elements 1 to 118, that element's usual neutron count is locked as N, and a slider steps through
 * elements that may share that N. Awake builds the table and a per-Z estimate of the stable
 * neutron count, fills the dropdown, hooks both listeners and then selects a default reference.
 * Each reference change rebuilds the list of allowed elements, resets the slider's bounds while
 * slider events are ignored, and redraws both AtomViews and all labels. A slider move redraws only
 * the simulation atom and the labels. Slider positions index into _allowedIndices, whose entries
 * index into _elements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pelsatix;

public class IsotoneDemoController : MonoBehaviour
{
    /// <summary>
    /// One row of the element table: atomic number, display name, symbol and one representative
    /// mass number.
    /// </summary>
    [System.Serializable]
    public class ElementInfo
    {
        public string name;
        public string symbol;
        public int Z;
        public int usualA;
        /// <summary>
        /// Neutron count of the representative isotope, clamped at zero; for Iron, 56 - 26 gives
        /// 30, and for Hydrogen, 1 - 1 gives 0.
        /// </summary>
        public int UsualN => Mathf.Max(0, usualA - Z);
    }

    [Header("Atom Views (reuse your existing AtomView.cs)")]
    public AtomView referenceAtom;
    /// <summary>
    /// Drawn with the Z the slider currently selects and the same locked N, so both atoms show
    /// equal neutron counts.
    /// </summary>
    public AtomView simulationAtom;

    [Header("UI")]
    public TMP_Dropdown referenceDropdown;
    /// <summary>
    /// The slider value is a position in _allowedIndices, not an atomic number, so its range
    /// changes every time the reference changes.
    /// </summary>
    public Slider isotoneSlider;                  // whole numbers, only allowed isotones
    public TMP_Text fixedNLabel;
    public TMP_Text referenceLabel;
    public TMP_Text simulationLabel;
    public TMP_Text simChoiceLabel;

    [Header("Force Particle Colors (Controller-side)")]
    public bool forceColors = true;
    public Color protonColor = new Color(1f, 0.42f, 0.42f);
    public Color neutronColor = new Color(0.22f, 0.85f, 0.60f);
    public Color electronColor = new Color(0.50f, 0.40f, 1f);

    [Header("Isotone availability filter (no isotope database needed)")]
    [Tooltip("Keeps isotones in a reasonable band near the valley of stability for the locked N.")]
    public bool restrictToStabilityBand = true;

    [Tooltip("How wide the allowed band is. Bigger = more elements appear for the same N.")]
    [Range(2, 14)] public int bandMax = 10;

    [Tooltip("Band base width (minimum).")]
    [Range(1, 6)] public int bandBase = 2;

    [Tooltip("Band grows a bit with Z: span = bandBase + Z / bandScaleDiv.")]
    [Range(6, 30)] public int bandScaleDiv = 12;

    // List of 1..118 elements
    private List<ElementInfo> _elements;

    // Allowed isotone positions (indices into _elements)
    private List<int> _allowedIndices = new List<int>();
    /// <summary>
    /// Indexed directly by Z, so the array has 119 slots and slot 0 stays at zero.
    /// </summary>
    private int[] _stableNByZ = new int[119];

    // Demo state
    private int _refIndex;          // reference element index in _elements
    /// <summary>
    /// Set only in OnReferenceChanged; it is shared by both renders and every label.
    /// </summary>
    private int _fixedN;            // locked N based on reference usualA
    /// <summary>
    /// Raised while OnReferenceChanged rewrites the slider's bounds and value, so the slider
    /// listener skips those intermediate events.
    /// </summary>
    private bool _ignoreSlider;     // prevent recursion while rebuilding options

    /// <summary>
    /// The order matters: the element table has to exist before the stable-N table, the dropdown
    /// options and the symbol lookups, and the listeners are attached before the first selection so
    /// later user changes reach them.
    /// </summary>
    void Awake()
    {
        _elements = BuildElements1to118();
        PrecomputeStableN();

        if (forceColors) ApplyColorsToViews();

        // Options are added in table order, so a dropdown index always equals an index into
        // _elements.
        SetupReferenceDropdown();

        referenceDropdown.onValueChanged.AddListener(OnReferenceChanged);

        // isotone slider constraints
        isotoneSlider.wholeNumbers = true;
        // The listener ignores the value it is passed, because the handler reads and rounds the
        // slider value itself.
        isotoneSlider.onValueChanged.AddListener((_) => OnIsotoneSliderChanged());

        // Default reference: Iron
        _refIndex = FindBySymbol("Fe");
        if (_refIndex < 0) _refIndex = FindBySymbol("C");
        if (_refIndex < 0) _refIndex = 0;

        // Assigning the value raises the dropdown's change event only when the index actually
        // changes; the explicit call on the next line makes sure the setup still runs when the
        // dropdown already held this index.
        referenceDropdown.value = _refIndex;
        OnReferenceChanged(_refIndex);
    }

    /// <summary>
    /// Checks both views for null, but the render calls elsewhere use the views without any check.
    /// </summary>
    private void ApplyColorsToViews()
    {
        if (referenceAtom != null)
        {
            referenceAtom.protonColor = protonColor;
            referenceAtom.neutronColor = neutronColor;
            referenceAtom.electronColor = electronColor;
        }

        if (simulationAtom != null)
        {
            simulationAtom.protonColor = protonColor;
            simulationAtom.neutronColor = neutronColor;
            simulationAtom.electronColor = electronColor;
        }
    }

    private void SetupReferenceDropdown()
    {
        referenceDropdown.ClearOptions();

        var options = new List<TMP_Dropdown.OptionData>(_elements.Count);
        for (int i = 0; i < _elements.Count; i++)
        {
            var e = _elements[i];
            options.Add(new TMP_Dropdown.OptionData($"{e.Z} - {e.name} ({e.symbol})"));
        }

        referenceDropdown.AddOptions(options);
    }

    private void OnReferenceChanged(int index)
    {
        // Clamps the index so that an out-of-range dropdown value cannot index past the element
        // table.
        _refIndex = Mathf.Clamp(index, 0, _elements.Count - 1);

        var refEl = _elements[_refIndex];

        // Lock N from reference isotope
        _fixedN = refEl.UsualN;

        if (forceColors) ApplyColorsToViews();

        // Reference atom shows usual isotope
        referenceAtom.RenderAtom(refEl.Z, _fixedN);

        // Build allowed isotones
        BuildAllowedIsotonesForFixedN(_fixedN, refEl.Z);

        // Update slider bounds (positions 0..Count-1)
        _ignoreSlider = true;
        isotoneSlider.minValue = 0;
        // The build step always adds the reference if it is missing, so the list holds at least
        // one entry; Max(0, ...) keeps maxValue from dropping below minValue in any case.
        isotoneSlider.maxValue = Mathf.Max(0, _allowedIndices.Count - 1);

        // Initialize slider to same Z as reference (or nearest if not allowed)
        int initPos = FindAllowedPositionByZ(refEl.Z);
        // If the reference's own Z is not in the list, the slider starts on the allowed element
        // closest in Z, and otherwise on position 0.
        if (initPos < 0) initPos = FindNearestAllowedPositionByZ(refEl.Z);
        if (initPos < 0) initPos = 0;

        isotoneSlider.value = initPos;
        _ignoreSlider = false;

        // The simulation and labels are refreshed once here, because the slider events raised
        // above were suppressed.
        UpdateSimulationFromSlider();
        UpdateLabels();
    }

    private void OnIsotoneSliderChanged()
    {
        // Skips the events raised while OnReferenceChanged is updating the slider.
        if (_ignoreSlider) return;

        UpdateSimulationFromSlider();
        UpdateLabels();
    }

    private void UpdateSimulationFromSlider()
    {
        if (_allowedIndices.Count == 0) return;

        // Rounds and clamps the slider value so that a float slightly outside the range still maps
        // to a valid list position.
        int pos = Mathf.RoundToInt(isotoneSlider.value);
        pos = Mathf.Clamp(pos, 0, _allowedIndices.Count - 1);

        int elementIndex = _allowedIndices[pos];
        var simEl = _elements[elementIndex];

        if (forceColors) ApplyColorsToViews();

        simulationAtom.RenderAtom(simEl.Z, _fixedN);

        if (simChoiceLabel != null)
            simChoiceLabel.text = $"Isotone choice: {simEl.Z} - {simEl.name} ({simEl.symbol})  (N={_fixedN})";
    }

    private void UpdateLabels()
    {
        var refEl = _elements[_refIndex];

        // Repeats the mapping from UpdateSimulationFromSlider, so the label and the rendered
        // simulation atom refer to the same element.
        int pos = Mathf.Clamp(Mathf.RoundToInt(isotoneSlider.value), 0, Mathf.Max(0, _allowedIndices.Count - 1));
        // With an empty allowed list, the isotone label falls back to showing the reference
        // element.
        var simEl = (_allowedIndices.Count > 0) ? _elements[_allowedIndices[pos]] : refEl;

        // The mass number is Z + N; with Iron as reference and Nickel chosen, the labels read
        // Fe-56 and Ni-58.
        int refA = refEl.Z + _fixedN;
        int simA = simEl.Z + _fixedN;

        if (fixedNLabel != null)
            fixedNLabel.text = $"Locked neutrons (Isotones): N = {_fixedN}";

        if (referenceLabel != null)
            referenceLabel.text = $"Reference (usual): {refEl.symbol}-{refA}   (Z={refEl.Z}, N={_fixedN})";

        if (simulationLabel != null)
            simulationLabel.text = $"Isotone: {simEl.symbol}-{simA}   (Z={simEl.Z}, N={_fixedN})";
    }

    /// <summary>
    /// Builds allowed isotones for fixed N.
    /// Rule:
    /// - Reference element is always allowed
    /// - Other elements pass if:
    ///   (a) it has an isotope with the same N (cheap check: its usualA - Z equals N), OR
    ///   (b) it is within a reasonable stability band near the valley of stability for that Z.
    /// </summary>
    private void BuildAllowedIsotonesForFixedN(int fixedN, int alwaysIncludeZ)
    {
        // Elements are scanned in table order, so the list comes out in ascending Z unless the
        // reference has to be appended afterwards.
        _allowedIndices.Clear();

        for (int i = 0; i < _elements.Count; i++)
        {
            int z = _elements[i].Z;

            bool ok = true;

            if (restrictToStabilityBand)
            {
                // (a) element has its usual isotope with the same N as fixedN
                // This is a simple proxy for "can realistically form a stable isotope with this N"
                bool sameN = (_elements[i].UsualN == fixedN);

                // (b) stability band near valley N(Z)
                int n0 = _stableNByZ[z];
                // Worked example for Iron as reference (N = 30) and candidate Z = 26: the stable-N
                // estimate is 32 and span = 2 + 26 / 12 = 4, so |30 - 32| = 2 is within the band
                // and Iron passes. Nickel (A = 58) also passes through the same-N test, since 58 -
                // 28 = 30.
                int span = Mathf.Clamp(bandBase + z / bandScaleDiv, 2, bandMax);

                bool nearValley = Mathf.Abs(fixedN - n0) <= span;

                // Allow if either condition holds
                ok = sameN || nearValley;
            }

            // Positions in this list become slider positions, so admitting more elements widens
            // the slider range.
            if (ok) _allowedIndices.Add(i);
        }

        // Safety: ensure reference is included (if not, add it at end)
        if (FindAllowedPositionByZ(alwaysIncludeZ) < 0)
        {
            // Z - 1 is the element's index only because the table lists Z = 1 to 118 in order with
            // no gaps.
            int refIdx = Mathf.Clamp(alwaysIncludeZ - 1, 0, _elements.Count - 1);
            _allowedIndices.Add(refIdx);

            // keep sorted by Z
            _allowedIndices.Sort((a, b) => _elements[a].Z.CompareTo(_elements[b].Z));
        }
    }

    /// <summary>
    /// Linear scan that returns a slider position, not an element index, or -1 when that Z is not
    /// in the list.
    /// </summary>
    private int FindAllowedPositionByZ(int Z)
    {
        for (int p = 0; p < _allowedIndices.Count; p++)
        {
            if (_elements[_allowedIndices[p]].Z == Z)
                return p;
        }
        return -1;
    }

    /// <summary>
    /// Ties go to the lower position because the comparison is strict; for Z = 10 with allowed
    /// neighbours at 8 and 12, position of 8 wins.
    /// </summary>
    private int FindNearestAllowedPositionByZ(int Z)
    {
        if (_allowedIndices.Count == 0) return -1;

        int bestPos = 0;
        int bestDist = int.MaxValue;

        for (int p = 0; p < _allowedIndices.Count; p++)
        {
            int zz = _elements[_allowedIndices[p]].Z;
            int d = Mathf.Abs(zz - Z);
            if (d < bestDist)
            {
                bestDist = d;
                bestPos = p;
            }
        }
        return bestPos;
    }

    /// <summary>
    /// Case-insensitive match that returns the first table index with that symbol, or -1.
    /// </summary>
    private int FindBySymbol(string sym)
    {
        for (int i = 0; i < _elements.Count; i++)
            if (string.Equals(_elements[i].symbol, sym, System.StringComparison.OrdinalIgnoreCase)) return i;
        return -1;
    }

    private void PrecomputeStableN()
    {
        // Fills slots 1 to 118, matching the element table; slot 0 is never written.
        for (int z = 1; z <= 118; z++)
            _stableNByZ[z] = ApproxStableNeutronsForZ(z);
    }

    /// <summary>
    /// Approx valley-of-stability neutron count N*(Z) using:
    /// Z(A) ≈ A / (2 + 0.015 * A^(2/3))
    /// We search A from Z up to 3Z and pick the one whose estimated Z is nearest.
    /// </summary>
    private int ApproxStableNeutronsForZ(int Z)
    {
        // The loop variable n stands for the mass number A in the formula: each candidate's
        // estimated Z is compared with the target, and the function returns the best A minus Z.
        // For Z = 26, A = 57 gives about 25.65 and A = 58 gives about 26.07, so 58 wins and the
        // result is N = 32.
        int bestN = Z;
        float bestErr = float.MaxValue;

        int guess = Z;
        // The search runs from A = Z up to 3Z, with an extra cap at 400.
        int maxN = Mathf.Min(3 * Z, 400);

        for (int n = guess; n <= maxN; n++)
        {
            float denom = 2f + 0.015f * Mathf.Pow(n, 2f / 3f);
            float zEst = n / denom;
            float err = Mathf.Abs(zEst - Z);

            // The strict comparison keeps the smallest A when two candidates are equally close.
            if (err < bestErr)
            {
                bestErr = err;
                bestN = n;
            }
        }

        return Mathf.Max(0, bestN - Z);
    }

    /// <summary>
    /// 1..118 list. usualA = a representative mass number for each element.
    /// UsualN = usualA - Z is used for the "same N" cheap check.
    /// </summary>
    private List<ElementInfo> BuildElements1to118()
    {
        // Representative mass numbers do not always rise with Z, so UsualN can jump about; Argon
        // (40) has N = 22 while Potassium (39) has N = 20.
        var list = new List<ElementInfo>
        {
            new ElementInfo { Z=1,  name="Hydrogen",      symbol="H",  usualA=1 },
            new ElementInfo { Z=2,  name="Helium",        symbol="He", usualA=4 },
            new ElementInfo { Z=3,  name="Lithium",       symbol="Li", usualA=7 },
            new ElementInfo { Z=4,  name="Beryllium",     symbol="Be", usualA=9 },
            new ElementInfo { Z=5,  name="Boron",         symbol="B",  usualA=11 },
            new ElementInfo { Z=6,  name="Carbon",        symbol="C",  usualA=12 },
            new ElementInfo { Z=7,  name="Nitrogen",      symbol="N",  usualA=14 },
            new ElementInfo { Z=8,  name="Oxygen",        symbol="O",  usualA=16 },
            new ElementInfo { Z=9,  name="Fluorine",      symbol="F",  usualA=19 },
            new ElementInfo { Z=10, name="Neon",          symbol="Ne", usualA=20 },
            new ElementInfo { Z=11, name="Sodium",        symbol="Na", usualA=23 },
            new ElementInfo { Z=12, name="Magnesium",     symbol="Mg", usualA=24 },
            new ElementInfo { Z=13, name="Aluminum",      symbol="Al", usualA=27 },
            new ElementInfo { Z=14, name="Silicon",       symbol="Si", usualA=28 },
            new ElementInfo { Z=15, name="Phosphorus",    symbol="P",  usualA=31 },
            new ElementInfo { Z=16, name="Sulfur",        symbol="S",  usualA=32 },
            new ElementInfo { Z=17, name="Chlorine",      symbol="Cl", usualA=35 },
            new ElementInfo { Z=18, name="Argon",         symbol="Ar", usualA=40 },
            new ElementInfo { Z=19, name="Potassium",     symbol="K",  usualA=39 },
            new ElementInfo { Z=20, name="Calcium",       symbol="Ca", usualA=40 },
            new ElementInfo { Z=21, name="Scandium",      symbol="Sc", usualA=45 },
            new ElementInfo { Z=22, name="Titanium",      symbol="Ti", usualA=48 },
            new ElementInfo { Z=23, name="Vanadium",      symbol="V",  usualA=51 },
            new ElementInfo { Z=24, name="Chromium",      symbol="Cr", usualA=52 },
            new ElementInfo { Z=25, name="Manganese",     symbol="Mn", usualA=55 },
            new ElementInfo { Z=26, name="Iron",          symbol="Fe", usualA=56 },
            new ElementInfo { Z=27, name="Cobalt",        symbol="Co", usualA=59 },
            new ElementInfo { Z=28, name="Nickel",        symbol="Ni", usualA=58 },
            new ElementInfo { Z=29, name="Copper",        symbol="Cu", usualA=63 },
            new ElementInfo { Z=30, name="Zinc",          symbol="Zn", usualA=64 },
            new ElementInfo { Z=31, name="Gallium",       symbol="Ga", usualA=69 },
            new ElementInfo { Z=32, name="Germanium",     symbol="Ge", usualA=74 },
            new ElementInfo { Z=33, name="Arsenic",       symbol="As", usualA=75 },
            new ElementInfo { Z=34, name="Selenium",      symbol="Se", usualA=80 },
            new ElementInfo { Z=35, name="Bromine",       symbol="Br", usualA=79 },
            new ElementInfo { Z=36, name="Krypton",       symbol="Kr", usualA=84 },
            new ElementInfo { Z=37, name="Rubidium",      symbol="Rb", usualA=85 },
            new ElementInfo { Z=38, name="Strontium",     symbol="Sr", usualA=88 },
            new ElementInfo { Z=39, name="Yttrium",       symbol="Y",  usualA=89 },
            new ElementInfo { Z=40, name="Zirconium",     symbol="Zr", usualA=90 },
            new ElementInfo { Z=41, name="Niobium",       symbol="Nb", usualA=93 },
            new ElementInfo { Z=42, name="Molybdenum",    symbol="Mo", usualA=98 },
            new ElementInfo { Z=43, name="Technetium",    symbol="Tc", usualA=97 },
            new ElementInfo { Z=44, name="Ruthenium",     symbol="Ru", usualA=102 },
            new ElementInfo { Z=45, name="Rhodium",       symbol="Rh", usualA=103 },
            new ElementInfo { Z=46, name="Palladium",     symbol="Pd", usualA=106 },
            new ElementInfo { Z=47, name="Silver",        symbol="Ag", usualA=107 },
            new ElementInfo { Z=48, name="Cadmium",       symbol="Cd", usualA=114 },
            new ElementInfo { Z=49, name="Indium",        symbol="In", usualA=115 },
            new ElementInfo { Z=50, name="Tin",           symbol="Sn", usualA=120 },
            new ElementInfo { Z=51, name="Antimony",      symbol="Sb", usualA=121 },
            new ElementInfo { Z=52, name="Tellurium",     symbol="Te", usualA=130 },
            new ElementInfo { Z=53, name="Iodine",        symbol="I",  usualA=127 },
            new ElementInfo { Z=54, name="Xenon",         symbol="Xe", usualA=132 },
            new ElementInfo { Z=55, name="Cesium",        symbol="Cs", usualA=133 },
            new ElementInfo { Z=56, name="Barium",        symbol="Ba", usualA=138 },
            new ElementInfo { Z=57, name="Lanthanum",     symbol="La", usualA=139 },
            new ElementInfo { Z=58, name="Cerium",        symbol="Ce", usualA=140 },
            new ElementInfo { Z=59, name="Praseodymium",  symbol="Pr", usualA=141 },
            new ElementInfo { Z=60, name="Neodymium",     symbol="Nd", usualA=142 },
            new ElementInfo { Z=61, name="Promethium",    symbol="Pm", usualA=145 },
            new ElementInfo { Z=62, name="Samarium",      symbol="Sm", usualA=152 },
            new ElementInfo { Z=63, name="Europium",      symbol="Eu", usualA=153 },
            new ElementInfo { Z=64, name="Gadolinium",    symbol="Gd", usualA=158 },
            new ElementInfo { Z=65, name="Terbium",       symbol="Tb", usualA=159 },
            new ElementInfo { Z=66, name="Dysprosium",    symbol="Dy", usualA=164 },
            new ElementInfo { Z=67, name="Holmium",       symbol="Ho", usualA=165 },
            new ElementInfo { Z=68, name="Erbium",        symbol="Er", usualA=166 },
            new ElementInfo { Z=69, name="Thulium",       symbol="Tm", usualA=169 },
            new ElementInfo { Z=70, name="Ytterbium",     symbol="Yb", usualA=174 },
            new ElementInfo { Z=71, name="Lutetium",      symbol="Lu", usualA=175 },
            new ElementInfo { Z=72, name="Hafnium",       symbol="Hf", usualA=180 },
            new ElementInfo { Z=73, name="Tantalum",      symbol="Ta", usualA=181 },
            new ElementInfo { Z=74, name="Tungsten",      symbol="W",  usualA=184 },
            new ElementInfo { Z=75, name="Rhenium",       symbol="Re", usualA=187 },
            new ElementInfo { Z=76, name="Osmium",        symbol="Os", usualA=192 },
            new ElementInfo { Z=77, name="Iridium",       symbol="Ir", usualA=193 },
            new ElementInfo { Z=78, name="Platinum",      symbol="Pt", usualA=195 },
            new ElementInfo { Z=79, name="Gold",          symbol="Au", usualA=197 },
            new ElementInfo { Z=80, name="Mercury",       symbol="Hg", usualA=202 },
            new ElementInfo { Z=81, name="Thallium",      symbol="Tl", usualA=205 },
            new ElementInfo { Z=82, name="Lead",          symbol="Pb", usualA=208 },
            new ElementInfo { Z=83, name="Bismuth",       symbol="Bi", usualA=209 },
            new ElementInfo { Z=84, name="Polonium",      symbol="Po", usualA=209 },
            new ElementInfo { Z=85, name="Astatine",      symbol="At", usualA=210 },
            new ElementInfo { Z=86, name="Radon",         symbol="Rn", usualA=222 },
            new ElementInfo { Z=87, name="Francium",      symbol="Fr", usualA=223 },
            new ElementInfo { Z=88, name="Radium",        symbol="Ra", usualA=226 },
            new ElementInfo { Z=89, name="Actinium",      symbol="Ac", usualA=227 },
            new ElementInfo { Z=90, name="Thorium",       symbol="Th", usualA=232 },
            new ElementInfo { Z=91, name="Protactinium",  symbol="Pa", usualA=231 },
            new ElementInfo { Z=92, name="Uranium",       symbol="U",  usualA=238 },
            new ElementInfo { Z=93, name="Neptunium",     symbol="Np", usualA=237 },
            new ElementInfo { Z=94, name="Plutonium",     symbol="Pu", usualA=244 },
            new ElementInfo { Z=95, name="Americium",     symbol="Am", usualA=243 },
            new ElementInfo { Z=96, name="Curium",        symbol="Cm", usualA=247 },
            new ElementInfo { Z=97, name="Berkelium",     symbol="Bk", usualA=247 },
            new ElementInfo { Z=98, name="Californium",   symbol="Cf", usualA=251 },
            new ElementInfo { Z=99, name="Einsteinium",   symbol="Es", usualA=252 },
            new ElementInfo { Z=100,name="Fermium",       symbol="Fm", usualA=257 },
            new ElementInfo { Z=101,name="Mendelevium",   symbol="Md", usualA=258 },
            new ElementInfo { Z=102,name="Nobelium",      symbol="No", usualA=259 },
            new ElementInfo { Z=103,name="Lawrencium",    symbol="Lr", usualA=262 },
            new ElementInfo { Z=104,name="Rutherfordium", symbol="Rf", usualA=267 },
            new ElementInfo { Z=105,name="Dubnium",       symbol="Db", usualA=268 },
            new ElementInfo { Z=106,name="Seaborgium",    symbol="Sg", usualA=269 },
            new ElementInfo { Z=107,name="Bohrium",       symbol="Bh", usualA=270 },
            new ElementInfo { Z=108,name="Hassium",       symbol="Hs", usualA=269 },
            new ElementInfo { Z=109,name="Meitnerium",    symbol="Mt", usualA=277 },
            new ElementInfo { Z=110,name="Darmstadtium",  symbol="Ds", usualA=281 },
            new ElementInfo { Z=111,name="Roentgenium",   symbol="Rg", usualA=282 },
            new ElementInfo { Z=112,name="Copernicium",   symbol="Cn", usualA=285 },
            new ElementInfo { Z=113,name="Nihonium",      symbol="Nh", usualA=286 },
            new ElementInfo { Z=114,name="Flerovium",     symbol="Fl", usualA=290 },
            new ElementInfo { Z=115,name="Moscovium",     symbol="Mc", usualA=290 },
            new ElementInfo { Z=116,name="Livermorium",   symbol="Lv", usualA=293 },
            new ElementInfo { Z=117,name="Tennessine",    symbol="Ts", usualA=294 },
            new ElementInfo { Z=118,name="Oganesson",     symbol="Og", usualA=294 },
        };

        return list;
    }
}
