using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animates the particles in the micro view by state, so you can see the
/// crystal jiggling in place (solid), drifting (liquid) or moving with
/// wide, fast motion (gas).
///
/// Optional bonds: every molecule that is close enough to another one gets a
/// line between them, so the solid shows as a lattice and the bonds
/// disappear while the substance melts.
/// </summary>
public class MicroViewManager : MonoBehaviour
{
    [Header("--- Molecules ---")]
    public Transform[] molecules;

    [Tooltip("Molecules closer than this (in local units) get a bond.")]
    public float bondMaxDistance = 1.6f;
    public float bondWidth = 0.06f;
    public Color bondColor = new Color(0.62f, 0.82f, 1f);
    [Header("--- Bonds ---")]
    [Tooltip("Optional. If left empty, bonds are created automatically.")]
    public LineRenderer[] bonds;
    [Tooltip("Optional. A simple unlit material is created if left empty.")]
    public Material bondMaterial;

    [Header("--- Motion amounts (tune to your scale) ---")]
    public float solidVibration = 0.05f;      // jiggle in place while solid
    public float liquidWanderRadius = 0.45f;  // Brownian-like drift while liquid
    public float gasChaosRadius = 1.1f;       // wide motion while gas
    public float gasChaosSpeed = 4f;

    private Vector3[] initialPositions;
    private float[] seed;

    private struct Bond
    {
        public int a;
        public int b;
        public LineRenderer lr;
    }

    private readonly List<Bond> bondList = new List<Bond>();

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // Returning early leaves initialPositions and seed null and no bonds built;
        // UpdateMicroView guards against this case with the same check.
        if (molecules == null || molecules.Length == 0)
        {
            Debug.LogWarning("[MicroViewManager] No molecules assigned.");
            return;
        }
        initialPositions = new Vector3[molecules.Length];
        seed = new float[molecules.Length];
        for (int i = 0; i < molecules.Length; i++)
        {
            // Motion is always applied as an offset from these rest positions, so molecules never
            // drift away over time.
            initialPositions[i] = molecules[i].localPosition;
            // The seed sets each molecule's phase in Vibrate and Wander, so molecules do not move
            // in lockstep.
            seed[i] = Random.Range(0f, 10f);
        }

        if (bondMaterial == null)
        {
            // Sprites/Default is the cheapest unlit colored material
            // available in most pipelines.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null)
            {
                bondMaterial = new Material(shader);
            }
        }

        BuildBonds();
    }

    private void BuildBonds()
    {
        bondList.Clear();

        // Collect candidate pairs once, based on the initial layout.
        List<Vector2Int> pairs = new List<Vector2Int>();
        for (int i = 0; i < molecules.Length; i++)
        {
            for (int j = i + 1; j < molecules.Length; j++)
            {
                // Pairs are picked from the initial layout only, so a bond never changes its two
                // molecules, even while molecules drift far apart as liquid or gas.
                if (Vector3.Distance(initialPositions[i], initialPositions[j]) <= bondMaxDistance)
                {
                    pairs.Add(new Vector2Int(i, j));
                }
            }
        }

        for (int k = 0; k < pairs.Count; k++)
        {
            // The k-th pair reuses the k-th assigned line if there is one; otherwise a new child
            // line is made, so a short array gets filled out with created lines.
            LineRenderer lr = bonds != null && k < bonds.Length && bonds[k] != null
                ? bonds[k]
                : CreateBondLine(k);

            // Endpoints are set from world positions each frame, so the line stays on the
            // molecules wherever this object sits or moves.
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.startWidth = lr.endWidth = bondWidth;
            lr.numCapVertices = 2;
            // A material already on an assigned line is kept, and the shared one is used only when
            // the line has none.
            if (lr.sharedMaterial == null && bondMaterial != null)
            {
                lr.material = bondMaterial;
            }
            lr.startColor = lr.endColor = bondColor;

            bondList.Add(new Bond { a = pairs[k].x, b = pairs[k].y, lr = lr });
        }

        // Disable any unused manually assigned bond lines.
        if (bonds != null)
        {
            // Assigned lines past the pair count are switched off here, and UpdateBonds never
            // touches them again.
            for (int k = pairs.Count; k < bonds.Length; k++)
            {
                if (bonds[k] != null)
                {
                    bonds[k].gameObject.SetActive(false);
                }
            }
        }
    }

    private LineRenderer CreateBondLine(int idx)
    {
        GameObject go = new GameObject("Bond_" + idx);
        go.transform.SetParent(transform, false);
        LineRenderer lr = go.AddComponent<LineRenderer>();
        if (bondMaterial != null)
        {
            lr.material = bondMaterial;
        }
        lr.sortingOrder = -1; // behind the molecule sprites
        lr.alignment = LineAlignment.View;
        return lr;
    }

    /// <summary>
    /// Moves the molecules for the given phase. All bonds are shown while
    /// solid, they fade out while melting, fade in while freezing and are
    /// hidden in every other phase.
    /// </summary>
    public void UpdateMicroView(PhaseState state, float phaseProgress)
    {
        if (molecules == null || molecules.Length == 0)
        {
            return;
        }

        float t;
        switch (state)
        {
            case PhaseState.HeatingSolid:
            case PhaseState.CoolingSolid:
                t = 1f;
                Vibrate(solidVibration);
                break;
            case PhaseState.Melting:
                t = 1f - phaseProgress;
                // Vibration grows to three times the solid amount as progress goes from 0 to 1,
                // while the bonds go from all shown to none.
                Vibrate(solidVibration * (1f + phaseProgress * 2f));
                break;
            case PhaseState.Freezing:
                // Freezing runs the other way to melting, so bonds come back in the same list
                // order they left in.
                t = phaseProgress;
                Vibrate(solidVibration * (1f + phaseProgress * 2f));
                break;
            case PhaseState.HeatingLiquid:
            case PhaseState.Condensing:
            case PhaseState.CoolingLiquid:
                t = 0f;
                Wander(liquidWanderRadius, 1.3f);
                break;
            case PhaseState.Boiling:
                t = 0f;
                // Boiling widens the drift from the liquid radius to the gas radius as progress
                // rises, at a fixed speed of 2.5.
                Wander(Mathf.Lerp(liquidWanderRadius, gasChaosRadius, phaseProgress), 2.5f);
                break;
            case PhaseState.HeatingGas:
            case PhaseState.CoolingGas:
                t = 0f;
                Wander(gasChaosRadius, gasChaosSpeed);
                break;
            default:
                t = 0f;
                break;
        }

        UpdateBonds(t);
    }

    private void Vibrate(float amount)
    {
        // Each molecule samples Perlin noise at its own seed row and column, so the molecules
        // jiggle out of step. Mapped to -1..1, the offset stays within amount on each axis.
        float time = Time.time * 30f;
        for (int i = 0; i < molecules.Length; i++)
        {
            float x = (Mathf.PerlinNoise(seed[i], time) - 0.5f) * 2f;
            float y = (Mathf.PerlinNoise(time, seed[i]) - 0.5f) * 2f;
            molecules[i].localPosition = initialPositions[i] + new Vector3(x, y, 0f) * amount;
        }
    }

    /// <summary>
    /// Cheap drifting motion (sine/cosine curves), so no random numbers are
    /// drawn every frame. Liquid uses a small radius and low speed, gas uses
    /// a large one to read as "chaos".
    /// </summary>
    private void Wander(float radius, float speed)
    {
        float time = Time.time * speed;
        for (int i = 0; i < molecules.Length; i++)
        {
            // The main wave gives up to radius and the second up to 0.3 times radius, so the
            // offset stays within 1.3 times radius on each axis. For example, radius 0.45 gives at
            // most about 0.585.
            float x = Mathf.Sin(time + seed[i]) * radius + Mathf.Sin(time * 1.7f + seed[i] * 2f) * radius * 0.3f;
            float y = Mathf.Cos(time * 0.8f + seed[i]) * radius + Mathf.Cos(time * 1.3f + seed[i]) * radius * 0.3f;
            molecules[i].localPosition = initialPositions[i] + new Vector3(x, y, 0f);
        }
    }

    private void UpdateBonds(float ratio)
    {
        // Bonds are not faded by alpha; a prefix of the list stays on. With 40 bonds and ratio
        // 0.25, keep is 10, so bonds 0 to 9 show. Because pairs were added in i, j order, the
        // lattice clears from the highest-numbered molecules first while melting.
        int keep = Mathf.RoundToInt(bondList.Count * Mathf.Clamp01(ratio));
        for (int i = 0; i < bondList.Count; i++)
        {
            Bond bond = bondList[i];
            bool active = i < keep;
            if (bond.lr.gameObject.activeSelf != active)
            {
                bond.lr.gameObject.SetActive(active);
            }
            if (active)
            {
                bond.lr.SetPosition(0, molecules[bond.a].position);
                bond.lr.SetPosition(1, molecules[bond.b].position);
            }
        }
    }
}
