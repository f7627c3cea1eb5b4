/*
 * Computes I = 0.4·m·r² from a Scaler's OnRChange. The incoming value is doubled before use, so r
 * here is twice what the scaler reports. SetR and SetM recompute and raise OnRValueChange(I, k).
 */
using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia6Controller : MonoBehaviour, IMomentOfInertia
{
	public float m = 5f;

	public Scaler moi1Scaler;

	public float r;

	public TextMeshProUGUI iResultText;

	public TextMeshProUGUI rResultText;

	public TMP_Text RText;

	public event Action<float, float> OnRValueChange;

	public float GetMomentOfInertia()
	{
		return 0.4f * m * r * r;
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
		// A scaler value of 1 becomes r = 2, so with m = 5: I = 0.4·5·4 = 8 and k = √1.6 ≈ 1.26;
		// the label shows "2R = 2.00".
		this.r = 2f * r;
		RText.text = $"2R = {this.r:F2}";
		this.OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
	}

	public void SetM(float m)
	{
		this.m = m;
		this.OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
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
