/*
 * Counts three readouts (time, temperature, pressure) up from zero to their targets together over
 * one shared duration, and can also blank them.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class AutoClaveMachine : MonoBehaviour
{
    [Header("Targets")]
    public int targetTime     = 20;
    public int targetTemp     = 121;
    public int targetPressure = 15;
    public float duration     = 5f;

    [Header("UI Texts")]
    public TMP_Text timeText;
    public TMP_Text tempText;
    public TMP_Text pressureText;

    public void StartSignals()
    {
        // These locals are captured by the tween lambdas, so each call starts fresh from zero;
        // DOTween steps each int toward its target, e.g. 0 to 121 over 5 seconds.
        int t = 0, temp = 0, press = 0;

        DOTween.To(() => t, x => {
            t = x;
            timeText.text = $"{t} min";
        }, targetTime, duration);

        DOTween.To(() => temp, x => {
            temp = x;
            tempText.text = $"{temp} °C";
        }, targetTemp, duration);

        DOTween.To(() => press, x => {
            press = x;
            pressureText.text = $"{press} psi";
        }, targetPressure, duration);
    }

    public void IntitalValueSet()
    {
        timeText.text = "";
        tempText.text = "";
        pressureText.text = "";
    }
}
