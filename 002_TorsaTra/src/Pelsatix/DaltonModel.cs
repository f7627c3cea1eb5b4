/*
 * Builds one large sphere of scale coreScale at the centre and fills in the Dalton title, year and
 * description shown by the switcher.
 */
using UnityEngine;

namespace Pelsatix
{
    public class DaltonModel : AtomModelBase
    {
        public Material matDalton;

        public float coreScale = 2.2f;

        protected override void Build()
        {
            title = "Dalton: Solid Sphere";
            year = "1803 — John Dalton";
            description = "Atoms as solid spheres; explains fixed ratios in reactions.";
            SpawnSphere("DaltonCore", Vector3.zero, coreScale, matDalton);
        }
    }
}
