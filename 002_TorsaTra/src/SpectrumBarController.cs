/*
 * Lets the user pick a wavelength by clicking or dragging across a bar. The hit position maps
 * linearly onto lambdaMin..lambdaMax, is stored in the material's _SelectedLambda, and is
 * announced through OnWavelengthChanged. The material property is the only stored copy, and
 * GetWavelength reads it back from there.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(Collider))]
public class SpectrumBarController : MonoBehaviour
{
    [Header("Wavelength range (nm)")]
    public float lambdaMin = 380f;
    public float lambdaMax = 780f;

    [Header("Start value (nm)")]
    public float startLambda = 550f;

    // when the wavelength changes, listeners (text or sound) can react
    public event Action<double> OnWavelengthChanged;

    Renderer _rend;
    Material _mat;
    Camera _cam;

    void Awake()
    {
        _rend = GetComponent<Renderer>();
        // Renderer.material returns a per-renderer instance, so _SelectedLambda changes only on
        // this bar. The start value is sent during Awake, so listeners that subscribe later do not
        // receive it.
        _mat = _rend.material;
        _cam = Camera.main;

        // start value
        SetWavelength(startLambda);
    }

    void Update()
    {
        // allows continuous scanning while holding the mouse
        if (Input.GetMouseButton(0))
            SampleMouse();
    }

    void OnMouseDown()
    {
        SampleMouse();
    }

    void SampleMouse()
    {
        var ray = _cam.ScreenPointToRay(Input.mousePosition);
        // Hits on other colliders are ignored, so holding the button scans only while the cursor
        // is over the bar.
        if (Physics.Raycast(ray, out var hit, 1000f))
        {
            // is it our object?
            if (hit.collider.gameObject != gameObject) return;

            // point in local bar coordinates: -0.5..+0.5
            Vector3 local = transform.InverseTransformPoint(hit.point);
            // quad width=1, so X in [-0.5, 0.5]
            double t = Mathf.Clamp01(Mathf.InverseLerp(-0.5f, 0.5f, local.x));
            // With the default range, a hit at local.x = 0.25 gives t = 0.75 and lambda = 380 +
            // 0.75 × 400 = 680 nm.
            double lambda = Mathf.Lerp(lambdaMin, lambdaMax, (float)t);

            SetWavelength(lambda);
        }
    }

    public void SetWavelength(double lambda)
    {
        lambda = Mathf.Clamp((float)lambda, lambdaMin, lambdaMax);

        if (_mat != null)
            _mat.SetFloat("_SelectedLambda", (float)lambda);

        // Listeners get the clamped value, not the requested one; for example, 900 arrives as 780.
        OnWavelengthChanged?.Invoke(lambda);
    }

    public float GetWavelength()
    {
        if (_mat == null) return startLambda;
        return _mat.GetFloat("_SelectedLambda");
    }
}
