using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia2Controller : MonoBehaviour , IMomentOfInertia
{
    public Scaler moi1Scaler;
    public float m = 5f;
    public float r1, r2;
    public event Action<float, float> OnRValueChange;
    public TextMeshProUGUI iResultText;
    public TextMeshProUGUI rResultText;
    public TMP_Text R1Text, R2Text;
    public float GetMomentOfInertia()
    {
        return 0.5f * m * (r1 * r1 + r2 * r2);
    }

    public float GetRadiusOfGyration()
    {
        return Mathf.Sqrt(GetMomentOfInertia() / m);
    }

    private void OnEnable()
    {
        moi1Scaler.OnRChange += SetR;
    }

    public void SetR(float r)
    {
        this.r1 = r;
        // The second radius is always half a unit larger: r1 = 1 gives r2 = 1.5, and with m = 5, I
        // = 0.5·5·(1 + 2.25) = 8.125 and k ≈ 1.27.
        this.r2 = r + 0.5f;
        R1Text.text = $"R<sub>1</sub> = {r1:F2}";
        R2Text.text = $"R<sub>2</sub> = {r2:F2}";
        OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
    }
    public void SetM(float m)
    {
        this.m = m;
        OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
    }
    public void SetI(float moi)
    {
        iResultText.text = $"= {moi:F2}";
    }
    public void SetROG(float rog)
    {
        rResultText.text = $"= {rog:F2}";
    }
}
