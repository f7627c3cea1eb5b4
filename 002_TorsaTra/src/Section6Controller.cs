/*
 * Shows one of four motion-equation panels at a time and forwards time, velocity, acceleration and
 * position values to the controller for that equation. OnEnable always opens the first panel.
 */
using UnityEngine;

public class Section6Controller : MonoBehaviour
{
    public GameObject firstEquationGO;
    public GameObject secondEquationGO;
    public GameObject thirdEquationGO;
    public GameObject fourthEquationGO;
    public MotionEquation1Controller motionEquation1Controller;
    public MotionEquation2Controller motionEquation2Controller;
    public MotionEquation3Controller motionEquation3Controller;
    public MotionEquation4Controller motionEquation4Controller;
    public string motionEquation1;
    public string motionEquation2;
    public string motionEquation3;
    public string motionEquation4;

    private void OnEnable()
    {
        EnableFirstEquation();
    }

    internal void UpdateGraph(float t, float v, float a)
    {
        // The first equation's controller takes only time, velocity and acceleration.
        motionEquation1Controller.InitValues(t, v, a);
    }

    public void UpdateSecondEquationGraph(float t, float v, float a, float x)
    {
        // The controllers for equations two to four take position before acceleration, so x and a
        // swap places relative to this method's parameters.
        motionEquation2Controller.InitValues(t, v, x, a);
    }

    public void EnableFirstEquation()
    {
        // All four panels are set on every call, so only the chosen panel ends up active whatever
        // state came before.
        fourthEquationGO.SetActive(false);
        thirdEquationGO.SetActive(false);
        secondEquationGO.SetActive(false);
        firstEquationGO.SetActive(true);
    }

    public void EnableSecondEquation()
    {
        fourthEquationGO.SetActive(false);
        firstEquationGO.SetActive(false);
        thirdEquationGO.SetActive(false);
        secondEquationGO.SetActive(true);
    }

    internal void EnableThirdEquation()
    {
        fourthEquationGO.SetActive(false);
        firstEquationGO.SetActive(false);
        secondEquationGO.SetActive(false);
        thirdEquationGO.SetActive(true);
    }

    internal void UpdateThirdEquationGraph(float t, float v, float a, float x)
    {
        motionEquation3Controller.InitValues(t, v, x, a);
    }

    internal void EnableFourthEquation()
    {
        firstEquationGO.SetActive(false);
        secondEquationGO.SetActive(false);
        thirdEquationGO.SetActive(false);
        fourthEquationGO.SetActive(true);
    }

    internal void UpdateFourthEquationGraph(float t, float v, float a, float x)
    {
        motionEquation4Controller.InitValues(t, v, x, a);
    }
}
