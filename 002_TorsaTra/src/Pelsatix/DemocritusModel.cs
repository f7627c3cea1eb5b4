/*
 * Scatters pieces small spheres at uniform random spots inside a ball of the given radius. On
 * every enable it moves them to fresh spots, so each viewing shows a new arrangement.
 */
using UnityEngine;

namespace Pelsatix
{
    public class DemocritusModel : AtomModelBase
    {
        public int pieces = 18;
        public float pieceScale = 0.08f;
        public float radius = 1.25f;

        public Material matAtomos;

        protected override void Build()
        {
            title = "Democritus: Atomos (idea)";
            year = "c. 400 BCE — Democritus";
            description = "Philosophical idea: matter made of tiny indivisible pieces.";

            for (int i = 0; i < pieces; i++)
                SpawnSphere($"Atomos_{i}", RandomInsideSphere(radius), pieceScale, matAtomos);
        }

        // Makes it a little different every time you open it
        protected override void OnEnable()
        {
            // The base call runs first so that Build has created the parts; on the first enable
            // the positions Build chose are replaced at once.
            base.OnEnable();
            // reposition parts slightly (keeps “chaotic” vibe)
            for (int i = 0; i < parts.Count; i++)
                parts[i].transform.localPosition = RandomInsideSphere(radius);
        }
    }
}
