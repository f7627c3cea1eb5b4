using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// A module dashboard's progress bar: a filled image set from a 0-1 value.
    /// </summary>
    public class NeonProgressBarUI : MonoBehaviour
    {
        [SerializeField] private Image fillImage;

        public void SetFill01(float value)
        {
            if (fillImage) fillImage.fillAmount = Mathf.Clamp01(value);
        }
    }
}
