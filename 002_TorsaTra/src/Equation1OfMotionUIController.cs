/*
 * Hooks the v0 slider on Start and writes its value to the console on every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class Equation1OfMotionUIController : MonoBehaviour
{
    public Slider v0Slider;
    void Start()
    {
        v0Slider.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
    }


    void Update()
    {

    }

    public void ValueChangeCheck()
    {
        Debug.Log(v0Slider.value);
    }
}
