using UnityEngine;

namespace Biology.Heart
{
    /// <summary>
    /// One closed loop of the blood / cell flow: a vein path feeding the trunk, the trunk running through
    /// the valves, and an artery path carrying cells away to be recycled into the next vein.
    ///
    /// <para>Every field is a <see cref="Transform"/> so routes are built by placing GameObjects; nothing
    /// about the loop is hard-coded to this heart.</para>
    /// </summary>
    [System.Serializable]
    public sealed class BloodRoute
    {
        [SerializeField] private string label = "Route";

        /// <summary>
        /// Only the shown colour is meant; the meaning comes from the route, not from this field.
        /// </summary>
        [Tooltip("Cell colour. Red = oxygenated, blue = deoxygenated.")]
        [SerializeField] private Color color = Color.red;

        [SerializeField, Min(4)] private int cellCount = 48;

        /// <summary>
        /// Inlets and outlets are separate path roots; each needs at least two children for
        /// FlowSpline.Bake to give a path.
        /// </summary>
        [Tooltip("Vein paths. Each ends where the trunk begins (the atrium entry). Cells alternate " +
                 "between them.")]
        [SerializeField] private Transform[] inlets = System.Array.Empty<Transform>();

        /// <summary>
        /// The valve and fill-limit markers only mean something once projected onto this trunk, so
        /// they should sit near it.
        /// </summary>
        [Tooltip("Atrium -> AV valve -> ventricle (down the inflow limb, up the outflow limb) -> " +
                 "semilunar valve -> root of the artery. The valve markers below are projected onto " +
                 "this path.")]
        [SerializeField] private Transform trunk;

        [Tooltip("Marker at the tricuspid / mitral valve.")]
        [SerializeField] private Transform atrioventricularValve;

        [Tooltip("Artery branches. Each begins where the trunk ends. Cells alternate between them.")]
        [SerializeField] private Transform[] outlets = System.Array.Empty<Transform>();

        /// <summary>
        /// This limit holds cells in the ventricle until contraction, separate from the valve
        /// markers.
        /// </summary>
        [Tooltip("Marker where inflowing blood settles in the ventricle (the apex). Cells cannot go past it " +
                 "until the ventricle contracts.")]
        [SerializeField] private Transform ventricularFillLimit;

        [Tooltip("Marker at the pulmonary / aortic valve.")]
        [SerializeField] private Transform semilunarValve;

        public string Label => label;
        public Color Color => color;
        public int CellCount => cellCount;
        /// <summary>
        /// The arrays are returned as they are, not copied; changes made through these getters
        /// reach the route.
        /// </summary>
        public Transform[] Inlets => inlets;
        public Transform Trunk => trunk;
        public Transform[] Outlets => outlets;
        public Transform AtrioventricularValve => atrioventricularValve;
        public Transform VentricularFillLimit => ventricularFillLimit;
        public Transform SemilunarValve => semilunarValve;
    }
}
