/*
 * Ohm's law scene built on the Formula base: voltage sets the height of a sprite, and resistivity
 * or current sets the cable texture tiling.
 */
using TelriRix.UI;
using UnityEngine;
using Utilities;

public class Sec8OhmsLawController : Formula<OhmsLawFormula> {
    public string definition;
    public string heatResestanceDef;

    [SerializeField] OhmsLawFormula ohmsLawFormula = OhmsLawFormula.Resistance;

    [SerializeField] Transform resistiveCable;
    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] Vector3 targetPos, sourcePos;

    public OhmsLawFormula OhmsLawFormula => ohmsLawFormula;

    public void SetVoltage(float length) {
        // length is read as 0–1 because Lerp clamps: 0.5 gives height 33.5 at a fixed width of 10.
        spriteRenderer.size = new Vector2(10, Mathf.Lerp(5, 62, length));
    }
    public void SetResistivity(float resistivity) {
        // 10–1000 maps to tiling 0–10, so 505 gives 5.
        resistiveCable.GetComponentInChildren<TextureScroller>().SetTilingValue(Mathf.Lerp(0, 10, Mathf.InverseLerp(10, 1000, resistivity)));
    }
    public void SetCurrent(float current) {
        // 0.1–10 maps to tiling 0–10, passed with null as the second argument.
        resistiveCable.GetComponentInChildren<TextureScroller>().SetTilingValue(Mathf.Lerp(0, 10, Mathf.InverseLerp(0.1f, 10, current)), null);
    }
}
