/*
 * Animates a one-electron Bohr atom. The orbit number n, set from a slider or a jump, fixes the
 * electron's radius at n²·0.53, its speed and the angular momentum nh/2π shown on screen. Update
 * spins the electron around the origin while start is set, and JumpElectronTo tweens it to a new
 * radius before spinning resumes.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class BohrsAtomModel : MonoBehaviour
{
    public bool start;
    [SerializeField] GameObject electron;
    [Range(1,5)]
    public int orbit = 1;
    [SerializeField]public Slider nSlider;
    float h = 6.63e-34f;
    float epsilon = 8.85e-12f;
    float e = 1.6e-19f;
    float m = 9.1e-31f;
    float n1 = 0.53f;
    [SerializeField] TextMeshProUGUI lValue;
    [SerializeField] TextMeshProUGUI nValue;
    float speed;
    [SerializeField] float[] energyLevels;
    [SerializeField] float animationSpeed = 10f;
    public bool jump;
    public int jumpOrbit = 5;
    private BohrsAtomModelController controller;

    void Start()
    {
        UpdateOrbit();
        controller = FindFirstObjectByType<BohrsAtomModelController>();
    }

    /// <summary>
    /// Snaps the electron onto the +X axis at the orbit radius, so every orbit change restarts it
    /// from that point.
    /// </summary>
    private void UpdateOrbit()
    {
        nValue.text = string.Format("n = {0}", orbit);
        electron.transform.position = new Vector3(GetRadius(orbit), 0, 0);
    }

    private void OnEnable()
    {
        nSlider.onValueChanged.AddListener(OnOrbitUpdate);
        speed = GetSpeed(orbit);
        UpdateFirstPostulatesInfo(orbit);
    }

    private void OnOrbitUpdate(float arg0)
    {
        UpdateFirstPostulatesInfo((int)arg0);
    }

    public void UpdateFirstPostulatesInfo(int orbit)
    {
        this.orbit = orbit;
        UpdateOrbit();
        speed = GetSpeed(orbit);
        lValue.text = string.Format("= {0:E4}", GetAngularMomentum(orbit));
    }
    private void OnDisable()
    {
      nSlider.onValueChanged.RemoveListener(OnOrbitUpdate);
    }

    void Update()
    {
        if (start)
        {
            // The angle is in degrees, scaled by speed. n=1 gives a speed of about 21.8, so with
            // animationSpeed 10 the electron turns about 218° a second, and speed falls as 1/n.
            electron.transform.RotateAround(Vector3.zero, Vector3.up, -animationSpeed * speed * Time.deltaTime);
        }
        if (jump)
        {
            start = false;
            jump = false;
            orbit = jumpOrbit;
            JumpElectronTo(jumpOrbit);
        }
    }

    public float GetAngularMomentum(int n)
    {
        return (n * h) / (2 * Mathf.PI);
    }

    public float GetRadius(int n)
    {
        return (n * n) * n1;
    }

    public float GetSpeed(int n)
    {
        return e / Mathf.Sqrt(4 * Mathf.PI * epsilon * m * GetRadius(n));
    }
    public float GetEnergyLevel(int orbit)
    {
        // Orbit n reads entry n-1, so the inspector array needs at least as many entries as the
        // highest orbit the slider allows.
        return energyLevels[orbit - 1];
    }
    public void JumpElectronTo(int newOrbit)
    {
        float radius = GetRadius(newOrbit);
        // Keeps the electron's direction from the origin in the XZ plane and changes only its
        // distance.
        Vector3 current = electron.transform.position.normalized;
        Vector3 targetPos = new Vector3(current.x * radius, 0f, current.z * radius);

        electron.transform.DOMove(targetPos, 1f)
        .OnComplete(() =>
        {
            speed = GetSpeed(newOrbit);
            start = true;
            if(controller != null)
            {
                Vector3 landed = electron.transform.position;
                // Setting the slider runs the controller's orbit update, which snaps the electron
                // back to +X. Saving and restoring its position keeps it where the tween landed.
                controller.energyLevelSlider.value = newOrbit;
                electron.transform.position = landed;
            }
        });
    }
    public void SetAnimationSpeed(float speed)
    {
        animationSpeed = speed;
    }
}
