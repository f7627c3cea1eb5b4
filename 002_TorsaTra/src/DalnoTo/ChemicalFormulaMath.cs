using System.Text;

// The chemical-language lab's formula rules: a species (an element symbol or a polyatomic group)
// with its valency, the criss-cross method that turns two valencies into subscripts, and the
// TMP markup a formula is written in.
namespace DalnoTo
{
    public struct FormulaSpecies
    {
        public string symbol;
        public int valency;
        public bool isPolyatomic;

        public FormulaSpecies(string symbol, int valency, bool isPolyatomic)
        {
            this.symbol = symbol;
            this.valency = valency;
            this.isPolyatomic = isPolyatomic;
        }
    }

    public static class ChemicalFormulaMath
    {
        /// <summary>
        /// Each species takes the other's valency as its subscript; both are then divided by
        /// their greatest common divisor (Mg 2, O 2 gives Mg2O2, reduced to MgO).
        /// </summary>
        public static CrissCrossResult CrissCross(FormulaSpecies a, FormulaSpecies b)
        {
            int rawA = b.valency, rawB = a.valency;
            int gcd = Gcd(rawA, rawB);
            if (gcd < 1) gcd = 1;
            int finalA = rawA / gcd, finalB = rawB / gcd;
            return new CrissCrossResult
            {
                rawSubscriptA = rawA,
                rawSubscriptB = rawB,
                gcd = gcd,
                finalSubscriptA = finalA,
                finalSubscriptB = finalB,
                finalFormula = FormatSpeciesPart(a, finalA) + FormatSpeciesPart(b, finalB),
            };
        }

        /// <summary>
        /// The species written `count` times: its own digits as subscripts, and a count above one
        /// as a subscript after it (a polyatomic group is bracketed first, as in Ca(OH)2).
        /// </summary>
        public static string FormatSpeciesPart(FormulaSpecies species, int count)
        {
            string body = SubscriptDigits(species.symbol ?? "");
            if (count <= 1) return body;
            if (species.isPolyatomic) body = "(" + body + ")";
            return body + "<sub>" + count + "</sub>";
        }

        private static string SubscriptDigits(string formula)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < formula.Length)
            {
                if (char.IsDigit(formula[i]))
                {
                    int start = i;
                    while (i < formula.Length && char.IsDigit(formula[i])) i++;
                    sb.Append("<sub>").Append(formula, start, i - start).Append("</sub>");
                }
                else sb.Append(formula[i++]);
            }
            return sb.ToString();
        }

        private static int Gcd(int a, int b)
        {
            a = a < 0 ? -a : a;
            b = b < 0 ? -b : b;
            while (b != 0) { int t = a % b; a = b; b = t; }
            return a;
        }
    }
}
