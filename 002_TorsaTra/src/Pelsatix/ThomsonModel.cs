/*
 * Builds a large positive sphere of scale coreScale and electronCount small spheres at uniform
 * random spots within embedRadius. Each time the model is enabled, those electrons are scattered
 * again.
 */
using UnityEngine;

namespace Pelsatix
{
    public class ThomsonModel : AtomModelBase
    {
        public float coreScale = 2.2f;
        public Material matThomson;

        public int electronCount = 12;
        public float electronScale = 0.18f;
        public float embedRadius = 0.95f;
        public Material matElectron;

        protected override void Build()
        {
            title = "Thomson: Plum Pudding";
            year = "1904 — J. J. Thomson";
            description = "Electrons embedded in a positively charged sphere.";

            SpawnSphere("PositiveSphere", Vector3.zero, coreScale, matThomson);

            for (int i = 0; i < electronCount; i++)
            {
                SpawnSphere($"e_{i}", RandomInsideSphere(embedRadius), electronScale, matElectron);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Re-scatter electrons a bit every enable for movement feel
            for (int i = 1; i < parts.Count; i++) // parts[0] is the core
                parts[i].transform.localPosition = RandomInsideSphere(embedRadius);
        }
    }
}
