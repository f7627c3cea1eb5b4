/*
 * Serializable data for one energy example: a mode, display text, a height of at least 1 and a
 * positive multiplier.
 */
using System;
using UnityEngine;

namespace PhysicsLab.Energy
{
    [Serializable]
    public sealed class EnergyNotebookExample
    {
        public EnergyProblemMode mode;
        public string title = "Example";
        public string subtitle = "Ep = 2 × Ek";
        [TextArea(2, 4)]
        public string bengaliQuestion = "20m উপর থেকে ছেড়ে দিলে কত উচ্চতায় বিভব শক্তি গতি শক্তির 2 গুন হবে?";

        [Min(1f)]
        public float height = 20f;
        /// <summary>
        /// The Min attribute clamps only Inspector edits, not values assigned from code.
        /// </summary>
        [Min(0.0001f)]
        public float multiplier = 2f;
    }
}
