using UnityEngine;

/// <summary>
/// Motion of one label's end point: translation over the camera plane plus a
/// small rotation, each driven by its own spring. The rotation keeps its own
/// state with a softer spring than the position.
///
/// The position state is kept in screen heights, measured from the anchor's
/// on-screen motion. Both springs are integrated with symplectic Euler in
/// sub-steps of at most ~8 ms, so the result does not depend much on the
/// frame rate.
/// </summary>
internal sealed class LabelSwaySolver
{
    /// <summary>
    /// 120 Hz sub-steps, so a 50 ms frame is integrated in 6 steps.
    /// </summary>
    const float MaxSubstep = 1f / 120f;
    /// <summary>
    /// Long frames, such as hitches or resuming from a pause, are clamped so the spring cannot take
    /// one huge step.
    /// </summary>
    const float MaxFrameDelta = 0.05f;
    const float RestEpsilonSqr = 1e-10f;
    /// <summary>
    /// The raw load may exceed the limit by half, and tanh then compresses it back below the limit.
    /// </summary>
    const float MaxLoadFactor = 1.5f;

    Vector2 _x, _v;   // position offset, in screen heights
    Vector2 _a, _av;  // lean, unit-less

    Vector2 _p1, _p2;  // two-stage low-pass filter state, screen heights - position
    Vector2 _r1, _r2;  // two-stage low-pass filter state, viewport - rotation

    Vector3 _prevAnchor;
    Vector2 _prevViewport;
    bool _prevInFront;
    bool _primed;

    /// <summary>Current lag of the end point behind the anchor, screen heights, tanh-limited. Right = +x, up = +y.</summary>
    public Vector2 Offset { get; private set; }

    /// <summary>Current lean, dimensionless; x = lean about Y, y = lean about X.</summary>
    public Vector2 Tilt { get; private set; }

    public bool PositionAtRest => Offset.sqrMagnitude <= RestEpsilonSqr;
    public bool TiltAtRest => Tilt.sqrMagnitude <= RestEpsilonSqr;
    public bool AtRest => PositionAtRest && TiltAtRest;

    public void Reset()
    {
        _x = _v = _a = _av = _p1 = _p2 = _r1 = _r2 = Vector2.zero;
        Offset = Tilt = Vector2.zero;
        _primed = false;
    }

    /// <summary>
    /// Advance one frame. Call every frame (including while at rest) so the
    /// anchor's previous position stays current and the next moving frame
    /// measures one real frame of motion, not the whole rest period.
    /// </summary>
    public void Step(Camera cam, Vector3 anchorWorld, float dt, LabelSwaySettings s,
                     float intensity, float positionFrequency, float rotationFrequency)
    {
        if (!_primed)
        {
            Prime(cam, anchorWorld);
            return;
        }

        // The previous anchor is reprojected with the current camera, so the delta reflects camera
        // motion only and the anchor's own movement is excluded.
        var vp = cam.WorldToViewportPoint(_prevAnchor);
        bool inFront = vp.z > 0f;

        // x is multiplied by the aspect so both axes are measured in screen heights.
        var delta = new Vector2(vp.x * cam.aspect - _prevViewport.x, vp.y - _prevViewport.y);
        bool sameSide = inFront && _prevInFront;

        // Priming before the cut check keeps the reference current even on frames that are
        // discarded.
        Prime(cam, anchorWorld);

        // Crossing behind the camera or a jump above the threshold discards the delta instead of
        // launching the spring.
        bool cut = !sameSide || delta.magnitude > s.cutThreshold;
        if (cut)
            delta = Vector2.zero;

        float frame = Mathf.Min(dt, MaxFrameDelta);
        float limit = s.maxOffset * intensity;

        StepPosition(delta, frame, s, limit, positionFrequency);
        StepRotation(delta, frame, s, limit, rotationFrequency);
    }

    void StepPosition(Vector2 delta, float frame, LabelSwaySettings s, float limit, float frequency)
    {
        // Subtracted so the label lags opposite to the on-screen motion.
        _x -= Smooth(ref _p1, ref _p2, delta, s.positionInputSmoothing, frame) * s.gain;

        float loadLimit = limit * MaxLoadFactor;
        if (_x.sqrMagnitude > loadLimit * loadLimit)
            _x = loadLimit > 0f ? _x.normalized * loadLimit : Vector2.zero;

        Integrate(ref _x, ref _v, frame, frequency, s.damping);

        if (_x.sqrMagnitude < RestEpsilonSqr && _v.sqrMagnitude < RestEpsilonSqr)
        {
            _x = _v = Vector2.zero;
            Offset = Vector2.zero;
            return;
        }

        float mag = _x.magnitude;
        // Soft limit: tanh(m/limit)*limit approaches the limit smoothly and is close to m for
        // small m.
        Offset = limit > 0f && mag > 1e-6f
            ? _x * (limit * (float)System.Math.Tanh(mag / limit) / mag)
            : Vector2.zero;
    }

    void StepRotation(Vector2 delta, float frame, LabelSwaySettings s, float limit, float frequency)
    {
        var smooth = Smooth(ref _r1, ref _r2, delta, s.rotationInputSmoothing, frame);

        // with no position limit there is no rotation either
        if (limit > 1e-6f)
        {
            // push relative to the position limit, capped at MaxLoadFactor
            _a -= smooth * (s.rotationGain / limit);
            // 2.25 is MaxLoadFactor squared.
            if (_a.sqrMagnitude > 2.25f)
                _a = _a.normalized * MaxLoadFactor;
        }
        else
        {
            _a = _av = Vector2.zero;
        }

        Integrate(ref _a, ref _av, frame, frequency, s.rotationDamping);

        // Rest also waits for the filter output, so rotation does not stop while a smoothed push
        // is still arriving.
        if (_a.sqrMagnitude < RestEpsilonSqr && _av.sqrMagnitude < RestEpsilonSqr
            && _r2.sqrMagnitude < RestEpsilonSqr)
        {
            _a = _av = _r1 = _r2 = Vector2.zero;
            Tilt = Vector2.zero;
            return;
        }

        float mag = _a.magnitude;
        Tilt = mag > 1e-6f ? _a * ((float)System.Math.Tanh(mag) / mag) : Vector2.zero;
    }

    static Vector2 Smooth(ref Vector2 s1, ref Vector2 s2, Vector2 input, float tau, float frame)
    {
        if (tau <= 0.0001f)
            return input;

        // Exponential blend that does not depend on the frame rate; both stages use the same
        // constant, which gives the S-shaped start.
        float blend = 1f - Mathf.Exp(-frame / tau);
        s1 += (input - s1) * blend;
        s2 += (s1 - s2) * blend;
        return s2;
    }

    static void Integrate(ref Vector2 x, ref Vector2 v, float frame, float frequency, float damping)
    {
        float w = 2f * Mathf.PI * frequency;
        // Frame is at most 0.05 s, so this is at most 6 steps.
        int substeps = Mathf.Max(1, Mathf.CeilToInt(frame / MaxSubstep));
        float h = frame / substeps;

        for (int i = 0; i < substeps; i++)
        {
            // Velocity is updated before position, which keeps the symplectic integration stable.
            v += (-w * w * x - 2f * damping * w * v) * h;
            x += v * h;
        }
    }

    /// <summary>
    /// <paramref name="anchorWorld"/> swung around <paramref name="pivotWorld"/>
    /// like a pendulum, or <paramref name="anchorWorld"/> when at rest. The
    /// swing angle is clamped to the configured maximum scaled by
    /// <paramref name="intensity"/> and returned in <paramref name="swingDegrees"/>.
    /// </summary>
    /// <param name="pivotWorld">The point the label hangs from.</param>
    public Vector3 ComputeObjectSwing(Camera cam, Vector3 anchorWorld, Vector3 pivotWorld,
                                      LabelSwaySettings s, float intensity, out float swingDegrees)
    {
        swingDegrees = 0f;

        if (PositionAtRest)
            return anchorWorld;

        var right = cam.transform.right;
        var up = cam.transform.up;
        float height = PlaneHeight(cam, anchorWorld);

        var rodWorld = anchorWorld - pivotWorld;
        var rod = new Vector2(Vector3.Dot(rodWorld, right), Vector3.Dot(rodWorld, up)) / height;
        var length = rod.magnitude;

        // A label sitting on its pivot has no rod to swing, so it falls back to a plain slide.
        if (length < 1e-4f)
            return anchorWorld + ToWorld(cam, anchorWorld);

        // the offset's component across the rod, over the squared rod length,
        // gives the swing angle; the minimum radius keeps labels close to the
        // object from spinning
        float floor = s.objectSwingMinRadius;
        // The cross product divided by length squared approximates the angle; for example an
        // offset of 0.01 across a rod of 0.1 gives 1 radian before the clamp.
        float curlZ = -(Offset.x * rod.y - Offset.y * rod.x)
            / Mathf.Max(length * length, floor * floor);
        var maxAngle = s.maxObjectSwingDegrees * intensity * Mathf.Deg2Rad;
        curlZ = Mathf.Clamp(curlZ, -maxAngle, maxAngle);
        swingDegrees = curlZ * Mathf.Rad2Deg;

        // rotate the rod around the pivot in the camera plane and add the
        // share of the offset along the rod
        var radialUnit = rod / length;
        var radialMag = Vector2.Dot(Offset, radialUnit);
        var radial = (right * radialUnit.x + up * radialUnit.y)
            * (radialMag * s.objectSwingRadialShare * height);

        var turned = Quaternion.AngleAxis(swingDegrees, cam.transform.forward);
        return pivotWorld + turned * rodWorld + radial;
    }

    static float PlaneHeight(Camera cam, Vector3 anchorWorld)
    {
        var t = cam.transform;
        if (cam.orthographic)
            return 2f * cam.orthographicSize;

        // The plane distance is floored at 0.01 so an anchor at or behind the camera still gives a
        // positive height.
        return 2f * Mathf.Max(0.01f, Vector3.Dot(anchorWorld - t.position, t.forward))
             * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    /// <summary>Offset as a world displacement in the camera plane.</summary>
    public Vector3 ToWorld(Camera cam, Vector3 anchorWorld)
    {
        var t = cam.transform;
        float height = PlaneHeight(cam, anchorWorld);
        return (t.right * Offset.x + t.up * Offset.y) * height;
    }

    void Prime(Camera cam, Vector3 anchorWorld)
    {
        var vp = cam.WorldToViewportPoint(anchorWorld);

        _prevAnchor = anchorWorld;
        _prevViewport = new Vector2(vp.x * cam.aspect, vp.y);
        _prevInFront = vp.z > 0f;
        _primed = true;
    }
}
