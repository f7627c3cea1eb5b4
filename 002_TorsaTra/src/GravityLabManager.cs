/*
 * Drives a gravitation lab with two modes. Force shows the pull between two masses from the m1, m2
 * and d sliders. Gravity shows the acceleration at height h above a planet of mass M and radius R.
 * Each slider is paired with an input field, and every edit, preset or mode switch ends in
 * OnChanged, which rewrites the big readout, the worked steps and the graph for the current mode.
 * The shared playing flag is flipped by the buttons and cleared on reset and on mode change; the
 * apple view reads it and clears it when the apple lands.
 */
using TMPro;
using TexDrawLib;
using UnityEngine;
using UnityEngine.UI;

public class GravityLabManager : MonoBehaviour
{
    public enum LabMode { Force, Gravity }
    public LabMode mode = LabMode.Force;

    /// <summary>
    /// Gravitational constant in N·m²/kg². The worked-step text in OnChanged writes the same value
    /// as literal text, so changing it here does not change that line.
    /// </summary>
    public const double G = 6.673e-11;

    // ------------------------------------------------------ FORCE sliders
    [Header("Force mode sliders  (m1, m2 in kg | d in m)")]
    public Slider m1Slider; public TMP_InputField m1Input;
    public Slider m2Slider; public TMP_InputField m2Input;
    public Slider dSlider; public TMP_InputField dInput;
    /// <summary>
    /// Force values are read from the sliders on every access, so each slider is the only store and
    /// its input field just mirrors it.
    /// </summary>
    public float M1 => m1Slider.value;
    public float M2 => m2Slider.value;
    public float D => dSlider.value;

    // ------------------------------------------------------ GRAVITY sliders
    [Header("Gravity mode sliders  (M ×10^24 kg | R ×10^6 m | h km)")]
    public Slider MSlider; public TMP_InputField MInput;
    public Slider RSlider; public TMP_InputField RInput;
    public Slider hSlider; public TMP_InputField hInput;
    /// <summary>
    /// Gravity sliders hold scaled units: M in 10^24 kg, R in 10^6 m, h in km. The physics
    /// properties below convert them to SI.
    /// </summary>
    public float Mp => MSlider.value;
    public float Rp => RSlider.value;
    public float Hkm => hSlider.value;

    [Header("Readout panel")]
    public TMP_Text bigLabel;
    public TMP_Text bigValue;
    public TMP_Text workText;

    [Header("Scene views")]
    public TwoBodyOrbitView orbitView;
    public AppleFallView appleView;
    public PhysicsSim.GravityGraphRenderer graphView;

    [Header("Playback")]
    public Button playBtn;
    public Button resetBtn;
    private const string HintForce =
        "▶ Play চাপলে দুই বস্তু ভরকেন্দ্রকে ঘিরে ঘুরবে";
    private const string HintGravity =
        "▶ Play চাপলে আপেল নিচে পড়বে (g ত্বরণে)";
    [HideInInspector] public bool playing;

    // ---------- physics ----------
    public double ForceF => G * M1 * M2 / (D * D);
    /// <summary>
    /// With the defaults M=6 and R=6.4 this is 6.673e-11·6e24/(6.4e6)² ≈ 9.78 m/s².
    /// </summary>
    public double SurfaceG => G * (Mp * 1e24) / Mathf.Pow(Rp * 1e6f, 2);
    public double GAtHeight
    {
        get
        {
            // Scales surface g by (R/(R+h))². At the default h=3000 km, r/(r+h)=6.4/9.4≈0.681, so
            // g' ≈ 9.78·0.464 ≈ 4.53 m/s².
            double r = Rp * 1e6, hh = Hkm * 1000.0, rr = r / (r + hh);
            return SurfaceG * rr * rr;
        }
    }

    void Start()
    {
        // Links are made before the defaults are written, and SetPair writes without notifying. So
        // the defaults fire no per-slider OnChanged, and the single SetMode call at the end
        // refreshes everything once.
        Link(m1Slider, m1Input); Link(m2Slider, m2Input);
        Link(dSlider, dInput);
        Link(MSlider, MInput); Link(RSlider, RInput); Link(hSlider, hInput);

        if (playBtn) playBtn.onClick.AddListener(TogglePlay);
        if (resetBtn) resetBtn.onClick.AddListener(ResetSim);

        // sensible defaults
        SetPair(m1Slider, m1Input, 100f); SetPair(m2Slider, m2Input, 200f);
        SetPair(dSlider, dInput, 6f);
        SetPair(MSlider, MInput, 6f); SetPair(RSlider, RInput, 6.4f);
        SetPair(hSlider, hInput, 3000);

        SetMode(LabMode.Force);
    }

    // ---------------- sliders ⇄ input fields linking ----------------
    private void Link(Slider s, TMP_InputField f)
    {
        f.text = s.value.ToString("0.##");
        s.onValueChanged.AddListener(v =>
        {
            // Writing back without notify keeps the field update from firing its own listener.
            f.SetTextWithoutNotify(v.ToString("0.##"));
            OnChanged();
        });
        f.onEndEdit.AddListener(txt =>
        {
            // Unparseable text leaves the slider unchanged, and typed values are clamped to the
            // slider range. Either way the field is then rewritten from the slider, so 1e9 typed
            // on a slider whose max is 500 shows 500.
            if (float.TryParse(txt, out float fv))
                s.SetValueWithoutNotify(Mathf.Clamp(fv, s.minValue, s.maxValue));
            f.SetTextWithoutNotify(s.value.ToString("0.##"));
            OnChanged();
        });
    }

    private static void SetPair(Slider s, TMP_InputField f, float v)
    {
        s.SetValueWithoutNotify(v);
        if (f) f.SetTextWithoutNotify(v.ToString("0.##"));
    }

    public void SetMode(LabMode m)
    {
        mode = m;
        playing = false; // always start paused in either mode

        bool force = (m == LabMode.Force);

        if (bigLabel) bigLabel.text = force
            ? "মহাকর্ষ বল F"
            : "অভিকর্ষজ ত্বরণ g";

        // Both views are reset whichever mode is entered, so switching modes never resumes earlier
        // motion.
        if (orbitView) orbitView.ResetState();
        if (appleView) appleView.ResetState();

        OnChanged();
    }

    public void OnChanged()
    {
        if (mode == LabMode.Force)
        {
            double F = ForceF;
            SetText(bigValue, Sci(F, 3) + " N");
            SetText(workText,
                  $"F = G·m₁·m₂ / d²\n"
                + $"F = (6.673×10⁻¹¹ × {M1:0} × {M2:0}) / {D:0.#}²\n"
                + $"F = <b>{Sci(F, 3)} N</b>");

            if (graphView) graphView.PlotForceCurve(M1, M2, D);
        }
        else
        {
            double g = SurfaceG, gh = GAtHeight;
            SetText(bigValue, gh.ToString("0.00") + " m/s²");

            // Below 0.5 km, as with the Earth preset at h=0, the plain surface formula built from
            // M and R is shown. Otherwise the steps show the (R/(R+h))² scaling of surface g. The
            // big value above is always g at height.
            string steps = Hkm < 0.5f
                ? $"g = G·M / R²\n"
                  + $"g = (6.673×10⁻¹¹ × {Sci(Mp * 1e24, 3)}) / ({Sci(Rp * 1e6, 3)})²"
                  + $"\n"
                  + $"g = <b>{g:0.00} m/s²</b>"
                : $"g' = (R/(R+h))² · g\n"
                  + $"ভূপৃষ্ঠে g = {g:0.00} m/s²\n"
                  + $"g' = <b>{gh:0.00} m/s²</b>";
            SetText(workText, steps);

            // Mass and radius are passed to the graph in kg and m, while height stays in km.
            if (graphView) graphView.PlotGravityCurve(Mp * 1e24, Rp * 1e6, Hkm, 20000f);
        }
    }

    private static void SetText(TMP_Text t, string s) { if (t) t.text = s; }

    /// <summary>
    /// Formats a number as mantissa×10 with a superscript exponent. For the default force 3.707e-8
    /// (100 and 200 kg at 6 m), floor(log10) is -8, so it prints 3.707×10⁻⁸. Zero returns "0"
    /// because log10 of 0 has no finite floor.
    /// </summary>
    public static string Sci(double x, int dp = 3)
    {
        if (x == 0) return "0";
        int e = (int)System.Math.Floor(System.Math.Log10(System.Math.Abs(x)));
        return (x / System.Math.Pow(10, e)).ToString("0." + new string('0', dp)) + "×10" + Sup(e);
    }
    private static string Sup(int n)
    {
        // Looks up each decimal digit of |n| as an index into the superscript glyphs and prefixes
        // a superscript minus for negatives, so -11 becomes ⁻¹¹.
        string neg = n < 0 ? "⁻" : "", d = "⁰¹²³⁴⁵⁶⁷⁸⁹", s = Mathf.Abs(n).ToString();
        for (int i = 0; i < s.Length; i++) neg += d[s[i] - '0'];
        return neg;
    }

    // ---------------- Play / Pause / Reset ----------------
    public void TogglePlay()
    {
        // ── Auto-restart gravity after landing ──
        if (mode == LabMode.Gravity && appleView != null && appleView.Landed)
        {
            ResetSim();
        }
        // After a landing, ResetSim has just cleared playing, so this toggle turns it on and the
        // apple falls again from the top in one press.
        playing = !playing;
    }

    public void ResetSim()
    {
        playing = false;
        // Resets both views regardless of mode and leaves the sim paused. Readouts are not touched
        // because no slider value changes.
        if (orbitView) orbitView.ResetState();
        if (appleView) appleView.ResetState();
    }

    // ---------------- presets ----------------
    public void PresetF_2ka() { SetF(100f, 200f, 6f); }
    public void PresetF_2kha() { SetF(50f, 100f, 12f); }
    public void PresetF_2ga() { SetF(200f, 400f, 3f); }
    /// <summary>
    /// Gravity presets keep the default planet (M=6, R=6.4) and vary only h in km: 0, 1600 and 400.
    /// </summary>
    public void PresetG_Earth() { SetG(6f, 6.4f, 0f); }
    public void PresetG_1600() { SetG(6f, 6.4f, 1600f); }
    public void PresetG_ISS() { SetG(6f, 6.4f, 400f); }

    private void SetF(float a, float b, float d)
    {
        SetPair(m1Slider, m1Input, a); SetPair(m2Slider, m2Input, b);
        SetPair(dSlider, dInput, d);
        // SetPair does not fire slider listeners, so OnChanged is called explicitly. Only the
        // orbit view, which belongs to Force mode, is reset.
        if (orbitView) orbitView.ResetState();
        OnChanged();
    }
    private void SetG(float M, float R, float h)
    {
        SetPair(MSlider, MInput, M); SetPair(RSlider, RInput, R);
        SetPair(hSlider, hInput, h);
        // Same pattern as SetF, but only the apple view is reset.
        if (appleView) appleView.ResetState();
        OnChanged();
    }
}
