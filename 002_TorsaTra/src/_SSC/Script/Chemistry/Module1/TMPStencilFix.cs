/*
 * Sets the stencil compare and reference values on this text's font material once, at Start.
 */
using UnityEngine;
using TMPro;

namespace _SSC.Script.Chemistry.Module1
{
    [RequireComponent(typeof(TMP_Text))]
    public class TMPStencilFix : MonoBehaviour
    {
        private void Start()
        {
            Material m = GetComponent<TMP_Text>().fontMaterial;
            m.SetFloat("_StencilComp", 3f);
            m.SetFloat("_Stencil", 1f);
        }
    }
}
