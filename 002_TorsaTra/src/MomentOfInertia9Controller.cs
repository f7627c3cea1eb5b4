/*
 * Computes I = (1/12)·m·(a² + b²) from two side lengths. OnEnable hooks SetA and SetB to the
 * LaScaler and LbScaler. Each setter recomputes from the other side's currently stored value and
 * raises OnRValueChange(I, k).
 */
using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia9Controller : MonoBehaviour, IMomentOfInertia
{
	public float m = 5f;

	public LaScaler laScaler;

	public LbScaler lbScaler;

	public float a;

	public float b;

	public TextMeshProUGUI iResultText;

	public TextMeshProUGUI rResultText;

	public TMP_Text aText;

	public TMP_Text bText;

	public event Action<float, float> OnRValueChange;

	public float GetMomentOfInertia()
	{
		// For m = 5, a = 3 and b = 4: 5·25/12 ≈ 10.42, and k = √(25/12) ≈ 1.44. Until one scaler
		// fires, its side keeps whatever value the field already holds.
		return 1f / 12f * m * (a * a + b * b);
	}

	public float GetRadiusOfGyration()
	{
		return Mathf.Sqrt(GetMomentOfInertia() / m);
	}

	private void OnEnable()
	{
		laScaler.OnLaChange += SetA;
		lbScaler.OnLbChange += SetB;
	}

	public void SetA(float a)
	{
		this.a = a;
		aText.text = $"{a:F2}";
		this.OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
	}

	public void SetM(float m)
	{
		this.m = m;
		this.OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
	}

	public void SetB(float b)
	{
		this.b = b;
		bText.text = $"{b:F2}";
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
