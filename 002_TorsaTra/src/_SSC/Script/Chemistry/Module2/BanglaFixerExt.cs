/*
 * Extension method that copies the given string into a TextMeshPro component's text unchanged.
 */
using UnityEngine;
using TMPro;

namespace _SSC.Script.Chemistry.Module2
{
    public static class BanglaFixerExt
    {
        public static void SetBanglaText(this TMP_Text textComponent, string unicodeText)
        {
            textComponent.text = unicodeText;
        }
    }
}
