/*
 * Turns UI callbacks into field writes on the mirror model, renderer, ray-mode and object-mode
 * components, clamping most values before storing them. Any null reference makes the matching
 * setters do nothing. A preset writes many of these fields at once, using the same limits as the
 * single setters.
 */
using UnityEngine;

namespace MirrorSim
{
	[DisallowMultipleComponent]
	public sealed class MirrorUIController : MonoBehaviour
	{
		[Header("References")]
		public MirrorModel model;
		public MirrorRenderer renderer;
		public RayModeController rayMode;
		public ObjectModeController objectMode;

		[Header("Presets")]
		public Preset[] presets;

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor. It looks only on
		/// this GameObject, so components placed elsewhere must be assigned by hand.
		/// </summary>
		void Reset()
		{
			model = GetComponent<MirrorModel>();
			renderer = GetComponent<MirrorRenderer>();
			rayMode = GetComponent<RayModeController>();
			objectMode = GetComponent<ObjectModeController>();
		}

		// UI Events
		public void SetModeRay(bool on)
		{
			// Each mode toggle sets the other mode to the opposite value, so SetModeRay(false)
			// turns object mode on.
			if (rayMode != null) rayMode.enabledRayMode = on;
			if (objectMode != null) objectMode.enabledObjectMode = !on;
		}

		public void SetModeObject(bool on)
		{
			if (objectMode != null) objectMode.enabledObjectMode = on;
			if (rayMode != null) rayMode.enabledRayMode = !on;
		}

		public void SetSurfaceType(int surfaceTypeIndex)
		{
			if (model == null) return;
			// The index is clamped to the number of enum values before the cast. With three
			// surface types, 7 becomes 2 and -1 becomes 0.
			model.surfaceType = (MirrorModel.SurfaceType)Mathf.Clamp(surfaceTypeIndex, 0, System.Enum.GetValues(typeof(MirrorModel.SurfaceType)).Length - 1);
		}

		public void SetRadius(float r)
		{
			if (model == null) return;
			// The radius has no bound here; it is stored as given.
			model.radius = r;
		}

		public void SetAperture(float a)
		{
			if (model == null) return;
			model.aperture = Mathf.Max(0.01f, a);
		}

		public void SetRayCount(float value)
		{
			if (rayMode == null) return;
			// The slider value is rounded first, then clamped: 4.6 becomes 5 and 40 becomes 31.
			rayMode.rayCount = Mathf.Clamp(Mathf.RoundToInt(value), 1, 31);
		}

		public void SetRaySpacing(float s)
		{
			if (rayMode == null) return;
			rayMode.raySpacing = Mathf.Max(0.001f, s);
		}

		public void SetIncomingAngle(float degrees)
		{
			if (rayMode == null) return;
			rayMode.incomingAngleDeg = Mathf.Clamp(degrees, -45f, 45f);
		}

		public void SetObjectDistance(float u)
		{
			if (objectMode == null) return;
			objectMode.objectDistanceU = Mathf.Max(0.05f, u);
		}

		public void SetObjectHeight(float h)
		{
			if (objectMode == null) return;
			objectMode.objectHeightH = Mathf.Max(0.05f, h);
		}

		public void SetShowLabels(bool on)
		{
			if (renderer == null) return;
			renderer.showLabels = on;
		}

		public void SetShowConstructionRays(bool on)
		{
			// One toggle drives both the construction rays in object mode and the special rays in
			// ray mode.
			if (objectMode != null) objectMode.showConstructionRays = on;
			if (rayMode != null) rayMode.showSpecialRays = on;
		}

		public void ApplyPreset(int index)
		{
			if (presets == null || presets.Length == 0) return;
			// An out-of-range index picks the nearest preset instead of failing, so -1 selects the
			// first preset.
			index = Mathf.Clamp(index, 0, presets.Length - 1);
			var p = presets[index];

			if (model != null)
			{
				model.surfaceType = p.surfaceType;
				model.radius = p.radius;
				model.aperture = Mathf.Max(0.01f, p.aperture);
			}

			if (rayMode != null)
			{
				// Preset mode flags are written independently, so unlike the mode setters a preset
				// can enable both modes or neither.
				rayMode.enabledRayMode = p.rayModeEnabled;
				rayMode.rayCount = Mathf.Clamp(p.rayCount, 1, 31);
				rayMode.raySpacing = Mathf.Max(0.001f, p.raySpacing);
				rayMode.incomingAngleDeg = Mathf.Clamp(p.incomingAngleDeg, -45f, 45f);
			}

			if (objectMode != null)
			{
				objectMode.enabledObjectMode = p.objectModeEnabled;
				objectMode.objectDistanceU = Mathf.Max(0.05f, p.objectU);
				objectMode.objectHeightH = Mathf.Max(0.05f, p.objectH);
			}
		}

		[System.Serializable]
		public struct Preset
		{
			public string name;
			public MirrorModel.SurfaceType surfaceType;
			public float radius;
			public float aperture;
			public bool rayModeEnabled;
			public bool objectModeEnabled;
			public float objectU; // distance from P (positive along -axis)
			public float objectH; // height along Y
			public int rayCount;
			public float raySpacing; // between ray start points along axis
			public float incomingAngleDeg; // ray slope relative to -axis direction
		}
	}
}
