using UnityEngine;
using System;

/// <summary>
/// Computes Compton scattering in SI units for one collision, then spawns a scattered photon and a
/// recoil electron with scaled visual speeds.
/// </summary>
public class ComptonController : MonoBehaviour
{
    [Header("Prefabs / References")]
    public GameObject scatteredPhotonPrefab;
    public GameObject ejectedElectronPrefab;

    [Header("Photon initial settings")]
    [Tooltip("Initial photon energy in keV")]
    public float initialPhotonEnergyKeV = 500f;

    [Tooltip("Scattering angle in degrees (θ). If useRandomAngle true, this value is ignored.")]
    [Range(0f, 180f)]
    public float scatteringAngleDegrees = 60f;
    public bool useRandomAngle = false;

    [Header("Simulation scaling")]
    [Tooltip("Multiply real world meters by this map to Unity units (e.g., 1e-11 -> 1e-11 meters = 1 Unity unit).")]
    public double simulationScale = 1e-11;

    [Tooltip("Extra visual speed multiplier (to make ejected electron and photon move faster/slower).")]
    public float visualSpeedMultiplier = 1.0f;

    [Header("Visual options")]
    public bool showAngleGizmo = true;
    public Color angleGizmoColor = Color.yellow;

    // physics constants (SI)
    [Header("Physics / constants (readonly)")]
    private const double h = 6.62607015e-34;        // J*s
    private const double c = 2.99792458e8;          // m/s
    private const double electronMass = 9.10938356e-31; // kg
    private const double joulePerKeV = 1.602176634e-16; // J per keV

    /// <summary>
    /// The photon always scatters at the chosen angle; only the azimuth phi around the incoming
    /// axis is random, so repeated calls trace out a cone.
    /// </summary>
    public void HandleScattering(Vector3 incomingDirection, Vector3 collisionPoint, Transform targetElectron)
    {
        // 1) Determine scattering angle (degrees -> radians)
        float angleDeg = useRandomAngle ? UnityEngine.Random.Range(0f, 180f) : scatteringAngleDegrees;
        double angleRad = angleDeg * Mathf.Deg2Rad;

        // 2) Initial photon energy in Joules
        double E_in_J = initialPhotonEnergyKeV * joulePerKeV;

        // 3) Compton formula (scattered photon energy)
        //    λ' = λ + (h / (m_e c)) (1 - cosθ)
        double lambda_in = (h * c) / E_in_J;
        // h/(m_e c) is the electron Compton wavelength, about 2.43e-12 m; at 90 degrees the
        // wavelength grows by exactly this much.
        double compton_term = (h / (electronMass * c)); // h/(m_e c)
        double deltaLambda = compton_term * (1.0 - Math.Cos(angleRad));
        double lambda_out = lambda_in + deltaLambda;
        double E_out_J = (h * c) / lambda_out;

        // 4) Electron kinetic energy (transferred)
        double T_e_J = E_in_J - E_out_J;
        // Guards against tiny negative energies from rounding when theta is near zero and E_out
        // equals E_in.
        if (T_e_J < 0) T_e_J = 0;

        // 5) Compute momenta (SI): p = E / c (valid for photons)
        double p_in = E_in_J / c;
        double p_out = E_out_J / c;

        // 6) Build momentum vector for scattered photon (real physics direction)
        //    We assume original photon travels along +X in an internal local frame, then rotate.
        Vector3 incomingDir = incomingDirection.normalized;
        // define local axes
        // we will construct a rotation that maps local +X to incomingDir
        Vector3 worldForward = incomingDir;
        Vector3 worldUp = Vector3.up;
        // pick a world up not parallel to incoming
        if (Mathf.Abs(Vector3.Dot(worldUp, worldForward)) > 0.95f) worldUp = Vector3.right;

        // create orthonormal basis: local X -> worldForward, local Y/Z perpendicular
        Vector3 localX = worldForward;
        Vector3 localY = Vector3.Cross(localX, worldUp).normalized;
        // localX and localY are unit and perpendicular, so localZ is already unit length;
        // normalizing only absorbs float error.
        Vector3 localZ = Vector3.Cross(localX, localY).normalized;

        // random rotation about local X (straight ahead) anywhere around cone of angle θ:
        float phi = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
        // Scattered photon direction in local frame: axis rotated by θ about local X:
        // local direction d_local = cos(θ)*localX + sin(θ) * (cos(phi)*localY + sin(phi)*localZ)
        Vector3 scatteredDirLocal = (float)Math.Cos(angleRad) * localX
                                   + (float)Math.Sin(angleRad) * ((Mathf.Cos(phi) * localY) + (Mathf.Sin(phi) * localZ));
        Vector3 scatteredDir = scatteredDirLocal.normalized;

        // 7) Compute ejected electron momentum (conservation)
        //    The incident photon momentum vector Pin = E_in/c * dir_in (we can approximate classical vector addition)
        Vector3 Pin_vec = (float)p_in * incomingDir; // direction ~ incoming
        Vector3 Pout_vec = (float)p_out * scatteredDir;
        // In units of the incoming momentum: SI momenta (~1e-22) fall under the 1e-5 below which
        // normalized returns zero, which would leave the electron without a direction.
        Vector3 P_e_vec = (Pin_vec - Pout_vec) / (float)p_in; // electron momentum direction

        // Electron momentum magnitude from its kinetic energy (relativistic): (pc)^2 = (T + mc^2)^2 - (mc^2)^2
        double restEnergy_J = electronMass * c * c;
        // Relativistic momentum from kinetic energy: (pc)^2 = T^2 + 2 T mc^2. Rest energy is about
        // 8.19e-14 J, near 511 keV.
        double p_mag = Math.Sqrt((T_e_J + restEnergy_J) * (T_e_J + restEnergy_J) - restEnergy_J * restEnergy_J) / c;

        // 8) Compute velocity direction for electron
        Vector3 electronDirLocal = P_e_vec.normalized;
        // A zero momentum difference (theta of 0) has no direction, so a fallback perpendicular to
        // the incoming ray is chosen.
        if (P_e_vec.magnitude == 0f) electronDirLocal = (Vector3.Cross(incomingDir, Vector3.up).magnitude > 0.001f) ? Vector3.Cross(incomingDir, Vector3.up).normalized : Vector3.Cross(incomingDir, Vector3.right).normalized;

        // final electron direction (world)
        Vector3 electronDirWorld = electronDirLocal; // we can keep it in world space as used basis is world axes

        // 9) Scale physical velocities into Unity units, then apply visual multiplier
        // Electron speed: v = p c / sqrt(p^2 + (m c)^2)
        double v_e_m = p_mag * c / Math.Sqrt((electronMass * c) * (electronMass * c) + p_mag * p_mag);
        // Convert m/s into simulation units surrogate: v_unity = v_real * (simulationScale) * visualSpeedMultiplier
        // where simulationScale maps 1 meter -> 1 unity unit in simulation
        float photonVelocityMag = (float)(c * simulationScale * visualSpeedMultiplier); // approximate photon speed in Unity units (scaled)
        float electronVelocityMag = (float)(v_e_m * simulationScale * visualSpeedMultiplier);

        // 10) Spawn scattered photon and set its velocity
        if (scatteredPhotonPrefab != null)
        {
            GameObject sp = Instantiate(scatteredPhotonPrefab, collisionPoint, Quaternion.identity);
            // orient forward along scatteredDir
            sp.transform.forward = scatteredDir;
            // apply velocity via PhotonController if available, otherwise SimpleMover
            var pc = sp.GetComponent<PhotonController>();
            if (pc != null)
            {
                pc.SetAsScattered((float)E_out_J, photonVelocityMag);
            }
            else
            {
                var sm = sp.GetComponent<SimpleMover>();
                if (sm != null) sm.velocity = scatteredDir * photonVelocityMag;
            }

            // Visual: color based on wavelength (longer shifted -> red)
            var renderer = sp.GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                // lambda_out is a few picometres, far below 100 nm, so with the shown scale this
                // branch returns violet.
                Color col = WavelengthToColor((float)lambda_out);
                renderer.material.color = col;
            }
        }

        // 11) Spawn ejected electron and set visual velocity
        if (ejectedElectronPrefab != null)
        {
            GameObject ee = Instantiate(ejectedElectronPrefab, collisionPoint, Quaternion.identity);
            // try Rigidbody
            var rb = ee.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = electronDirWorld * electronVelocityMag;
            }
            else
            {
                var ec = ee.GetComponent<EjectedElectron>();
                if (ec != null) ec.SetVelocity(electronDirWorld * electronVelocityMag);
            }

            // color by recoil energy of electron (lower energy -> blue)
            var rend = ee.GetComponentInChildren<Renderer>();
            if (rend != null)
            {
                // normalize T_e to [0,1] using initial energy
                float norm = Mathf.Clamp01((float)(T_e_J / (initialPhotonEnergyKeV * joulePerKeV)));
                Color ecol = Color.Lerp(Color.blue, Color.white, norm);
                rend.material.color = ecol;
            }
        }

        // 12) Disable / hide the original electron visual so it appears knocked away.
        if (targetElectron != null)
        {
            // Hidden rather than destroyed, so the caller keeps a valid reference.
            targetElectron.gameObject.SetActive(false);
        }

        // Debug output
        double E_in_keV = E_in_J / joulePerKeV;
        double E_out_keV = E_out_J / joulePerKeV;
        double Te_keV = T_e_J / joulePerKeV;

        Debug.LogFormat("Compton Scatter: θ={0}° λ_in={1:E3} m λ_out={2:E3} m Δλ={3:E3} m E_in={4:F1} keV E_out={5:F1} keV KE_e={6:F1} keV",
            angleDeg, lambda_in, lambda_out, deltaLambda, E_in_keV, E_out_keV, Te_keV);
    }

    void OnDrawGizmosSelected()
    {
        if (!showAngleGizmo) return;
        Gizmos.color = angleGizmoColor;
        Gizmos.DrawWireSphere(transform.position, 0.2f);
    }

    // map wavelength (meters) to an approximate visible color (very rough)
    Color WavelengthToColor(float wavelengthMeters)
    {
        // convert to nm
        float nm = wavelengthMeters * 1e9f; // typical visible ~400-700nm
        // Simple mapping: short wavelength -> violet/blue, mid -> green/yellow, long -> red
        if (nm < 100f) // extremely small for our simulated scaled system; show violet
            return new Color(0.6f, 0f, 1f);
        if (nm > 2000f)
            return Color.red * 0.5f;
        // basic linear mapping between 100-700 nm -> purple->red
        float t = Mathf.InverseLerp(100f, 700f, nm);
        // lerp between purple (0.25), blue (0.5), green (0.75), red (1)
        if (t < 0.25f) return Color.Lerp(new Color(0.6f, 0f, 1f), Color.blue, t / 0.25f);
        if (t < 0.5f) return Color.Lerp(Color.blue, Color.green, (t - 0.25f) / 0.25f);
        if (t < 0.75f) return Color.Lerp(Color.green, Color.yellow, (t - 0.5f) / 0.25f);
        return Color.Lerp(Color.yellow, Color.red, (t - 0.75f) / 0.25f);
    }
}
