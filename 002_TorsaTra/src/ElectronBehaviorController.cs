/*
 * Gives each nucleus one instantiated electron that circles it on an ellipse centred at the
 * nucleus plus orbitCenterOffset, with semi-axes baseRadius·(1+eccentricity) and
 * baseRadius·(1−eccentricity). Update advances every electron's angle each frame. While an
 * electron is not in transfer, Update places it on its orbit, and in conductor mode a per-electron
 * timer periodically asks FindNearestTangentNucleus for a neighbour roughly ahead of its direction
 * of travel. A chosen neighbour starts MoveElectronToNewNucleus, which sets isMoving so Update
 * stops positioning that electron, carries it along an arched path while its orbit keeps spinning,
 * then rebinds it to the new nucleus. Most settings are read every frame, so the setters take
 * effect at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ElectronBehaviorController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform[] nucleus;
    [SerializeField] private Transform electronPrefab;
    [SerializeField, Range(0f, 0.9f)] private float eccentricity;

    [Header("Orbit Parameters")]
    [SerializeField] private float orbitSpeed = 1.5f;
    [SerializeField] private float baseRadius = 1f;
    [SerializeField] private Vector2 orbitCenterOffset = Vector2.zero;
    [SerializeField] private float transferDelayMin = 1f;
    [SerializeField] private float transferDelayMax = 3f;
    [SerializeField] private bool isSameDirection = true;

    [Header("Conduction Behavior")]
    [SerializeField] private bool isConductor = false;

    [Header("Conduction Settings (tuning)")]
    [Tooltip("How strictly the tangent must align before a transfer can start (0..1).")]
    [SerializeField, Range(0f, 1f)] private float tangentThreshold = 0.5f;

    [Header("Charge Interaction")]
    [Range(-1f, 1f)] [SerializeField] private float chargeInfluenceStrength;

    [Header("Bias Control")]
    [Range(0f, 5f)] [SerializeField] private float biasIntensity = 2f;

    private readonly List<ElectronData> electronDataList = new List<ElectronData>();

    /// <summary>
    /// Per-electron state: a and b are the horizontal and vertical semi-axes, and isMoving hands
    /// control of the position from Update to the transfer coroutine.
    /// </summary>
    private class ElectronData
    {
        public Transform electron;
        public Transform currentNucleus;
        public float angle;
        public float a;
        public float b;
        public int rotationSign;
        /// <summary>
        /// A delay in seconds compared with timeSinceOrbitStart, not an absolute time; both are
        /// reset together when a transfer is attempted.
        /// </summary>
        public float nextTransferTime;
        public float timeSinceOrbitStart;
        public bool isMoving;
    }

    private void Start()
    {
        InitializeElectrons();
    }

    private void InitializeElectrons()
    {
        electronDataList.Clear();

        foreach (Transform nucleusPos in nucleus)
        {
            Transform e = Instantiate(electronPrefab, nucleusPos);
            float startAngle = Random.Range(0f, 2 * Mathf.PI);
            // With isSameDirection off, each electron picks +1 or −1 with even odds; the sign
            // flips both the angle step and the tangent used for transfers.
            int rotationSign = isSameDirection ? 1 : (Random.value > 0.5f ? 1 : -1);

            // Example: baseRadius 1 and eccentricity 0.5 give a = 1.5 and b = 0.5, so the orbit is
            // three times wider than tall.
            ElectronData data = new ElectronData
            {
                electron = e,
                currentNucleus = nucleusPos,
                angle = startAngle,
                a = baseRadius * (1 + eccentricity),
                b = baseRadius * (1 - eccentricity),
                rotationSign = rotationSign,
                nextTransferTime = Random.Range(transferDelayMin, transferDelayMax),
                timeSinceOrbitStart = 0f,
                isMoving = false
            };

            // ✅ Apply centered elliptical orbit
            Vector3 localPos = new Vector3(
                data.a * Mathf.Cos(startAngle),
                data.b * Mathf.Sin(startAngle),
                0f
            );

            // Written in world space from the nucleus position; Update rewrites it every frame.
            e.position = nucleusPos.position + new Vector3(orbitCenterOffset.x, orbitCenterOffset.y, 0f) + localPos;
            electronDataList.Add(data);
        }
    }

    private void Update()
    {
        foreach (var data in electronDataList)
        {
            // The angle advances even while isMoving is true, so the orbit keeps turning during a
            // transfer and continues without a jump in phase.
            data.angle += orbitSpeed * Time.deltaTime * data.rotationSign;

            if (!data.isMoving)
            {
                UpdateElectronOrbit(data);

                if (isConductor)
                {
                    // The timer only runs while the electron orbits in conductor mode, so each
                    // delay is measured from the end of the previous transfer.
                    data.timeSinceOrbitStart += Time.deltaTime;

                    if (data.timeSinceOrbitStart >= data.nextTransferTime)
                    {
                        // The timer and a fresh random delay are reset even when no target
                        // qualifies, so a failed search waits another full delay before retrying.
                        data.timeSinceOrbitStart = 0f;
                        data.nextTransferTime = Random.Range(transferDelayMin, transferDelayMax);

                        Transform target = FindNearestTangentNucleus(data);
                        if (target != null && target != data.currentNucleus)
                        {
                            StartCoroutine(MoveElectronToNewNucleus(data, target));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the semi-axes on every call so changes to eccentricity and baseRadius show at
    /// once, then places the electron on the ellipse around its current nucleus.
    /// </summary>
    private void UpdateElectronOrbit(ElectronData data)
    {
        // ✅ Keep eccentricity dynamic
        data.a = baseRadius * (1 + eccentricity);
        data.b = baseRadius * (1 - eccentricity);

        Vector3 localPos = new Vector3(
            data.a * Mathf.Cos(data.angle),
            data.b * Mathf.Sin(data.angle),
            0f
        );

        Vector3 center = data.currentNucleus.position + new Vector3(orbitCenterOffset.x, orbitCenterOffset.y, 0f);
        data.electron.position = center + localPos;
    }

    /// <summary>
    /// Finds the nearest nucleus that the electron can tangentially transfer to,
    /// preferring nuclei that align with the tangent of the electron's orbit.
    /// </summary>
    private Transform FindNearestTangentNucleus(ElectronData data)
    {
        // Tangent direction (for counter-clockwise, flip sign for clockwise)
        Vector3 tangent = new Vector3(-Mathf.Sin(data.angle), Mathf.Cos(data.angle), 0f) * data.rotationSign;

        // The tangent above is the derivative of (cos, sin) at the current angle, not of the
        // scaled ellipse, and it is compared with the direction between nucleus centres rather
        // than from the electron itself.
        Transform bestTarget = null;
        float bestScore = float.MaxValue;

        int n = nucleus.Length;
        // A single nucleus has nowhere to go; with more, a null result means no candidate passed
        // the alignment test.
        if (n <= 1) return null;

        for (int i = 0; i < n; i++)
        {
            Transform candidate = nucleus[i];
            if (candidate == data.currentNucleus) continue;

            // Direction from current nucleus to candidate (normalized)
            Vector3 toCandidate = (candidate.position - data.currentNucleus.position).normalized;

            // Alignment with tangent (skip if not aligned enough)
            float align = Vector3.Dot(tangent, toCandidate);
            // Both vectors have unit length, so align is the cosine of the angle between them; the
            // default 0.5 admits candidates within 60 degrees of the tangent.
            if (align < tangentThreshold) continue;

            // Distance as a base
            float dist = Vector3.Distance(data.currentNucleus.position, candidate.position);

            // 🔁 Bias index where first index => +1, last index => -1
            float t = (float)i / (n - 1);
            float linearBias = (1f - 2f * t);

            // ⚡ Charge influence (magnitude) and combined scalar
            float c = Mathf.Abs(chargeInfluenceStrength);

            // charge·|charge| keeps the sign but squares the size. Example with charge 0.5 and
            // biasIntensity 2: the first nucleus gets 1·0.5·2·0.5 = 0.5 (multiplier 1.5), and the
            // last gets −0.5 (multiplier 0.5).
            float combined = linearBias * chargeInfluenceStrength * biasIntensity * c;
            float weightMultiplier = 1f + combined;

            // Safe clamp to avoid negative or huge multipliers
            weightMultiplier = Mathf.Clamp(weightMultiplier, 0.1f, 5f);

            // Apply multiplier as distance scaling
            float score = dist / weightMultiplier;

            // Dividing the distance by the multiplier makes favoured nuclei look closer: 3 units
            // becomes 2 at multiplier 1.5 and 6 at 0.5. A positive charge therefore prefers low
            // indices and a negative one high indices, and the 0.1..5 clamp bounds the effect for
            // any bias settings.
            if (score < bestScore)
            {
                bestScore = score;
                bestTarget = candidate;
            }
        }

        // If we found none that pass threshold, return null (no tangent transfer possible)
        return bestTarget;
    }

    /// <summary>
    /// Runs across frames until its parameter t reaches 1. The caller's Update keeps advancing
    /// data.angle while this coroutine moves the orbit centre.
    /// </summary>
    private IEnumerator MoveElectronToNewNucleus(ElectronData data, Transform newNucleus)
    {
        data.isMoving = true;

        Vector3 startCenter = data.currentNucleus.position + new Vector3(orbitCenterOffset.x, orbitCenterOffset.y, 0f);
        Vector3 endCenter = newNucleus.position + new Vector3(orbitCenterOffset.x, orbitCenterOffset.y, 0f);

        // ✅ Calculate smooth mid-point for curved transfer
        Vector3 dir = (endCenter - startCenter).normalized;
        Vector3 normal = Vector3.Cross(dir, Vector3.forward).normalized;
        // midPoint is the Bezier control point: the halfway point pushed sideways by half of
        // baseRadius, to the side given by rotationSign, so clockwise and anticlockwise electrons
        // arch opposite ways.
        Vector3 midPoint = (startCenter + endCenter) * 0.5f + normal * baseRadius * 0.5f * data.rotationSign;

        // ✅ Dynamic duration: keeps consistent electron speed
        float distance = Vector3.Distance(startCenter, endCenter);
        float speed = orbitSpeed * baseRadius;
        // Example: centres 3 apart, orbitSpeed 1.5 and baseRadius 1 give speed 1.5 and a 2 second
        // transfer; the 0.01 floor keeps a zero speed from dividing by zero.
        float duration = distance / Mathf.Max(speed, 0.01f);

        float t = 0f;

        // ✅ The "duration" variable directly controls how fast the electron moves
        while (t < 1f)
        {
            // t grows by the fraction of the duration that elapsed this frame. It is then eased
            // with the smoothstep 3t²−2t³, which gives 0.5 at t 0.5 but moves more slowly near
            // both ends.
            t += Time.deltaTime / duration;

            // Smoothing curve — makes start/end slightly eased
            float smoothT = t * t * (3f - 2f * t);

            // ✅ Quadratic Bezier curve (arched path)
            Vector3 smoothCenter =
                (1 - smoothT) * (1 - smoothT) * startCenter +
                2 * (1 - smoothT) * smoothT * midPoint +
                smoothT * smoothT * endCenter;

            // ✅ Keep elliptical motion dynamic if eccentricity changes mid-travel
            data.a = baseRadius * (1 + eccentricity);
            data.b = baseRadius * (1 - eccentricity);

            Vector3 currentEllipse = new Vector3(
                data.a * Mathf.Cos(data.angle),
                data.b * Mathf.Sin(data.angle),
                0f
            );

            // The orbit offset is added to the moving centre, so the electron keeps circling while
            // it travels.
            data.electron.position = smoothCenter + currentEllipse;
            yield return null;
        }

        // 🔁 Update final nucleus once reached
        data.currentNucleus = newNucleus;
        // currentNucleus changes only on arrival, so UpdateElectronOrbit resumes around the new
        // nucleus on the next frame; the electron's parent in the hierarchy is left as it was.
        data.isMoving = false;
    }


    // --- PUBLIC SETTERS ---
    public void SetConductor(bool state) => isConductor = state;

    public void SetEccentricity(float newEcc) => eccentricity = Mathf.Clamp01(newEcc);

    /// <summary>
    /// The 0.01 floor keeps the orbit size and the transfer speed orbitSpeed·baseRadius above zero.
    /// </summary>
    public void SetBaseRadius(float newRadius) => baseRadius = Mathf.Max(0.01f, newRadius);

    public void SetOrbitOffset(Vector2 newOffset) => orbitCenterOffset = newOffset;

    /// <summary>
    /// Not clamped, unlike the inspector's −1..1 range; the weight clamp in
    /// FindNearestTangentNucleus still bounds the effect.
    /// </summary>
    public void SetChargedTypeValue(float charge) => chargeInfluenceStrength = charge;
}
