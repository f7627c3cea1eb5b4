using System.Collections.Generic;
using System.Text;

namespace Ixlatia.ChemSpeedrun.Chem
{
    /// <summary>
    /// A parsed molecular formula, e.g. "H2SO4" or "CaCO3". Holds per-element
    /// atom counts and derives molar mass from the <see cref="ChemDatabase"/>.
    /// </summary>
    public class MolecularFormula
    {
        public readonly string Raw;

        /// <summary>Molar mass in g/mol.</summary>
        public float MolarMass { get; private set; }

        private readonly Dictionary<string, int> _counts;
        private readonly List<string> _order;

        private MolecularFormula(string raw, Dictionary<string, int> counts)
        {
            Raw = raw;
            _counts = counts;

            // Keep first-appearance order of the distinct symbols as written:
            // H2SO4 → H, S, O.
            _order = new List<string>();
            // Rescans the raw text for symbols because the count dictionary keeps no order; digits
            // and brackets are skipped.
            for (int i = 0; i < raw.Length; i++)
            {
                if (!char.IsUpper(raw[i])) continue;
                int start = i;
                int j = i + 1;
                while (j < raw.Length && char.IsLower(raw[j])) j++;
                string sym = raw.Substring(start, j - start);
                if (_counts.ContainsKey(sym) && !_order.Contains(sym)) _order.Add(sym);
                i = j - 1;
            }
            // Safety net for anything the order pass missed.
            foreach (KeyValuePair<string, int> kv in _counts)
                if (!_order.Contains(kv.Key)) _order.Add(kv.Key);

            float m = 0f;
            foreach (KeyValuePair<string, int> kv in _counts)
                m += ChemDatabase.AtomicMass(kv.Key) * kv.Value;
            MolarMass = m;
        }

        public static MolecularFormula Parse(string raw)
        {
            // Raw is trimmed but the parser receives the untrimmed text; surrounding whitespace is
            // skipped there.
            return new MolecularFormula(raw.Trim(), FormulaParser.Parse(raw));
        }

        /// <summary>Distinct element symbols, first-appearance order.</summary>
        public IList<string> Symbols => _order;

        /// <summary>How many atoms of this element the formula has (0 if absent).</summary>
        public int CountOf(string symbol)
        {
            return _counts.TryGetValue(symbol, out int n) ? n : 0;
        }

        /// <summary>Relative atomic mass contributed: A_i × N_i.</summary>
        public float MassOf(string symbol)
        {
            return ChemDatabase.AtomicMass(symbol) * CountOf(symbol);
        }

        /// <summary>Percentage by mass, 0..100.</summary>
        public float PercentOf(string symbol)
        {
            return MolarMass <= 0f ? 0f : MassOf(symbol) * 100f / MolarMass;
        }

        /// <summary>Grams for a given number of moles: mass = M × n.</summary>
        public float MassForMoles(float moles)
        {
            return MolarMass * moles;
        }

        public float MolesForMass(float grams)
        {
            return MolarMass <= 0f ? 0f : grams / MolarMass;
        }

        // ------------------------------------------------------------------
        // Display
        // ------------------------------------------------------------------

        public string RichText => FormulaParser.ToRichText(Raw);
        public string Tex => FormulaParser.ToTex(Raw);

        /// <summary>
        /// TeX working for the molar-mass sum from each element's atomic mass,
        /// e.g. "(1 \times 2) + 32 + (16 \times 4) = 98" for H2SO4.
        /// </summary>
        public string MolarMassWorkingTex()
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < _order.Count; i++)
            {
                string sym = _order[i];
                int n = CountOf(sym);
                float mass = ChemDatabase.AtomicMass(sym);
                if (i > 0) b.Append(" + ");
                // Example: S in H2SO4 appears once and prints as plain 32, while O prints as (16
                // \times 4).
                b.Append(n == 1 ? Fmt(mass) : "(" + Fmt(mass) + " \\times " + n + ")");
            }
            b.Append(" = ").Append(Fmt(MolarMass));
            return b.ToString();
        }

        private static string Fmt(float v)
        {
            // Whole values print without a decimal point; others keep up to two places, so 35.5
            // stays 35.5.
            return v == (int)v ? ((int)v).ToString() : v.ToString("0.##");
        }

        public override string ToString()
        {
            return Raw + " (M = " + Fmt(MolarMass) + " g/mol)";
        }
    }
}
