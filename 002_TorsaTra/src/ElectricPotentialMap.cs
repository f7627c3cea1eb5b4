/*
 * Packs the positions and signs of up to maxCharges charges from fieldSpawner into a one-row
 * texture every frame and passes it, along with the colours and scales, to this renderer's
 * material. Each charge position is taken in the panel's local space and mapped to 0..1 across
 * areaSize.
 */
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ElectricPotentialMap : MonoBehaviour
{
    public ForceFieldLineSpawner fieldSpawner;

    public List<float> chargeSigns = new List<float>();

    public float areaSize = 5f;          // world-space coverage of the panel
    public float potentialScale = 1f;    // brightness scaling

    public Color positiveColor = Color.red;
    public Color neutralColor = Color.black;
    public Color negativeColor = Color.blue;

    public int maxCharges = 32;

    private Renderer rend;
    private Material mat;
    private Texture2D chargeTex;     // RG: position uv, B: sign

    void Start()
    {
        rend = GetComponent<Renderer>();
        // rend.material gives this renderer its own material instance, so the properties set here
        // affect only this panel.
        mat = rend.material;

        chargeTex = new Texture2D(maxCharges, 1, TextureFormat.RGBA32, false, true);
        // Point filtering and a linear texture keep each texel's bytes exactly as written.
        chargeTex.filterMode = FilterMode.Point;
        chargeTex.wrapMode = TextureWrapMode.Clamp;
        mat.SetTexture("_ChargeTex", chargeTex);
    }

    void Update()
    {
        if (!fieldSpawner || fieldSpawner.charges == null || fieldSpawner.charges.Count == 0)
        {
            mat.SetFloat("_ChargeCount", 0);
            return;
        }

        int count = Mathf.Min(fieldSpawner.charges.Count, maxCharges);

        Color32[] pixels = new Color32[maxCharges];
        float half = areaSize * 0.5f;
        float invArea = areaSize > 0.0001f ? (1f / areaSize) : 0f;

        for (int i = 0; i < maxCharges; i++)
        {
            if (i < count && fieldSpawner.charges[i] != null)
            {
                Vector3 local = transform.InverseTransformPoint(fieldSpawner.charges[i].position);

                // With areaSize 5, local x values of -2.5, 0 and 2.5 give u of 0, 0.5 and 1,
                // stored as bytes 0, 128 and 255; positions outside the panel clamp to its edge.
                float u = Mathf.Clamp01((local.x + half) * invArea);
                float v = Mathf.Clamp01((local.y + half) * invArea);

                float sign = (i < chargeSigns.Count ? chargeSigns[i] : 1f);
                byte sB = (byte)(sign >= 0f ? 255 : 0);
                byte uB = (byte)Mathf.RoundToInt(u * 255f);
                byte vB = (byte)Mathf.RoundToInt(v * 255f);

                pixels[i] = new Color32(uB, vB, sB, 255);
            }
            else
            {
                // Unused or null slots are all zero, alpha included, while filled slots have alpha
                // 255.
                pixels[i] = new Color32(0, 0, 0, 0);
            }
        }

        chargeTex.SetPixels32(pixels);
        chargeTex.Apply(false, false);

        mat.SetFloat("_ChargeCount", count);
        mat.SetFloat("_PotentialScale", potentialScale);
        mat.SetFloat("_AreaSize", areaSize);

        mat.SetColor("_PositiveColor", positiveColor);
        mat.SetColor("_NeutralColor", neutralColor);
        mat.SetColor("_NegativeColor", negativeColor);
    }
}
