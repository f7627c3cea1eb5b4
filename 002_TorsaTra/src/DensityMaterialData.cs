using UnityEngine;

[System.Serializable]
public class DensityMaterialData
{
    public string materialName;
    public float density; // kg/m^3
    public Material visualMaterial; // Used for color/liquid material
}
