using System;
using UnityEngine;

namespace Ixlatia.ChemSpeedrun.Chem
{
    /// <summary>
    /// One chemical element: symbol, Bengali name, atomic mass and the colour
    /// and radius used to draw its atoms.
    /// </summary>
    [Serializable]
    public struct Element
    {
        public readonly string Symbol;
        public readonly string NameBn;
        public readonly float AtomicMass;
        public readonly Color DisplayColor;
        public readonly float RenderRadius;

        public Element(string symbol, string nameBn, float atomicMass, string hex, float renderRadius)
        {
            Symbol = symbol;
            NameBn = nameBn;
            AtomicMass = atomicMass;
            RenderRadius = renderRadius;
            // A bad hex string shows magenta, so the mistake is easy to spot on screen.
            DisplayColor = ColorUtility.TryParseHtmlString(hex, out Color parsed) ? parsed : Color.magenta;
        }

        /// <summary>
        /// Only a default-constructed struct has a null symbol, which is how a lookup miss can be
        /// told apart.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Symbol);

        public override string ToString()
        {
            return Symbol + " (" + AtomicMass.ToString("0.###") + ")";
        }
    }
}
