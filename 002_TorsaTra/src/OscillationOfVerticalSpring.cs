/*
 * Animates a box on a vertical spring with DOTween. Each frame, Update places the low point and
 * the system equilibrium from k and m. Setting yoyo or calling StartSimulation tweens the box
 * endlessly between the spring's rest height and the low point, and the spring's x scale follows
 * the box. UpdateK and UpdateM store the value, reset the box and refresh a label, so Start calls
 * both to fill the labels.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class OscillationOfVerticalSpring : MonoBehaviour
{
    public GameObject spring;
    public GameObject box;
    public GameObject springEquilibrium;
    public GameObject systemEquilibrium;
    public GameObject lowPoint;
    public float animationSpeed;
    /// <summary>
    /// Range only limits the inspector slider; UpdateK accepts any value, and GetLowPoint divides
    /// by k.
    /// </summary>
    [Range(20f, 50f)]
    public float k = 20f;
    [Range(5f, 15f)]
    public float m = 5f;
    public bool yoyo;
    public float g = 9.81f;
    public TextMeshProUGUI kText;
    public TextMeshProUGUI mText;
    
    void Start()
    {
        UpdateK(k);
        UpdateM(m);
    }

    void Update()
    {
        UpdateSystemEquilibrium();
        if (yoyo)
        {
            yoyo = false;
            StartSimulation();
        }
    }

    public void StartSimulation()
    {
        // Reference length taken once: scale x is 1 when the box is at springEquilibrium.
        float springBaseDistanceToBox = Vector3.Distance(spring.transform.position, springEquilibrium.transform.position);
        // Each one-way leg lasts animationSpeed·k·distance; with animationSpeed 0.1, k 20 and
        // distance 4.905 a leg takes 9.81 s.
        box.transform.DOMoveY(lowPoint.transform.position.y, animationSpeed * k * Vector3.Distance(springEquilibrium.transform.position, lowPoint.transform.position)).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).OnUpdate(() => UpdateSpring(springBaseDistanceToBox));
    }

    private void UpdateSpring(float distance)
    {
        spring.transform.localScale = new Vector3(Vector3.Distance(spring.transform.position, box.transform.position) / distance, spring.transform.localScale.y, spring.transform.localScale.z);
    }

    private void UpdateSystemEquilibrium()
    {
        float lowPointDistance = GetLowPoint();
        // The midpoint sits m·g/k below the spring's rest height, the static stretch.
        lowPoint.transform.position = new Vector3(lowPoint.transform.position.x, springEquilibrium.transform.position.y - lowPointDistance, lowPoint.transform.position.z);
        systemEquilibrium.transform.position = (springEquilibrium.transform.position + lowPoint.transform.position) / 2;
    }

    private float GetLowPoint()
    {
        // Twice the static stretch m·g/k; for m=5, k=20 it is 4.905 units.
        return 2f*m*g/k;
    }

    public void UpdateM(float m)
    {
        this.m = m;
        ResetSimulation();
        // The cast truncates, so 7.9 is shown as "m = 7kg".
        mText.text = string.Format("m = {0}kg", (int)m);
    }

    public void UpdateK(float k)
    {
        this.k = k;
        ResetSimulation();
        kText.text = string.Format("k = {0}", (int)k);
    }

    private void SetInitBoxPosition()
    {
        box.transform.position = new Vector3(box.transform.position.x, springEquilibrium.transform.position.y, box.transform.position.z);
    }

    public void ResetSimulation()
    {
        // KillAll stops every DOTween tween, not only the box's, and a new StartSimulation is
        // needed afterwards.
        DOTween.KillAll();
        SetInitBoxPosition();
        UpdateSpring(Vector3.Distance(spring.transform.position, springEquilibrium.transform.position));
    }
}
