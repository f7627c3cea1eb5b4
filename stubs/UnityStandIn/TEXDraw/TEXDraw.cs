// Stand-in for TEXDraw (TexDrawLib), the LaTeX-like math text package: the UI component keeps its TeX
// string and settings; nothing is parsed or drawn.
// The package's other namespace, TEXDraw, is not declared: a global namespace of that name would hide the
// TexDrawLib.TEXDraw type that the scripts name through `using TexDrawLib;`.
using UnityEngine;
using UnityEngine.UI;

namespace TexDrawLib
{
    public class TEXDraw : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public virtual string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); } }
        public float size { get; set; } = 50f;
        public Core.Overflow overflow { get; set; }
    }
}

namespace TexDrawLib.Core
{
    public enum Overflow { Hidden, Scale, Downscale }
}
