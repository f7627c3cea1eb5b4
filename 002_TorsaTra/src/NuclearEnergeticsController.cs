using System.Collections;
using System.Collections.Generic;
using Chemistry;  // for Chemistry.PropertiesData
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Central controller for the nuclear energetics (mass‑defect / binding‑energy)
/// VR simulation.
///
/// Responsibilities:
/// <list type="bullet">
///   <item>Maintain the current proton / neutron count from UI buttons and checkboxes.</item>
///   <item>Regenerate the visual nucleus with <see cref="NucleusGenerator"/>.</item>
///   <item>Compute mass defect and binding energy:
///         Δm = Σ(rest masses) − M(atom), E_b = Δm · 931.494 MeV/u.</item>
///   <item>Show element name, isotope label, stability, and energy information in world‑space UI.</item>
///   <item>Apply squash & stretch and vibration settings to nucleons for visual feedback.</item>
/// </list>
/// </summary>
[RequireComponent(typeof(ElementSymbols))]
public class NuclearEnergeticsController : MonoBehaviour
{
    [Header("Nucleon Counts")]
    [SerializeField] private int protonCount = 1;    // Z
    [SerializeField] private int neutronCount = 0;  // N

    [Header("Nucleus Vibration and Shake Controls")]
    [SerializeField] private float vibrationSpeed = 50.0f;   // turbulent distortion motion
    [SerializeField] private bool animationLoop = true;     // continuous squash & stretch

    [Header("Transfer Animation")]
    // Time (seconds) taken to transfer one nucleon between the starting point and the nucleus.
    [SerializeField] private float transferDuration = 0.3f;

    // Fraction of the transfer duration a rejected motion spends on its first leg;
    // the remainder is spent moving back.
    [SerializeField, Range(0.3f, 0.9f)] private float rejectApproachFraction = 0.6f;

    [Header("Nucleus Spacing")]
    [SerializeField, Range(0.2f, 1f)] private float nucleusRadiusScale = 0.35f; // 1 = physically based radius, smaller values scale it down


    [Header("UI")]
    [SerializeField] private TextMeshProUGUI elementText;
    [SerializeField] private TextMeshProUGUI isotopeText;
    [SerializeField] private TextMeshProUGUI stabilityText;
    [SerializeField] private TextMeshProUGUI massDefectText;
    [SerializeField] private TextMeshProUGUI bindingEnergyText;

    [Header("Definitions")]
    public string massDefectDef;
    public string bindingEnergyDef;

    // Chemistry / element data
    private ElementDataLoader elementDataLoader;
    private ElementSymbols elementSymbols;

    // Visualizer
    private NucleusGenerator nucleusGenerator;

    // Currently selected element data (for atomic mass)
    private PropertiesData currentElement;

    // Mass / energy constants
    private const float mH = 1.007825f;   // mass of a neutral hydrogen atom (u)
    private const float mp = 1.007276f;   // proton mass (u)
    private const float mn = 1.008665f;   // neutron mass (u)
    private const float amuToMeV = 931.494f;

    private bool busy = false;   // true while a transfer animation is in flight

    #region Unity ----------------------------------------------------------

    private void OnEnable()
    {
        elementDataLoader = FindFirstObjectByType<ElementDataLoader>();
        nucleusGenerator = GetComponentInChildren<NucleusGenerator>();
        elementSymbols = GetComponent<ElementSymbols>();

        ElementDataLoader.OnDataLoaded += RebuildNucleus;

        // OnEnable can run with a serialized proton count below 1, and the symbol lookup and
        // neutron bounds both assume Z of at least 1.
        if (protonCount < 1)
        {
            protonCount = 1;
        }

        // A rebuild needs the loaded element list. Until it arrives only the readout is refreshed,
        // and the OnDataLoaded subscription above rebuilds the nucleus later.
        if (elementDataLoader != null &&
            elementDataLoader.elements != null &&
            elementDataLoader.elements.Count > 0)
        {
            RebuildNucleus();
        }
        else
        {
            UpdateUI();
        }
    }

    #endregion

    #region Public API – wired to UI buttons / checkboxes --------------------
    // Commits are deferred until the animation finishes.
    // YES: proton/neutron added: numbers change after animation.
    // NO: one nucleon removed and put back: numbers unchanged.

    public void AddProton()
    {
        // The busy flag makes the four entry points ignore clicks while a transfer coroutine runs,
        // so the counts can never change in the middle of an animation.
        if (busy || nucleusGenerator == null) return;
        // Z is capped at 118. This matches the bound the symbol table check in UpdateUI relies on
        // when it indexes symbols[Z - 1].
        if (protonCount >= 118) return;
        int trialZ = protonCount + 1;
        // The trial count is captured in the lambda and assigned only when the animation ends. A
        // rejected attempt animates a bounce sized to the mass number it would have had.
        if (CanFormNucleus(trialZ, neutronCount))
            StartCoroutine(AddCommit(true, () => { protonCount = trialZ; RefreshElementAndUI(); }));
        else
            StartCoroutine(RejectIncoming(true, trialZ + neutronCount));
    }

    public void RemoveProton()
    {
        if (busy || nucleusGenerator == null) return;
        // Z never goes below 1, so UpdateUI always has an element to name.
        if (protonCount <= 1) return;
        int trialZ = protonCount - 1;
        if (CanFormNucleus(trialZ, neutronCount))
            StartCoroutine(RemoveCommit(true, () => { protonCount = trialZ; RefreshElementAndUI(); }));
        else
            StartCoroutine(RejectOutgoing(true));
    }

    public void AddNeutron()
    {
        if (busy || nucleusGenerator == null) return;
        int trialN = neutronCount + 1;
        if (CanFormNucleus(protonCount, trialN))
            StartCoroutine(AddCommit(false, () => { neutronCount = trialN; RefreshElementAndUI(); }));
        else
            StartCoroutine(RejectIncoming(false, protonCount + trialN));
    }

    public void RemoveNeutron()
    {
        if (busy || nucleusGenerator == null) return;
        // The neutron count never goes below 0. GetMinNeutrons can still refuse the removal
        // further up, for example Z = 2 needs N of at least 1.
        if (neutronCount <= 0) return;
        int trialN = neutronCount - 1;
        if (CanFormNucleus(protonCount, trialN))
            StartCoroutine(RemoveCommit(false, () => { neutronCount = trialN; RefreshElementAndUI(); }));
        else
            StartCoroutine(RejectOutgoing(false));
    }

    #endregion

    #region Rebuild / UI -------------------------------------------------

    private void RebuildNucleus()
    {
        if (elementDataLoader == null || nucleusGenerator == null)
            return;

        if (protonCount < 1)
            protonCount = 1;

        // Counts that arrive from the inspector are pulled into the allowed band. For example, Z =
        // 26 with N = 0 becomes N = FloorToInt(0.7·26 − 1) = 17.
        neutronCount = Mathf.Clamp(neutronCount,
                                   GetMinNeutrons(protonCount),
                                   GetMaxNeutrons(protonCount));

        currentElement = elementDataLoader.elements
                             .Find(e => e.ProtonNumber == protonCount);

        // The old nucleons are cleared before generating, so the nucleus is never built twice.
        nucleusGenerator.DestroyNucleus();

        int A = protonCount + neutronCount;
        if (A <= 0)
        {
            UpdateUI();
            return;
        }

        float radius = ComputeVisualRadius(A);

        nucleusGenerator.GenerateNucleus(protonCount, neutronCount, radius);
        VibrateNucleons();

        UpdateUI();
    }

    /// <summary>
    /// This refresh updates the data and readout without regenerating the nucleus, because the
    /// transfer animation has already added or removed the nucleon in the scene.
    /// </summary>
    private void RefreshElementAndUI()
    {
        if (elementDataLoader != null && elementDataLoader.elements != null)
        {
            currentElement = elementDataLoader.elements
                                 .Find(e => e.ProtonNumber == protonCount);
        }
        UpdateUI();
    }

    private void UpdateUI()
    {
        int Z = protonCount;
        int N = neutronCount;
        int A = Z + N;

        // Without a symbol for Z, every readout shows a dash and the method returns early. Past
        // this point the text fields are used without null checks.
        if (Z < 1 || elementSymbols == null || elementSymbols.symbols == null
            || elementSymbols.symbols.Length < Z)
        {
            if (elementText) elementText.text = "—";
            if (isotopeText) isotopeText.text = "—";
            if (stabilityText)
            {
                stabilityText.text = "—";
                stabilityText.color = Color.yellow;
            }
            if (massDefectText) massDefectText.text = "—";
            if (bindingEnergyText) bindingEnergyText.text = "—";
            return;
        }

        string symbol = elementSymbols.symbols[Z - 1];

        elementText.text = $"{symbol} (Z = {Z})";
        isotopeText.text = $"{symbol}-{A}";

        bool stable = IsStable(Z, N);
        stabilityText.text = stable ? "Stable" : "Unstable";
        stabilityText.color = stable ? Color.green : Color.yellow;

        // --- Mass defect / binding energy ---
        // Δm = Z·mH + N·mn − M(atom)
        // E_b = Δm · 931.494 MeV/u
        //
        // Everything is derived live from the current Z / N and the element's
        // atomic mass. Without element data whose mass matches A the proton mass
        // is used and the summed constituent mass stands in for the atomic mass.

        bool haveJsonMeta = currentElement != null && currentElement.AtomicMass > 0f
                            && Mathf.RoundToInt(currentElement.AtomicMass) == A;

        // With element data, Z hydrogen atoms are summed so that the electron masses cancel
        // against the atomic mass. Without it, the proton mass is used and Δm comes out as 0.
        float hydrogenMass = haveJsonMeta ? mH : mp;
        float sumProtons = Z * hydrogenMass;
        float sumNeutrons = N * mn;
        float sumConstituents = sumProtons + sumNeutrons;

        // For example, He-4 with AtomicMass 4.0026 gives 2·1.007825 + 2·1.008665 = 4.03298 u and
        // Δm = 0.03038 u, which times 931.494 gives about 28.3 MeV.
        float massUsed = haveJsonMeta ? currentElement.AtomicMass : sumConstituents;
        float deltaMass = sumConstituents - massUsed;
        float bindingEnergyMeV = deltaMass * amuToMeV;

        // current version uses AtomicMass as Mass
        massDefectText.text = $"Mass Defect:\nZ·m + N·m_n = {sumProtons:F4} + {sumNeutrons:F4} = {sumConstituents:F4} u\n"
                                + $"Mass = {massUsed:F4} u\n"
                                + $"Δm = {sumConstituents:F4} - {massUsed:F4} = {deltaMass:F4} u";

        bindingEnergyText.text = $"Binding Energy:\nE_b = Δm·{amuToMeV:F3} MeV/u = {deltaMass:F4}·{amuToMeV:F3} = {bindingEnergyMeV:F1} MeV";

    }

    #endregion



    #region Vibration and Squash Stretch -------------------------------

    private void VibrateNucleons()
    {
        var nucleons = nucleusGenerator.GetNucleons();
        foreach (var go in nucleons)
        {
            ApplyNucleonEffects(go);
        }
    }

    // apply the distortion and squash stretch to this nucleon.
    private void ApplyNucleonEffects(GameObject go)
    {
        if (go == null) return;

        SphereVibration vib = go.GetComponent<SphereVibration>();
        if (vib != null)
        {
            vib.vibrationSpeed = vibrationSpeed;
        }

        SquashAndStretch squash = go.GetComponent<SquashAndStretch>();
        if (squash != null)
        {
            squash.loop = animationLoop;
        }
    }

    #endregion

    #region Feature: nucleon transfer animation ------------------------
    // A neutron/proton travels to the nucleus, gets absorbed, and the UI
    // updates at the end. The counts don't change until the transfer finishes.

    // ADD: travel to the nucleus, absorb, then commit.

    private IEnumerator AddCommit(bool proton, System.Action onCommit)
    {
        busy = true;

        int nextA = protonCount + neutronCount + 1;
        float visualRadius = ComputeVisualRadius(nextA);

        GameObject arrived = null;
        yield return nucleusGenerator.AnimateAddNucleon(
            proton, visualRadius, transferDuration, go => { arrived = go; });

        // The nucleon that arrives picks up the current vibration and squash settings, the same
        // ones a full rebuild would give it.
        ApplyNucleonEffects(arrived);

        onCommit?.Invoke();
        busy = false;
    }

    // REMOVE (YES, emitting/returning): pull one from the nucleus,
    // then commit the lower count. NO: handled by RejectOutgoing below.
    private IEnumerator RemoveCommit(bool proton, System.Action onCommit)
    {
        busy = true;

        int currentA = protonCount + neutronCount;
        // The radius is sized for the current nucleus, since the nucleon leaves from it before the
        // count drops.
        float visualRadius = ComputeVisualRadius(Mathf.Max(1, currentA));

        bool removed = false;
        yield return nucleusGenerator.AnimateRemoveNucleon(
            proton, visualRadius, transferDuration, ok => { removed = ok; });

        // The count is lowered only when the generator reports a nucleon was really taken out, so
        // the model and the scene stay in step.
        if (removed)
            onCommit?.Invoke();    // lower model only AFTER the one returned
        else
            TryRejectFeedback();   // nothing to remove at all: tiny red flash

        busy = false;
    }

    // REJECTED ADD (NO): a temporary particle dives in and bounces off. Nothing
    // is committed; UI does not change.
    private IEnumerator RejectIncoming(bool proton, int attemptedA)
    {
        busy = true;

        // Size the motion to the nucleus the attempt would have produced.
        float visualRadius = ComputeVisualRadius(Mathf.Max(1, attemptedA));

        Vector3 center = nucleusGenerator.axis != null
            ? nucleusGenerator.axis.position
            : nucleusGenerator.transform.position;

        GenericGameObjectPool pool = proton
    ? nucleusGenerator.protonObjectPool
    : nucleusGenerator.neutronObjectPool;

        // A pooled particle is borrowed for the bounce and handed back at the end, and it never
        // joins the nucleus's nucleon list.
        GameObject temp = pool.GetFromPool();
        temp.transform.SetParent(nucleusGenerator.transform, true);
        FreezeMotion(temp);

        // Approach distance scales with the nucleus radius.
        float probeRadius = Mathf.Max(0.5f, visualRadius);
        float straightLineDistance = Mathf.Max(0.5f, probeRadius * 2.5f);

        Vector3 start = center + Random.onUnitSphere * straightLineDistance;

        // Choose a direction first, then assign the depth of the attempted
        // hit. Lower exponent => more deep hits.
        Vector3 inDir = Random.onUnitSphere;
        // Raising a uniform value to the power 1.6 pushes samples toward 0. For example, 0.5
        // becomes about 0.33, so most dives stop near the centre.
        float depthNorm = Mathf.Pow(Random.value, 1.6f);
        float maxInset = probeRadius;
        Vector3 target = center + inDir * (depthNorm * maxInset);

        temp.transform.position = start;

        // Each leg lasts at least 0.06 s. With the defaults, 0.3·0.6 gives 0.18 s in and 0.12 s
        // out.
        float inTime = Mathf.Max(0.06f, transferDuration * rejectApproachFraction);
        float outTime = Mathf.Max(0.06f, transferDuration - inTime);

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / inTime;
            temp.transform.position = Vector3.Lerp(start, target, Smooth01(t));
            yield return null;
        }

        // An extra frame is held at the turning point so the contact can be seen before the
        // return.
        yield return null;

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / outTime;
            temp.transform.position = Vector3.Lerp(target, start, Smooth01(t));
            yield return null;
        }

        if (temp != null)
        {
            temp.SetActive(false);
            temp.transform.SetParent(pool.transform, true);
            pool.ReleaseToPool(temp);
        }

        TryRejectFeedback();
        busy = false;
    }

    // REJECTED REMOVE: a nucleon of the requested type moves out and springs
    // back to where it was. No transfer, no UI change.
    private IEnumerator RejectOutgoing(bool proton)
    {
        busy = true;

        var nucleons = nucleusGenerator.GetNucleons();
        if (nucleons == null || nucleons.Count == 0)
        {
            TryRejectFeedback();
            busy = false;
            yield break;
        }

        // Pick the last nucleon of the requested type.
        string tag = proton ? "Proton" : "Neutron";
        GameObject chosen = null;
        // The list is searched from the end, so the last matching nucleon in the generator's list
        // is the one that flinches.
        for (int i = nucleons.Count - 1; i >= 0; i--)
        {
            if (nucleons[i] != null && nucleons[i].CompareTag(tag))
            {
                chosen = nucleons[i];
                break;
            }
        }

        if (chosen == null) // nothing of that type, only flash the readout
        {
            TryRejectFeedback();
            busy = false;
            yield break;
        }

        // Freeze vibration/squash while it flinches so the motion reads clearly.
        float prevVib = 0f;
        bool hadVib = false;
        var vib = chosen.GetComponent<SphereVibration>();
        if (vib != null)
        {
            prevVib = vib.vibrationSpeed;
            vib.vibrationSpeed = 0f;
            hadVib = true;
        }

        bool prevLoop = false;
        bool hadSquash = false;
        var squash = chosen.GetComponent<SquashAndStretch>();
        if (squash != null)
        {
            prevLoop = squash.loop;
            squash.loop = false;
            hadSquash = true;
        }

        int A = protonCount + neutronCount;
        float floatVisualRadius = ComputeVisualRadius(Mathf.Max(1, A));
        Vector3 center = nucleusGenerator.axis != null
            ? nucleusGenerator.axis.position
            : nucleusGenerator.transform.position;

        Vector3 original = chosen.transform.position;
        // A nucleon sitting at the centre has no outward direction, so a random one is used there
        // instead of normalising a near-zero vector.
        Vector3 rejectDir = (original - center).sqrMagnitude > 0.0001f
            ? (original - center).normalized
            : Random.onUnitSphere;

        Vector3 outPos = center + rejectDir * Mathf.Max(0.5f, floatVisualRadius * 2.5f);
        float inTime = Mathf.Max(0.06f, transferDuration * rejectApproachFraction);
        float outTime = Mathf.Max(0.06f, transferDuration - inTime);

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / inTime;
            chosen.transform.position = Vector3.Lerp(original, outPos, Smooth01(t));
            yield return null;
        }

        yield return null;

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / outTime;
            chosen.transform.position = Vector3.Lerp(outPos, original, Smooth01(t));
            yield return null;
        }

        // The position is snapped back exactly, because the last Smooth01 step can overshoot t = 1
        // between frames.
        chosen.transform.position = original;

        // Only the values saved above are restored. The component settings are left as they were
        // before the flinch, not replaced with the controller defaults.
        if (hadVib && vib != null)
            vib.vibrationSpeed = prevVib;

        if (hadSquash && squash != null)
            squash.loop = prevLoop;

        TryRejectFeedback();
        busy = false;
    }

    private static void FreezeMotion(GameObject go)
    {
        if (go == null) return;

        var vib = go.GetComponent<SphereVibration>();
        if (vib != null)
            vib.vibrationSpeed = 0f;

        var squash = go.GetComponent<SquashAndStretch>();
        if (squash != null)
            squash.loop = false;
    }

    /// <summary>
    /// This is the smoothstep curve 3x² − 2x³, which gives 0 at 0, 0.5 at 0.5 and 1 at 1, with zero
    /// slope at both ends.
    /// </summary>
    private static float Smooth01(float x)
    {
        return x * x * (3f - 2f * x);
    }

    /// <summary>
    /// Red flash on the stability readout; the next frame restores the
    /// stability colour (green/yellow).
    /// </summary>
    private void TryRejectFeedback()
    {
        if (stabilityText == null) return;

        stabilityText.color = Color.red;
        StartCoroutine(RestoreStabilityColorNextFrame());
    }

    private IEnumerator RestoreStabilityColorNextFrame()
    {
        yield return null;

        // Stability is read again here, so the colour matches the counts as they stand after any
        // commit.
        bool stable = IsStable(protonCount, neutronCount);
        if (stabilityText != null)
            stabilityText.color = stable ? Color.green : Color.yellow;
    }

    #endregion

    #region ------------------------------------------------------------

    /// True if N lies within the allowed neutron range for Z.
    private bool CanFormNucleus(int Z, int N) {
        return N >= GetMinNeutrons(Z) && N <= GetMaxNeutrons(Z);
    }

    // Upper neutron bound:
    // Light nuclei (Z <= 20): N <= Z + 2.
    // Medium nuclei (Z <= 50): N <= 1.5 × Z.
    // Heavier nuclei: N <= 1.7 × Z.
    private int GetMaxNeutrons(int Z)
    {
        // Hydrogen allows N from 0 to 2. Helium needs N of at least 1. Light nuclei allow from Z −
        // 1 to Z + 2 neutrons.
        if (Z == 1) return 2;       // Tritium
        if (Z <= 20) return Z + 2;
        // For example, Z = 30 allows up to 45 neutrons, and Z = 92 allows up to RoundToInt(156.4)
        // = 156.
        if (Z <= 50) return Mathf.RoundToInt(1.5f * Z);
        return Mathf.RoundToInt(1.7f * Z);
    }

    private int GetMinNeutrons(int Z) {
        if (Z == 1) return 0;
        if (Z == 2) return 1;
        if (Z <= 20) return Z - 1;
        // Heavier nuclei: 0.7 * Z - 1
        return Mathf.FloorToInt(0.7f * Z - 1);
    }


    /// <summary>
    /// Band of stability.
    /// Light nuclei (Z <= 20): |N − Z| <= 1.
    /// Heavier nuclei: N ≈ 1.3·Z ± 2.
    /// </summary>
    private bool IsStable(int Z, int N)
    {
        if (Z <= 20)
            return Mathf.Abs(N - Z) <= 1;
        // For example, Z = 26 is stable only for N between 31.8 and 35.8, that is from 32 to 35.
        return Mathf.Abs(N - 1.3f * Z) <= 2;
    }

    private float GetNucleusRadius(float A, float r0 = 1.2e-15f)
    {
        // This is R = r0·A^(1/3) in metres. For A = 8, R = 2.4e-15 m.
        return  r0 * Mathf.Pow(A, 1f / 3f);
    }

    /// <summary>
    /// Visual nucleus radius in femtometres, scaled by nucleusRadiusScale.
    /// </summary>
    private float ComputeVisualRadius(int A)
    {
        float nucleusRadiusMeters = GetNucleusRadius(A);
        float nucleusRadiusFm = nucleusRadiusMeters * 1e15f;

        // The radius in metres is about 1e-15, so the fm value carries almost all of the sum. For
        // example, A = 8 gives 2.4 fm, which times 0.35 is 0.84 scene units.
        return (nucleusRadiusFm + nucleusRadiusMeters) * nucleusRadiusScale;
    }

    #endregion

    private void OnDisable()
    {
        // The handler is unsubscribed here to match the subscription in OnEnable. Resetting busy
        // lets clicks work again after a coroutine was cut off when the object was disabled.
        ElementDataLoader.OnDataLoaded -= RebuildNucleus;

        if (nucleusGenerator != null)
            nucleusGenerator.DestroyNucleus();

        busy = false;
    }
}
