/*
 * Supplies the reaction data for each antacid neutralising stomach HCl, plus a colour scheme for
 * drawing atoms. Get turns an antacid type into a ReactionSpec. That spec holds a display
 * equation, the salt name, the antacid as an ordered atom list, the number of HCl molecules and
 * the product molecules. Callers can colour each atom of those molecules by passing its symbol to
 * ColorFor and LabelColorFor. The seven atom values are shared static fields reused by every
 * molecule.
 */
using UnityEngine;

namespace _SSC.Script.Chemistry.Module1
{
    // একটি পরমাণুর প্রতীক
    public struct AtomSpec
    {
        /// <summary>
        /// ColorFor and LabelColorFor match this string exactly and case-sensitively, so "cl"
        /// instead of "Cl" falls through to the default colours.
        /// </summary>
        public string symbol;

        public AtomSpec(string symbol)
        {
            this.symbol = symbol;
        }
    }

    // একটি অণু: লেবেল, পরমাণুগুলো এবং এটি গ্যাস কি না
    public struct MoleculeSpec
    {
        public string label;
        /// <summary>
        /// One entry per atom, repeats included: water holds O, H, H, which is three entries.
        /// </summary>
        public AtomSpec[] atoms;
        /// <summary>
        /// Defaults to false; in Get, only CO2 passes true.
        /// </summary>
        public bool isGas;

        public MoleculeSpec(string label, AtomSpec[] atoms, bool isGas = false)
        {
            this.label = label;
            this.atoms = atoms;
            this.isGas = isGas;
        }
    }

    // প্রতিটি অ্যান্টাসিডের সাথে HCl-এর বিক্রিয়ার তথ্য ও পরমাণুর রং
    public static class AntacidChemistry
    {
        /// <summary>
        /// AtomSpec is a struct, so placing these in molecule arrays copies the value and no array
        /// shares state with another.
        /// </summary>
        private static readonly AtomSpec H = new AtomSpec("H");
        private static readonly AtomSpec O = new AtomSpec("O");
        private static readonly AtomSpec Cl = new AtomSpec("Cl");
        private static readonly AtomSpec Mg = new AtomSpec("Mg");
        private static readonly AtomSpec Al = new AtomSpec("Al");
        private static readonly AtomSpec Ca = new AtomSpec("Ca");
        private static readonly AtomSpec C = new AtomSpec("C");

        /// <summary>
        /// Each call builds a new spec with new atom arrays. A type with no case of its own gets
        /// the magnesium hydroxide data.
        /// </summary>
        public static ReactionSpec Get(AntacidType type)
        {
            switch (type)
            {
                case AntacidType.AluminumHydroxide:
                    // The atoms balance: Al, 3 O and 3 H plus 3 HCl on the left equal AlCl3 and 3
                    // H2O (6 H, 3 O) on the right.
                    return new ReactionSpec
                    {
                        equationBn = "Al(OH)<sub>3</sub> + 3HCl → AlCl<sub>3</sub> + 3H<sub>2</sub>O",
                        saltNameBn = "অ্যালুমিনিয়াম ক্লোরাইড (লবণ)",
                        antacidMolecule = new MoleculeSpec("Al(OH)<sub>3</sub>", new[] { Al, O, H, O, H, O, H }),
                        hclCount = 3,
                        products = new[]
                        {
                            new MoleculeSpec("AlCl<sub>3</sub>", new[] { Al, Cl, Cl, Cl }),
                            Water(),
                            Water(),
                            Water()
                        }
                    };

                // One CaCO3 needs 2 HCl. The products are CaCl2, one water, and CO2, which is the
                // only molecule flagged as a gas.
                case AntacidType.CalciumCarbonate:
                    return new ReactionSpec
                    {
                        equationBn = "CaCO<sub>3</sub> + 2HCl → CaCl<sub>2</sub> + H<sub>2</sub>O + CO<sub>2</sub>",
                        saltNameBn = "ক্যালসিয়াম ক্লোরাইড (লবণ)",
                        antacidMolecule = new MoleculeSpec("CaCO<sub>3</sub>", new[] { Ca, C, O, O, O }),
                        hclCount = 2,
                        products = new[]
                        {
                            new MoleculeSpec("CaCl<sub>2</sub>", new[] { Ca, Cl, Cl }),
                            Water(),
                            new MoleculeSpec("CO<sub>2</sub>", new[] { C, O, O }, true)
                        }
                    };

                case AntacidType.MagnesiumHydroxide:
                // Sharing the magnesium branch with default means an unrecognised type quietly
                // gets magnesium hydroxide data.
                default:
                    return new ReactionSpec
                    {
                        equationBn = "Mg(OH)<sub>2</sub> + 2HCl → MgCl<sub>2</sub> + 2H<sub>2</sub>O",
                        saltNameBn = "ম্যাগনেসিয়াম ক্লোরাইড (লবণ)",
                        antacidMolecule = new MoleculeSpec("Mg(OH)<sub>2</sub>", new[] { Mg, O, H, O, H }),
                        hclCount = 2,
                        products = new[]
                        {
                            new MoleculeSpec("MgCl<sub>2</sub>", new[] { Mg, Cl, Cl }),
                            Water(),
                            Water()
                        }
                    };
            }
        }

        /// <summary>
        /// Builds a new array on every call, so the repeated Water() entries in a product list are
        /// independent.
        /// </summary>
        private static MoleculeSpec Water()
        {
            return new MoleculeSpec("H<sub>2</sub>O", new[] { O, H, H });
        }

        /// <summary>
        /// The three-float Color constructor gives alpha 1. Any symbol not listed here returns
        /// white.
        /// </summary>
        public static Color ColorFor(string symbol)
        {
            switch (symbol)
            {
                case "H": return new Color(0.95f, 0.96f, 1f);
                case "O": return new Color(0.92f, 0.24f, 0.22f);
                case "Cl": return new Color(0.28f, 0.92f, 0.32f);
                case "C": return new Color(0.22f, 0.23f, 0.26f);
                case "Mg": return new Color(0.98f, 0.62f, 0.2f);
                case "Al": return new Color(0.75f, 0.78f, 0.82f);
                case "Ca": return new Color(0.85f, 0.78f, 0.35f);
                default: return Color.white;
            }
        }

        // হালকা রঙের পরমাণুর উপর কালো লেখা, বাকিগুলোতে সাদা
        public static Color LabelColorFor(string symbol)
        {
            // H, Cl, Ca and Al get black text; O, C, Mg and every other symbol get white. This
            // list has to stay in step with the palette in ColorFor.
            bool lightAtom = symbol == "H" || symbol == "Cl" || symbol == "Ca" || symbol == "Al";
            return lightAtom ? Color.black : Color.white;
        }
    }
}
