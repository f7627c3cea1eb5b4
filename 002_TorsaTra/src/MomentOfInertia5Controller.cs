using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia5Controller : MonoBehaviour, IMomentOfInertia
{
	public float m = 5f;

	public LScaler lScaler;

	public float l;

	public TextMeshProUGUI iResultText;

	public TextMeshProUGUI rResultText;

	public TMP_Text LText;

	public event Action<float, float> OnRValueChange;

	public float GetMomentOfInertia()
	{
		return 1f / 12f * m * l * l;
	}

	public float GetRadiusOfGyration()
	{
		// k reduces to l/√12; m = 5 and l = 6 give I = 15 and k = √3 ≈ 1.73.
		return Mathf.Sqrt(GetMomentOfInertia() / m);
	}

	private void OnEnable()
	{
		lScaler.OnLChange += SetL;
	}

	public void SetM(float m)
	{
		this.m = m;
		this.OnRValueChange?.Invoke(GetMomentOfInertia(), GetRadiusOfGyration());
	}

	public void SetL(float l)
	{
		this.l = l;
		LText.text = $"{l:F2}";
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
