using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Links a Celsius slider, an input field and Fahrenheit and Kelvin readouts. The slider value is
/// in Celsius.
/// </summary>
public class SliderControl : MonoBehaviour
{
    public Slider slider;            // อ้างถึง Slider ของคุณ
    public TMP_InputField celsiusText; // อ้างถึง TMP_InputField สำหรับ Celsius
    public TMP_Text fahrenheitText;  // อ้างถึง TMP_Text สำหรับ Fahrenheit
    public TMP_Text kelvinText;      // อ้างถึง TMP_Text สำหรับ Kelvin

    [SerializeField] private int minVal;
    [SerializeField] private int maxVal;

    void Start()
    {
       

        // ตั้งค่าเริ่มต้น
        slider.minValue = minVal;      // ค่าต่ำสุดของ Celsius
        slider.maxValue = maxVal;     // ค่าสูงสุดของ Celsius

        // เพิ่ม Listener ให้กับ Slider และ InputField
        slider.onValueChanged.AddListener(UpdateValueFromSlider);
        // Typed input is applied only when editing ends, not on each keystroke.
        celsiusText.onEndEdit.AddListener(UpdateValueFromInput);

        // กำหนดค่าเริ่มต้น
        UpdateValueFromSlider(slider.value);
    }

    // อัปเดต Fahrenheit และ Kelvin เมื่อ Slider เปลี่ยน
    void UpdateValueFromSlider(float celsiusValue)
    {
        // อัปเดต Celsius
        celsiusText.text = Mathf.RoundToInt(celsiusValue).ToString();

        // อัปเดต Fahrenheit: °F = (°C * 9/5) + 32
        float fahrenehitValue = celsiusValue * 9 / 5 + 32;
        // Rounded for display only. 37°C gives 98.6°F, shown as 99.
        fahrenheitText.text = Mathf.RoundToInt(fahrenehitValue).ToString();

        // อัปเดต Kelvin: K = °C + 273.15
        float kelvinValue = celsiusValue + 273.15f;
        // 25°C gives 298.15 K, shown as 298.
        kelvinText.text = Mathf.RoundToInt(kelvinValue).ToString();
    }

    // อัปเดต Slider และ Fahrenheit/Kelvin เมื่อ Celsius ถูกเปลี่ยน
    void UpdateValueFromInput(string input)
    {
        // ลองแปลงค่าจาก string เป็น float
          if (float.TryParse(input, out float celsiusValue))
          {
             // ตรวจสอบให้ค่าภาย   ขอบเขต
             celsiusValue = Mathf.Clamp(celsiusValue, minVal, maxVal);

             // อัปเดตค่า Slider
             slider.value = celsiusValue;

             // อัปเดต Fahrenheit และ Kelvin
             UpdateValueFromSlider(celsiusValue);
          }
          else
          {
             // ถ้าค่าในช่อง Celsius ไม่ถูกต้อง ให้กลับไปค่าจาก Slider
             celsiusText.text = Mathf.RoundToInt(slider.value).ToString();
          }
    }
}
