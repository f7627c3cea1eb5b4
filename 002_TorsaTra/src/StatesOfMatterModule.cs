/*
 * Runs a particle-based states-of-matter demo with two tabs: a heated chamber of particles, and a
 * candle whose solid, liquid and gas parts the player clicks to find. Awake builds every sprite,
 * line, camera and collider in code, then wires whichever UI fields are assigned and starts the
 * sandbox at -15 °C. Each frame either steps the ParticleSim and syncs the molecules, bonds,
 * burner, magnifier and sound to it, or animates the candle and handles clicks, depending on the
 * active tab. The temperature value flows one way: slider, preset coroutine or startup call goes
 * through SetTemp into sim.Temp, and the visuals read it back from the sim. Text goes through L()
 * so the language toggle can rewrite every label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// STATES OF MATTER — upgraded showcase build.
///
/// A microscopic particle simulation driven by an explicit temperature, with
/// two always-available experiments:
///
///   SANDBOX tab — a heated chamber of interacting particles. The thermometer
///   drives solid → liquid → gas; bonds, motion and colour all follow
///   temperature.
///
///   CANDLE QUEST tab — an interactive flame inspector. Click the separate
///   solid, liquid and gas parts of a candle to classify them.
///
/// WIRING GUIDE
///   1. Assign every public field below by dragging from the Hierarchy.
///      Any UI element that is left empty is simply skipped.
///   2. In the Inspector set the Slider "Direction" to Bottom To Top.
///   3. Optional: assign a Bengali font to enable the EN/বাং toggle.
/// </summary>
public class StatesOfMatterModule : MonoBehaviour
{
    // =====================================================================
    //  Inspector wiring
    // =====================================================================

    [Header("--- Optional: Language ---")]
    [Tooltip("Assign a Bengali font here to enable the EN/বাং toggle.")]
    public Font bengaliFont;

    /// <summary>
    /// SelectTab shows the first four panels only on the sandbox tab, and questPanel only on the
    /// candle tab.
    /// </summary>
    [Header("--- UI: Panels ---")]
    public GameObject lensPanel;
    public GameObject infoPanel;
    public GameObject thermoPanel;
    public GameObject presetPanel;
    public GameObject questPanel;
    public GameObject candleWinPanel;

    /// <summary>
    /// Any button left unassigned is skipped by the null checks in SetupUI and SelectTab.
    /// </summary>
    [Header("--- UI: Navigation Buttons ---")]
    public Button tabSandboxBtn;
    public Button tabCandleBtn;
    public Button btnToggleSound;
    public Button btnToggleLang;

    [Header("--- UI: Preset Buttons ---")]
    public Button presetIceBtn;
    public Button presetWaterBtn;
    public Button presetSteamBtn;

    /// <summary>
    /// SetupUI overwrites the slider range to -25..125, so range values typed into the Inspector
    /// are ignored.
    /// </summary>
    [Header("--- UI: Interactive Elements ---")]
    [Tooltip("Set Unity Slider Direction to 'Bottom To Top'")]
    public Slider tempSlider;
    /// <summary>
    /// Only this image's colour is driven; SetTemp tints it from blue at -25 °C to orange at 125
    /// °C.
    /// </summary>
    public Image gaugeFill;
    public RawImage lensRawImage;
    public Image stateDot;
    /// <summary>
    /// Used as the sprite for each world-space tick spawned on a correctly clicked candle part.
    /// </summary>
    public Sprite checkBox;

    [Header("--- Visuals: Custom Sprites ---")]
    [Tooltip("Assign a custom circle sprite for the Atoms here. (Make sure it's white so colors apply properly)")]
    public Sprite customAtomSprite;

    [Header("--- UI: Dynamic Texts ---")]
    public Text tempReadText;
    public Text stateNameText;
    public Text stateDescText;
    public Text speedStatText;
    public Text bondStatText;
    public Text phaseStatText;
    public Text candleWinText;

    /// <summary>
    /// These images are recoloured, not toggled: faint blue while unfound, translucent green once
    /// found.
    /// </summary>
    [Header("--- UI: Candle Quest Checkmarks (Images) ---")]
    public Image checkSolid;
    public Image checkLiquid;
    public Image checkGas;

    [Header("--- Candle Quest ---")]
    public Button btnResetCandle;

    // World scale: 1 simulation pixel = this many world units.
    const float WorldScale = 0.02f;
    /// <summary>
    /// In world units, so the chamber centre (sim point 190, 215) lands at world y 0.7 rather than
    /// 0.
    /// </summary>
    const float YLift = 0.7f;   // lift the chamber above the vertical centre

    // ---- runtime ---------------------------------------------------------
    ParticleSim sim;
    /// <summary>
    /// mainCam is also used to turn mouse clicks into world points; lensCam renders only into
    /// lensRT.
    /// </summary>
    Camera mainCam, lensCam;

    // sandbox objects
    Transform sandboxRoot, candleRoot;
    /// <summary>
    /// One renderer per simulated particle, indexed the same as sim.x and sim.y.
    /// </summary>
    SpriteRenderer[] mol;
    /// <summary>
    /// Fixed pool of bond lines; UpdateBonds enables a prefix of it each frame and disables the
    /// rest, so no lines are created at runtime.
    /// </summary>
    LineRenderer[] bondPool;
    SpriteRenderer[] flames;
    SpriteRenderer glowSr;
    SpriteRenderer glassFill;
    LineRenderer chamberFrame;
    Material lineMat;
    Sprite discSprite, softSprite, squareSprite;

    // candle objects
    SpriteRenderer[] candleFlame;
    SpriteRenderer candleGlow;
    /// <summary>
    /// Keys must match those in hitZones and the "solid"/"liquid"/"gas" string keys, since
    /// UpdateCandle indexes all of them with the same clicked-part name.
    /// </summary>
    readonly Dictionary<string, bool> found = new Dictionary<string, bool>
    { {"solid",false}, {"liquid",false}, {"gas",false} };
    readonly Dictionary<string, BoxCollider2D> hitZones = new Dictionary<string, BoxCollider2D>();
    /// <summary>
    /// Kept so ResetCandleGame can destroy every tick it spawned.
    /// </summary>
    readonly List<GameObject> spawnedTicks = new List<GameObject>();

    // state
    bool sandboxActive = true;
    /// <summary>
    /// Phase counters for the burner and candle flicker, advanced by a fixed amount per frame
    /// rather than by elapsed time.
    /// </summary>
    float flick;
    float cflick;
    /// <summary>
    /// Accumulates frame time so the text readouts refresh at most about every 0.18 s instead of
    /// every frame.
    /// </summary>
    float readoutAcc;
    /// <summary>
    /// Prefix for Strings lookups; only "en" and "bn" are ever assigned.
    /// </summary>
    string lang = "en";
    /// <summary>
    /// Captured in SetupUI from stateNameText so switching back to English can restore it.
    /// </summary>
    Font defaultFont;
    /// <summary>
    /// Created in BuildLens and handed to lensRawImage in SetupUI, so BuildLens must run first.
    /// </summary>
    RenderTexture lensRT;

    // ---- colours ---------------------------------------------------------
    static readonly Color[] HeatStops = {
        new Color(0.2392f,0.4824f,0.8392f), new Color(0.2627f,0.7765f,0.7765f),
        new Color(1.0000f,0.6902f,0.1216f), new Color(1.0000f,0.2314f,0.1843f)
    };
    /// <summary>
    /// State colours shared by the label, status dot, chamber tint and candle target images.
    /// </summary>
    static readonly Color IceCol = new Color(0.4235f,0.7686f,0.9608f);
    static readonly Color LiqCol = new Color(0.2627f,0.7765f,0.7765f);
    static readonly Color GasCol = new Color(1.0000f,0.4784f,0.2353f);
    /// <summary>
    /// Background colour of the main camera.
    /// </summary>
    static readonly Color Bench = new Color(0.0549f,0.0784f,0.1255f);

    // simulation pixel → world position (chamber sits inside the camera)
    Vector3 SimToWorld(float px, float py)
    {
        // Sim y grows downward and world y grows upward, hence 215 - py. Example: sim (16, 16)
        // gives ((16-190)·0.02, (215-16)·0.02 + 0.7) = (-3.48, 4.68).
        return new Vector3((px - 190f) * WorldScale,
                           (215f - py) * WorldScale + YLift, 0f);
    }

    /// <summary>
    /// Maps a heat value to a colour along the four HeatStops, interpolating between the two
    /// nearest stops.
    /// </summary>
    static Color SpeedColour(float t)
    {
        // Scales 0..1 onto 0..3. Example: 0.5 becomes 1.5, so a = 1, f = 0.5, and the result is
        // halfway between stops 1 and 2.
        t = Mathf.Clamp01(t) * (HeatStops.Length - 1);
        int a = Mathf.FloorToInt(t);
        float f = t - a;
        // Clamped so t = 1 (scaled to 3) uses stop 3 twice instead of reading past the array.
        int b = Mathf.Min(a + 1, HeatStops.Length - 1);
        return Color.Lerp(HeatStops[a], HeatStops[b], f);
    }

    // =====================================================================
    //  Unity lifecycle
    // =====================================================================

    void Awake()
    {
        // The particle count is fixed here; every per-particle array and loop below takes its
        // length from sim.N.
        sim = new ParticleSim(96);
        BuildSprites();
        BuildCamera();

        // Both roots hang under this object so a tab can be hidden by deactivating one root; they
        // must exist before the Build calls that parent to them.
        sandboxRoot = new GameObject("SandboxRoot").transform;
        sandboxRoot.SetParent(transform, false);
        candleRoot = new GameObject("CandleRoot").transform;
        candleRoot.SetParent(transform, false);

        // BuildSprites must already have run, because these builders use its sprites and line
        // material.
        BuildChamber();
        BuildMolecules();
        BuildBonds();
        BuildBurner();
        BuildLens();
        BuildCandle();
        AudioFx.Init();
        SetupUI();
        // Tab selection needs lensCam, which BuildLens has just created.
        SelectTab(true);
        // Runs after SetupUI so the slider is moved to match and the state labels are filled in.
        SetTemp(-15f);
    }

    /// <summary>
    /// Only the active tab is simulated; while the candle tab is shown the particle sim is frozen.
    /// </summary>
    void Update()
    {
        // Advanced on both tabs, though only UpdateBurner reads it.
        flick += 0.3f;
        if (sandboxActive)
        {
            // two fixed steps per frame keeps the motion smooth
            sim.Step(); sim.Step();
            UpdateMolecules();
            UpdateBonds();
            UpdateBurner();
            UpdateLens();
            AudioFx.Tick(sim);

            // State name and description update instantly in SetTemp; only the speed, bond and
            // phase stats use this throttle.
            readoutAcc += Time.deltaTime;
            if (readoutAcc > 0.18f)
            {
                readoutAcc = 0f;
                RefreshReadouts();
            }
        }
        else
        {
            UpdateCandle();
        }
    }

    // =====================================================================
    //  UI wiring
    // =====================================================================

    void SetupUI()
    {
        // Each listener is added only if its field is assigned, matching the rule that empty UI
        // fields are skipped.
        if (tabSandboxBtn) tabSandboxBtn.onClick.AddListener(() => SelectTab(true));
        if (tabCandleBtn) tabCandleBtn.onClick.AddListener(() => SelectTab(false));
        if (presetIceBtn) presetIceBtn.onClick.AddListener(() => StartCoroutine(AnimateTo(-15f)));
        if (presetWaterBtn) presetWaterBtn.onClick.AddListener(() => StartCoroutine(AnimateTo(40f)));
        if (presetSteamBtn) presetSteamBtn.onClick.AddListener(() => StartCoroutine(AnimateTo(115f)));
        if (btnToggleSound) btnToggleSound.onClick.AddListener(AudioFx.Toggle);
        if (btnToggleLang) btnToggleLang.onClick.AddListener(ToggleLang);
        if (btnResetCandle) btnResetCandle.onClick.AddListener(ResetCandleGame);

        // The slider feeds SetTemp directly, and SetTemp writes back with SetValueWithoutNotify,
        // which avoids an event loop.
        if (tempSlider)
        {
            tempSlider.minValue = -25f;
            tempSlider.maxValue = 125f;
            tempSlider.onValueChanged.AddListener(SetTemp);
        }
        // The RawImage only displays lensRT; lensCam renders into it.
        if (lensRawImage) lensRawImage.texture = lensRT;
        if (candleWinPanel) candleWinPanel.SetActive(false);
        // Read before any language switch, so it holds the font set in the scene.
        if (stateNameText) defaultFont = stateNameText.font;
        // Paints the three candle targets in their unfound colour from the start.
        RefreshCandleTargets();
    }

    /// <summary>
    /// true shows the sandbox (world objects, magnifier camera and panels) and false shows the
    /// candle quest.
    /// </summary>
    void SelectTab(bool sand)
    {
        sandboxActive = sand;
        if (sandboxRoot != null) sandboxRoot.gameObject.SetActive(sand);
        if (candleRoot != null) candleRoot.gameObject.SetActive(!sand);
        if (lensCam != null) lensCam.enabled = sand;
        if (lensPanel) lensPanel.SetActive(sand);
        if (infoPanel) infoPanel.SetActive(sand);
        if (thermoPanel) thermoPanel.SetActive(sand);
        if (presetPanel) presetPanel.SetActive(sand);
        if (questPanel) questPanel.SetActive(!sand);

        // Highlight tint for the active tab button; the other button gets grey.
        Color active = new Color(0.53333336f, 0.90588236f, 0.53333336f, 1f);
        Color idle = new Color(0.6f, 0.6f, 0.6f, 1f);
        if (tabSandboxBtn != null)
        {
            var img = tabSandboxBtn.GetComponent<Image>();
            if (img != null) img.color = sand ? active : idle;
        }
        if (tabCandleBtn != null)
        {
            var img = tabCandleBtn.GetComponent<Image>();
            if (img != null) img.color = !sand ? active : idle;
        }
    }

    /// <summary>
    /// Single entry point for temperature changes from the slider, presets and startup; it pushes
    /// the value into the sim and refreshes the views that depend on it.
    /// </summary>
    void SetTemp(float v)
    {
        sim.Temp = v;
        if (tempReadText) tempReadText.text = Mathf.RoundToInt(v) + "°C";
        // Skips the write when the slider already holds v, which is the case when the slider
        // itself triggered this call.
        if (tempSlider && tempSlider.value != v) tempSlider.SetValueWithoutNotify(v);
        if (gaugeFill)
        {
            // Normalises the -25..125 slider range to 0..1. Example: 50 °C gives 75/150 = 0.5, a
            // midpoint colour.
            float u = (v + 25f) / 150f;
            gaugeFill.color = Color.Lerp(new Color(0.2392f, 0.4824f, 0.8392f),
                                          new Color(1f, 0.4784f, 0.2353f), u);
        }
        if (glassFill)
        {
            // Tints the chamber fill between ice and gas colour by ParticleSim.Smooth over the
            // same -25..125 range, then keeps it nearly transparent.
            Color c = Color.Lerp(IceCol, GasCol, ParticleSim.Smooth(-25f, 125f, v));
            glassFill.color = new Color(c.r, c.g, c.b, 0.08f);
        }
        RefreshState();
    }

    /// Eased heating / cooling between two temperatures, so the particles
    /// visibly re-arrange as the substance changes state.
    IEnumerator AnimateTo(float target)
    {
        // Starts from the current sim temperature, so a preset pressed mid-animation ramps from
        // wherever the value is now.
        float start = sim.Temp;
        float t0 = Time.time;
        float dur = 0.55f;
        // Runs for 0.55 s of game time, one step per frame.
        while (Time.time - t0 < dur)
        {
            float t = (Time.time - t0) / dur;
            // Example: halfway through (t = 0.5), e = 1 - 0.5³ = 0.875, so most of the change
            // happens early.
            float e = 1f - Mathf.Pow(1f - t, 3f);      // ease-out cubic
            // Intermediate values are rounded to whole degrees; the exact target is only set after
            // the loop.
            SetTemp(Mathf.Round(Mathf.Lerp(start, target, e)));
            yield return null;
        }
        // Guarantees the final value is exactly the target even if the last frame stopped short of
        // t = 1.
        SetTemp(target);
    }

    // =====================================================================
    //  Sprite & line helpers
    // =====================================================================

    void BuildSprites()
    {
        // Hard disc for atoms and the candle pool, soft radial fade for flames and glows, and a
        // plain white square stretched for panels and bodies.
        discSprite = MakeSprite(CircleTex(64, 1.00f, false));
        softSprite = MakeSprite(CircleTex(64, 1.00f, true));
        squareSprite = MakeSprite(SolidTex());
        // Shared by every LineRenderer made in NewLine, so it must exist before BuildChamber and
        // BuildBonds.
        lineMat = new Material(Shader.Find("Sprites/Default"));
    }

    /// <summary>
    /// Centre pivot at 100 pixels per unit: a 64-pixel texture becomes a 0.64-unit sprite and the
    /// 4-pixel square becomes 0.04 units.
    /// </summary>
    static Sprite MakeSprite(Texture2D t)
    {
        return Sprite.Create(t, new Rect(0, 0, t.width, t.height),
                             new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// All-white 4×4 texture so a SpriteRenderer colour tints it exactly.
    /// </summary>
    static Texture2D SolidTex()
    {
        var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        var c = new Color[16];
        for (int i = 0; i < 16; i++) c[i] = Color.white;
        t.SetPixels(c); t.Apply();
        return t;
    }

    /// <summary>
    /// White texture whose alpha forms a circle; radiusFrac scales the radius from the half-width.
    /// </summary>
    static Texture2D CircleTex(int size, float radiusFrac, bool soft)
    {
        var t = new Texture2D(size, size, TextureFormat.RGBA32, false);
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Bilinear;
        // For size 64, half = 31.5, so the centre lies between pixels and the circle is symmetric.
        float half = (size - 1) * 0.5f;
        float r = half * radiusFrac;
        var px = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float d = Mathf.Sqrt((x - half) * (x - half) + (y - half) * (y - half));
                // Hard mode gives a one-pixel anti-aliased edge (d = 31 gives alpha 0.5); soft
                // mode fades linearly from 1 at the centre to 0 at r.
                float a = soft ? Mathf.Clamp01(1f - d / r) : Mathf.Clamp01(r - d);
                px[y * size + x] = new Color(1, 1, 1, a);
            }
        t.SetPixels(px); t.Apply();
        return t;
    }

    /// <summary>
    /// Reuses the scene's MainCamera or creates one, then forces the orthographic setup the world
    /// layout assumes.
    /// </summary>
    void BuildCamera()
    {
        mainCam = Camera.main;
        // Tagged MainCamera so Camera.main finds it later.
        if (mainCam == null)
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            mainCam = go.AddComponent<Camera>();
        }
        mainCam.orthographic = true;
        // Shows 13 world units vertically, enough for the chamber (top at y 4.68) and burner
        // (around y -4.8).
        mainCam.orthographicSize = 6.5f;
        mainCam.transform.position = new Vector3(0, 0, -10);
        mainCam.clearFlags = CameraClearFlags.SolidColor;
        mainCam.backgroundColor = Bench;
    }

    void BuildChamber()
    {
        // Drawn behind the frame (-1) and particles (3) by sorting order -2.
        glassFill = NewSprite("GlassFill", squareSprite, sandboxRoot, -2);
        // pale fill behind the particles, scaled to the chamber
        Vector3 bl = SimToWorld(16, 16), tr = SimToWorld(364, 414);
        // bl and tr are opposite corners in world space; the midpoint centres the fill.
        Vector3 c = (bl + tr) * 0.5f;
        glassFill.transform.position = c;
        // Divides by 0.04 because the square sprite is 0.04 units wide. Example: width 6.96 / 0.04
        // = 174.
        glassFill.transform.localScale =
            new Vector3(Mathf.Abs(tr.x - bl.x) / 0.04f,
                        Mathf.Abs(bl.y - tr.y) / 0.04f, 1f);

        // The frame is a closed loop of four corners inset m = 7 sim pixels from the 380×430
        // chamber edge.
        chamberFrame = NewLine("ChamberFrame", sandboxRoot, -1);
        chamberFrame.loop = true;
        chamberFrame.positionCount = 4;
        chamberFrame.startWidth = chamberFrame.endWidth = 0.05f;
        float m = 7f;
        chamberFrame.SetPosition(0, SimToWorld(m, m));
        chamberFrame.SetPosition(1, SimToWorld(380 - m, m));
        chamberFrame.SetPosition(2, SimToWorld(380 - m, 430 - m));
        chamberFrame.SetPosition(3, SimToWorld(m, 430 - m));
        chamberFrame.startColor = chamberFrame.endColor =
            new Color(0.6f, 0.75f, 0.9f, 0.35f);
    }

    void BuildMolecules()
    {
        mol = new SpriteRenderer[sim.N];
        // Target on-screen diameter of every atom, in world units.
        float atomWorldSize = 0.24f; // Adjust this to make atoms bigger/smaller globally

        // Determine which sprite to use
        Sprite selectedSprite = customAtomSprite != null ? customAtomSprite : discSprite;
        
        // Calculate exact scale so it never overlaps, regardless of sprite size
        float spriteWidth = Mathf.Max(0.001f, selectedSprite.bounds.size.x);
        // Example: the built-in 0.64-unit disc gives 0.24 / 0.64 = 0.375. The Max above avoids
        // dividing by zero for a degenerate sprite.
        float exactScale = atomWorldSize / spriteWidth;

        for (int i = 0; i < sim.N; i++)
        {
            // Sorting order 3 keeps atoms above bonds (1) and the chamber fill (-2).
            mol[i] = NewSprite("Mol" + i, selectedSprite, sandboxRoot, 3);
            mol[i].transform.localScale = Vector3.one * exactScale;
        }
    }

    /// <summary>
    /// Copies sim positions and per-particle heat into the sprites; it has to run after sim.Step to
    /// show the current frame.
    /// </summary>
    void UpdateMolecules()
    {
        for (int i = 0; i < sim.N; i++)
        {
            // Index i here matches particle i in the sim arrays.
            mol[i].transform.position = SimToWorld(sim.x[i], sim.y[i]);
            mol[i].color = SpeedColour(sim.ParticleHeat(i));
        }
    }

    /// <summary>
    /// Builds 380 hidden lines up front; more pairs than that in range are not drawn.
    /// </summary>
    void BuildBonds()
    {
        int maxBonds = 380;
        bondPool = new LineRenderer[maxBonds];
        for (int i = 0; i < maxBonds; i++)
        {
            var ln = NewLine("Bond" + i, sandboxRoot, 1);
            ln.positionCount = 2;
            ln.startWidth = ln.endWidth = 0.045f;
            ln.enabled = false;
            bondPool[i] = ln;
        }
    }

    /// Bonds drawn this frame: every pair of particles closer than the bond
    /// range gets a line whose opacity follows the bond strength.
    void UpdateBonds()
    {
        // Bond visibility depends on the cohesion returned by ParticleSim.PhysicsFor for the
        // current temperature; at 0.02 or below no bonds are drawn at all.
        var p = ParticleSim.PhysicsFor(sim.Temp);
        int used = 0;
        if (p.cohesion > 0.02f)
        {
            for (int a = 0; a < sim.N; a++)
            {
                // b starts at a + 1 so each unordered pair is tested once (96·95/2 = 4560 pairs),
                // and the loop stops taking pairs once the pool is full.
                for (int b = a + 1; b < sim.N && used < bondPool.Length; b++)
                {
                    float dx = sim.x[b] - sim.x[a], dy = sim.y[b] - sim.y[a];
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // 30 sim pixels is the bond range; pairs at or beyond it get no line.
                    if (d >= 30f) continue;
                    // Opacity falls linearly to zero at the range edge. Example: at d = 15 it is
                    // cohesion · 0.5 · 0.7.
                    float strength = p.cohesion * (1f - d / 30f) * YLift;
                    var ln = bondPool[used++];
                    ln.enabled = true;
                    ln.SetPosition(0, SimToWorld(sim.x[a], sim.y[a]));
                    ln.SetPosition(1, SimToWorld(sim.x[b], sim.y[b]));
                    var col = new Color(0.4706f, 0.6667f, 0.8627f, strength);
                    ln.startColor = ln.endColor = col;
                }
            }
        }
        // Hides every pooled line not claimed this frame, including all of them when cohesion is
        // too low.
        for (int i = used; i < bondPool.Length; i++)
            if (bondPool[i].enabled) bondPool[i].enabled = false;
    }

    /// <summary>
    /// Builds the heater under the chamber: a glow, a dark pad, and seven flame sprites that start
    /// at zero scale and stay invisible until UpdateBurner sizes them.
    /// </summary>
    void BuildBurner()
    {
        glowSr = NewSprite("Glow", softSprite, sandboxRoot, 0);
        // Sim point (190, 436) maps to world (0, -3.72), below the chamber frame.
        glowSr.transform.position = SimToWorld(190, 436);
        glowSr.transform.localScale = Vector3.one * 4f;

        // burner platform
        var pad = NewSprite("Burner", squareSprite, sandboxRoot, 0);
        pad.color = new Color(0.16f, 0.21f, 0.28f, 1f);
        // Sim y 490 maps to world y -4.8, under the flames.
        pad.transform.position = SimToWorld(190, 490);
        pad.transform.localScale = new Vector3(0.6f, 0.25f, 1f);

        flames = new SpriteRenderer[7];
        for (int i = 0; i < flames.Length; i++)
        {
            flames[i] = NewSprite("Flame" + i, softSprite, sandboxRoot, 1);
            flames[i].transform.localScale = Vector3.zero;
        }
    }

    void UpdateBurner()
    {
        // flame strength ramps up smoothly across the thermometer's range
        float gas = Mathf.Clamp01(ParticleSim.Smooth(-25f, 125f, sim.Temp));
        // Flame bases sit at sim y 436, the glow height; each flame's centre is moved up by half
        // its height so the base stays put.
        float baseY = 436f;
        for (int i = 0; i < flames.Length; i++)
        {
            // Spreads the seven flames from sim x 160 to 220, centred on the chamber's x of 190.
            float spread = 160f + i * 10f;
            // Height runs from 8 to 52 sim pixels as heat rises, then flickers between 0.6× and
            // 1.1× of that.
            float h = Mathf.Lerp(8f, 52f, gas) *
                      (0.6f + 0.5f * Mathf.Abs(Mathf.Sin(flick * 0.7f + i)));
            float wob = Mathf.Sin(flick + i * 1.7f) * 4f * gas;
            // Sideways wobble is scaled by gas, so a cold burner does not sway.
            flames[i].transform.position =
                SimToWorld(spread + wob, baseY - h * 0.5f);
            // Width reaches 0 at the bottom of the range, which hides the flames entirely when
            // cold.
            flames[i].transform.localScale =
                new Vector3(Mathf.Lerp(0.0f, 0.22f, gas), h * WorldScale * 1.4f, 1f);
            // Mixes fixed orange and blue 30% of the way, then multiplies alpha by gas to fade the
            // flames with temperature.
            flames[i].color = Color.Lerp(new Color(1f, 0.69f, 0.12f, 0.9f),
                                         new Color(0.31f, 0.55f, 1.0000f, 0.85f), 0.3f)
                              * new Color(1, 1, 1, gas);
        }
        // Glow opacity peaks at 0.22 at full heat.
        glowSr.color = new Color(GasCol.r, GasCol.g, GasCol.b, 0.22f * gas);
    }

    // ---- magnifying glass ------------------------------------------------

    void BuildLens()
    {
        // 256×256 target with a 16-bit depth buffer, displayed through lensRawImage.
        lensRT = new RenderTexture(256, 256, 16) { name = "LensRT" };
        lensRT.Create();
        var lcGo = new GameObject("LensCamera");
        lensCam = lcGo.AddComponent<Camera>();
        lensCam.orthographic = true;
        // Half-height 1.0 against the main camera's 6.5 gives roughly 6.5× magnification.
        lensCam.orthographicSize = 1.0f;            // magnified close-up
        lensCam.clearFlags = CameraClearFlags.SolidColor;
        lensCam.backgroundColor = new Color(0.05f, 0.07f, 0.11f, 1f);
        lensCam.targetTexture = lensRT;
        // Placed at z -10 like the main camera; UpdateLens then moves only x and y.
        lensCam.transform.position = new Vector3(0, 0, -10);
    }

    /// <summary>
    /// Re-frame the magnifier on the swarm's centre of mass every frame, so the
    /// close-up keeps chasing the action. The world units share one scale, so
    /// the magnifier magnifies exactly what the chamber shows.
    /// </summary>
    void UpdateLens()
    {
        // Centroid in sim pixels, converted to world space afterwards.
        float cx = 0f, cy = 0f;
        for (int i = 0; i < sim.N; i++) { cx += sim.x[i]; cy += sim.y[i]; }
        // Divides by sim.N, which is 96 as constructed in Awake.
        cx /= sim.N; cy /= sim.N;
        Vector3 w = SimToWorld(cx, cy);
        lensCam.transform.position = new Vector3(w.x, w.y, -10f);
    }

    // The lens camera has no parent, so it is not destroyed with this object.
    void OnDestroy()
    {
        // Without this the extra camera and its GameObject would outlive this component.
        if (lensCam != null) Destroy(lensCam.gameObject);
    }

    /// <summary>
    /// Builds the candle in world units at the origin under candleRoot: body, pool, wick, a
    /// three-layer flame and a glow, plus one collider for each part the quest asks about.
    /// </summary>
    void BuildCandle()
    {
        // body
        var body = NewSprite("CandleBody", squareSprite, candleRoot, 0);
        body.color = new Color(0.96f, 0.91f, 0.71f);
        body.transform.position = new Vector3(0f, -1.37f, 0f);
        // Scales the 0.04-unit square to about 0.81 × 3.35 units, so the body's top edge sits near
        // y 0.3, where the pool is.
        body.transform.localScale = new Vector3(20.243505f, 83.73612f, 1f);
        // melted pool
        var pool = NewSprite("CandlePool", discSprite, candleRoot, 1);
        pool.color = new Color(0.96f, 0.79f, 0.36f);
        pool.transform.position = new Vector3(0f, 0.3f, 0f);
        // Flattens the 0.64-unit disc into a thin ellipse on the body's top.
        pool.transform.localScale = new Vector3(1.3f, 0.45f, 1f);
        // wick
        var wick = NewSprite("Wick", squareSprite, candleRoot, 2);
        wick.color = new Color(0.23f, 0.16f, 0.1f);
        wick.transform.position = new Vector3(0f, 0.6f, 0f);
        // Roughly 0.05 × 0.5 units; the z scale has no visible effect on a sprite.
        wick.transform.localScale = new Vector3(1.2599316f, 12.599318f, 20.998861f);
        // flame: outer / mid / core
        candleFlame = new SpriteRenderer[3];
        Color[] fc = { new Color(1f, 0.55f, 0.16f, 0.6f),
                       new Color(1f, 0.75f, 0.24f, 0.9f),
                       new Color(1f, 1f, 0.82f, 0.95f) };
        // Widths and heights of the outer, mid and core layers; later layers draw on top through
        // sorting orders 3, 4 and 5.
        float[] fw = { 1.1f, 0.72f, 0.40f };
        float[] fh = { 3.0f, 2.0f, 1.2f };
        // UpdateCandle overwrites every layer's position and the outer layer's scale each frame,
        // so these are starting values only.
        for (int i = 0; i < 3; i++)
        {
            candleFlame[i] = NewSprite("CFlame" + i, softSprite, candleRoot, 3 + i);
            candleFlame[i].color = fc[i];
            candleFlame[i].transform.localScale = new Vector3(fw[i], fh[i], 1f);
            candleFlame[i].transform.position = new Vector3(0f, 1.4f, 0f);
        }
        // Sorting order 0 puts the glow behind the body it overlaps.
        candleGlow = NewSprite("CGlow", softSprite, candleRoot, 0);
        candleGlow.color = new Color(1f, 0.67f, 0.24f, 0.18f);
        candleGlow.transform.position = new Vector3(0f, 1.5f, 0f);
        candleGlow.transform.localScale = Vector3.one * 4f;

        // Touch targets for the quest scene.
        var solid = body.gameObject.AddComponent<BoxCollider2D>();
        // The collider size is in the body's local space, so it is based on the sprite's own
        // 0.04-unit size and then stretched with the body's scale.
        Vector2 bodySpriteSize = body.sprite.bounds.size;
        // Covers the full width but only 95% of the height; with the offset below it spans the
        // bottom edge to 45% above centre, leaving the top strip uncovered near the pool.
        solid.size = Vector2.Scale(new Vector2(1f, 0.95f), bodySpriteSize);
        // Shifts the box down by 2.5% of the sprite height so its bottom edge matches the body's.
        solid.offset = Vector2.Scale(new Vector2(0f, -0.025f), bodySpriteSize);
        hitZones["solid"] = solid;

        var liquid = pool.gameObject.AddComponent<BoxCollider2D>();
        // Under the pool's (1.3, 0.45) scale this is about 1.95 × 0.45 world units, wider than the
        // visible disc.
        liquid.size = new Vector2(1.5f, 1f);
        hitZones["liquid"] = liquid;

        var gas = candleFlame[0].gameObject.AddComponent<BoxCollider2D>();
        // Attached to the outer flame, so its world size follows that layer's scale as
        // UpdateCandle resizes it.
        gas.size = new Vector2(1.5f, 1.2f);
        hitZones["gas"] = gas;
    }

    /// <summary>
    /// Animates the candle flame, then turns a left click on a candle part into progress in the
    /// find-all-three quest.
    /// </summary>
    void UpdateCandle()
    {
        // Outer layer is highest at y 1.64 and the core lowest at 1.4, with each layer wobbling
        // out of step by its index.
        cflick += 0.25f;
        for (int i = 0; i < candleFlame.Length; i++)
        {
            float wob = Mathf.Sin(cflick + i) * 0.04f;
            candleFlame[i].transform.position =
                new Vector3(wob, 1.4f + (2 - i) * 0.12f, 0);
        }
        // Pulses only the outer layer by ±5% height; this also resizes the gas collider on it.
        candleFlame[0].transform.localScale =
            new Vector3(0.55f, 1.5f * (1f + Mathf.Sin(cflick) * 0.05f), 1f);

        // Flame identification gesture
        if (candleWinPanel != null && candleWinPanel.activeSelf) return;
        // While the win panel is open clicks are ignored until ResetCandleGame hides it.
        if (Input.GetMouseButtonDown(0))
        {
            // Clicks landing on a UI element are left to the UI and not tested against the candle.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return;

            // With an orthographic camera the x and y come out the same at any depth, so only they
            // are used.
            Vector3 mousePos = mainCam.ScreenToWorldPoint(Input.mousePosition);
            Vector2 rayOrigin = new Vector2(mousePos.x, mousePos.y);

            string clickedPart = null;
            // A zero-direction ray acts as a point test at the click position.
            RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.zero);
            if (hit.collider != null)
            {
                // Any collider other than the three candle zones leaves clickedPart null and the
                // click does nothing.
                if (hit.collider == hitZones["liquid"]) clickedPart = "liquid";
                else if (hit.collider == hitZones["gas"]) clickedPart = "gas";
                else if (hit.collider == hitZones["solid"]) clickedPart = "solid";
            }

            // A part already found is skipped, so repeated clicks give no extra sound or tick.
            if (clickedPart != null && !found[clickedPart])
            {
                found[clickedPart] = true;
                // Each part passes AudioFx.Blip its own value: 520 for gas, 300 for liquid, 160
                // for solid.
                AudioFx.Blip(clickedPart == "gas" ? 520 : clickedPart == "liquid" ? 300 : 160);

                // Update UI Label
                RefreshCandleTargets();
                // The tick lands where the player clicked, not at the centre of the part.
                SpawnTickMark(rayOrigin);

                // Check Win Condition
                if (found["solid"] && found["liquid"] && found["gas"])
                {
                    if (candleWinPanel != null)
                    {
                        candleWinPanel.SetActive(true);
                        if (candleWinText != null)
                        {
                            candleWinText.text = L("q_win");
                        }
                    }
                }
            }
        }
    }

    // Helper to drop a physical checkmark on the clicked flame part
    void SpawnTickMark(Vector2 position)
    {
        // Parented to candleRoot so ticks hide with the candle tab; the world position set next
        // overrides the local placement.
        GameObject checkObj = new GameObject("TickMark");
        checkObj.transform.SetParent(candleRoot, false);
        checkObj.transform.position = new Vector3(position.x, position.y, -1f);

        SpriteRenderer sr = checkObj.AddComponent<SpriteRenderer>();
        sr.sprite = checkBox;
        sr.color = new Color(0.37f, 0.83f, 0.6f, 1f);
        // Sorting order 10 keeps the tick above every candle sprite.
        sr.sortingOrder = 10;
        checkObj.transform.localScale = Vector3.one * 0.1f;
        spawnedTicks.Add(checkObj);
    }

    /// <summary>
    /// Public and also bound to btnResetCandle; it clears progress, hides the win panel and removes
    /// the ticks.
    /// </summary>
    public void ResetCandleGame()
    {
        // All three keys are reset, so the win check can only pass again after three new finds.
        found["solid"] = false; found["liquid"] = false; found["gas"] = false;
        if (candleWinPanel != null) candleWinPanel.SetActive(false);
        RefreshCandleTargets();

        // Skips entries whose object has already been destroyed.
        foreach (var t in spawnedTicks)
            if (t != null) Destroy(t);
        spawnedTicks.Clear();
        // Reset sound, using a value below any of the part values.
        AudioFx.Blip(100f);
    }

    /// <summary>
    /// Recolours each assigned target image from the found flags; it is called at setup, after each
    /// find and on reset.
    /// </summary>
    void RefreshCandleTargets()
    {
        // Found gives translucent green; unfound gives faint ice blue at 0.16 alpha.
        if (checkSolid) checkSolid.color = found["solid"] ? new Color(0.37f, 0.83f, 0.6f, 0.5f) : new Color(IceCol.r, IceCol.g, IceCol.b, 0.16f);
        if (checkLiquid) checkLiquid.color = found["liquid"] ? new Color(0.37f, 0.83f, 0.6f, 0.5f) : new Color(IceCol.r, IceCol.g, IceCol.b, 0.16f);
        if (checkGas) checkGas.color = found["gas"] ? new Color(0.37f, 0.83f, 0.6f, 0.5f) : new Color(IceCol.r, IceCol.g, IceCol.b, 0.16f);
    }

    // =====================================================================
    //  Readouts
    // =====================================================================

    void RefreshState()
    {
        // ParticleSim.CurrentState decides the phase; this only maps its three values to a string
        // key and a colour.
        var s = sim.CurrentState();
        string key = s == ParticleSim.State.Solid ? "solid"
                   : s == ParticleSim.State.Liquid ? "liquid" : "gas";
        // Any state that is neither Solid nor Liquid falls through to the gas branch.
        Color c = s == ParticleSim.State.Solid ? IceCol
                : s == ParticleSim.State.Liquid ? LiqCol : GasCol;
        if (stateNameText) { stateNameText.text = L(key); stateNameText.color = c; }
        if (stateDot) stateDot.color = c;
        if (stateDescText) stateDescText.text = L("d_" + key);
    }

    /// <summary>
    /// Runs on the Update throttle and on language toggles, not on every temperature change.
    /// </summary>
    void RefreshReadouts()
    {
        // State is read again here because this runs on its own schedule, separate from
        // RefreshState.
        var s = sim.CurrentState();
        // Average speed from the sim, shown with two decimal places.
        if (speedStatText) speedStatText.text = sim.AvgSpeed().ToString("0.00");
        if (bondStatText)
            bondStatText.text = s == ParticleSim.State.Solid ? L("b_strong")
                              : s == ParticleSim.State.Liquid ? L("b_loose") : L("b_none");
        // Shows the next transition for the current state; gas has none and shows a fixed dash
        // that is not translated.
        if (phaseStatText)
            phaseStatText.text = s == ParticleSim.State.Solid ? L("ph_melt")
                               : s == ParticleSim.State.Liquid ? L("ph_boil") : "—";
    }

    // =====================================================================
    //  Language
    // =====================================================================

    static readonly Dictionary<string, string> Strings =
        new Dictionary<string, string>
    {
        {"en:solid","Solid"},                {"bn:solid","কঠিন"},
        {"en:liquid","Liquid"},              {"bn:liquid","তরল"},
        {"en:gas","Gas"},                    {"bn:gas","গ্যাস"},
        {"en:d_solid","AYy¸‡jv wbw`©ó RvqMvq †_‡K ïay Kvuc‡Q| k³ eÛ a‡i †i‡L‡Q|"},
        {"bn:d_solid","অণুগুলো নির্দিষ্ট জায়গায় থেকে শুধু কাঁপছে। শক্ত বন্ড ধরে রেখেছে।"},
        {"en:d_liquid","eÛ AvjMv - AYyiv Mwo‡q Pj‡Q, Zey KvQvKvwQ Av‡Q|"},
        {"bn:d_liquid","বন্ড আলগা — অণুরা গড়িয়ে চলছে, তবু কাছাকাছি আছে।"},
        {"en:d_gas","eÛ †f‡O †M‡Q! AYyiv ¯^vaxbfv‡e D‡o †`qv‡j av°v gvi‡Q|"},
        {"bn:d_gas","বন্ড ভেঙে গেছে! অণুরা স্বাধীনভাবে উড়ে দেয়ালে ধাক্কা মারছে।"},
        {"en:b_strong","Strong"},            {"bn:b_strong","শক্ত"},
        {"en:b_loose","Loose"},              {"bn:b_loose","আলগা"},
        {"en:b_none","Broken"},              {"bn:b_none","ভাঙা"},
        {"en:ph_melt","Melt 0°C"},           {"bn:ph_melt","গলন ০°C"},
        {"en:ph_boil","Boil 100°C"},         {"bn:ph_boil","স্ফুটন ১০০°C"},
        {"en:q_win","Brilliant! All three found."},
        {"bn:q_win","দারুণ! তিনটিই খুঁজে পেয়েছ।"}
    };

    /// <summary>
    /// Looks up "lang:key"; an unknown key is returned as-is, e.g. L("foo") yields "foo".
    /// </summary>
    string L(string key)
    {
        string v;
        return Strings.TryGetValue(lang + ":" + key, out v) ? v : key;
    }

    /// <summary>
    /// Switching to Bengali is blocked without a font, while switching back to English is always
    /// allowed.
    /// </summary>
    void ToggleLang()
    {
        if (lang == "en" && bengaliFont == null) return;
        lang = (lang == "en") ? "bn" : "en";
        // Picks the font for the new language, falling back to the font captured in SetupUI.
        Font f = (lang == "bn" && bengaliFont != null) ? bengaliFont : defaultFont;
        SetFont(f);
        // Labels are only rewritten on events or the throttle, so they are refreshed here to show
        // the new language at once.
        RefreshState(); RefreshReadouts();
        // The win text is only set when the quest is won, so an already-open panel needs its text
        // redone too.
        if (candleWinPanel != null && candleWinPanel.activeSelf && candleWinText != null)
            candleWinText.text = L("q_win");
    }

    /// <summary>
    /// Switches the font on every text the language toggle translates.
    /// </summary>
    void SetFont(Font f)
    {
        if (stateNameText) stateNameText.font = f;
        if (stateDescText) stateDescText.font = f;
        if (speedStatText) speedStatText.font = f;
        if (bondStatText) bondStatText.font = f;
        if (phaseStatText) phaseStatText.font = f;
        if (candleWinText) candleWinText.font = f;
    }

    // =====================================================================
    //  Object factories
    // =====================================================================

    SpriteRenderer NewSprite(string name, Sprite sp, Transform parent, int order)
    {
        // Factory for a world sprite parented under a root; callers set position and scale
        // afterwards.
        var go = new GameObject(name);
        // false keeps the default local transform so the child starts at the parent's origin.
        go.transform.SetParent(parent, false);
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sp;
        sr.sortingOrder = order;
        return sr;
    }

    LineRenderer NewLine(string name, Transform parent, int order)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var lr = go.AddComponent<LineRenderer>();
        // Points are world coordinates, so bond and frame positions from SimToWorld are used as-is
        // whatever the parent.
        lr.useWorldSpace = true;
        lr.material = lineMat;
        lr.numCapVertices = 2;
        lr.sortingOrder = order;
        lr.textureMode = LineTextureMode.Stretch;
        return lr;
    }
}
