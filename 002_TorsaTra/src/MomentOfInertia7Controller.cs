using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia7Controller : MonoBehaviour, IMomentOfInertia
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
		return 2f / 3f * m * r * r;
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
		// A scaler value of 1.5 becomes r = 3, so with m = 5: I = ⅔·5·9 = 30 and k = √6 ≈ 2.45.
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
