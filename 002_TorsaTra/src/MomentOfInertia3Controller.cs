/*
 * Computes a moment of inertia I = ½·m·r² and its radius of gyration. OnEnable hooks SetR to the
 * RScaler's OnRChange. Each SetR or SetM call stores the value and raises OnRValueChange(I, k).
 * SetI and SetROG only format the values handed to them.
 */
using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia3Controller : MonoBehaviour, IMomentOfInertia
{
	public float m = 5f;

	public RScaler moi1Scaler;

	public float r;

	public TextMeshProUGUI iResultText;

	public TextMeshProUGUI rResultText;

	public TMP_Text RText;

	public event Action<float, float> OnRValueChange;

	public float GetMomentOfInertia()
	{
		return 0.5f * m * r * r;
	}

	public float GetRadiusOfGyration()
	{
		// k = √(I/m), which reduces to r/√2. For example, m = 5 and r = 2 give I = 10 and k ≈
		// 1.41.
		return Mathf.Sqrt(GetMomentOfInertia() / m);
	}

	private void OnEnable()
	{
		moi1Scaler.OnRChange += SetR;
	}

	public void SetR(float r)
	{
		this.r = r;
		RText.text = $"R = {r:F2}";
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
