/*
 * Builds and animates a Bohr-style 3D atom: a nucleus of sphere nucleons, and electrons circling
 * ring shells that fill in the order 2, 8, 8, 18, 18, 32. BuildAtom tears the model down and
 * rebuilds it from atomicNumber and electronCount, and Update advances the orbit angle of each
 * electron that is not being transferred. LoseElectron, GainElectron and FormCommonIon run
 * coroutines. Each one flags an electron as transferring, animates it out of or into the atom,
 * updates electronCount, and then schedules a rebuild for the next frame. SetElement and
 * ResetNeutralAtom stop every running coroutine before they rebuild. The query methods work out
 * the shell configuration, valence, charge and ion text from electronCount alone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Atom3DController : MonoBehaviour
{
    [Header("Atom")]
    public int atomicNumber = 11;
    public string elementName = "Sodium";
    public string symbol = "Na";

    [Header("Current State")]
    public int electronCount = 11;

    [Header("Geometry")]
    public float nucleusRadius = 0.75f;
    public float firstShellRadius = 1.8f;
    public float shellSpacing = 1.15f;
    /// <summary>
    /// Radii are doubled into localScale because Unity's primitive sphere has a diameter of 1.
    /// </summary>
    public float electronRadius = 0.16f;
    public float nucleonRadius = 0.22f;

    [Header("Animation")]
    public float orbitSpeed = 25f;
    public float transferDuration = 1.5f;
    public float electronTransferDistance = 6f;

    [Header("Visual")]
    public Material protonMaterial;
    public Material neutronMaterial;
    public Material electronMaterial;
    public Material shellMaterial;

    /// <summary>
    /// One entry per live electron object, and AnimateElectrons moves only the entries in this
    /// list. shellObjects is indexed by shell, and EnsureShellExists relies on its Count.
    /// </summary>
    private readonly List<ElectronOrbit> electrons = new List<ElectronOrbit>();
    private readonly List<GameObject> shellObjects = new List<GameObject>();

    private Transform nucleusRoot;
    private Transform shellRoot;
    private Transform electronRoot;

    public int ProtonCount => atomicNumber;
    /// <summary>
    /// Positive means a cation, e.g. 11 protons with 10 electrons gives +1; negative means an
    /// anion.
    /// </summary>
    public int Charge => ProtonCount - electronCount;

    void Start()
    {
        BuildAtom();
    }

    void Update()
    {
        AnimateElectrons();
    }

    public void SetElement(int newAtomicNumber, string newName, string newSymbol)
    {
        atomicNumber = newAtomicNumber;
        elementName = newName;
        symbol = newSymbol;

        // Abandons in-flight transfers first, so a finishing coroutine cannot change electronCount
        // or trigger a rebuild after the new element is set.
        StopAllCoroutines();

        electronCount = atomicNumber;

        BuildAtom();
    }

    public void ResetNeutralAtom()
    {
        StopAllCoroutines();
        electronCount = atomicNumber;
        BuildAtom();
    }

    public void LoseElectron()
    {
        // Only the lower bound is guarded. GainElectron has no cap, and every electron past the
        // 36th is placed on shell index 4.
        if (electronCount <= 0)
            return;

        StartCoroutine(RemoveElectronAnimated());
    }

    public void GainElectron()
    {
        StartCoroutine(AddElectronAnimated());
    }

    public void FormCommonIon()
    {
        // Na [2,8,1] and Ca [2,8,8,2] lose 1 and 2 electrons; Cl [2,8,7] and O [2,6] gain 1 and 2.
        // A valence of 4 or 8 matches neither branch and only logs a message.
        int valence = GetValenceElectronCount();

        if (valence >= 1 && valence <= 3)
        {
            int electronsToRemove = valence;
            StartCoroutine(LoseMultipleElectrons(electronsToRemove));
        }
        else if (valence >= 5 && valence <= 7)
        {
            int electronsToAdd = 8 - valence;
            StartCoroutine(GainMultipleElectrons(electronsToAdd));
        }
        else
        {
            Debug.Log("No simple monatomic ion predicted.");
        }
    }

    public void BuildAtom()
    {
        ClearAtom();

        // The three roots are recreated on every build because ClearAtom has just destroyed the
        // previous ones.
        GameObject nucleusObj = new GameObject("Nucleus");
        nucleusObj.transform.SetParent(transform);
        nucleusObj.transform.localPosition = Vector3.zero;
        nucleusRoot = nucleusObj.transform;

        GameObject shellObj = new GameObject("Shells");
        shellObj.transform.SetParent(transform);
        shellObj.transform.localPosition = Vector3.zero;
        shellRoot = shellObj.transform;

        GameObject electronObj = new GameObject("Electrons");
        electronObj.transform.SetParent(transform);
        electronObj.transform.localPosition = Vector3.zero;
        electronRoot = electronObj.transform;

        BuildNucleus();
        BuildElectronConfiguration();
    }

    private void ClearAtom()
    {
        electrons.Clear();
        shellObjects.Clear();

        // Children are copied to a list before destroying them. Every child of this GameObject is
        // destroyed, not only the three roots, and Destroy takes effect at the end of the frame.
        List<GameObject> children = new List<GameObject>();

        foreach (Transform child in transform)
        {
            children.Add(child.gameObject);
        }

        foreach (GameObject child in children)
        {
            Destroy(child);
        }
    }

    private void BuildNucleus()
    {
        int protons = atomicNumber;
        int neutrons = GetApproximateNeutronCount();
        int totalNucleons = protons + neutrons;

        for (int i = 0; i < totalNucleons; i++)
        {
            // The first atomicNumber indices are protons. Because FibonacciSpherePoint runs y from
            // +1 down to -1 by index, protons fill the upper part of the nucleus.
            bool isProton = i < protons;

            GameObject nucleon = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            nucleon.name = isProton ? "Proton" : "Neutron";
            nucleon.transform.SetParent(nucleusRoot);
            nucleon.transform.localScale = Vector3.one * nucleonRadius * 2f;
            // A random radius is used on each call, so every rebuild rearranges the nucleus.
            nucleon.transform.localPosition = FibonacciSpherePoint(i, totalNucleons, nucleusRadius);

            Renderer rend = nucleon.GetComponent<Renderer>();

            if (isProton && protonMaterial != null)
                rend.material = protonMaterial;

            if (!isProton && neutronMaterial != null)
                rend.material = neutronMaterial;
        }
    }

    private Vector3 FibonacciSpherePoint(int index, int count, float radius)
    {
        // Puts a lone nucleon at the centre, and also avoids dividing by count - 1 = 0 below.
        if (count <= 1)
            return Vector3.zero;

        // The golden angle in radians, about 2.4, which spreads successive points evenly around
        // the y axis.
        float increment = Mathf.PI * (3f - Mathf.Sqrt(5f));

        // For count 3, index 0, 1 and 2 give y = 1, 0 and -1.
        float y = 1f - (float)index / (count - 1) * 2f;
        float r = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
        float phi = increment * index;

        float x = Mathf.Cos(phi) * r;
        float z = Mathf.Sin(phi) * r;

        // Randomize slightly for organic nucleus look
        float randomRadius = radius * Random.Range(0.45f, 1.0f);

        return new Vector3(x, y, z) * randomRadius;
    }

    private void BuildElectronConfiguration()
    {
        int remainingElectrons = electronCount;

        // These capacities must stay in step with GetShellConfiguration and the thresholds in
        // GetShellIndexForElectron, or the drawn shells and the reported valence disagree.
        int[] shellCapacities = { 2, 8, 8, 18, 18, 32 };

        for (int shell = 0; shell < shellCapacities.Length; shell++)
        {
            if (remainingElectrons <= 0)
                break;

            // Sodium's 11 electrons fill as 2, 8, 1, which creates three shells and stops when
            // none remain.
            int countInThisShell = Mathf.Min(remainingElectrons, shellCapacities[shell]);

            float radius = firstShellRadius + shell * shellSpacing;

            CreateShell(shell, radius);
            CreateElectronsOnShell(shell, countInThisShell, radius);

            remainingElectrons -= countInThisShell;
        }
    }

    private void CreateShell(int shellIndex, float radius)
    {
        GameObject shell = new GameObject("Shell_" + (shellIndex + 1));
        shell.transform.SetParent(shellRoot);

        LineRenderer line = shell.AddComponent<LineRenderer>();

        // 129 points, where the last repeats the first to close the circle. The ring lies in
        // shellRoot's local XZ plane.
        int segments = 128;
        line.positionCount = segments + 1;
        line.useWorldSpace = false;
        line.loop = true;
        line.widthMultiplier = 0.025f;

        if (shellMaterial != null)
            line.material = shellMaterial;

        for (int i = 0; i <= segments; i++)
        {
            float t = (float)i / segments * Mathf.PI * 2f;
            Vector3 pos = new Vector3(Mathf.Cos(t) * radius, 0f, Mathf.Sin(t) * radius);
            line.SetPosition(i, pos);
        }

        shellObjects.Add(shell);
    }

    private void CreateElectronsOnShell(int shellIndex, int count, float radius)
    {
        for (int i = 0; i < count; i++)
        {
            // Evenly spaced, e.g. 8 electrons sit 45° apart. A later rebuild resets the random
            // angles given by AddElectronAnimated back to this spacing.
            float angle = (360f / count) * i;
            CreateElectron(shellIndex, radius, angle);
        }
    }

    private ElectronOrbit CreateElectron(int shellIndex, float radius, float angle)
    {
        GameObject electronObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        electronObj.name = "Electron_Shell_" + (shellIndex + 1);
        electronObj.transform.SetParent(electronRoot);
        electronObj.transform.localScale = Vector3.one * electronRadius * 2f;

        Renderer rend = electronObj.GetComponent<Renderer>();

        if (electronMaterial != null)
            rend.material = electronMaterial;

        ElectronOrbit orbit = new ElectronOrbit();
        orbit.transform = electronObj.transform;
        orbit.shellIndex = shellIndex;
        orbit.radius = radius;
        orbit.angle = angle;
        orbit.axis = GetOrbitAxis(shellIndex);
        orbit.speed = orbitSpeed * Random.Range(0.85f, 1.15f);

        electrons.Add(orbit);
        // Places the electron at once, so AddElectronAnimated can read its target position
        // straight after this call.
        UpdateElectronPosition(orbit);

        return orbit;
    }

    private Vector3 GetOrbitAxis(int shell)
    {
        // Cycles through four axes, so shells 0 and 4 orbit about the same axis.
        switch (shell % 4)
        {
            case 0:
                return Vector3.up;

            case 1:
                return new Vector3(0.5f, 1f, 0.25f).normalized;

            case 2:
                return new Vector3(1f, 0.35f, 0.5f).normalized;

            default:
                return new Vector3(0.25f, 0.45f, 1f).normalized;
        }
    }

    private void AnimateElectrons()
    {
        foreach (ElectronOrbit electron in electrons)
        {
            if (electron == null || electron.transform == null)
                continue;

            // Transferring electrons are skipped so their coroutine alone sets their position.
            if (electron.isTransferring)
                continue;

            electron.angle += electron.speed * Time.deltaTime;
            UpdateElectronPosition(electron);
        }
    }

    private void UpdateElectronPosition(ElectronOrbit electron)
    {
        // Rotating the +X offset keeps the electron exactly radius away from the centre. With the
        // up axis, it traces the same circle as the XZ ring.
        Quaternion rotation = Quaternion.AngleAxis(electron.angle, electron.axis);
        Vector3 basePosition = Vector3.right * electron.radius;

        electron.transform.localPosition = rotation * basePosition;
    }

    private IEnumerator RemoveElectronAnimated()
    {
        if (electrons.Count == 0)
            yield break;

        // Picks the highest shellIndex among idle electrons, taking the earliest in the list on
        // ties. It returns null when every electron is mid-transfer.
        ElectronOrbit electron = GetOutermostElectron();

        if (electron == null)
            yield break;

        electron.isTransferring = true;

        Vector3 start = electron.transform.position;
        // Works in world space. If the electron sits on the atom's centre, the direction falls
        // back to +X.
        Vector3 outDirection = (electron.transform.position - transform.position).normalized;

        if (outDirection == Vector3.zero)
            outDirection = Vector3.right;

        Vector3 end = start + outDirection * electronTransferDistance;

        float timer = 0f;

        while (timer < transferDuration)
        {
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / transferDuration);
            float smooth = Mathf.SmoothStep(0f, 1f, t);

            electron.transform.position = Vector3.Lerp(start, end, smooth);
            // Shrinks linearly to half size while the position eases out.
            electron.transform.localScale =
                Vector3.one * electronRadius * 2f * (1f - t * 0.5f);

            yield return null;
        }

        // electronCount drops only after the animation, so Charge and the ion text change once the
        // electron has gone.
        electrons.Remove(electron);
        Destroy(electron.transform.gameObject);

        electronCount--;

        RefreshShellStructure();

        Debug.Log(GetIonDescription());
    }

    private IEnumerator AddElectronAnimated()
    {
        // The shell comes from the electron's ordinal; Cl with 17 electrons places its 18th on
        // shell index 2.
        int nextElectronNumber = electronCount + 1;

        int shellIndex = GetShellIndexForElectron(nextElectronNumber);
        float radius = firstShellRadius + shellIndex * shellSpacing;

        EnsureShellExists(shellIndex, radius);

        ElectronOrbit electron = CreateElectron(
            shellIndex,
            radius,
            Random.Range(0f, 360f)
        );

        electron.isTransferring = true;

        // This is the orbit position CreateElectron has just set. The electron then flies in from
        // electronTransferDistance away along a random direction.
        Vector3 target = electron.transform.position;
        Vector3 randomDirection = Random.onUnitSphere;
        Vector3 start = target + randomDirection * electronTransferDistance;

        electron.transform.position = start;
        electron.transform.localScale = Vector3.zero;

        float timer = 0f;

        while (timer < transferDuration)
        {
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / transferDuration);
            float smooth = Mathf.SmoothStep(0f, 1f, t);

            electron.transform.position = Vector3.Lerp(start, target, smooth);
            electron.transform.localScale = Vector3.one * electronRadius * 2f * smooth;

            yield return null;
        }

        // The count rises only on arrival, and clearing the flag lets AnimateElectrons take over
        // the orbit.
        electronCount++;
        electron.isTransferring = false;

        RefreshShellStructure();

        Debug.Log(GetIonDescription());
    }

    private IEnumerator LoseMultipleElectrons(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Yielding the IEnumerator runs each transfer to completion before the 0.3 s pause and
            // the next one.
            yield return RemoveElectronAnimated();
            yield return new WaitForSeconds(0.3f);
        }
    }

    private IEnumerator GainMultipleElectrons(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return AddElectronAnimated();
            yield return new WaitForSeconds(0.3f);
        }
    }

    private ElectronOrbit GetOutermostElectron()
    {
        ElectronOrbit outermost = null;

        foreach (ElectronOrbit electron in electrons)
        {
            if (electron.isTransferring)
                continue;

            if (outermost == null || electron.shellIndex > outermost.shellIndex)
            {
                outermost = electron;
            }
        }

        return outermost;
    }

    private void EnsureShellExists(int shellIndex, float radius)
    {
        // Creates every missing ring in order up to shellIndex, each at its own standard radius.
        while (shellObjects.Count <= shellIndex)
        {
            int newShell = shellObjects.Count;
            float newRadius = firstShellRadius + newShell * shellSpacing;
            CreateShell(newShell, newRadius);
        }
    }

    private void RefreshShellStructure()
    {
        StartCoroutine(RebuildNextFrame());
    }

    private IEnumerator RebuildNextFrame()
    {
        // Waits one frame, then skips the rebuild if any other transfer is still running. That
        // transfer's own refresh rebuilds the atom when it finishes.
        yield return null;

        foreach (ElectronOrbit electron in electrons)
        {
            if (electron.isTransferring)
                yield break;
        }

        BuildAtom();
    }

    private int GetShellIndexForElectron(int electronNumber)
    {
        // The thresholds are cumulative capacities: 2, 2+8, +8, +18.
        if (electronNumber <= 2)
            return 0;

        if (electronNumber <= 10)
            return 1;

        if (electronNumber <= 18)
            return 2;

        if (electronNumber <= 36)
            return 3;

        return 4;
    }

    public int GetValenceElectronCount()
    {
        int[] shells = GetShellConfiguration();

        // With no electrons there are no shells, so the valence is 0.
        if (shells.Length == 0)
            return 0;

        return shells[shells.Length - 1];
    }

    public int[] GetShellConfiguration()
    {
        List<int> shells = new List<int>();

        int remaining = electronCount;
        int[] capacities = { 2, 8, 8, 18, 18, 32 };

        foreach (int capacity in capacities)
        {
            if (remaining <= 0)
                break;

            int count = Mathf.Min(remaining, capacity);
            shells.Add(count);
            remaining -= count;
        }

        return shells.ToArray();
    }

    public bool HasStableOuterShell()
    {
        int[] shells = GetShellConfiguration();

        if (shells.Length == 0)
            return false;

        // A single shell counts as stable only when it holds 2, as with Li+ [2]; otherwise the
        // last shell must hold 8, e.g. Na+ [2,8].
        if (shells.Length == 1)
            return shells[0] == 2;

        return shells[shells.Length - 1] == 8;
    }

    public string GetIonSymbol()
    {
        int charge = Charge;

        if (charge == 0)
            return symbol;

        string sign = charge > 0 ? "+" : "-";
        int magnitude = Mathf.Abs(charge);

        // A charge of 1 omits the digit (Na+, Cl-), while a charge of 2 gives e.g. Mg2+ or O2-.
        if (magnitude == 1)
            return symbol + sign;

        return symbol + magnitude + sign;
    }

    public string GetIonDescription()
    {
        if (Charge == 0)
            return symbol + " is electrically neutral.";

        if (Charge > 0)
            return GetIonSymbol() + " is a cation. Protons: " + ProtonCount + ", Electrons: " + electronCount + ", Charge: +" + Charge;

        return GetIonSymbol() + " is an anion. Protons: " + ProtonCount + ", Electrons: " + electronCount + ", Charge: " + Charge;
    }

    private int GetApproximateNeutronCount()
    {
        // Gives fixed neutron counts for the six preset atomic numbers (e.g. 11 gives 12, for 23
        // nucleons). Any other element gets as many neutrons as protons.
        switch (atomicNumber)
        {
            case 3: return 4;
            case 8: return 8;
            case 11: return 12;
            case 12: return 12;
            case 17: return 18;
            case 20: return 20;
            default: return atomicNumber;
        }
    }
}

/// <summary>
/// Per-electron orbit state, held in Atom3DController's electrons list and rebuilt on every
/// BuildAtom.
/// </summary>
[System.Serializable]
public class ElectronOrbit
{
    public Transform transform;
    public int shellIndex;
    public float radius;
    /// <summary>
    /// Degrees about axis. It is advanced by speed * deltaTime, and the electron stays at distance
    /// radius from the centre.
    /// </summary>
    public float angle;
    public float speed;
    public Vector3 axis;
    /// <summary>
    /// While set, the electron is skipped by AnimateElectrons and GetOutermostElectron, and it
    /// blocks RebuildNextFrame.
    /// </summary>
    public bool isTransferring;
}
