using TMPro;
using UnityEngine;

namespace Utilities.TextRenderSystem
{
    /// <summary>
    /// Applies MultiLangText.Process to a TMP_Dropdown's option labels once, at first Awake.
    ///
    /// Why this exists: TMP_Dropdown copies its option data into its caption and template
    /// TMP_Text components itself, so MultiLangTextAdapterAttachment never sees those labels
    /// and they would render unconverted.
    ///
    /// Put this on the same GameObject as the TMP_Dropdown.
    /// </summary>
    [RequireComponent(typeof(TMP_Dropdown))]
    public class MultiLangDropdownOptionsAdapter : MonoBehaviour
    {
        bool _processed;

        void Awake()
        {
            // Guards against converting the labels twice, which would re-encode already converted
            // text.
            if (_processed)
                return;

            var dropdown = GetComponent<TMP_Dropdown>();
            var options  = dropdown.options;

            for (int i = 0; i < options.Count; i++)
                options[i].text = MultiLangText.Process(options[i].text);

            _processed = true;

            // The caption was filled before the texts changed, so it is redrawn from the converted
            // option.
            dropdown.RefreshShownValue();
        }
    }
}
