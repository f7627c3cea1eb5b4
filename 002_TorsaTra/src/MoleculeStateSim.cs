using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MoleculeStateSim — water molecules in a jar. One slider drives the whole
/// scene: below 0 °C the H₂O forms a frozen crystal lattice (with stable
/// H‑bonds), above 0 °C it melts into a freely drifting liquid, and past
/// 100 °C it boils into fast, spread‑out gas.
/// </summary>
[DisallowMultipleComponent]
public class MoleculeStateSim : MonoBehaviour
{
    public enum Phase { Solid, Liquid, Gas }

    [Header("Jar (local units — editable at run time)")]
    [Tooltip("Width x Height of the jar in the system's local space. Resize live.")]
    public Vector2 jarSize = new Vector2(6f, 8f);
    [Tooltip("How many molecules to simulate.")]
    [Range(8, 200)] public int particleCount = 64;
    [Tooltip("Radius of one molecule in local units.")]
    public float particleRadius = 0.18f;

    [Header("Temperature")]
    public float startTemp = -15f;
    public float minTemp = -25f;
    public float maxTemp = 125f;
    [Tooltip("Below this = Solid.")]
    public float meltTemp;
    [Tooltip("Above this = Gas.")]
    public float boilTemp = 100f;
    [Tooltip("Half-width (°C) of the freeze/boil transition. Small = sharp phase change (water-like); large = mushy. ~2 keeps −1 °C firmly solid.")]
    public float transitionBand = 2f;
    [Tooltip("Temperature of MAXIMUM density — water's anomaly. Molecules sit closest together here (4 °C for water), expanding either side of it.")]
    public float maxDensityTemp = 4f;

    [Header("Button reference temperatures")]
    public float solidTemp = -15f;
    public float liquidTemp = 40f;
    public float gasTemp = 115f;
    [Tooltip("If on, buttons glide to the target temp instead of snapping.")]
    public bool animateButtons = true;

    [Header("UI — Controls")]
    public Slider tempSlider;
    public Button btnSolid, btnLiquid, btnGas;
    [Header("UI — Readouts (optional)")]
    public Text tempText;
    public Text stateText;

    [Header("UI — Magnifier")]
    public RawImage lensRawImage;
    [Tooltip("Ortho size of the lens at scale 1. Smaller = more zoom.")]
    public float lensZoom = 1.1f;
    [Tooltip("Extra inset (local units) keeping the jar's walls and floor out of the magnifier, so it only ever shows molecules. Raise if an edge peeks in.")]
    public float lensEdgeMargin = 0.25f;
    [Tooltip("Show the sandbox ONLY inside the magnifier RawImage — it becomes invisible to the main camera. Requires the layer below to exist.")]
    public bool isolateToLens = true;
    [Tooltip("Name of a layer you create in Project Settings > Tags and Layers. The sandbox is moved onto it so only the lens camera renders it.")]
    public string sandboxLayer = "MoleculeSim";
    public Color lensBackground = new Color(0.05f, 0.07f, 0.11f, 1f);

    [Header("Visuals")]
    [Tooltip("Optional white circle sprite. Leave empty to auto-generate.")]
    public Sprite customAtomSprite;
    public Color coldColor = new Color(0.08f, 0.2f, 0.6f);
    public Color hotColor = new Color(0.95f, 0.16f, 0.12f);
    public Color jarLineColor = new Color(0.6f, 0.75f, 0.9f, 0.35f);
    [Range(0f, 0.3f)] public float jarFillAlpha = 0.06f;
    [Tooltip("Colour of the bond lines drawn between close, cool molecules.")]
    public Color bondColor = new Color(0.47f, 0.67f, 0.86f, 1f);

    [Header("Physics tuning")]
    public float latticeStiffness = 90f;
    public float cohesionStrength = 55f;
    public float gravity = 16f;
    [Tooltip("Jiggle of the frozen solid below 0 °C. 0 = completely still ice. Raise to ~0.002 for a faint lifelike shimmer.")]
    public float solidVibration;
    public float thermalMax = 0.05f;
    [Tooltip("How strongly liquid molecules drift and slide past each other. This is what makes water FLOW instead of vibrating in place; it scales up with temperature automatically.")]
    public float liquidFlow = 16f;
    public float maxSpeed = 12f;
    [Tooltip("Ice lattice spacing in units of particle radius. >2 makes ice OPEN (less dense than liquid), the way real ice expands when it freezes.")]
    public float iceOpenness = 2.9f;
    [Tooltip("How far apart (× particle radius) two molecules can be and still draw a bond.")]
    public float bondReach = 3.2f;

    // ───────────────────────── internal ─────────────────────────
    float temp, simAccum;
    const float StepH = 1f / 120f;

    float[] x, y, vx, vy, homeX, homeY, fx, fy, driftA;
    int N;

    Transform simRoot;
    SpriteRenderer[] mol;
    SpriteRenderer jarFill;
    LineRenderer jarFrame;
    Sprite atomSprite, squareSprite;
    float atomBaseDiam = 0.64f, squareUnit = 0.04f;
    int simLayerIndex = -1;

    Camera lensCam; RenderTexture lensRT;
    LineRenderer[] bondPool; Material bondMat;
    int bondCap; float latticeBond;

    Vector2 lastJarSize; int lastCount;
    float readoutAcc;

    // ───────────────────────── lifecycle ─────────────────────────
    void Awake()
    {
        BuildSprites();

        simRoot = new GameObject("Sandbox").transform;
        simRoot.SetParent(transform, false);

        BuildJar();
        BuildParticles();
        BuildLens();
        WireUI();
        ApplyLayerIsolation();

        temp = Mathf.Clamp(startTemp, minTemp, maxTemp);
        SetTemperature(temp);
        SyncSlider();
    }

    void Update()
    {
        // Changing the count reallocates every array and rebuilds sprites and bond pool; it also
        // resets jar tracking, so both changes in one frame cost a single rebuild.
        if (particleCount != lastCount) { BuildParticles(); }
        // Only homes are rebuilt on resize; current positions are left alone and get clamped to
        // the new walls on the next step.
        if (jarSize != lastJarSize) { RebuildHomes(); UpdateJarVisual(); lastJarSize = jarSize; }

        simAccum += Time.deltaTime;
        int safety = 0;
        // At most 8 substeps per frame (about 1/15 s of simulated time). After a long frame the
        // leftover time stays in simAccum and is worked off in later frames instead of freezing
        // the game in one huge catch-up.
        while (simAccum >= StepH && safety++ < 8)
        {
            Step(StepH);
            simAccum -= StepH;
        }

        PushToSprites();
        UpdateBonds();
        UpdateLens();

        readoutAcc += Time.deltaTime;
        if (readoutAcc > 0.15f) { readoutAcc = 0f; RefreshReadouts(); }
    }

    // ───────────────────────── physics ─────────────────────────
    void Step(float h)
    {
        float halfW = jarSize.x * 0.5f, halfH = jarSize.y * 0.5f;
        float r = particleRadius;
        float minX = -halfW + r, maxX = halfW - r, minY = -halfH + r, maxY = halfH - r;

        // Phase blend. meltedness rises from 0 (ice) to 1 (melted) across the
        // freeze point and gasness does the same across the boil point.
        // The dense-liquid weight grows up to water's 4 °C density peak, then
        // thins as it heats towards boiling.
        float meltedness = Smooth01(meltTemp - transitionBand, meltTemp + transitionBand, temp);
        float gasness = Smooth01(boilTemp - transitionBand, boilTemp + transitionBand, temp);
        float heatAbove0 = Smooth01(meltTemp, boilTemp, temp);
        float solidness = 1f - meltedness;
        // Zero in ice and in gas. In the liquid it peaks near maxDensityTemp, then drops to 0.35
        // of that peak by boilTemp, so cohesion packs the liquid tightest near 4 °C.
        float denseLiquidness = meltedness * (1f - gasness)
                                * Smooth01(meltTemp - transitionBand, maxDensityTemp, temp)
                                * Mathf.Lerp(1f, 0.35f, Smooth01(maxDensityTemp, boilTemp, temp));
        float gravEff = 1f - gasness;
        // Solid jiggles in place.
        float thermal = Mathf.Lerp(Mathf.Lerp(solidVibration, thermalMax, heatAbove0),
                                   thermalMax * 2.2f, gasness);
        float drag = Mathf.Lerp(3.6f, 1.2f, heatAbove0);
        drag = Mathf.Lerp(drag, 0.35f, gasness);
        // The last blend wins: fully solid always uses drag 8 regardless of the two blends above,
        // and fully melted uses them unchanged.
        drag = Mathf.Lerp(8f, drag, meltedness);

        // Exponential damping keeps the decay per step independent of step size, and it stays
        // between 0 and 1 for any non-negative drag.
        float damp = Mathf.Exp(-drag * h);
        float bounce = Mathf.Lerp(0.45f, 0.92f, Mathf.Clamp01(heatAbove0 + gasness * 0.5f));

        // ── Liquid flow: this is what makes water actually MOVE. Every kind of
        // movement we have (jiggle, lattice pull, repulsion) is a vibration about
        // a fixed point, and drag kills it. Each liquid molecule follows its own
        // smooth, random-walking heading that speeds up with heat, so it slides
        // past its neighbours.
        float liquidAmt = meltedness * Mathf.Lerp(0.3f, 1f, heatAbove0) * liquidFlow;
        float dAngle = h * Mathf.Lerp(1.5f, 7f, heatAbove0);
        float pairDiam = 2f * r;
        float bondR = bondReach * r;
        float bondR2 = bondR * bondR;

        for (int i = 0; i < N; i++) { fx[i] = 0f; fy[i] = 0f; }

        for (int i = 0; i < N; i++)
        {
            // Lattice pull: keep every molecule near its home site while solid.
            if (solidness > 0.001f)
            {
                fx[i] += (homeX[i] - x[i]) * latticeStiffness * solidness;
                fy[i] += (homeY[i] - y[i]) * latticeStiffness * solidness;
            }

            // Gravity, removed as it turns to gas.
            fy[i] -= gravity * gravEff;

            if (liquidAmt > 0.01f)
            {
                // Random-walk the heading with a step of up to dAngle turns per step. At
                // heatAbove0 = 1 and h = 1/120 that is about ±0.058 turns (about ±0.37 rad).
                driftA[i] += (UnityEngine.Random.value * 2f - 1f) * dAngle * 6.283f;
                fx[i] += Mathf.Cos(driftA[i]) * liquidAmt;
                fy[i] += Mathf.Sin(driftA[i]) * liquidAmt;
            }

            for (int j = i + 1; j < N; j++)
            {
                float diffX = x[i] - x[j], diffY = y[i] - y[j];
                float d2 = diffX * diffX + diffY * diffY;
                // Pairs beyond bond reach get no force; near-coincident pairs are skipped because
                // their direction would divide by almost zero.
                if (d2 >= bondR2 || d2 < 1e-6f) continue;
                float dist = Mathf.Sqrt(d2);
                float nx = diffX / dist, ny = diffY / dist;

                if (dist < pairDiam)
                {
                    // Hard core: two atoms can't overlap. This is what gives the
                    // solid its rigid shape and holds it at packed ice density.
                    float push = 80f * (pairDiam - dist);
                    fx[i] += nx * push; fy[i] += ny * push;
                    fx[j] -= nx * push; fy[j] -= ny * push;
                }
                else if (denseLiquidness > 0.01f)
                {
                    // Cohesion: ramps from zero AT the core out to its full value
                    // at the bond reach.
                    float w = (dist - pairDiam) / (bondR - pairDiam);
                    float pull = cohesionStrength * denseLiquidness * w;
                    fx[i] -= nx * pull; fy[i] -= ny * pull;
                    fx[j] += nx * pull; fy[j] += ny * pull;
                }
            }
        }

        for (int i = 0; i < N; i++)
        {
            // Thermal noise is added as a velocity kick, not a force, so it is not scaled by h.
            // Lowering StepH would make the jiggle stronger.
            vx[i] += fx[i] * h + (UnityEngine.Random.value * 2f - 1f) * thermal;
            vy[i] += fy[i] * h + (UnityEngine.Random.value * 2f - 1f) * thermal;
            vx[i] *= damp; vy[i] *= damp;

            // Cap how fast any molecule can travel. Vibration on a pinned lattice
            // has nowhere to go, but free liquid/gas molecules could otherwise gain
            // speed every collision.
            float spd2 = vx[i] * vx[i] + vy[i] * vy[i];
            if (spd2 > maxSpeed * maxSpeed)
            {
                float cap = maxSpeed / Mathf.Sqrt(spd2);
                vx[i] *= cap; vy[i] *= cap;
            }

            x[i] += vx[i] * h; y[i] += vy[i] * h;
            // Walls clamp the position and reflect the velocity, losing energy by bounce: 0.45
            // cold, up to 0.92 hot or gaseous.
            if (x[i] < minX) { x[i] = minX; vx[i] = -vx[i] * bounce; }
            else if (x[i] > maxX) { x[i] = maxX; vx[i] = -vx[i] * bounce; }
            if (y[i] < minY) { y[i] = minY; vy[i] = -vy[i] * bounce; }
            else if (y[i] > maxY) { y[i] = maxY; vy[i] = -vy[i] * bounce; }
        }

        // Position solve: walls and gravity can press the molecules together
        // beyond what the repulsion spring undoes, so hard-project overlapping
        // pairs apart in a few passes, then re-clamp to the jar.
        for (int pass = 0; pass < 2; pass++)
        {
            for (int i = 0; i < N; i++)
                for (int j = i + 1; j < N; j++)
                {
                    float diffX = x[j] - x[i], diffY = y[j] - y[i];
                    float d2 = diffX * diffX + diffY * diffY;
                    // Exactly coincident pairs are skipped here too, since no separation direction
                    // exists; the wall clamp and forces separate them later.
                    if (d2 >= pairDiam * pairDiam || d2 < 1e-8f) continue;
                    float dist = Mathf.Sqrt(d2);
                    float half = (pairDiam - dist) * 0.5f;
                    float nx = diffX / dist, ny = diffY / dist;
                    x[i] -= nx * half; y[i] -= ny * half;
                    x[j] += nx * half; y[j] += ny * half;
                }
            for (int i = 0; i < N; i++)
            {
                if (x[i] < minX) x[i] = minX;
                else if (x[i] > maxX) x[i] = maxX;
                if (y[i] < minY) y[i] = minY;
                else if (y[i] > maxY) y[i] = maxY;
            }
        }
    }

    void PushToSprites()
    {
        // Atom colour mixes the current temperature with each molecule's speed.
        float coolMix = Smooth01(minTemp, maxTemp, temp);
        // Reference speed grows with temperature so the speed term means "fast for this heat". The
        // extra 0.05 keeps the divisor above zero.
        float speedRef = Mathf.Lerp(0.15f, maxSpeed * 0.55f, coolMix) + 0.05f;
        for (int i = 0; i < N; i++)
        {
            mol[i].transform.localPosition = new Vector3(x[i], y[i], 0f);
            float spd = Mathf.Sqrt(vx[i] * vx[i] + vy[i] * vy[i]) / speedRef;
            // Temperature sets 78% of the colour and speed at most 22%, so speed only shades
            // molecules and never flips cold to hot.
            float mix = Mathf.Clamp01(coolMix * 0.78f + Mathf.Clamp01(spd) * 0.22f);
            mol[i].color = Color.Lerp(coldColor, hotColor, mix);
        }
    }

    // ───────────────────────── control ─────────────────────────
    public void SetTemperature(float v)
    {
        temp = Mathf.Clamp(v, minTemp, maxTemp);
        // Guard for calls before BuildJar has created the fill.
        if (jarFill)
        {
            Color warm = Color.Lerp(coldColor, hotColor, Smooth01(minTemp, maxTemp, temp));
            jarFill.color = new Color(warm.r, warm.g, warm.b, jarFillAlpha);
        }
        RefreshReadouts();
    }

    /// <summary>
    /// Uses the hard thresholds, not the transition band the physics blends across, so the label
    /// can switch while the motion is still mid-change.
    /// </summary>
    public Phase CurrentPhase => temp < meltTemp ? Phase.Solid : (temp < boilTemp ? Phase.Liquid : Phase.Gas);

    void GoTo(float target)
    {
        // Cancels a running glide so two button animations never fight over temp.
        StopAllCoroutines();
        // Outside play mode coroutines don't run, so the value is applied at once.
        if (animateButtons && Application.isPlaying) { StartCoroutine(AnimateTo(target)); return; }
        SetTemperature(target); SyncSlider();
    }

    IEnumerator AnimateTo(float target)
    {
        float start = temp, t0 = Time.time, dur = 0.5f;
        while (Time.time - t0 < dur)
        {
            float k = (Time.time - t0) / dur;
            float e = 1f - Mathf.Pow(1f - k, 3f);
            SetTemperature(Mathf.Lerp(start, target, e));
            SyncSlider();
            yield return null;
        }
        SetTemperature(target);
        SyncSlider();
    }

    void SyncSlider()
    {
        // Sets without notify; otherwise the slider listener would stop the glide coroutine that
        // is calling this.
        if (tempSlider && !Mathf.Approximately(tempSlider.value, temp)) tempSlider.SetValueWithoutNotify(temp);
    }

    void RefreshReadouts()
    {
        if (tempText) tempText.text = Mathf.RoundToInt(temp) + "°C";
        if (stateText) stateText.text = CurrentPhase.ToString();
    }

    // ───────────────────────── construction ─────────────────────────
    void BuildParticles()
    {
        if (mol != null)
            foreach (var m in mol) if (m) Destroy(m.gameObject);
        // At least one molecule, which keeps the averaging in UpdateLens from dividing by zero.
        N = Mathf.Max(1, particleCount);
        x = new float[N]; y = new float[N]; vx = new float[N]; vy = new float[N];
        homeX = new float[N]; homeY = new float[N]; fx = new float[N]; fy = new float[N]; driftA = new float[N];
        for (int i = 0; i < N; i++) driftA[i] = UnityEngine.Random.value * Mathf.PI * 2f;
        mol = new SpriteRenderer[N];

        Sprite s = customAtomSprite != null ? customAtomSprite : atomSprite;
        float nativeDiamWorld = customAtomSprite != null ? Mathf.Max(0.0001f, customAtomSprite.bounds.size.x) : atomBaseDiam;
        // Scales the sprite so its diameter equals 2·particleRadius whatever the sprite's native
        // size; a custom sprite is assumed to be a disc as wide as its bounds.
        float sc = particleRadius * 2f / nativeDiamWorld;

        for (int i = 0; i < N; i++)
        {
            mol[i] = NewSprite("Mol" + i, s, simRoot, 2);
            mol[i].transform.localScale = Vector3.one * sc;
        }

        RebuildHomes();
        // Start at the lattice sites at rest, so the scene opens as ice with no initial overlap.
        for (int i = 0; i < N; i++) { x[i] = homeX[i]; y[i] = homeY[i]; vx[i] = vy[i] = 0f; }
        BuildBonds();
        SetLayerRecursive(simRoot);
        lastCount = particleCount;
        lastJarSize = jarSize;
    }

    /// <summary>
    /// Ice lattice sites as an OPEN hexagonal net, filled from the jar floor
    /// upwards. The bond length comes from iceOpenness, so the ice can be made
    /// less dense than the liquid.
    /// </summary>
    void RebuildHomes()
    {
        float rr = particleRadius;
        // Bond length is never below 2.05 radii, so lattice sites never start overlapping the hard
        // core even if iceOpenness is set under 2.
        float bond = Mathf.Max(rr * 2.05f, iceOpenness * rr);
        latticeBond = bond;
        // Hex lattice, brick-pattern rows (every other row pair offset by half a
        // cell). Cell width = √3·bond.
        float cellW = 1.7320508f * bond;
        // At least one cell wide, so a jar narrower than the lattice still gets a usable row
        // instead of zero sites.
        float halfW = Mathf.Max(cellW, jarSize.x * 0.5f - rr);
        int rowHalf = Mathf.CeilToInt(halfW / cellW) + 1;
        float bottom = -jarSize.y * 0.5f + rr + 0.05f;

        int placed = 0;
        float y = bottom;
        int row = 0, guard = 0;
        // Guard stops the loop if no row can place anything; leftover molecules then fall through
        // to the floor-centre fill below.
        while (placed < N && guard++ < N * 6 + 20)
        {
            // Row pairs alternate offset: rows 0,1 at 0, rows 2,3 at half a cell, rows 4,5 at 0
            // again. Together with the alternating vertical step this gives the hexagonal brick
            // pattern.
            float rowOff = (row / 2 & 1) == 0 ? 0f : cellW * 0.5f;
            for (int k = -rowHalf; k <= rowHalf && placed < N; k++)
            {
                float px = k * cellW + rowOff;
                if (px < -halfW - 0.001f || px > halfW + 0.001f) continue;
                homeX[placed] = px; homeY[placed] = y; placed++;
            }
            // Vertical step alternates full bond then half bond, so with the default iceOpenness
            // 2.9 and radius 0.18 (bond 0.522) rows sit 0.522 then 0.261 apart.
            y += ((row & 1) == 0 ? bond : 0.5f * bond);
            row++;
        }
        // Any sites the guard left unfilled are stacked at floor centre; the position solve in
        // Step pushes them apart on the first steps.
        while (placed < N) { homeX[placed] = 0f; homeY[placed] = -jarSize.y * 0.5f + rr; placed++; }
    }

    void BuildBonds()
    {
        if (bondPool != null)
            foreach (var lr in bondPool) if (lr) Destroy(lr.gameObject);
        if (bondMat == null)
            bondMat = new Material(Shader.Find("Sprites/Default"));
        // Pool size is 6 bonds per molecule, at least 32 and at most 2000. Pairs beyond the cap
        // are simply not drawn.
        bondCap = Mathf.Clamp(N * 6, 32, 2000);
        bondPool = new LineRenderer[bondCap];
        for (int b = 0; b < bondCap; b++)
        {
            var go = new GameObject("Bond" + b);
            go.transform.SetParent(simRoot, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.positionCount = 2;
            lr.numCapVertices = 2;              // rounded ends, like a bond
            lr.textureMode = LineTextureMode.Stretch;
            lr.material = bondMat;
            // Drawn BEHIND the molecules so the molecules stay distinct discs
            // wherever two of them sit close together.
            lr.sortingOrder = 1;
            lr.enabled = false;
            bondPool[b] = lr;
        }
    }

    /// <summary>
    /// Bonds are hydrogen bonds (molecule to molecule), drawn between molecules
    /// that are close together under cold conditions. Each bond fades with
    /// distance, so partial bonds read as "weak".
    /// </summary>
    void UpdateBonds()
    {
        if (bondPool == null) return;
        // Bonds are strongest in the ice lattice, weaken through the liquid as
        // it warms and vanish in the gas.
        float meltedness = Smooth01(meltTemp - transitionBand, meltTemp + transitionBand, temp);
        float gasness = Smooth01(boilTemp - transitionBand, boilTemp + transitionBand, temp);
        float heatAbove0 = Smooth01(meltTemp, boilTemp, temp);
        float liqScale = Mathf.Lerp(0.55f, 0.26f, heatAbove0);
        float denseness = (1f - gasness) * Mathf.Lerp(liqScale, 1f, 1f - meltedness);
        // Reach never falls under 1.18 lattice bonds, so every neighbour in an open ice lattice
        // still gets a line even if bondReach is small.
        float bondReachWorld = Mathf.Max(particleRadius * bondReach, latticeBond * 1.18f);
        float alpha = denseness;

        int used = 0;
        bool show = alpha > 0.02f;
        if (show)
        {
            float maxSqDist = bondReachWorld * bondReachWorld;
            float halfThickness = particleRadius * 0.30f;
            for (int i = 0; i < N && used < bondCap; i++)
            {
                for (int j = i + 1; j < N && used < bondCap; j++)
                {
                    float dx = x[j] - x[i], dy = y[j] - y[i];
                    float sq = dx * dx + dy * dy;
                    if (sq >= maxSqDist) continue;
                    float d  = Mathf.Sqrt(sq);
                    // Opacity falls linearly to zero at the reach, and faint lines under 0.03 are
                    // dropped so they don't use up pool slots.
                    float fa = alpha * (1f - d / bondReachWorld);
                    if (fa < 0.03f) continue;

                    var lr = bondPool[used++];
                    lr.enabled = true;
                    lr.startWidth = lr.endWidth = halfThickness;
                    lr.SetPosition(0, new Vector3(x[i], y[i], 0f));
                    lr.SetPosition(1, new Vector3(x[j], y[j], 0f));
                    Color bc = bondColor; bc.a *= fa;
                    lr.startColor = lr.endColor = bc;
                }
            }
        }
        // Hide pool entries left from last frame; only toggled when needed to avoid redundant
        // enable calls.
        for (int i = used; i < bondCap; i++)
            if (bondPool[i].enabled) bondPool[i].enabled = false;
    }

    /// <summary>
    /// Move the whole sandbox onto its own layer and tell every camera NOT to
    /// render it. Because the lens camera renders into a RenderTexture and the
    /// main camera doesn't, the molecules become invisible on screen but the
    /// lens RawImage — which only ever samples the lens's output — still shows
    /// them. Degrades to a no‑op if the layer doesn't exist.
    /// </summary>
    void ApplyLayerIsolation()
    {
        if (!isolateToLens || simRoot == null) return;

        simLayerIndex = LayerMask.NameToLayer(sandboxLayer);
        if (simLayerIndex < 0)
        {
            Debug.LogWarning("[MoleculeStateSim] Layer \"" + sandboxLayer + "\" not found. " +
                             "Create it in Edit > Project Settings > Tags and Layers, then enter the " +
                             "same name in 'Sandbox Layer'. Until then the sandbox stays visible " +
                             "to all cameras.", this);
            return;
        }

        SetLayerRecursive(simRoot);

        // Lens sees only the sandbox layer, and every other camera present now has it masked out.
        // Cameras created later are not affected.
        int sandboxBit = 1 << simLayerIndex;
        if (lensCam) lensCam.cullingMask = sandboxBit;
        foreach (var cam in Camera.allCameras)
        {
            if (cam == lensCam) continue;
            cam.cullingMask &= ~sandboxBit;
        }
    }

    void SetLayerRecursive(Transform t)
    {
        if (simLayerIndex < 0) return;
        t.gameObject.layer = simLayerIndex;
        for (int i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i));
    }

    void BuildJar()
    {
        jarFill = NewSprite("JarFill", squareSprite, simRoot, -2);

        var go = new GameObject("JarFrame");
        go.transform.SetParent(simRoot, false);
        jarFrame = go.AddComponent<LineRenderer>();
        jarFrame.useWorldSpace = false;
        jarFrame.loop = true;
        jarFrame.positionCount = 4;
        jarFrame.numCapVertices = 2;
        jarFrame.textureMode = LineTextureMode.Stretch;
        jarFrame.material = new Material(Shader.Find("Sprites/Default"));
        jarFrame.sortingOrder = -1;
        UpdateJarVisual();
    }

    void UpdateJarVisual()
    {
        float w = jarSize.x, h = jarSize.y;
        if (jarFill) jarFill.transform.localScale = new Vector3(w / squareUnit, h / squareUnit, 1f);
        if (jarFrame)
        {
            float hw = w * 0.5f, hh = h * 0.5f;
            float lw = Mathf.Max(0.03f, Mathf.Min(w, h) * 0.01f);
            jarFrame.startWidth = jarFrame.endWidth = lw;
            jarFrame.startColor = jarFrame.endColor = jarLineColor;
            jarFrame.SetPosition(0, new Vector3(-hw, -hh, 0f));
            jarFrame.SetPosition(1, new Vector3( hw, -hh, 0f));
            jarFrame.SetPosition(2, new Vector3( hw,  hh, 0f));
            jarFrame.SetPosition(3, new Vector3(-hw,  hh, 0f));
        }
    }

    void BuildLens()
    {
        lensRT = new RenderTexture(256, 256, 16) { name = "MoleculeLensRT" };
        lensRT.Create();

        var go = new GameObject("LensCamera");
        lensCam = go.AddComponent<Camera>();
        lensCam.orthographic = true;
        lensCam.clearFlags = CameraClearFlags.SolidColor;
        lensCam.backgroundColor = lensBackground;
        lensCam.targetTexture = lensRT;
        lensCam.nearClipPlane = 0.01f;
        lensCam.farClipPlane = 100f;

        // RawImage samples the RenderTexture every frame = the UI magnifier.
        if (lensRawImage) lensRawImage.texture = lensRT;
    }

    void UpdateLens()
    {
        if (lensCam == null || N == 0) return;
        // Centre the view over the drifting cluster (transform of the molecules)
        // and zoom on a small world‑space patch around it.
        float cx = 0f, cy = 0f;
        for (int i = 0; i < N; i++) { cx += x[i]; cy += y[i]; }
        cx /= N; cy /= N;
        // Keep the window FULLY inside the jar (inset from its walls *and* floor)
        // so the magnifier only ever shows molecules.
        float wallIn = lensZoom + lensEdgeMargin;
        // If the jar is smaller than the lens window, the centre is pinned at 0 rather than giving
        // Clamp an inverted range.
        float maxCx = Mathf.Max(0f, jarSize.x * 0.5f - wallIn);
        float maxCy = Mathf.Max(0f, jarSize.y * 0.5f - wallIn);
        cx = Mathf.Clamp(cx, -maxCx, maxCx);
        cy = Mathf.Clamp(cy, -maxCy, maxCy);
        Vector3 lp = new Vector3(cx, cy, 0f);
        Vector3 centre = transform.TransformPoint(lp);
        lensCam.transform.rotation = transform.rotation;
        // Camera backs off 10 units along the object's forward, inside the 0.01 to 100 clip range.
        lensCam.transform.position = centre - transform.forward * 10f;
        // Zoom is in local units, so it is multiplied by the object's world scale to frame the
        // same patch at any scale.
        lensCam.orthographicSize = lensZoom * Mathf.Abs(transform.lossyScale.y);
    }

    void WireUI()
    {
        if (tempSlider)
        {
            tempSlider.minValue = minTemp;
            tempSlider.maxValue = maxTemp;
            // A slider drag cancels any button glide so the user's value wins.
            tempSlider.onValueChanged.AddListener(v => { StopAllCoroutines(); SetTemperature(v); });
        }
        if (btnSolid) btnSolid.onClick.AddListener(() => GoTo(solidTemp));
        if (btnLiquid) btnLiquid.onClick.AddListener(() => GoTo(liquidTemp));
        if (btnGas) btnGas.onClick.AddListener(() => GoTo(gasTemp));
    }

    void BuildSprites()
    {
        atomSprite = MakeSprite(CircleTex(64));
        squareSprite = MakeSprite(SolidTex());
        atomBaseDiam = atomSprite.bounds.size.x;
        squareUnit = squareSprite.bounds.size.x;
    }

    static Sprite MakeSprite(Texture2D t) =>
        Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f);

    static Texture2D SolidTex()
    {
        var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var px = new Color[16];
        for (int i = 0; i < 16; i++) px[i] = Color.white;
        t.SetPixels(px); t.Apply();
        return t;
    }

    static Texture2D CircleTex(int size)
    {
        // Clamp + bilinear + full RGBA. Clamp stops the fade wrapping around and
        // drawing a square halo on the minified lens; bilinear keeps the fade
        // smooth instead of point–sampling it to a square.
        var t = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        // Radius equals the half-size, and alpha ramps over one pixel at the rim for an
        // antialiased edge.
        float cx = (size - 1) * 0.5f, cy = (size - 1) * 0.5f, inset = cx;
        var pix = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float dist = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                float a = Mathf.Clamp01(inset - dist);
                pix[y * size + x] = new Color(1f, 1f, 1f, a);
            }
        t.SetPixels(pix); t.Apply();
        return t;
    }

    SpriteRenderer NewSprite(string name, Sprite sp, Transform parent, int order)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sp;
        sr.sortingOrder = order;
        return sr;
    }

    static float Smooth01(float a, float b, float v)
    {
        // Hermite smoothstep of v between a and b. It requires a ≠ b; equal band edges
        // (transitionBand 0, or meltTemp equal to boilTemp) divide by zero.
        float t = Mathf.Clamp01((v - a) / (b - a));
        return t * t * (3f - 2f * t);
    }

    void OnDestroy()
    {
        // RenderTextures and runtime materials are not freed with the GameObject, so they are
        // released here. The jar frame material is not.
        if (lensRT != null) { lensRT.Release(); Destroy(lensRT); }
        if (bondMat != null) Destroy(bondMat);
        if (lensCam != null) Destroy(lensCam.gameObject);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.4f, 0.8f, 1f, 0.6f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(jarSize.x, jarSize.y, 0f));
    }
}
