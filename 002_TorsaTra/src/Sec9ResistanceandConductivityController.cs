/*
 * Resistance-and-conductivity scene. Cable x scale shows length, y and z scale show cross-section,
 * and the cable texture tiling shows resistivity. A 0–100 temperature sizes a heat source and
 * moves a marker along a graph that is shown and hidden together with the heat source.
 */
using UnityEngine;
using Utilities;

public class Sec9ResistanceandConductivityController : MonoBehaviour {

    public string resistanceDef;
    public string ohmDef;
    public string simenseDef;
    public string resistivityDef;
    public string conductanceDef;

    [SerializeField] Transform resistiveCable;
    [SerializeField] Transform heatSource;
    [SerializeField] Transform graph;
    [SerializeField] Transform movingPlottingPoint;
    [SerializeField] Vector3 targetPos, sourcePos;
    float baseLength = 1f;
    float baseHeatLength = 0.2f;
    public void SetCableLength(float length) {
        // Only x changes, so an area set earlier is kept.
        resistiveCable.localScale = new Vector3(baseLength * length, resistiveCable.localScale.y, resistiveCable.localScale.z);
    }

    public void SetCableArea(float areaYZ) {
        // y and z scale together, so the cross-section stays square.
        resistiveCable.localScale = new Vector3(resistiveCable.localScale.x, baseLength * areaYZ, baseLength * areaYZ);
    }
    public void SetResistivity(float resistivity) {
        resistiveCable.GetComponentInChildren<TextureScroller>().SetTilingValue(resistivity);
    }

    public void SetHeatsourceActive(bool status) {
        heatSource.gameObject.SetActive(status);
        graph.gameObject.SetActive(status);
    }
    public void SetTemperature(float temperature) {
        // 25 gives scale 0.35 and puts the marker a quarter of the way from sourcePos; values
        // outside 0–100 clamp.
        heatSource.localScale = Vector3.Lerp(Vector3.one * 0.2f, Vector3.one * 0.8f, Mathf.InverseLerp(0, 100, temperature));
        movingPlottingPoint.localPosition = Vector3.Lerp(sourcePos, targetPos, Mathf.InverseLerp(0, 100, temperature));
    }
    public bool IsHeatActive() {
        return heatSource.gameObject.activeInHierarchy;
    }
}
