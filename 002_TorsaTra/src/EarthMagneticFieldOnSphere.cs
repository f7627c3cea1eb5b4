using UnityEngine;

/// <summary>
/// Places this object on a sphere of earthRadius around earth at the given latitude and longitude.
/// It then splits a field of magnitude B into the horizontal H, vertical Z, north and east
/// components using declination and inclination.
/// </summary>
public class EarthMagneticFieldOnSphere : MonoBehaviour
{
    [Header("Earth Reference")]
    [SerializeField] private Transform earth;
    [SerializeField] private float earthRadius = 1f;

    [Header("Location")]
    [Range(-90f, 90f)][SerializeField] private float latitude;   // ψ
    [Range(-180f, 180f)][SerializeField] private float longitude; // φ

    [Tooltip("Declination D (degrees)")]
    [Range(-180f, 180f)]
    [SerializeField] private float declination;  // D — angle between North and B horizontal

    [Tooltip("Inclination I (degrees)")]
    [Range(-90f, 90f)]
    [SerializeField] private float inclination;  // I — vertical tilt angle of B

    [Tooltip("Total magnetic field magnitude B (µT)")]
    [SerializeField] private float totalFieldB_uT = 50f;

    [Header("Visualization")]
    [SerializeField] private Transform magneticFieldB;  // B_dash (vector I)
    [SerializeField] private Transform horizontalH;     // H_dash (vector II)
    [SerializeField] private Transform verticalZ;       // Z_dash (vector III)
    [SerializeField] private float lengthScale = 0.02f;

    [Header("Computed Magnetic Components (µT)")]
    [SerializeField] private float H_uT; // H = B·cos(I)  — horizontal component
    [SerializeField] private float Z_uT; // Z = B·sin(I)  — vertical component
    [SerializeField] private float N_uT; // N = H·cos(D)  — north component
    [SerializeField] private float E_uT; // E = H·sin(D)  — east component

    [Header("Computed Vectors")]
    private Vector3 surfacePoint;
    private Vector3 up;
    private Vector3 north;
    private Vector3 east;
    private Vector3 magneticVector;

    void Update()
    {
        if (!earth) return;

        ComputeSurfaceFrame();
        ComputeMagneticMath();
        Visualize();
    }

    /// <summary>
    /// Only non-null arguments are applied. The returned H and Z are the values from the last
    /// Update, so they lag a change made here by one frame.
    /// </summary>
    public (float H_uT, float Z_uT, float B) SetSliderValues(float? latitudeVal = null, float? longitudeVal = null, float? declinationVal = null, float? inclinationVal = null, float? mfVal = null)
    {

        if (latitudeVal != null) { latitude = (float)(latitudeVal); }
        if (longitudeVal != null) { longitude = (float)longitudeVal; }
        if (declinationVal != null) { declination = (float)declinationVal; }
        if (inclinationVal != null) { inclination = (float)inclinationVal; }
        if (mfVal != null) { totalFieldB_uT = (float)mfVal; }
        return (H_uT, Z_uT, totalFieldB_uT);
    }

    void ComputeSurfaceFrame()
    {
        float latRad = latitude * Mathf.Deg2Rad;
        float lonRad = longitude * Mathf.Deg2Rad;

        // Y is the polar axis. Latitude 0 and longitude 0 give (1, 0, 0) * earthRadius; latitude
        // 90 gives (0, 1, 0) * earthRadius at any longitude.
        surfacePoint = new Vector3(
            Mathf.Cos(latRad) * Mathf.Cos(lonRad),
            Mathf.Sin(latRad),
            Mathf.Cos(latRad) * Mathf.Sin(lonRad)
        ) * earthRadius;

        transform.position = earth.position + surfacePoint;

        up = surfacePoint.normalized;

        // East is the derivative of the surface point with respect to longitude, so it is always
        // horizontal. It stays defined at the poles, where cos(lat) is 0.
        east = new Vector3(
            -Mathf.Sin(lonRad),
            0,
            Mathf.Cos(lonRad)
        ).normalized;

        // east × up gives north; for example, at lat 0 and lon 0, east (0,0,1) × up (1,0,0) =
        // (0,1,0).
        north = Vector3.Cross(east, up).normalized;

        transform.rotation = Quaternion.LookRotation(north, up);
    }

    void ComputeMagneticMath()
    {
        float D_rad = declination * Mathf.Deg2Rad;
        float I_rad = inclination * Mathf.Deg2Rad;

        // Horizontal component H of B
        H_uT = totalFieldB_uT * Mathf.Cos(I_rad);             // H = B·cos(I)

        // Vertical component Z
        Z_uT = totalFieldB_uT * Mathf.Sin(I_rad);             // Z = B·sin(I)

        // North/East decomposition — H splits between north and east,
        // determined by declination D
        N_uT = H_uT * Mathf.Cos(D_rad);                       // N = H·cos(D)
        // Example with B = 50, I = 60 and D = 10: H = 25, Z ≈ 43.3, N ≈ 24.6, E ≈ 4.3.
        E_uT = H_uT * Mathf.Sin(D_rad);                       // E = H·sin(D)

        // 3D field vector in the local east/north/up frame
        magneticVector =
            east * E_uT +
            north * N_uT +
           -up * Z_uT;
    }

    void Visualize()
    {
        // ================= TOTAL B (vector I) =================
        if (magneticFieldB)
        {
            // Each arrow's length is carried by its local z scale, because LookRotation points
            // local +z along the vector.
            magneticFieldB.localPosition = Vector3.zero;
            magneticFieldB.rotation =
                Quaternion.LookRotation(
                    magneticVector.normalized,
                    up
                );

            SetLength(magneticFieldB, totalFieldB_uT * lengthScale);
        }

        // ================= HORIZONTAL H (vector II) =================
        if (horizontalH)
        {
            // For positive inclination the field points down, hence -up * Z. Projecting onto the
            // tangent plane leaves N*north + E*east, whose length equals H_uT.
            Vector3 H = Vector3.ProjectOnPlane(
                magneticVector,
                up
            );

            horizontalH.localPosition = Vector3.zero;
            horizontalH.rotation =
                Quaternion.LookRotation(
                    H.normalized,
                    up
                );

            SetLength(horizontalH,
                H_uT * lengthScale);
        }

        // ================= VERTICAL Z (vector III) =================
        if (verticalZ)
        {
            verticalZ.localPosition = Vector3.zero;

            // The vertical arrow always points down. Its length uses |Z|, so a negative
            // inclination shows the same arrow as a positive one.
            verticalZ.rotation =
                Quaternion.LookRotation(
                    -up,
                    north
                );

            SetLength(verticalZ,
                Mathf.Abs(Z_uT) * lengthScale);
        }
    }



    void SetLength(Transform t, float length)
    {
        Vector3 s = t.localScale;
        s.z = length;
        t.localScale = s;
    }
}
