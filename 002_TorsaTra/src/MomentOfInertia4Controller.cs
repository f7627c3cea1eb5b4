/*
 * Computes I = ¼·m·r² + (1/12)·m·l² from two scalers. OnEnable hooks SetR and SetL to them, and
 * each setter recomputes using the latest stored value of the other dimension, then raises
 * OnRValueChange(I, k).
 */
using System;
using TMPro;
using UnityEngine;

public class MomentOfInertia4Controller : MonoBehaviour, IMomentOfInertia
{
	public float m = 5f;

	public RScaler rScaler;

	public LScaler lScaler;

	public float r;

	public float l;

	public TextMeshProUGUI iResultText;

	public TextMeshProUGUI rResultText;

	public TMP_Text RText;

	public TMP_Text LText;

	public event Action<float, float> OnRValueChange;

	public float GetMomentOfInertia()
	{
		// For m = 5, r = 2 and l = 6: 0.25·5·4 = 5 plus 5·36/12 = 15, so I = 20 and k = √(20/5) =
		// 2.
		return 0.25f * m * r * r + 1f / 12f * m * l * l;
	}

	public float GetRadiusOfGyration()
	{
		return Mathf.Sqrt(GetMomentOfInertia() / m);
	}

	private void OnEnable()
	{
		rScaler.OnRChange += SetR;
		lScaler.OnLChange += SetL;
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

	public void SetL(float l)
	{
		this.l = l;
		// Unlike RText, this label shows the bare number with no "L =" prefix.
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
