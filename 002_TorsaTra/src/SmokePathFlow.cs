using UnityEngine;

/// <summary>
/// Breath flow on a Shuriken particle system, driven along a path baked from
/// the guide ribbon mesh (the sibling carrying ScrollingUVs_Layers):
///   - Centerline: the mesh is sliced by uv.y; each slice's vertex average,
///     smoothed and resampled equidistantly, gives the path.
///   - Tube radius: measured per slice against the smoothed axis; breath size
///     is adjusted by dragging breathLength / exhaleWidth / inhaleWidth.
///   - Direction: a smoothed flowDistance integral walks the path. A forced
///     direction (inhale / exhale) eases in over directionRamp.
///   - Each particle's path position comes from the flow reached since its
///     birth, looked up in a history ring.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(ParticleSystem))]
public class SmokePathFlow : MonoBehaviour
{
	[Header("Guide (auto-found if empty: sibling with ScrollingUVs_Layers)")]
	public MeshFilter guideMesh;

	[Tooltip("uv.y slices used to extract the centerline from the mesh.")]
	[Range(8, 96)]
	public int bakeBins = 48;

	[Tooltip("Equidistant samples kept for the final path.")]
	[Range(8, 64)]
	public int bakedSamples = 32;

	[Tooltip("Tick if particles travel opposite to the scrolling texture.")]
	public bool invertDirection;

	[Tooltip("Swap which baked end is the lungs end (t=0) vs the open end (t=1).")]
	public bool reversePath;

	[Header("Breathing")]
	[HideInInspector]
	public float travelTime = 5f;   // legacy field — unused
	[Tooltip("Seconds to ease into a new direction — the pause at the turn of breath.")]
	[Min(0.05f)]
	public float directionRamp = 0.8f;
	[Tooltip("Per-particle random speed variation.")]
	[Range(0f, 0.5f)]
	public float speedJitter = 0.15f;

	[Header("Effect Size — drag these to make the cloud longer / wider")]
	[Tooltip("How far past the nose the breath cloud extends — fraction of path length. Drag right for a LONGER cloud.")]
	[Range(0.05f, 3f)]
	[UnityEngine.Serialization.FormerlySerializedAs("openEndOverrun")]
	public float breathLength = 0.6f;
	[Tooltip("Max width of the exhale plume at its far end — fraction of path length. Drag right for a WIDER exhale.")]
	[Range(0.01f, 2f)]
	[UnityEngine.Serialization.FormerlySerializedAs("exhalePlumeSpread")]
	public float exhaleWidth = 0.15f;
	[Tooltip("Radius of the inhale atmosphere sphere — fraction of path length. Drag right for a WIDER inhale area.")]
	[Range(0.01f, 2f)]
	[UnityEngine.Serialization.FormerlySerializedAs("inhaleEnvironmentSpread")]
	public float inhaleWidth = 0.25f;

	[Header("Air Look")]
	[Tooltip("Air tint while inhaling (O2-rich). The whole stream crossfades to this together.")]
	public Color inhaleColor = new Color(0.35f, 0.7f, 1f, 0.9f);
	[Tooltip("Air tint while exhaling (CO2-rich). The whole stream crossfades to this together.")]
	public Color exhaleColor = new Color(1f, 0.55f, 0.25f, 0.9f);
	[Tooltip("Particles per second at full flow; scales down to ~0 at the turn of breath.")]
	[Min(0f)]
	public float emissionRate = 30f;
	[Tooltip("How much of the baked plume radius particles may drift from the centerline.")]
	[Range(0f, 1.5f)]
	public float radiusScale = 0.85f;
	[Min(0f)]
	public float wobbleAmplitude = 0.05f;
	[Min(0f)]
	public float wobbleFrequency = 0.6f;
	[Tooltip("Slow rotation of particles around the path axis, radians/second.")]
	public float swirlSpeed = 0.5f;
	[Tooltip("How wide the breath cone flares at the very tip.")]
	[Min(1f)]
	public float openEndFlare = 3f;

	[Header("Inhale Cone")]
	[Tooltip("Fraction of tube radius at the nose-tip pinch — tighter = stronger suction visual.")]
	[Range(0.05f, 1f)]
	public float inhaleNosePinch = 0.2f;
	[Tooltip("Opacity of inhale stream — fresh air is subtle, barely visible.")]
	[Range(0f, 1f)]
	public float inhaleOpacity = 0.55f;

	[Header("Exhale Plume")]
	[Tooltip("Fraction of tube radius at the exhale exit (nose lip pinch).")]
	[Range(0.05f, 1f)]
	public float exhaleNosePinch = 0.28f;
	[Tooltip("Speed multiplier for exhaled air drifting away — breath slows as it disperses.")]
	[Range(0.1f, 2f)]
	public float exhaleOutsideSpeed = 0.55f;
	[Tooltip("Opacity of exhale stream — warm humid breath is fully visible.")]
	[Range(0f, 1f)]
	public float exhaleOpacity = 1f;

	[System.NonSerialized] private Vector3[] points;
	[System.NonSerialized] private Vector3[] rights;    // baked path-local normals
	[System.NonSerialized] private Vector3[] ups;       // baked path-local binormals
	[System.NonSerialized] private float[] radii;       // baked tube radius per sample
	[System.NonSerialized] private float pathLength;
	[System.NonSerialized] private Vector2[][] surfaceLanes; // 2D vectors for the ribbon pattern

	private float flowVelocity;          // signed, eased toward target
	private float flowAccel;
	private float flowDistance;          // integrated flow: the path position reached so far
	private FlowSample[] history = new FlowSample[2048];
	private int historyStart, historyCount;

	private ParticleSystem ps;
	private ParticleSystem.Particle[] particles;

	[System.NonSerialized] private Matrix4x4 lastBakedGuideMatrix;

	// ---- Public API ---------------------------------------------------------

	public bool HasBakedPath => points != null && points.Length >= 2 && pathLength > 0f;

	public void SetFlowDirection(bool positive)
	{
		float d = positive ? 1f : -1f;
		if (invertDirection) d = -d;
		targetDirection = d;
	}

	// ---- Lifecycle ----------------------------------------------------------

	private float targetDirection = 1f;

	private struct FlowSample { public float time, flow; public sbyte dir; }

	private void Awake()
	{
		ps = GetComponent<ParticleSystem>();

		if (guideMesh == null) guideMesh = FindGuideMesh();
		if (guideMesh == null || guideMesh.sharedMesh == null)
		{
			// In the editor the component stays enabled, so the gizmo can retry the bake later.
			if (Application.isPlaying)
			{
				Debug.LogWarning("[SmokePathFlow] No guide mesh found (sibling with ScrollingUVs_Layers + MeshFilter). Disabling.", this);
				enabled = false;
			}
			return;
		}

		if (!BakePath())
		{
			if (Application.isPlaying) enabled = false;
			return;
		}

		lastBakedGuideMatrix = guideMesh.transform.localToWorldMatrix;

		if (Application.isPlaying)
		{
			// Hide the guide; its mesh only supplies the path.
			var r = guideMesh.GetComponent<Renderer>();
			// This runs in play mode only, so the guide stays visible while editing.
			if (r != null) r.enabled = false;
			ConfigureParticleSystem();
		}
	}

	private void OnEnable()
	{
		// The direction is reset and history cleared. Particles alive from before fall into the
		// extrapolation branch of LookupHistory.
		targetDirection = invertDirection ? -1f : 1f;
		flowVelocity = targetDirection;
		flowAccel = 0f;
		flowDistance = 0f;
		historyStart = historyCount = 0;
	}

	private MeshFilter FindGuideMesh()
	{
		if (transform.parent == null) return null;
		foreach (Transform sibling in transform.parent)
		{
			if (sibling == transform) continue;
			if (sibling.GetComponent<ScrollingUVs_Layers>() == null) continue;
			var mf = sibling.GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null) return mf;
		}
		return null;
	}

	// ---- Per-frame driver ---------------------------------------------------

	private void LateUpdate()
	{
		if (!HasBakedPath && Application.isPlaying && guideMesh != null && guideMesh.sharedMesh != null) BakePath();
		if (!HasBakedPath) return;

		float dt = Time.deltaTime;
		float now = Time.time;

		// Steer toward the target direction over directionRamp seconds, so the
		// turn of breath reads as a smooth pause in the flow.
		flowVelocity = Mathf.SmoothDamp(flowVelocity, targetDirection, ref flowAccel,
			directionRamp * 0.5f, float.PositiveInfinity, dt);
		flowDistance += flowVelocity * dt;

		PushHistory(now);

		// Emission tracks the flow speed so spacing stays even as it bows.
		var emission = ps.emission;
		// The 0.04 floor keeps a trickle going at the turn of breath. With emissionRate 30, that
		// is 1.2 particles per second.
		emission.rateOverTimeMultiplier = emissionRate * Mathf.Max(Mathf.Abs(flowVelocity), 0.04f);

		int capacity = ps.main.maxParticles;
		if (particles == null || particles.Length < capacity) particles = new ParticleSystem.Particle[capacity];
		int liveCount = ps.GetParticles(particles);
		if (liveCount == 0) return;

		// The longest possible lifetime is the divisor. Particles with shorter lifetimes cover
		// proportionally less of the path per life.
		float lifeMax = Mathf.Max(ps.main.startLifetime.constantMax, 0.01f);
		float flush = pathLength / lifeMax;   // flow distance one particle's life covers
		float over = Mathf.Max(breathLength, 0.001f);   // breath extends past the nose (t > 1)
		float twoPi = Mathf.PI * 2f;
		// The whole stream crossfades between the inhale and exhale tint with the flow.
		Color inhaleAir = new Color(inhaleColor.r, inhaleColor.g, inhaleColor.b, inhaleColor.a * inhaleOpacity);
		Color exhaleAir = new Color(exhaleColor.r, exhaleColor.g, exhaleColor.b, exhaleColor.a * exhaleOpacity);
		// Velocity −1 gives pure inhale tint, +1 pure exhale tint, and 0 an even mix.
		Color airGradient = Color.Lerp(inhaleAir, exhaleAir, Mathf.InverseLerp(-1f, 1f, flowVelocity));

		// Wobble spread grows as the flow slows.
		float spreadFactor = 1f + (1f - Mathf.Min(Mathf.Abs(flowVelocity), 1f)) * 0.8f;

		for (int i = 0; i < liveCount; i++)
		{
			ParticleSystem.Particle p = particles[i];
			uint seed = p.randomSeed;

			// The flow reached since birth decides how far along the path the particle is.
			float age = p.startLifetime - p.remainingLifetime;
			float birth = now - age;
			float lifeT = Mathf.Clamp01(age / Mathf.Max(p.startLifetime, 0.01f));
			// The direction is taken from the moment of birth, not from now. After the breath
			// turns, older particles keep their inhale or exhale shape and radius profile.
			LookupHistory(birth, out float flowAtBirth, out int dirAtBirth);
			float u = Rand01(seed, 11);
			float speedMul = 1f + (u * 2f - 1f) * speedJitter;

			// This is measured in path fractions, not world units. At full flow (|flowVelocity| =
			// 1) a particle that lives lifeMax seconds gains Δflow = lifeMax, so traveled = 1: one
			// whole path length per lifetime, scaled by speedMul.
			float traveled = (flowDistance - flowAtBirth) * speedMul / lifeMax;

			// Path position t: 0..1 = baked path (beyond 1 = open-end overrun).
			float baseStart = dirAtBirth > 0 ? 1f : 1f + Rand01(seed, 71) * over;
			float z = baseStart + traveled;
			// Past the nose, z is eased exponentially so t approaches 1 + over but never reaches
			// it. With over = 0.6 and z = 1.6, t = 1 + 0.6 × (1 − e⁻¹) ≈ 1.379. Particles
			// therefore pile up softly at the far end instead of running off.
			float t = z > 1f ? 1f + over * (1f - Mathf.Exp(-(z - 1f) / over)) : z;

			// This is 1 for z ≥ 0 and falls linearly to 0 at z = −1/6. Inhaled particles pulled
			// past the lungs end fade out instead of popping.
			float holdAlpha = Mathf.Clamp01(1f + z * 6f);

			float alpha;
			if (t > 1f)
			{
				// Inhale alpha rises from 0 at the nose. Exhale alpha stays 1 until t = 1 +
				// 0.4·over, then reaches 0 at 1 + over.
				float overrunT = Mathf.Clamp01((t - 1f) / over);
				// Inhale: fades in as it moves out.
				// Exhale: smooth dissolve as it drifts away.
				alpha = dirAtBirth < 0 ? Mathf.SmoothStep(0f, 1f, overrunT) : Mathf.Clamp01((1f + over - t) / (over * 0.6f));
			}
			else
			{
				alpha = 1f;
			}

			alpha *= holdAlpha;

			// Particles still inside the baked path stay invisible.
			if (t < 1f) alpha = 0f;

			// Sample the baked path + breathing radius for this position.
			SamplePath(t, over, out Vector3 center, out Vector3 tangent, out Vector3 right, out Vector3 up, out float radius);

			// Past the open end the radius runs from the nose pinch out to the inhale / exhale width.
			if (t > 1f)
			{
				// These are the same units as overrunT. The radius replaces the flared SamplePath
				// radius for the overrun zone only.
				float overrunU = Mathf.Clamp01((t - 1f) / over);   // 0 at nose … 1 at far end
				int lastIdx = radii.Length - 1;
				radius = dirAtBirth < 0
					? Mathf.Lerp(radii[lastIdx] * inhaleNosePinch, inhaleWidth * pathLength, overrunU)
					: Mathf.Lerp(radii[lastIdx] * exhaleNosePinch, exhaleWidth * pathLength, overrunU);
			}

			float angle = Rand01(seed, 23) * twoPi + swirlSpeed * age;
			float sqrtRadial = Mathf.Sqrt(Rand01(seed, 37));
			// Radial spread over the particle's life: exhale widens, inhale narrows.
			float radiusProfile = dirAtBirth > 0
				? sqrtRadial * Mathf.Lerp(0.45f, 1f, lifeT)
				: sqrtRadial * Mathf.Lerp(1f, 0.3f, lifeT);
			float radial = radius * radiusScale * radiusProfile;
			float wobblePhase = Rand01(seed, 53) * 64f;
			float wobbleBudget = wobbleAmplitude * spreadFactor * Mathf.SmoothStep(0f, 1f, lifeT * 3f);
			float wobbleR = (Mathf.PerlinNoise(now * wobbleFrequency + wobblePhase, wobblePhase) - 0.5f) * 2f * wobbleBudget;
			float wobbleB = (Mathf.PerlinNoise(wobblePhase, now * wobbleFrequency + wobblePhase) - 0.5f) * 2f * wobbleBudget;

			Vector3 offset = (right * Mathf.Cos(angle) + up * Mathf.Sin(angle)) * radial;
			p.position = center + offset + right * wobbleR + up * wobbleB;

			// ---- INHALE past the open end: ring around the core, slow drift ----
			if (dirAtBirth < 0 && t > 1f)
			{
				float overrunU = Mathf.Clamp01((t - 1f) / over);
				float coreRadius = Mathf.Lerp(radii[radii.Length - 1] * inhaleNosePinch, inhaleWidth * pathLength, overrunU);
				float coreAngle = Rand01(seed, 97) * twoPi;
				p.position = center + (right * Mathf.Cos(coreAngle) + up * Mathf.Sin(coreAngle)) * coreRadius
					+ right * wobbleR * 0.3f + up * wobbleB * 0.3f;
				p.velocity = ((right * (Rand01(seed, 199) * 2f - 1f) + up * (Rand01(seed, 211) * 2f - 1f))
					.normalized) * (Mathf.Abs(flowVelocity) * speedMul * flush * 0.04f);
			}
		else if (dirAtBirth > 0 && t > 1f)
		{
			// EXHALE: particles ride the breath cone out, then blend to free
				// air on overrun.
				float overT = Mathf.Clamp01((t - 1f) / over);
				// The speed along the tangent blends from full flow to exhaleOutsideSpeed as the
				// particle drifts out.
				Vector3 inZ = tangent * (flowVelocity * speedMul * flush * Mathf.Lerp(1f, exhaleOutsideSpeed, overT));
				Vector3 outZ = (right * (Rand01(seed, 199) * 2f - 1f) + up * (Rand01(seed, 211) * 2f - 1f)).normalized * (Mathf.Abs(flowVelocity) * speedMul * flush * 0.04f);
				p.velocity = Vector3.Lerp(inZ, outZ, overT);
			}
			else
			{
				// Along the tube: particles follow the nearest surface lane of the ribbon.
				float ribbonWind = Rand01(seed, 43) * Mathf.PI * 2f + swirlSpeed * age;
				float nTau = Mathf.Clamp01(t);
				// Lanes are indexed like baked samples, and nTau is clamped. Particles with t < 1
				// still get a lane, even though they are invisible.
				int sIdx = Mathf.Clamp((int)(nTau * (surfaceLanes.Length - 1)), 0, surfaceLanes.Length - 1);
				int nextIdx = Mathf.Min(sIdx + 1, surfaceLanes.Length - 1);
				float lerpT = nTau * (surfaceLanes.Length - 1) - sIdx;

				Vector2 lane1 = GetNearestLaneOffset(sIdx, ribbonWind);
				Vector2 lane2 = GetNearestLaneOffset(nextIdx, ribbonWind);
				Vector2 interpolatedLane = Vector2.Lerp(lane1, lane2, lerpT);

				p.position = center + (right * interpolatedLane.x * radiusScale) + (up * interpolatedLane.y * radiusScale) + right * wobbleR + up * wobbleB;
				p.velocity = tangent * (flowVelocity * speedMul * flush);
			}
			p.startColor = (Color32)new Color(airGradient.r, airGradient.g, airGradient.b, airGradient.a * alpha);
			particles[i] = p;
		}

		ps.SetParticles(particles, liveCount);
	}

	// t in [0,1] along the baked path; returns the breathing tube radius there.
	// Past the open end (t>1) it continues straight along the last tangent and flares.
		private void SamplePath(float t, float over, out Vector3 pos, out Vector3 tangent, out Vector3 right, out Vector3 up, out float radius)
		{
			int last = points.Length - 1;
		if (t > 1f)
		{
			tangent = (points[last] - points[last - 1]).normalized;
			right = rights[last];
			up = ups[last];
			pos = points[last] + tangent * ((t - 1f) * pathLength);
			radius = radii[last] * Mathf.Lerp(1f, openEndFlare, (t - 1f) / over);
			return;
		}
		float f = Mathf.Clamp01(t) * last;
		int i = Mathf.Min((int)f, last - 1);
		float frac = f - i;
		pos = Vector3.LerpUnclamped(points[i], points[i + 1], frac);
		tangent = (points[i + 1] - points[i]).normalized;
		right = Vector3.Lerp(rights[i], rights[i + 1], frac).normalized;
		up = Vector3.Lerp(ups[i], ups[i + 1], frac).normalized;
		radius = Mathf.Lerp(radii[i], radii[i + 1], frac);
	}

	// ---- Flow history (so a respawned particle carries the correct path
	// position + direction for the moment it was born) --------------------

	// ---- History ring: fixed capacity, one sample per frame; the oldest
	// sample is dropped when full.
	private void PushHistory(float now)
	{
		// When the ring is full, the oldest sample is dropped. At 60 frames per second the 2048
		// slots cover about 34 s. Births older than that fall back to the extrapolation in
		// LookupHistory.
		if (historyCount == history.Length) { historyStart = (historyStart + 1) % history.Length; historyCount--; }
		int idx = (historyStart + historyCount) % history.Length;
		// This records the target direction, not the eased velocity. A particle born during a ramp
		// already gets the new direction's behaviour.
		history[idx] = new FlowSample { time = now, flow = flowDistance, dir = (sbyte)(targetDirection > 0f ? 1 : -1) };
		historyCount++;
	}

	// Binary search over the ring for the last sample at or before birth.
	private void LookupHistory(float birth, out float flowAtBirth, out int dirAtBirth)
	{
		// With an empty history, flowAtBirth equals the current flow, so traveled is 0 and the
		// particle sits at its start position.
		if (historyCount == 0) { flowAtBirth = flowDistance; dirAtBirth = targetDirection > 0f ? 1 : -1; return; }
		FlowSample oldest = history[historyStart];
		// For a birth before the oldest sample, flow is extrapolated backwards at unit speed in
		// that sample's direction.
		if (birth <= oldest.time) { flowAtBirth = oldest.flow + (birth - oldest.time) * oldest.dir; dirAtBirth = oldest.dir; return; }
		// This relies on sample times never decreasing, which holds because each push uses
		// Time.time.
		int lo = 0, hi = historyCount - 1;
		while (lo < hi)
		{
			// Rounding mid up guarantees progress when lo = mid; a mid rounded down could loop
			// forever once hi = lo + 1.
			int mid = (lo + hi + 1) >> 1;
			if (history[(historyStart + mid) % history.Length].time <= birth) lo = mid; else hi = mid - 1;
		}
		FlowSample s = history[(historyStart + lo) % history.Length];
		flowAtBirth = s.flow; dirAtBirth = s.dir;
	}

	// Stationary per-particle hash; salted per use rather than stored in the struct.
	private static float Rand01(uint seed, uint salt)
	{
		// The result depends only on seed and salt. A particle's fixed randomSeed therefore gives
		// the same values every frame, and each salt gives an independent value. The low 24 bits
		// fit a float mantissa exactly, giving [0, 1).
		uint x = seed * 2654435761u + salt * 2246822519u;
		x = (x ^ (x >> 16)) * 0x7feb352d;
		x = (x ^ (x >> 15)) * 0x846ca68b;
		x = x ^ (x >> 16);
		return (x & 0xFFFFFF) / (float)0x1000000;
	}

	// ---- Bake: mesh → centerline + tube radii ------------------------------

	private bool BakePath()
	{
		Mesh mesh = guideMesh.sharedMesh;
		if (!mesh.isReadable)
		{
			Debug.LogError($"[SmokePathFlow] Mesh '{mesh.name}' is not Read/Write enabled — cannot bake in a build.", this);
			return false;
		}

		Vector3[] vertices = mesh.vertices;
		Vector2[] uvs = mesh.uv;
		if (uvs == null || uvs.Length != vertices.Length)
		{
			Debug.LogWarning($"[SmokePathFlow] Mesh '{mesh.name}' has no usable UV0 — cannot bake.", this);
			return false;
		}

		float minV = float.MaxValue, maxV = float.MinValue;
		for (int i = 0; i < uvs.Length; i++)
		{
			if (uvs[i].y < minV) minV = uvs[i].y;
			if (uvs[i].y > maxV) maxV = uvs[i].y;
		}
		if (maxV - minV < 0.0001f)
		{
			Debug.LogWarning($"[SmokePathFlow] Mesh '{mesh.name}' has no spread in uv.y — cannot derive a flow path.", this);
			return false;
		}

		Matrix4x4 m = guideMesh.transform.localToWorldMatrix;
		Vector3 origin = guideMesh.transform.position;
		Vector3[] world = new Vector3[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			Vector3 w = m.MultiplyPoint3x4(vertices[i]);
			// Offsets from the guide's origin, expressed in this GameObject's orientation.
			world[i] = transform.InverseTransformDirection(w - origin);
		}

		// Slice the mesh into uv.y bins; the centerline is each slice's vertex
		// average (the average of a ring of tube vertices is the tube center).
		int bins = Mathf.Clamp(bakeBins, 8, 96);
		var sum = new Vector3[bins];
		var count = new int[bins];
		var binOf = new int[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			// The uv.y range is mapped onto bins 0 … bins−1. With 48 bins, a vertex halfway
			// through the range gives 23.5, which rounds to bin 24.
			int b = Mathf.Clamp(Mathf.RoundToInt((uvs[i].y - minV) / (maxV - minV) * (bins - 1)), 0, bins - 1);
			binOf[i] = b;
			sum[b] += world[i];
			count[b]++;
		}

		var means = new System.Collections.Generic.List<Vector3>(bins);
		var binIndex = new int[bins];
		for (int b = 0; b < bins; b++)
		{
			binIndex[b] = -1;
			if (count[b] >= 3)   // a one/two-vertex slice is a cap corner, not the axis
			{
				binIndex[b] = means.Count;
				means.Add(sum[b] / count[b]);
			}
		}
		int n = means.Count;
		if (n < 4)
		{
			Debug.LogWarning("[SmokePathFlow] Too few usable uv.y slices in the guide mesh — cannot bake.", this);
			return false;
		}

		// Box-smooth the vertex means twice (ends clamped), measure the tube
		// radius against the smoothed axis, and only then resample.
		for (int pass = 0; pass < 2; pass++)
		{
			var s = new System.Collections.Generic.List<Vector3>(means);
			// The kernel weights are 1-2-1. Both end means keep their positions on every pass.
			for (int i = 1; i < n - 1; i++) s[i] = (means[i - 1] + means[i] * 2f + means[i + 1]) * 0.25f;
			means = s;
		}
		var radSum = new float[n];
		var radCount = new int[n];
		for (int i = 0; i < vertices.Length; i++)
		{
			int b = binIndex[binOf[i]];
			if (b < 0) continue;
			// The tangent is a central difference of neighbouring means, one-sided at the ends.
			Vector3 tangent = (means[Mathf.Min(b + 1, n - 1)] - means[Mathf.Max(b - 1, 0)]).normalized;
			radSum[b] += Vector3.ProjectOnPlane(world[i] - means[b], tangent).magnitude;
			radCount[b]++;
		}
		var nodeRadius = new float[n];
		for (int i = 0; i < n; i++)
			nodeRadius[i] = radSum[i] / Mathf.Max(radCount[i], 1);

		// Resample equidistantly by chord length.
		var acc = new float[n];
		for (int i = 1; i < n; i++) acc[i] = acc[i - 1] + Vector3.Distance(means[i - 1], means[i]);
		float totalLength = acc[n - 1];
		if (totalLength < 0.0001f)
		{
			Debug.LogWarning("[SmokePathFlow] Baked centerline has near-zero length.", this);
			return false;
		}

		int samples = Mathf.Clamp(bakedSamples, 8, 64);
		var p = new Vector3[samples];
		var r = new float[samples];
		int seg = 0;
		for (int s = 0; s < samples; s++)
		{
			// With a length of 10 and 32 samples, sample s sits at 10 × s / 31 along the chord.
			float d = totalLength * s / (samples - 1);
			while (seg < n - 2 && acc[seg + 1] < d) seg++;
			float span = Mathf.Max(acc[seg + 1] - acc[seg], 1e-6f);
			float fr = Mathf.Clamp01((d - acc[seg]) / span);
			p[s] = Vector3.LerpUnclamped(means[seg], means[seg + 1], fr);
			r[s] = Mathf.LerpUnclamped(nodeRadius[seg], nodeRadius[seg + 1], fr);
		}

		// The reverse is applied before the frames are built, so tangents follow the new
		// direction.
		if (reversePath)
		{
			System.Array.Reverse(p);
			System.Array.Reverse(r);
		}

		// Frame: tangents → oriented normals with parallel transport (no roll
		// twist along the bends), seeded against up (or forward if nearly parallel).
		var T = new Vector3[samples];
		for (int s = 0; s < samples; s++)
			T[s] = (p[Mathf.Min(s + 1, samples - 1)] - p[Mathf.Max(s - 1, 0)]).normalized;

		var R = new Vector3[samples];
		var U = new Vector3[samples];
		// If the first tangent is within about 25° of vertical, forward is used instead, keeping
		// the cross product well defined.
		Vector3 seed = Mathf.Abs(Vector3.Dot(T[0], Vector3.up)) < 0.9f ? Vector3.up : Vector3.forward;
		R[0] = Vector3.Cross(T[0], seed).normalized;
		U[0] = Vector3.Cross(T[0], R[0]);
		for (int s = 1; s < samples; s++)
		{
			// Classic 'Parallel Transport' (rotation minimizing frames)
			Quaternion q = Quaternion.FromToRotation(T[s - 1], T[s]);
			Vector3 prevR = q * R[s - 1];

			// Orthogonalize to remove drift
			prevR = (prevR - T[s] * Vector3.Dot(prevR, T[s])).normalized;

			R[s] = prevR;
			U[s] = Vector3.Cross(T[s], prevR);
		}

		this.points = p;
		this.rights = R;
		this.ups = U;
		this.radii = r;

		float len = 0f;
		for (int i = 1; i < samples; i++) len += Vector3.Distance(p[i - 1], p[i]);
		pathLength = len;
		lastBakedGuideMatrix = guideMesh.transform.localToWorldMatrix;

		// Surface Lanes (2D Offsets) derived from the mesh facets
		surfaceLanes = new Vector2[samples][];
		for (int s = 0; s < samples; s++)
		{
			// Map `s` onto the smoothed mesh slices (mirrored when the path is reversed).
			int mapbin = Mathf.Clamp(Mathf.RoundToInt((float)s / (samples - 1) * (n - 1)), 0, n - 1);
			// The means were never reversed, so the slice index is mirrored to match the reversed
			// samples.
			int targetBin = reversePath ? (n - 1 - mapbin) : mapbin;

			var kept = new System.Collections.Generic.List<Vector2>();
			for (int i = 0; i < vertices.Length; i++)
			{
				int origBin = binIndex[binOf[i]];
				if (origBin != targetBin) continue;

				Vector3 offset = world[i] - means[targetBin];
				float su = Vector3.Dot(offset, R[s]);
				float sv = Vector3.Dot(offset, U[s]);
				kept.Add(new Vector2(su, sv));
			}
			// A lone zero entry means GetNearestLaneOffset always has at least one lane to return.
			surfaceLanes[s] = kept.Count > 0 ? kept.ToArray() : new Vector2[] { Vector2.zero };
		}

		return true;
	}

	private Vector2 GetNearestLaneOffset(int sIdx, float targetAngle)
	{
		Vector2[] lanes = surfaceLanes[sIdx];

		float minDiff = float.MaxValue;
		Vector2 best = Vector2.zero;
		// DeltaAngle wraps the difference, so angles either side of ±180° count as close.
		float targetDeg = targetAngle * Mathf.Rad2Deg;

		for (int i = 0; i < lanes.Length; i++)
		{
			float lAngle = Mathf.Atan2(lanes[i].y, lanes[i].x) * Mathf.Rad2Deg;
			float diff = Mathf.Abs(Mathf.DeltaAngle(lAngle, targetDeg));
			if (diff < minDiff) { minDiff = diff; best = lanes[i]; }
		}
		return best;
	}

	// ---- Editor / runtime helpers ------------------------------------------

	[ContextMenu("Snap Transform to Guide Mesh (aligns PS gizmo with particles)")]
	private void SnapToGuideMesh()
	{
		if (guideMesh == null) guideMesh = FindGuideMesh();
		if (guideMesh == null) { Debug.LogWarning("[SmokePathFlow] No guide mesh found — cannot snap.", this); return; }

		transform.position = guideMesh.transform.position;
		transform.rotation = guideMesh.transform.rotation;
		// Clearing points lets the gizmo rebake even if BakePath fails here.
		points = null; // force bake
		if (guideMesh.sharedMesh != null) BakePath();
		Debug.Log("[SmokePathFlow] Snapped to guide mesh. Move this GO to reposition the whole effect.", this);
	}

	private void ConfigureParticleSystem()
	{
		// Existing particles are cleared before the main settings change.
		ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

		var main = ps.main;
		main.loop = true;
		main.prewarm = true;
		// Local space is required because baked points are in this object's frame and positions
		// are rewritten every frame.
		main.simulationSpace = ParticleSystemSimulationSpace.Local;
		main.startDelay = 0f;
		main.startSpeed = 0f;
		main.gravityModifier = 0f;

		// Flow-driven emission (rate refreshed per frame).
		var emission = ps.emission;
		emission.enabled = true;
		emission.rateOverTime = emissionRate;
		emission.rateOverDistance = 0f;

		// No internal dynamics — LateUpdate owns all movement.
		var shape = ps.shape; shape.enabled = false;
		var velocity = ps.velocityOverLifetime; velocity.enabled = false;
		var noise = ps.noise; noise.enabled = false;
		var force = ps.externalForces; force.enabled = false;
		var trails = ps.trails; trails.enabled = false;
		var inherit = ps.inheritVelocity; inherit.enabled = false;

		ps.Play();
	}

	/// <summary>
	/// Any inspector change clears the path. LateUpdate then does nothing until a rebake, which
	/// OnDrawGizmosSelected performs in edit mode and LateUpdate performs in play mode.
	/// </summary>
	private void OnValidate() { points = null; }

	private void OnDrawGizmosSelected()
	{
		if (!HasBakedPath && !Application.isPlaying)
		{
			if (guideMesh == null) guideMesh = FindGuideMesh();
			if (guideMesh == null || guideMesh.sharedMesh == null || !BakePath()) return;
		}
		if (!HasBakedPath) return;

		Gizmos.color = new Color(0.3f, 0.9f, 1f, 0.9f);
		Vector3 prev = transform.TransformPoint(points[0]);
		for (int i = 1; i < points.Length; i++)
		{
			Vector3 next = transform.TransformPoint(points[i]);
			Gizmos.DrawLine(prev, next);
			// An arrow is drawn at i = 3, 9, 15 and so on.
			if (i % 6 == 3) // a few arrows to read the direction
			{
				Vector3 worldTangent = (next - prev).normalized;
				Vector3 side = transform.TransformDirection(rights[i]) * 0.35f;
				float back = Vector3.Distance(prev, next);
				Gizmos.DrawLine(next, next - worldTangent * back * 0.8f + side * back);
				Gizmos.DrawLine(next, next - worldTangent * back * 0.8f - side * back);
			}
			prev = next;
		}

		Gizmos.color = new Color(0.3f, 0.9f, 1f, 0.35f);
		// Only the x scale is used, so the spheres assume uniform scale.
		float scale = transform.lossyScale.x;
		for (int i = 0; i < points.Length; i += 4)
			Gizmos.DrawWireSphere(transform.TransformPoint(points[i]), radii[i] * radiusScale * scale);
	}
}
