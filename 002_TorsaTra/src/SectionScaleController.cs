using System.Collections.Generic;
using UnityEngine;

namespace UI.MainMenu
{
    /// <summary>
    /// Pops one of a section's transforms out by scaling it up, and sets the others back to the
    /// scale they started with.
    /// </summary>
    public class SectionScaleController : MonoBehaviour
    {
        [SerializeField] private List<Transform> m_Transforms = new();
        [SerializeField] private float m_PopScale = 1.2f;

        private readonly List<Vector3> _startScales = new();

        private void Awake()
        {
            foreach (var t in m_Transforms)
                _startScales.Add(t.localScale);
        }

        public void PopTransformByIndex(int index)
        {
            for (int i = 0; i < m_Transforms.Count; i++)
                m_Transforms[i].localScale = i == index ? _startScales[i] * m_PopScale : _startScales[i];
        }
    }
}
