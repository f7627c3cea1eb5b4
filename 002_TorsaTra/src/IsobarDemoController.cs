/*
 * Demonstrates isobars: picking a reference element locks the mass number A to its usualA and
 * renders it, then a slider steps through elements of other Z with the same A, rendering each with
 * N = A - Z. Awake builds the 118-entry element table and a per-Z table of approximate stable
 * neutron counts, fills the dropdown and selects carbon. OnReferenceChanged recomputes _fixedA and
 * the allowed-isobar list, reconfigures the slider under the _ignoreSlider guard and renders once.
 * Slider moves map a slider position through _allowedIndices to an element, and labels are rebuilt
 * from the same shared state after every change.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pelsatix; // AtomView is here

public class IsobarDemoController : MonoBehaviour
{
    /// <summary>
    /// One periodic-table row; the table built below is in ascending Z, so an entry's index is
    /// always Z - 1, which BuildAllowedIsobarsForFixedA relies on when it adds Z - 1 as an element
    /// index.
    /// </summary>
    [Serializable]
    public class ElementInfo
    {
        public string name;
        public string symbol;
        public int Z;
        public int usualA;

        /// <summary>
        /// Neutron count of the usual isotope, floored at 0; hydrogen (A 1, Z 1) gives 0.
        /// </summary>
        public int UsualN => Mathf.Max(0, usualA - Z);
    }

    /// <summary>
    /// referenceAtom renders the selected reference element and simulationAtom the isobar picked on
    /// the slider, each through RenderAtom(Z, N).
    /// </summary>
    [Header("Atom Views (do NOT modify AtomView.cs)")]
    public AtomView referenceAtom;    // wave_00
    public AtomView simulationAtom;   // wave_01

    /// <summary>
    /// When forceColors is on, these three colours are copied into both AtomViews before every
    /// RenderAtom call, overriding whatever colours the views held.
    /// </summary>
    [Header("Force Particle Colors (Controller-side only)")]
    public bool forceColors = true;

    public Color protonColor = new Color(1f, 0.42f, 0.42f);
    public Color neutronColor = new Color(0.22f, 0.85f, 0.60f);
    public Color electronColor = new Color(0.50f, 0.40f, 1.00f);

    [Header("UI")]
    public TMP_Dropdown referenceDropdown;
    /// <summary>
    /// The slider's value is a position in _allowedIndices, not a Z; its range is reset whenever
    /// the reference changes.
    /// </summary>
    public Slider isobarSlider;

    public TMP_Text fixedALabel;
    public TMP_Text referenceLabel;
    public TMP_Text simulationLabel;
    public TMP_Text simChoiceLabel;

    /// <summary>
    /// When this is off, every Z from 1 to min(118, A) is offered as an isobar.
    /// </summary>
    [Header("Isobar availability filter (no isotope database)")]
    [Tooltip("Keeps isobars in a reasonable band near the valley of stability for the locked A.")]
    public bool restrictToStabilityBand = true;

    /// <summary>
    /// The computed span is also clamped below at 2, so the band never narrows under plus or minus
    /// 2 neutrons.
    /// </summary>
    [Tooltip("Band grows with Z: span = bandBase + Z / bandScaleDiv (clamped to bandMax).")]
    [Range(2, 14)] public int bandMax = 10;

    [Range(1, 6)] public int bandBase = 2;
    [Range(6, 30)] public int bandScaleDiv = 12;

    /// <summary>
    /// Element table indexed by Z - 1; also the dropdown's option order.
    /// </summary>
    private List<ElementInfo> _elements;
    /// <summary>
    /// Dropdown index of the current reference element, equal to its _elements index.
    /// </summary>
    private int _refIndex;

    /// <summary>
    /// Mass number locked from the reference's usualA; every N shown is _fixedA - Z.
    /// </summary>
    private int _fixedA;
    /// <summary>
    /// Element indices of the offered isobars in ascending Z; slider position p selects
    /// _allowedIndices[p].
    /// </summary>
    private readonly List<int> _allowedIndices = new List<int>();
    /// <summary>
    /// Set while OnReferenceChanged rewrites the slider's range and value, so the change events
    /// those writes can raise do nothing.
    /// </summary>
    private bool _ignoreSlider;

    /// <summary>
    /// Approximate stable neutron count indexed directly by Z from 1 to 118; slot 0 is never
    /// filled.
    /// </summary>
    private readonly int[] _stableNByZ = new int[119];

    void Awake()
    {
        // Both tables must exist before OnReferenceChanged runs below, since it reads the element
        // list and the stable-N table.
        _elements = BuildElements1to118();
        PrecomputeStableN();

        // ===== 色を基準にする（切っても壊れない）=====
        if (forceColors)
            ApplyColorsToViews();

        SetupReferenceDropdown();
        referenceDropdown.onValueChanged.AddListener(OnReferenceChanged);

        isobarSlider.wholeNumbers = true;
        // wholeNumbers keeps the value on integer positions; the listener ignores the passed value
        // and rereads the slider itself.
        isobarSlider.onValueChanged.AddListener(_ => OnIsobarSliderChanged());

        // Default reference: carbon-12 (if present)
        _refIndex = FindBySymbol("C");
        // Falls back to index 0, hydrogen, if no symbol matches.
        if (_refIndex < 0) _refIndex = 0;

        referenceDropdown.value = _refIndex;
        // Called directly so the initial state is built whether or not the assignment above raised
        // the dropdown's change event.
        OnReferenceChanged(_refIndex);
    }

    // ★ここが本命：AtomView に色を渡す（切るならここを消すだけ）
    void ApplyColorsToViews()
    {
        // Each view is null-checked separately, so colours still reach whichever of the two is
        // assigned.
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



    /// <summary>
    /// Option i is built from _elements[i], so the dropdown index equals the element index; carbon
    /// reads "6 - Carbon (C)".
    /// </summary>
    void SetupReferenceDropdown()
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

    /// <summary>
    /// Clamps the picked index, locks A, renders the reference, rebuilds the isobar list, puts the
    /// slider on the reference's own Z, then renders the simulation and labels in that order.
    /// </summary>
    void OnReferenceChanged(int index)
    {
        _refIndex = Mathf.Clamp(index, 0, _elements.Count - 1);
        var refEl = _elements[_refIndex];

        // A is floored at 1 and the reference's N derived from it; carbon's usualA 12 gives A 12
        // and N 6.
        _fixedA = Mathf.Max(1, refEl.usualA);
        int refN = Mathf.Max(0, _fixedA - refEl.Z);

        if (forceColors)
            ApplyColorsToViews();

        referenceAtom.RenderAtom(refEl.Z, refN);//左の元素の組み合わせ

        // Passing the reference Z guarantees the reference element itself is one of the slider's
        // stops.
        BuildAllowedIsobarsForFixedA(_fixedA, refEl.Z);

        // Writing maxValue and value can raise onValueChanged; with the flag set those calls
        // return early, so the simulation is rendered once below with the final position.
        _ignoreSlider = true;
        isobarSlider.minValue = 0;
        // Max(0, ...) keeps the range valid when the list is empty; with two isobars the slider
        // runs 0 to 1.
        isobarSlider.maxValue = Mathf.Max(0, _allowedIndices.Count - 1);

        // Prefers the reference element's own position, then the nearest Z, then position 0.
        int posSameZ = FindAllowedPositionByZ(refEl.Z);
        if (posSameZ < 0) posSameZ = FindNearestAllowedPositionByZ(refEl.Z);
        if (posSameZ < 0) posSameZ = 0;

        isobarSlider.value = posSameZ;
        _ignoreSlider = false;

        UpdateSimulationFromSlider();
        UpdateLabels();
    }

    void OnIsobarSliderChanged()
    {
        // Ignored while OnReferenceChanged is reconfiguring the slider.
        if (_ignoreSlider) return;
        UpdateSimulationFromSlider();
        UpdateLabels();
    }

    /// <summary>
    /// Maps the slider position to an element and renders it with the locked A; for A 12 and boron
    /// (Z 5) N is 7.
    /// </summary>
    void UpdateSimulationFromSlider()
    {
        // With no isobars the simulation view keeps its previous rendering.
        if (_allowedIndices.Count == 0) return;

        // The float value is rounded and clamped so an out-of-range value still selects a valid
        // entry.
        int pos = Mathf.RoundToInt(isobarSlider.value);
        pos = Mathf.Clamp(pos, 0, _allowedIndices.Count - 1);

        int elemIndex = _allowedIndices[pos];
        var simEl = _elements[elemIndex];

        int simN = Mathf.Max(0, _fixedA - simEl.Z);

        if (forceColors)
            ApplyColorsToViews();

        simulationAtom.RenderAtom(simEl.Z, simN);

        if (simChoiceLabel)
            simChoiceLabel.text = $"Isobar choice: {simEl.Z} - {simEl.name} ({simEl.symbol})   A={_fixedA}  (N={simN})";
    }

    /// <summary>
    /// Rebuilds all three labels from _refIndex, _fixedA and the slider position, computed the same
    /// way as in UpdateSimulationFromSlider.
    /// </summary>
    void UpdateLabels()
    {
        var refEl = _elements[_refIndex];

        // The upper bound is floored at 0 so Clamp stays valid when the list is empty.
        int pos = Mathf.Clamp(
            Mathf.RoundToInt(isobarSlider.value),
            0,
            Mathf.Max(0, _allowedIndices.Count - 1)
        );

        // An empty list falls back to showing the reference element as the isobar.
        var simEl = (_allowedIndices.Count > 0) ? _elements[_allowedIndices[pos]] : refEl;

        int refN = Mathf.Max(0, _fixedA - refEl.Z);
        int simN = Mathf.Max(0, _fixedA - simEl.Z);

        if (fixedALabel)
            fixedALabel.text = $"Locked mass number (Isobars): A = {_fixedA}";

        if (referenceLabel)
            referenceLabel.text = $"Reference: {refEl.symbol}-{_fixedA}   (Z={refEl.Z}, N={refN})";

        if (simulationLabel)
            simulationLabel.text = $"Isobar: {simEl.symbol}-{_fixedA}   (Z={simEl.Z}, N={simN})";
    }

    /// <summary>
    /// Offers each Z from 1 to min(118, A) whose N = A - Z lies within the stability band, then
    /// makes sure alwaysIncludeZ is present; results are element indices in ascending Z.
    /// </summary>
    void BuildAllowedIsobarsForFixedA(int fixedA, int alwaysIncludeZ)
    {
        _allowedIndices.Clear();

        // Z above A would make N negative, and 118 is the last tabulated element.
        int maxZ = Mathf.Min(118, fixedA);

        for (int Z = 1; Z <= maxZ; Z++)
        {
            int N = fixedA - Z;
            if (N < 0) continue;

            bool allowed = true;

            if (restrictToStabilityBand)
            {
                int centerN = _stableNByZ[Z];
                // Worked example with defaults (bandBase 2, bandScaleDiv 12, bandMax 10) and A 12:
                // integer Z / 12 is 0 up to Z 11, so span is 2. Boron has N 7 against centre 5 and
                // carbon N 6 against centre 6, so both pass; nitrogen has N 5 against centre 8 and
                // is dropped.
                int span = Mathf.Clamp(bandBase + (Z / bandScaleDiv), 2, bandMax);
                allowed = Mathf.Abs(N - centerN) <= span;
            }

            if (allowed)
                _allowedIndices.Add(Z - 1);
        }

        // If the band excluded the reference Z, it is appended and the list re-sorted by Z so
        // slider order stays ascending; the clamp keeps the index inside the table.
        if (FindAllowedPositionByZ(alwaysIncludeZ) < 0)
        {
            int elemIndex = Mathf.Clamp(alwaysIncludeZ - 1, 0, _elements.Count - 1);
            _allowedIndices.Add(elemIndex);
            _allowedIndices.Sort((a, b) => _elements[a].Z.CompareTo(_elements[b].Z));
        }
    }

    /// <summary>
    /// Linear search returning the slider position holding element Z, or -1.
    /// </summary>
    int FindAllowedPositionByZ(int Z)
    {
        for (int p = 0; p < _allowedIndices.Count; p++)
        {
            int elemIndex = _allowedIndices[p];
            if (_elements[elemIndex].Z == Z) return p;
        }
        return -1;
    }

    /// <summary>
    /// Returns the position with the smallest Z distance; because the list is ascending and the
    /// comparison strict, a tie keeps the lower Z, and -1 comes back only for an empty list.
    /// </summary>
    int FindNearestAllowedPositionByZ(int Z)
    {
        if (_allowedIndices.Count == 0) return -1;

        int best = 0;
        int bestDist = int.MaxValue;

        for (int p = 0; p < _allowedIndices.Count; p++)
        {
            int elemIndex = _allowedIndices[p];
            int dist = Mathf.Abs(_elements[elemIndex].Z - Z);
            if (dist < bestDist)
            {
                bestDist = dist;
                best = p;
            }
        }

        return best;
    }

    /// <summary>
    /// Ordinal case-insensitive match; returns the first table index whose symbol matches, or -1.
    /// </summary>
    int FindBySymbol(string sym)
    {
        for (int i = 0; i < _elements.Count; i++)
        {
            if (string.Equals(_elements[i].symbol, sym, StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Runs the A search once per Z at startup so band checks become table lookups.
    /// </summary>
    void PrecomputeStableN()
    {
        for (int Z = 1; Z <= 118; Z++)
            _stableNByZ[Z] = ApproxStableNeutronsForZ(Z);
    }

    /// <summary>
    /// Scans A from Z to min(3Z, 400), predicts Z for each as A / (2 + 0.015 * A^(2/3)) and keeps
    /// the A whose prediction is nearest, returning A - Z. For Z 6, A 12 predicts 5.77 and A 13
    /// predicts 6.24, so A 12 wins and N is 6.
    /// </summary>
    int ApproxStableNeutronsForZ(int Z)
    {
        int bestA = Z;
        float best = float.MaxValue;

        int minA = Z;
        int maxA = Mathf.Min(Z * 3, 400);

        for (int A = minA; A <= maxA; A++)
        {
            float A23 = Mathf.Pow(A, 2f / 3f);
            float denom = 2f + 0.015f * A23;
            float Zpred = A / denom;

            float score = Mathf.Abs(Zpred - Z);
            // Strict comparison keeps the smallest A when two candidates score equally.
            if (score < best)
            {
                best = score;
                bestA = A;
            }
        }

        return Mathf.Max(0, bestA - Z);
    }

    /// <summary>
    /// Hard-coded table in ascending Z from 1 to 118, so index i holds Z i + 1; each usualA becomes
    /// _fixedA when that element is the reference.
    /// </summary>
    List<ElementInfo> BuildElements1to118()
    {
        var list = new List<ElementInfo>
        {
            new ElementInfo { Z = 1,  name = "Hydrogen",   symbol = "H",  usualA = 1 },
            new ElementInfo { Z = 2,  name = "Helium",     symbol = "He", usualA = 4 },
            new ElementInfo { Z = 3,  name = "Lithium",    symbol = "Li", usualA = 7 },
            new ElementInfo { Z = 4,  name = "Beryllium",  symbol = "Be", usualA = 9 },
            new ElementInfo { Z = 5,  name = "Boron",      symbol = "B",  usualA = 11 },
            new ElementInfo { Z = 6,  name = "Carbon",     symbol = "C",  usualA = 12 },
            new ElementInfo { Z = 7,  name = "Nitrogen",   symbol = "N",  usualA = 14 },
            new ElementInfo { Z = 8,  name = "Oxygen",     symbol = "O",  usualA = 16 },
            new ElementInfo { Z = 9,  name = "Fluorine",   symbol = "F",  usualA = 19 },
            new ElementInfo { Z = 10, name = "Neon",       symbol = "Ne", usualA = 20 },
            new ElementInfo { Z = 11, name = "Sodium",     symbol = "Na", usualA = 23 },
            new ElementInfo { Z = 12, name = "Magnesium",  symbol = "Mg", usualA = 24 },
            new ElementInfo { Z = 13, name = "Aluminum",   symbol = "Al", usualA = 27 },
            new ElementInfo { Z = 14, name = "Silicon",    symbol = "Si", usualA = 28 },
            new ElementInfo { Z = 15, name = "Phosphorus", symbol = "P",  usualA = 31 },
            new ElementInfo { Z = 16, name = "Sulfur",     symbol = "S",  usualA = 32 },
            new ElementInfo { Z = 17, name = "Chlorine",   symbol = "Cl", usualA = 35 },
            new ElementInfo { Z = 18, name = "Argon",      symbol = "Ar", usualA = 40 },
            new ElementInfo { Z = 19, name = "Potassium",  symbol = "K",  usualA = 39 },
            new ElementInfo { Z = 20, name = "Calcium",    symbol = "Ca", usualA = 40 },

            new ElementInfo { Z = 21, name = "Scandium",   symbol = "Sc", usualA = 45 },
            new ElementInfo { Z = 22, name = "Titanium",   symbol = "Ti", usualA = 48 },
            new ElementInfo { Z = 23, name = "Vanadium",   symbol = "V",  usualA = 51 },
            new ElementInfo { Z = 24, name = "Chromium",   symbol = "Cr", usualA = 52 },
            new ElementInfo { Z = 25, name = "Manganese",  symbol = "Mn", usualA = 55 },
            new ElementInfo { Z = 26, name = "Iron",       symbol = "Fe", usualA = 56 },
            new ElementInfo { Z = 27, name = "Cobalt",     symbol = "Co", usualA = 59 },
            new ElementInfo { Z = 28, name = "Nickel",     symbol = "Ni", usualA = 58 },
            new ElementInfo { Z = 29, name = "Copper",     symbol = "Cu", usualA = 63 },
            new ElementInfo { Z = 30, name = "Zinc",       symbol = "Zn", usualA = 64 },
            new ElementInfo { Z = 31, name = "Gallium",    symbol = "Ga", usualA = 69 },
            new ElementInfo { Z = 32, name = "Germanium",  symbol = "Ge", usualA = 74 },
            new ElementInfo { Z = 33, name = "Arsenic",    symbol = "As", usualA = 75 },
            new ElementInfo { Z = 34, name = "Selenium",   symbol = "Se", usualA = 80 },
            new ElementInfo { Z = 35, name = "Bromine",    symbol = "Br", usualA = 79 },
            new ElementInfo { Z = 36, name = "Krypton",    symbol = "Kr", usualA = 84 },
            new ElementInfo { Z = 37, name = "Rubidium",   symbol = "Rb", usualA = 85 },
            new ElementInfo { Z = 38, name = "Strontium",  symbol = "Sr", usualA = 88 },
            new ElementInfo { Z = 39, name = "Yttrium",    symbol = "Y",  usualA = 89 },
            new ElementInfo { Z = 40, name = "Zirconium",  symbol = "Zr", usualA = 90 },

            new ElementInfo { Z = 41, name = "Niobium",    symbol = "Nb", usualA = 93 },
            new ElementInfo { Z = 42, name = "Molybdenum", symbol = "Mo", usualA = 98 },
            new ElementInfo { Z = 43, name = "Technetium", symbol = "Tc", usualA = 97 },
            new ElementInfo { Z = 44, name = "Ruthenium",  symbol = "Ru", usualA = 102 },
            new ElementInfo { Z = 45, name = "Rhodium",    symbol = "Rh", usualA = 103 },
            new ElementInfo { Z = 46, name = "Palladium",  symbol = "Pd", usualA = 106 },
            new ElementInfo { Z = 47, name = "Silver",     symbol = "Ag", usualA = 107 },
            new ElementInfo { Z = 48, name = "Cadmium",    symbol = "Cd", usualA = 114 },
            new ElementInfo { Z = 49, name = "Indium",     symbol = "In", usualA = 115 },
            new ElementInfo { Z = 50, name = "Tin",        symbol = "Sn", usualA = 120 },
            new ElementInfo { Z = 51, name = "Antimony",   symbol = "Sb", usualA = 121 },
            new ElementInfo { Z = 52, name = "Tellurium",  symbol = "Te", usualA = 130 },
            new ElementInfo { Z = 53, name = "Iodine",     symbol = "I",  usualA = 127 },
            new ElementInfo { Z = 54, name = "Xenon",      symbol = "Xe", usualA = 132 },
            new ElementInfo { Z = 55, name = "Cesium",     symbol = "Cs", usualA = 133 },
            new ElementInfo { Z = 56, name = "Barium",     symbol = "Ba", usualA = 138 },

            new ElementInfo { Z = 57, name = "Lanthanum",   symbol = "La", usualA = 139 },
            new ElementInfo { Z = 58, name = "Cerium",      symbol = "Ce", usualA = 140 },
            new ElementInfo { Z = 59, name = "Praseodymium",symbol = "Pr", usualA = 141 },
            new ElementInfo { Z = 60, name = "Neodymium",   symbol = "Nd", usualA = 142 },
            new ElementInfo { Z = 61, name = "Promethium",  symbol = "Pm", usualA = 145 },
            new ElementInfo { Z = 62, name = "Samarium",    symbol = "Sm", usualA = 152 },
            new ElementInfo { Z = 63, name = "Europium",    symbol = "Eu", usualA = 153 },
            new ElementInfo { Z = 64, name = "Gadolinium",  symbol = "Gd", usualA = 158 },
            new ElementInfo { Z = 65, name = "Terbium",     symbol = "Tb", usualA = 159 },
            new ElementInfo { Z = 66, name = "Dysprosium",  symbol = "Dy", usualA = 164 },
            new ElementInfo { Z = 67, name = "Holmium",     symbol = "Ho", usualA = 165 },
            new ElementInfo { Z = 68, name = "Erbium",      symbol = "Er", usualA = 166 },
            new ElementInfo { Z = 69, name = "Thulium",     symbol = "Tm", usualA = 169 },
            new ElementInfo { Z = 70, name = "Ytterbium",   symbol = "Yb", usualA = 174 },
            new ElementInfo { Z = 71, name = "Lutetium",    symbol = "Lu", usualA = 175 },

            new ElementInfo { Z = 72, name = "Hafnium",     symbol = "Hf", usualA = 180 },
            new ElementInfo { Z = 73, name = "Tantalum",    symbol = "Ta", usualA = 181 },
            new ElementInfo { Z = 74, name = "Tungsten",    symbol = "W",  usualA = 184 },
            new ElementInfo { Z = 75, name = "Rhenium",     symbol = "Re", usualA = 187 },
            new ElementInfo { Z = 76, name = "Osmium",      symbol = "Os", usualA = 192 },
            new ElementInfo { Z = 77, name = "Iridium",     symbol = "Ir", usualA = 193 },
            new ElementInfo { Z = 78, name = "Platinum",    symbol = "Pt", usualA = 195 },
            new ElementInfo { Z = 79, name = "Gold",        symbol = "Au", usualA = 197 },
            new ElementInfo { Z = 80, name = "Mercury",     symbol = "Hg", usualA = 202 },
            new ElementInfo { Z = 81, name = "Thallium",    symbol = "Tl", usualA = 205 },
            new ElementInfo { Z = 82, name = "Lead",        symbol = "Pb", usualA = 208 },
            new ElementInfo { Z = 83, name = "Bismuth",     symbol = "Bi", usualA = 209 },
            new ElementInfo { Z = 84, name = "Polonium",    symbol = "Po", usualA = 209 },
            new ElementInfo { Z = 85, name = "Astatine",    symbol = "At", usualA = 210 },
            new ElementInfo { Z = 86, name = "Radon",       symbol = "Rn", usualA = 222 },

            new ElementInfo { Z = 87, name = "Francium",    symbol = "Fr", usualA = 223 },
            new ElementInfo { Z = 88, name = "Radium",      symbol = "Ra", usualA = 226 },
            new ElementInfo { Z = 89, name = "Actinium",    symbol = "Ac", usualA = 227 },
            new ElementInfo { Z = 90, name = "Thorium",     symbol = "Th", usualA = 232 },
            new ElementInfo { Z = 91, name = "Protactinium",symbol = "Pa", usualA = 231 },
            new ElementInfo { Z = 92, name = "Uranium",     symbol = "U",  usualA = 238 },
            new ElementInfo { Z = 93, name = "Neptunium",   symbol = "Np", usualA = 237 },
            new ElementInfo { Z = 94, name = "Plutonium",   symbol = "Pu", usualA = 244 },
            new ElementInfo { Z = 95, name = "Americium",   symbol = "Am", usualA = 243 },
            new ElementInfo { Z = 96, name = "Curium",      symbol = "Cm", usualA = 247 },
            new ElementInfo { Z = 97, name = "Berkelium",   symbol = "Bk", usualA = 247 },
            new ElementInfo { Z = 98, name = "Californium", symbol = "Cf", usualA = 251 },
            new ElementInfo { Z = 99, name = "Einsteinium", symbol = "Es", usualA = 252 },
            new ElementInfo { Z = 100,name = "Fermium",     symbol = "Fm", usualA = 257 },
            new ElementInfo { Z = 101,name = "Mendelevium", symbol = "Md", usualA = 258 },
            new ElementInfo { Z = 102,name = "Nobelium",    symbol = "No", usualA = 259 },
            new ElementInfo { Z = 103,name = "Lawrencium",  symbol = "Lr", usualA = 262 },

            new ElementInfo { Z = 104,name = "Rutherfordium", symbol = "Rf", usualA = 267 },
            new ElementInfo { Z = 105,name = "Dubnium",       symbol = "Db", usualA = 268 },
            new ElementInfo { Z = 106,name = "Seaborgium",    symbol = "Sg", usualA = 269 },
            new ElementInfo { Z = 107,name = "Bohrium",       symbol = "Bh", usualA = 270 },
            new ElementInfo { Z = 108,name = "Hassium",       symbol = "Hs", usualA = 269 },
            new ElementInfo { Z = 109,name = "Meitnerium",    symbol = "Mt", usualA = 277 },
            new ElementInfo { Z = 110,name = "Darmstadtium",  symbol = "Ds", usualA = 281 },
            new ElementInfo { Z = 111,name = "Roentgenium",   symbol = "Rg", usualA = 282 },
            new ElementInfo { Z = 112,name = "Copernicium",   symbol = "Cn", usualA = 285 },
            new ElementInfo { Z = 113,name = "Nihonium",      symbol = "Nh", usualA = 286 },
            new ElementInfo { Z = 114,name = "Flerovium",     symbol = "Fl", usualA = 290 },
            new ElementInfo { Z = 115,name = "Moscovium",     symbol = "Mc", usualA = 290 },
            new ElementInfo { Z = 116,name = "Livermorium",   symbol = "Lv", usualA = 293 },
            new ElementInfo { Z = 117,name = "Tennessine",    symbol = "Ts", usualA = 294 },
            new ElementInfo { Z = 118,name = "Oganesson",     symbol = "Og", usualA = 294 },
        };

        return list;
    }
}
