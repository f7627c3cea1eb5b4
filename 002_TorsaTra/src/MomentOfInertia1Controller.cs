using System;
using TMPro;
using UnityEngine;

// Momentum of Intertia of hoop.
public class MomentOfInertia1Controller : MonoBehaviour, IMomentOfInertia
{
    public Scaler moi1Scaler;
    public float m = 5f;
	public float r;
    public event Action<float, float> OnRValueChange;
    public TextMeshProUGUI iResultText;
    public TextMeshProUGUI rResultText;
    public TMP_Text RText;
    
    public float GetMomentOfInertia()
    {
        // Example: m = 5 and r = 2 give I = 20 and k = √(20/5) = 2.
        return m * r * r;
    }

    public float GetRadiusOfGyration()
    {
        return Mathf.Sqrt(GetMomentOfInertia()/m);
    }

    void OnEnable()
    {
        
        moi1Scaler.OnRChange += SetR;
    }

    // Method to set the radius of the object
    public void SetR(float r)
    {
        this.r = r;
        RText.text = $"R = {r:F2}";
        OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
    }

    // Method to set the mass of the object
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
