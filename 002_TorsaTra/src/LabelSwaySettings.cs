/*
 * Holds the tuning values read by label motion code such as LabelSwaySolver and resolves one
 * shared instance lazily: the first read of Shared loads the asset named by ResourceName from
 * Resources, and if none is found it creates an in-memory instance that carries the field
 * initialisers.
 */
using UnityEngine;

/// <summary>
/// Shared tuning for label motion. Lives in Resources as "LabelSwaySettings"
/// and is picked up automatically, so labels can be adjusted by dropping a
/// modified asset at that path, without a prefab override per label. The
/// inspector values are the defaults applied when no asset is present.
/// </summary>
[CreateAssetMenu(fileName = ResourceName, menuName = "Labels/Label Sway Settings")]
public sealed class LabelSwaySettings : ScriptableObject
{
    /// <summary>
    /// Serves as both the create-menu file name and the Resources.Load path, so an asset only takes
    /// effect if it keeps this name inside a Resources folder.
    /// </summary>
    public const string ResourceName = "LabelSwaySettings";

    [Tooltip("Master switch for every label. Turn off for a 'reduce motion' option or to compare against the static look.")]
    public bool swayEnabled = true;

    /// <summary>
    /// The solver multiplies maxOffset by a per-label intensity to get its limit and shapes the raw
    /// lag as limit * tanh(lag / limit). For example, with a limit of 0.005, a raw lag of 0.005
    /// gives about 0.0038.
    /// </summary>
    [Header("Motion")]
    [Tooltip("Largest drift from rest, in screen heights (0.005 = ~5px at 1080p). Fast drags saturate smoothly toward this instead of clipping.")]
    [Range(0f, 0.03f)] public float maxOffset = 0.005f;

    [Tooltip("How strongly the camera's on-screen motion pushes the label. 1 = the label lags the full camera movement before the limit is applied.")]
    [Range(0f, 2f)] public float gain = 0.45f;

    /// <summary>
    /// At 0.0001 or less, the solver skips the filter and uses the raw motion.
    /// </summary>
    [Tooltip("Seconds over which camera motion is smoothed (two-stage, so the start is an S-curve, not a jump) before it pushes the label position. Higher = softer start of a drag.")]
    [Range(0f, 0.2f)] public float positionInputSmoothing = 0.05f;

    /// <summary>
    /// The solver converts this to an angular speed of 2π times the value, so 3 Hz gives about
    /// 18.85 rad/s.
    /// </summary>
    [Tooltip("Spring speed in Hz. Higher = snappier return to rest.")]
    [Range(0.5f, 8f)] public float frequency = 3f;

    /// <summary>
    /// Enters each spring sub-step as v += (-w²x - 2·damping·w·v)·h.
    /// </summary>
    [Tooltip("0.45 = drifts one way, overshoots once the other way (a smaller swing), then rests in ~0.5s. Raise toward 1 for no overshoot; lower for more back-and-forth.")]
    [Range(0.2f, 1.2f)] public float damping = 0.45f;

    [Tooltip("Per-label spring speed variation (+/- fraction) so labels don't move in lockstep.")]
    [Range(0f, 0.3f)] public float frequencyJitter = 0.12f;

    [Header("Object swing (label hangs from the object's end point)")]
    [Tooltip("ON: the label swings like a pendulum around the arrow's end point (the object), travelling along an arc and turning with it; the arrow line follows because it is driven by the label. OFF: the label just slides by the position offset.")]
    public bool objectSwing = true;

    [Tooltip("Largest swing angle around the object, in degrees. Longer arrows travel further for the same angle.")]
    [Range(0f, 15f)] public float maxObjectSwingDegrees = 6f;

    [Tooltip("Share of the push that moves the label straight toward/away from the object (a pendulum rod can't), 0 = pure arc, 1 = full slide. A little keeps vertical drags alive when the label sits directly above or below the object.")]
    [Range(0f, 1f)] public float objectSwingRadialShare = 0.5f;

    /// <summary>
    /// Acts as a floor on the squared rod length in the swing-angle division. With 0.05, a rod of
    /// 0.02 screen heights is divided by 0.0025 instead of 0.0004.
    /// </summary>
    [Tooltip("Label-to-object distance (in screen heights) below which the swing angle is softened, so labels placed very close to the object don't spin wildly.")]
    [Range(0.01f, 0.3f)] public float objectSwingMinRadius = 0.05f;

    [Header("Rotation (own softer spring, independent of the position sway)")]
    [Tooltip("Roll of the label around its bottom-centre pivot at full swing, in degrees. 0 = no roll.")]
    [Range(0f, 8f)] public float maxRollDegrees = 3f;

    [Tooltip("Slight turn toward/away from the camera (yaw from sideways motion, pitch from up/down motion) at full swing, in degrees. Gives the label a soft 3D lag instead of a flat slide. 0 = off.")]
    [Range(0f, 8f)] public float maxTiltDegrees = 3f;

    /// <summary>
    /// The solver divides this by the position limit, so halving maxOffset or intensity doubles the
    /// rotation push for the same camera motion.
    /// </summary>
    [Tooltip("How strongly camera motion pushes the rotation. The rotation spring is softer so it needs much less than the position gain; raise it and slow drags already reach the full swing (stiff look), lower it and the turn tracks drag speed over a wider range.")]
    [Range(0f, 1f)] public float rotationGain = 0.15f;

    [Tooltip("Rotation spring speed in Hz. Lower than the position spring on purpose, so the turn feels heavier and smoother.")]
    [Range(0.3f, 6f)] public float rotationFrequency = 1.6f;

    [Tooltip("Rotation damping. Higher = fewer swings; 0.55 gives one soft overshoot.")]
    [Range(0.2f, 1.2f)] public float rotationDamping = 0.55f;

    [Tooltip("Seconds over which camera motion is smoothed before it drives the rotation. Removes jitter and sharp starts. 0 = unfiltered.")]
    [Range(0f, 0.3f)] public float rotationInputSmoothing = 0.1f;

    /// <summary>
    /// Compared with the anchor's per-frame move in viewport heights, with the horizontal part
    /// scaled by the camera aspect.
    /// </summary>
    [Header("Safety")]
    [Tooltip("A camera jump bigger than this in one frame (screen heights) is treated as a cut/transition: the sway resets instead of flinging the labels.")]
    [Range(0.02f, 1f)] public float cutThreshold = 0.2f;

    /// <summary>
    /// Unity's overloaded null check below treats a destroyed instance as missing, so it is
    /// reloaded or recreated on the next read.
    /// </summary>
    static LabelSwaySettings _shared;

    /// <summary>The project-wide settings asset, or the built-in defaults if none exists.</summary>
    public static LabelSwaySettings Shared
    {
        get
        {
            if (_shared != null)
                return _shared;

            // Resources.Load returns null when no asset of this type exists at the path.
            _shared = Resources.Load<LabelSwaySettings>(ResourceName);
            if (_shared == null)
            {
                // defaults as declared on the fields
                _shared = CreateInstance<LabelSwaySettings>();
                // DontSave keeps the fallback out of saved scenes and out of
                // Resources.UnloadUnusedAssets.
                _shared.hideFlags = HideFlags.DontSave;
            }

            return _shared;
        }
    }
}
