using System;

// The polyatomic ions (radicals) of the chemical-language lab: each group's formula, names,
// charge and the atoms it is built from.
namespace DalnoTo
{
    [Serializable]
    public struct PolyatomicIon
    {
        [Serializable]
        public struct AtomCount
        {
            public string symbol;
            public int count;

            public AtomCount(string symbol, int count)
            {
                this.symbol = symbol;
                this.count = count;
            }
        }

        public string formula;
        public string nameBangla;
        public string nameEnglish;
        public int charge;
        public AtomCount[] atoms;
    }

    public static class PolyatomicIonData
    {
        /// <summary>The four groups that the radicals topic shows and the formula topic uses.</summary>
        public static readonly PolyatomicIon[] CoreFour =
        {
            new PolyatomicIon { formula = "NH4", nameBangla = "অ্যামোনিয়াম", nameEnglish = "Ammonium", charge = 1,
                atoms = new[] { new PolyatomicIon.AtomCount("N", 1), new PolyatomicIon.AtomCount("H", 4) } },
            new PolyatomicIon { formula = "OH", nameBangla = "হাইড্রক্সাইড", nameEnglish = "Hydroxide", charge = -1,
                atoms = new[] { new PolyatomicIon.AtomCount("O", 1), new PolyatomicIon.AtomCount("H", 1) } },
            new PolyatomicIon { formula = "NO3", nameBangla = "নাইট্রেট", nameEnglish = "Nitrate", charge = -1,
                atoms = new[] { new PolyatomicIon.AtomCount("N", 1), new PolyatomicIon.AtomCount("O", 3) } },
            new PolyatomicIon { formula = "SO4", nameBangla = "সালফেট", nameEnglish = "Sulfate", charge = -2,
                atoms = new[] { new PolyatomicIon.AtomCount("S", 1), new PolyatomicIon.AtomCount("O", 4) } },
        };

        /// <summary>The charge as the quiz writes it: magnitude (when above one) then sign, e.g. "+", "-", "2-".</summary>
        public static string DisplayCharge(PolyatomicIon ion)
        {
            int magnitude = Math.Abs(ion.charge);
            string sign = ion.charge < 0 ? "-" : "+";
            return magnitude > 1 ? magnitude + sign : sign;
        }

        public static bool TryGetByFormula(string formula, out PolyatomicIon ion)
        {
            foreach (var candidate in CoreFour)
            {
                if (string.Equals(candidate.formula, formula, StringComparison.Ordinal))
                {
                    ion = candidate;
                    return true;
                }
            }
            ion = default;
            return false;
        }
    }
}
