/*
 * Shows a temperature as text and as a slider value, and can animate it over time while raising
 * points of a line graph.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WellaLio.Chemistry
{
    public class TemperatureDashboardUI : MonoBehaviour
    {
        public TextMeshProUGUI temperatureText;
        public Slider temperatureSlider;

        public LineRenderer graphLine;

        public void SetTemperatureInstant(float temp)
        {
            UpdateUI(temp);
        }

        /// <summary>
        /// Lerps by elapsed/duration each frame, and Mathf.Lerp clamps t. The final UpdateUI(to)
        /// writes the exact end value after the loop.
        /// </summary>
        public System.Collections.IEnumerator AnimateTemperature(
            float from,
            float to,
            float duration)
        {
            float elapsed = 0;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;

                float t = elapsed / duration;
                float temp = Mathf.Lerp(from, to, t);

                UpdateUI(temp);
                UpdateGraph(t, temp);

                yield return null;
            }

            UpdateUI(to);
        }

        private void UpdateUI(float temp)
        {
            if (temperatureText)
                temperatureText.text =
                    $"{temp:0.0}°C";

            if (temperatureSlider)
                temperatureSlider.value = temp;
        }

        private void UpdateGraph(float t, float temp)
        {
            if (!graphLine)
                return;

            // Maps progress to point index round(t*20), capped at the last position; t=0.5 gives
            // index 10. Only that point's y changes, set to temp*0.02, so 30 degrees gives 0.6.
            int pointCount =
                Mathf.Min(
                    Mathf.RoundToInt(t * 20),
                    graphLine.positionCount - 1
                );

            Vector3 pos =
                graphLine.GetPosition(pointCount);

            pos.y = temp * 0.02f;

            graphLine.SetPosition(
                pointCount,
                pos
            );
        }
    }
}
