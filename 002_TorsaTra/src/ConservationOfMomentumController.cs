/*
 * Runs a one-dimensional collision of two masses. The two Momentum components move the objects,
 * and this controller gives them their masses and starting velocities, keeps the labels and arrows
 * beside the objects, and shows the results when momentum1 reports a collision. Init runs on
 * enable, on start and on reset, restarting both Momentum components and redrawing the labels.
 * Pausing works through Time.timeScale, which Update keeps in step with the pause flag and
 * OnDisable sets back to 1.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ConservationOfMomentumController : MonoBehaviour
{
    public GameObject m1GO, m2GO;
    public Vector3 m1GOInitialPosition, m2GOInitialPosition;
    public float m1 = 10f, m2 = 10f; // Masses of the objects
    public float u1 = 4f, u2 = 2f; // Initial velocities (4 m/s and 2 m/s)
    public float fShowTime = 2f; // Time to show the force duration (2 seconds)
    public event System.Action<float, float> OnHit;
    public Momentum momentum1, momentum2;
    public TextMeshProUGUI m1Text, m2Text, u1Text, u2Text;
    public GameObject f1GO, f2GO, u1GO, u2GO;
    public volatile bool started = false;
    private void OnEnable()
    {
        // The collision handler is attached to momentum1 alone, so one collision report runs
        // OnMomentum once.
        if (momentum1 != null)
        {
            momentum1.OnCollide += OnMomentum;
        }
        Init();
    }
    public void StartSimulation()
    {
        Init();
        started = true;
        pause = false;
    }
    public void Init()
    {
        momentum1.StartSim();
        momentum2.StartSim();
        SetValues($"m1={m1}kg", $"m2={m2}kg", $"u1={u1:F2}m/s", $"u2={u2:F2}m/s");
        SetPositions(m1GO.transform.position, m2GO.transform.position);
    }
    private void SetPositions(Vector3 m1Position, Vector3 m2Position)
    {
        // Mass labels sit one unit behind each object on z and velocity markers one unit above.
        // Force markers sit one unit outward on x, left of the first object and right of the
        // second.
        m1Text.transform.position = new(m1Position.x, m1Position.y, m1Position.z - 1);
        m2Text.transform.position = new(m2Position.x, m2Position.y, m2Position.z - 1);

        u1GO.transform.position = new(m1Position.x, m1Position.y + 1, m1Position.z);
        u2GO.transform.position = new(m2Position.x, m2Position.y + 1, m2Position.z);

        f1GO.transform.position = new(m1Position.x - 1, m1Position.y, m1Position.z);
        f2GO.transform.position = new(m2Position.x + 1, m2Position.y, m2Position.z);
    }
    private void SetValues(string m1, string m2, string u1, string u2)
    {
        m1Text.text = m1;
        m2Text.text = m2;
        u1Text.text = u1;
        u2Text.text = u2;
    }
    private void OnMomentum(bool collision)
    {
        var f1 = momentum1.currentForce.x;
        var f2 = momentum2.currentForce.x;
        OnHit?.Invoke(f1, f2);
        // ShowF waits with WaitForSeconds, which counts scaled time, so while Time.timeScale is 0
        // the force markers stay visible until play resumes.
        StartCoroutine(ShowF());
        // The post-collision currentForce.x values are shown as v1 and v2; u1 and u2 keep the
        // initial velocities that the Momentum components start from, so a later Init shows those.
        SetValues($"m1={m1}kg", $"m2={m2}kg", $"v1={f1:F2}m/s", $"v2={f2:F2}m/s");
    }
    IEnumerator ShowF()
    {
        f1GO.SetActive(true);
        f2GO.SetActive(true);
        yield return new WaitForSeconds(fShowTime);
        f1GO.SetActive(false);
        f2GO.SetActive(false);
    }
    public void SetM1(float m1)
    {
        this.m1 = m1;
        // Momentum gets a tenth of the entered mass, never less than 1: 50 kg gives 5, while 5 kg
        // gives 0.5, which Clamp raises to its lower bound of 1.
        momentum1.SetMass(Mathf.Clamp((m1 / 10), 1, m1 / 10));
        m1Text.text = $"m1={m1}kg";
    }
    public void SetM2(float m2)
    {
        this.m2 = m2;
        momentum2.SetMass(Mathf.Clamp(m2 / 10, 1, m2 / 10));
        m2Text.text = $"m2={m2}kg";
    }
    public void SetU1(float u1)
    {
        this.u1 = u1;
        // The velocity is passed as the x component of initialForce, with y and z left at 0.
        momentum1.initialForce = new Vector3(u1, 0, 0);
        u1Text.text = $"u1={u1:F2}m/s";
    }
    public void SetU2(float u2)
    {
        this.u2 = u2;
        momentum2.initialForce = new Vector3(u2, 0, 0);
        u2Text.text = $"u2={u2:F2}m/s";
    }
    private void Update()
    {
        if (started)
        {
            SetPositions(m1GO.transform.position, m2GO.transform.position);
            momentum1.started = started;
            momentum2.started = started;
            // The pause flag is public and can be changed directly. These checks apply it to
            // Time.timeScale only when the two disagree, so Pause or Resume runs once per change.
            if (pause && Time.timeScale > 0)
            {
                Pause();
            }
            else if (!pause && Time.timeScale == 0)
            {
                Resume();
            }
        }
    }
    public void ResetSimulation()
    {
        // Resets the flags, positions and defaults (10 kg, 4 and 2 m/s). SetM1, SetM2, SetU1 and
        // SetU2 push the masses and velocities into Momentum before Init redraws the labels.
        started = momentum2.started = momentum1.started = false;
        pause = false;
        momentum1.Stop();
        momentum2.Stop();
        m1GO.transform.position = m1GOInitialPosition;
        m2GO.transform.position = m2GOInitialPosition;
        m1 = m2 = 10f; // Masses of the objects
        SetM1(m1);
        SetM2(m2);
        u1 = 4f;
        u2 = 2f;
        SetU1(u1);
        SetU2(u2);
        Init();
        f1GO.SetActive(false);
        f2GO.SetActive(false);
    }

    public volatile bool pause = false;
    public string definition;

    public void Pause()
    {
        pause = true;
        Time.timeScale = 0;
    }
    public void Resume()
    {
        pause = false;
        Time.timeScale = 1;
    }
    private void OnDisable()
    {
        // Sets time back to normal on disable so a paused simulation does not leave the whole game
        // frozen.
        Time.timeScale = 1;
    }
}
