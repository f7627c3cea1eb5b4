/*
 * Melting-point quiz with two samples: NewGame makes one sample pure and the other impure at
 * random, and the heat button warms both each frame toward 145°C. The pure sample melts over
 * 133–134.5°C and the impure one over the wider 128–136°C. That melt drives a shrinking solid
 * model, a growing liquid model and a readout of the temperature at which melting first began. The
 * student picks the adulterated sample and a reason, and CheckReport grades both together. The
 * host module shows the quiz through SetVisible and supplies every label through Loc.
 */
using UnityEngine; using UnityEngine.UI;

public class PurityTest : MonoBehaviour
{
    [System.Serializable]
    public class SampleObjects { public Transform solid; public Transform liquid; public ParticleSystem flame; [HideInInspector] public Vector3 solidStartScale; [HideInInspector] public Vector3 liquidStartScale; }
    /// <summary>
    /// melt runs from 0 to 1; onset stays -1 until the first frame in which melt rises above zero,
    /// then holds that frame's temperature.
    /// </summary>
    class SampleState { public float temp=25f; public float melt; public bool pure; public float onset=-1f; }
    [Header("--- Main Controller ---")]
    public VanishingActModule hostModule;
    [Header("--- 3D Objects ---")]
    public Transform root3DObject;
    public SampleObjects sampleAObjects;
    public SampleObjects sampleBObjects;
    /// <summary>
    /// Index 0 is sample A and index 1 is sample B, matching sampleAObjects and sampleBObjects.
    /// </summary>
    readonly SampleState[] s = new SampleState[2];
    /// <summary>
    /// Set by the heat button and cleared only by NewGame, so once heating starts, both samples
    /// keep heating until a reset.
    /// </summary>
    bool heating;

    [Header("--- UI References ---")]
    public GameObject uiPanel;
    public Text readoutA, readoutB;
    public Button btnHeatBoth, btnReset;

    // student pick + reasoning
    int pickAdulterated = -1, reasonRange = -1; // pick in {0=A,1=B}; reason range(1)/sharp(0)
    [Header("--- UI Quiz ---")]
    public Button btnPickA, btnPickB, btnWhyRange, btnWhySharp, btnCheckReport;
    public Text txtFeedback;

    public bool Visible { get; private set; }
    void Start()
    {
        // The states must exist before NewGame, which writes into them.
        s[0] = new SampleState(); s[1] = new SampleState();
        
        // Start scales are read before any reset, so every later rescale is relative to the
        // authored size.
        if (sampleAObjects.solid) sampleAObjects.solidStartScale = sampleAObjects.solid.localScale;
        if (sampleAObjects.liquid) sampleAObjects.liquidStartScale = sampleAObjects.liquid.localScale;
        if (sampleBObjects.solid) sampleBObjects.solidStartScale = sampleBObjects.solid.localScale;
        if (sampleBObjects.liquid) sampleBObjects.liquidStartScale = sampleBObjects.liquid.localScale;

        if (btnHeatBoth) btnHeatBoth.onClick.AddListener(() => heating = true);
        if (btnReset) btnReset.onClick.AddListener(NewGame);
        if (btnPickA) btnPickA.onClick.AddListener(() => SetPick(0));
        if (btnPickB) btnPickB.onClick.AddListener(() => SetPick(1));
        if (btnWhyRange) btnWhyRange.onClick.AddListener(() => SetReason(1));
        if (btnWhySharp) btnWhySharp.onClick.AddListener(() => SetReason(0));
        if (btnCheckReport) btnCheckReport.onClick.AddListener(CheckReport);
        NewGame();
    }
    void NewGame()
    {
        heating = false;
        pickAdulterated = -1; reasonRange = -1;
        bool firstPure = Random.value > 0.5f;
        // Exactly one sample is pure in each game.
        s[0].pure = firstPure; s[1].pure = !firstPure;
        
        ResetSampleVisuals(s[0], sampleAObjects);
        ResetSampleVisuals(s[1], sampleBObjects);

        if (txtFeedback) txtFeedback.text = "";
        RetintChoices(); UpdateReadouts();
    }

    void ResetSampleVisuals(SampleState state, SampleObjects objs)
    {
        state.temp = 25f; state.melt = 0f; state.onset = -1f;
        if (objs.solid)
        {
            objs.solid.gameObject.SetActive(true);
            objs.solid.localScale = objs.solidStartScale;
        }
        if (objs.liquid)
        {
            objs.liquid.gameObject.SetActive(false);
        }
        if (objs.flame && objs.flame.isPlaying) objs.flame.Stop();
    }

    void SetPick(int i) { pickAdulterated = i; RetintChoices(); }
    void SetReason(int r) { reasonRange = r; RetintChoices(); }

    void RetintChoices()
    {
        Sel(btnPickA, pickAdulterated == 0); Sel(btnPickB, pickAdulterated == 1);
        Sel(btnWhyRange, reasonRange == 1); Sel(btnWhySharp, reasonRange == 0);
    }

    void Sel(Button b, bool on)
    {
        if (!b) return;
        var c = new Color(0.078431375f,0.10980392f,0.16862746f);
        var active = new Color(0.83f, 0.64f, 0.24f, 0.35f);
        b.GetComponent<Image>().color = on ? active : c;
    }

    void CheckReport()
    {
        if (pickAdulterated < 0 || reasonRange < 0) return;
        // For example, if A is pure, correctIdx is 1, meaning B.
        int correctIdx = s[0].pure ? 1 : 0;        // the IMPURE sample is the adulterated one
        bool ok = pickAdulterated == correctIdx && reasonRange == 1; // choose the RANGE reason
        // hostModule is read with no null check here and in the readouts, so it must be assigned.
        if (txtFeedback) { txtFeedback.text = hostModule.Loc(ok ? "correct" : "wrong"); txtFeedback.color = ok ? new Color(0.37f, 0.83f, 0.6f) : new Color(1f, 0.42f, 0.42f); }
    }

    public void OnLangChange(string lang, Font font)
    {
        if (readoutA) readoutA.font = font;
        if (readoutB) readoutB.font = font;
        if (txtFeedback) txtFeedback.font = font;
        UpdateReadouts();
    }

    public void SetVisible(bool v)
    {
        Visible = v;
        if (root3DObject) root3DObject.gameObject.SetActive(v);
        if (uiPanel) uiPanel.SetActive(v);
        // Disabling the component also stops Update while the quiz is hidden.
        enabled = v;
    }

    void Update()
    {
        if (!Visible) return;
        float dt = Time.deltaTime;
        ProcessSample(s[0], sampleAObjects, dt);
        ProcessSample(s[1], sampleBObjects, dt);
        UpdateReadouts();
    }

    void ProcessSample(SampleState state, SampleObjects objs, float dt)
    {
        if (heating)
        {
            // At 9°C/s from 25°C, the impure sample starts melting after about 11.4 s and the pure
            // one after about 12 s; 145°C is reached after about 13.3 s.
            state.temp = Mathf.MoveTowards(state.temp, 145f, 9f * dt);
            if (objs.flame && !objs.flame.isPlaying) objs.flame.Play();
        }
        else
        {
            if (objs.flame && objs.flame.isPlaying) objs.flame.Stop();
        }

        // For example, at 132°C the pure melt is 0 while the impure one is (132−128)/8 = 0.5.
        float melt = state.pure ? Mathf.InverseLerp(133f, 134.5f, state.temp)
                                : Mathf.InverseLerp(128f, 136f, state.temp);
        state.melt = Mathf.Clamp01(melt);
        // Onset is the temperature of that frame, so it can pass the range start by up to one step
        // of 9·dt, about 0.15°C at 60 fps.
        if (state.onset < 0 && state.melt > 0) state.onset = state.temp;

        ApplyMeltVisual(state, objs);
    }

    void ApplyMeltVisual(SampleState state, SampleObjects objs)
    {
        if (objs.solid)
        {
            // The solid flattens in Y only and is floored at 0.001 to avoid a zero scale; it is
            // hidden once melt reaches 0.99.
            float f = objs.solidStartScale.y * (1 - state.melt);
            objs.solid.localScale = new Vector3(objs.solidStartScale.x, Mathf.Max(0.001f, f), objs.solidStartScale.z);
            objs.solid.gameObject.SetActive(state.melt < 0.99f);
        }
        if (objs.liquid)
        {
            float f = objs.liquidStartScale.y * Mathf.Max(0.001f, state.melt);
            // Between melt 0.01 and 0.99, the solid and liquid models are both shown.
            objs.liquid.gameObject.SetActive(state.melt > 0.01f);
            objs.liquid.localScale = new Vector3(objs.liquidStartScale.x, f, objs.liquidStartScale.z);
        }
    }

    void UpdateReadouts()
    {
        if (readoutA) readoutA.text = Line(hostModule.Loc("sampleA"), s[0]);
        if (readoutB) readoutB.text = Line(hostModule.Loc("sampleB"), s[1]);
    }

    string Line(string name, SampleState smp)
    {
        // Thresholds of 0.001 and 0.999 choose between solid, melting and melted.
        string state = smp.melt <= 0.001f ? hostModule.Loc("solid")
                     : smp.melt >= 0.999f ? hostModule.Loc("melted") : hostModule.Loc("melting");
        string onset = smp.onset < 0 ? "—" : string.Format("{0:0}°C", smp.onset);
        return string.Format("{0}:  {1:0}°C · {2}   ({3} {4})", name, smp.temp, state, hostModule.Loc("onset"), onset);
    }
}
