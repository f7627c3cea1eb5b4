/*
 * Holds a fixed table of elements keyed by symbol, filled once by the static constructor before
 * any member is used. FormulaParser checks symbols here with TryGet, while mass lookups go through
 * Get, which throws for a missing symbol instead of returning a default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Chem
{
    /// <summary>
    /// Static element registry. Atomic masses are rounded conventional values.
    /// </summary>
    public static class ChemDatabase
    {
        private static readonly Dictionary<string, Element> Map =
            new Dictionary<string, Element>();

        /// <summary>
        /// Each entry passes symbol, name, atomic mass, colour text and render radius to Element.
        /// </summary>
        static ChemDatabase()
        {
            Add(new Element("H", "হাইড্রোজেন", 1f, "#E8EEF4", 0.32f));
            Add(new Element("He", "হিলিয়াম", 4f, "#8FE3D8", 0.36f));
            Add(new Element("C", "কার্বন", 12f, "#3A4450", 0.55f));
            Add(new Element("N", "নাইট্রোজেন", 14f, "#4C7FE8", 0.54f));
            Add(new Element("O", "অক্সিজেন", 16f, "#E5484D", 0.52f));
            Add(new Element("Na", "সোডিয়াম", 23f, "#A26BF0", 0.85f));
            Add(new Element("Mg", "ম্যাগনেসিয়াম", 24f, "#57D785", 0.78f));
            Add(new Element("Al", "অ্যালুমিনিয়াম", 27f, "#BFC7D1", 0.75f));
            Add(new Element("S", "সালফার", 32f, "#F2C33C", 0.62f));
            Add(new Element("Cl", "ক্লোরিন", 35.5f, "#7BD44E", 0.58f));
            Add(new Element("K", "পটাসিয়াম", 39f, "#B05BE0", 0.92f));
            Add(new Element("Ca", "ক্যালসিয়াম", 40f, "#4ED4B0", 0.88f));
            Add(new Element("Fe", "আয়রন", 56f, "#E07B3C", 0.72f));
            Add(new Element("Cu", "কপার", 64f, "#3CA0E0", 0.7f));
            Add(new Element("Zn", "জিংক", 65f, "#8E9AA8", 0.7f));
        }

        private static void Add(Element e)
        {
            // Indexer assignment means a repeated symbol replaces the earlier entry instead of
            // throwing.
            Map[e.Symbol] = e;
        }

        public static bool TryGet(string symbol, out Element element)
        {
            // Lookup is case-sensitive, so "Na" is found but "NA" is not.
            return Map.TryGetValue(symbol, out element);
        }

        public static Element Get(string symbol)
        {
            // A missing symbol throws instead of returning a zeroed Element, so AtomicMass can
            // never quietly add 0 to a sum.
            if (!Map.TryGetValue(symbol, out Element e))
                throw new KeyNotFoundException(
                    "ChemDatabase has no element '" + symbol +
                    "'. Add it before authoring content that uses it.");
            return e;
        }

        public static float AtomicMass(string symbol)
        {
            return Get(symbol).AtomicMass;
        }

        /// <summary>
        /// A live view of the dictionary's keys rather than a snapshot.
        /// </summary>
        public static IEnumerable<string> AllSymbols => Map.Keys;
    }
}
