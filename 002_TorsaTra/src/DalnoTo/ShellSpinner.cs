using UnityEngine;

namespace DalnoTo
{
    /// <summary>
    /// ইলেকট্রন শেল (কক্ষপথ) Z-অক্ষে ঘোরায়; গতি SetSpeed দিয়ে বদলানো যায়।
    /// </summary>
    public class ShellSpinner : MonoBehaviour
    {
        [SerializeField] private float degreesPerSecond = 45f;
        public void SetSpeed(float dps) { degreesPerSecond = dps; }
        /// <summary>
        /// Scaling by deltaTime keeps speed per second; a negative speed spins the other way.
        /// </summary>
        private void Update() { transform.Rotate(0f, 0f, degreesPerSecond * Time.deltaTime, Space.Self); }
    }
}
