/*
 * Burst-compiled parallel job that colours one pixel per index by the electric potential of point
 * charges at that pixel's world position. The pixels lie on a square grid centred on origin and
 * spanned by axisX and axisY. Each pixel sums q/d over the charges, scales the total, maps it into
 * 0–1 and blends negative, neutral and positive colours into an opaque Color32. All fields are set
 * before scheduling, and pixels must hold resolution² entries.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

[BurstCompile]
public struct PotentialMapJob : IJobParallelFor {

    public int resolution;
    public float areaSize;
    public float potentialScale;
    public float minDist;
    public float inv2Range;

    public float3 origin;
    public float3 axisX;
    public float3 axisY;

    [ReadOnly]
    public NativeArray<float3> chargePos;

    [ReadOnly]
    public NativeArray<float> chargeQ;

    public int chargeCount;

    public Color positiveColor;
    public Color neutralColor;
    public Color negativeColor;

    public NativeArray<Color32> pixels;

    public void Execute(int index) {
        // Row-major index: with resolution 256, index 513 gives x = 1, y = 2.
        int x = index % resolution;
        int y = index / resolution;

        float invRez = 1.0f / resolution;

        // The +0.5 samples the pixel centre, so after the shift below the grid is centred on
        // origin.
        float sx = (x + 0.5f) * invRez;
        float sy = (y + 0.5f) * invRez;

        float u = (sx - 0.5f) * areaSize;
        float v = (sy - 0.5f) * areaSize;

        float3 worldPos = origin + axisX * u + axisY * v;

        float V = 0.0f;

        // chargeCount, not the array length, bounds the loop, so it must not exceed either charge
        // array.
        for (int c = 0; c < chargeCount; c++) {
            float q = chargeQ[c];
            if (q == 0.0f) continue;

            float d = math.length(worldPos - chargePos[c]);
            // Clamping to minDist keeps q/d finite at or next to a charge.
            d = math.max(d, minDist);

            V += q / d;
        }

        V *= potentialScale;

        // Zero potential lands on 0.5, the neutral colour: with inv2Range 0.25, V = 1 gives 0.75
        // and V ≥ 2 saturates to 1.
        float val = math.saturate(V * inv2Range + 0.5f);

        // manual color conversion
        float3 negative = new float3(negativeColor.r, negativeColor.g, negativeColor.b);
        float3 neutral = new float3(neutralColor.r, neutralColor.g, neutralColor.b);
        float3 positive = new float3(positiveColor.r, positiveColor.g, positiveColor.b);

        float3 rgb;
        // The lower half blends negative to neutral and the upper half neutral to positive, each
        // stretched back to a 0–1 factor.
        if (val < 0.5f) {
            rgb = math.lerp(negative, neutral, val * 2.0f);
        }
        else {
            rgb = math.lerp(neutral, positive, (val - 0.5f) * 2.0f);
        }

        // to byte
        byte r = (byte)math.round(math.saturate(rgb.x) * 255.0f);
        byte g = (byte)math.round(math.saturate(rgb.y) * 255.0f);
        byte b = (byte)math.round(math.saturate(rgb.z) * 255.0f);

        pixels[index] = new Color32(r, g, b, 255);
    }
}
