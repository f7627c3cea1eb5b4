using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One ScriptableObject holding every audio resource for a scene: a
/// looping background music plus a list of short effects/short sounds.
/// Create via Assets > Create > WellaLio > Audio Config and assign to the
/// AudioLoader Inspector field of that scene.
/// </summary>
[CreateAssetMenu(fileName = "AudioConfig", menuName = "WellaLio/Audio Config")]
public class AudioConfig : ScriptableObject
{
    [Header("Background Music")]
    public AudioClip bgm;

    [Header("Effects & Short Sounds")]
    public List<SoundEntry> soundEntries;

    /// <summary>
    /// O(1) clip lookup indexed by SoundType value. Built lazily on first
    /// GetClip call. Invalidated by the OnEnable/OnValidate hook.
    /// </summary>
    [System.NonSerialized] private AudioClip[] _lookup;

    /// <summary>
    /// Returns null for any SoundType that has no clip assigned or that lies outside the table.
    /// </summary>
    public AudioClip GetClip(SoundType type)
    {
        // The table is built once and then reused until OnEnable or OnValidate clears it.
        AudioClip[] lookup = _lookup ?? BuildLookup();
        int idx = (int)type;
        // Casting to uint turns a negative index into a very large value, so one comparison
        // rejects both negative and too-large ordinals.
        return (uint)idx < (uint)lookup.Length ? lookup[idx] : null;
    }

    /// <summary>
    /// Builds a table with one slot per SoundType ordinal. A null soundEntries list gives a table
    /// where every slot is null.
    /// </summary>
    private AudioClip[] BuildLookup()
    {
        _lookup = new AudioClip[SoundTypes.Count];
        if (soundEntries == null) return _lookup;

        foreach (var entry in soundEntries)
        {
            // Entries with no clip are skipped, so they never take a slot that a later entry could
            // fill.
            if (entry == null || !entry.clip) continue;
            int idx = (int)entry.type;
            // If two entries share a type, the first one in the list wins.
            if ((uint)idx < (uint)_lookup.Length && _lookup[idx] == null)
                _lookup[idx] = entry.clip;
        }
        return _lookup;
    }

    /// <summary>
    /// Clearing the table here and in OnValidate makes Inspector edits take effect on the next
    /// GetClip call.
    /// </summary>
    private void OnEnable() { _lookup = null; }
    private void OnValidate() { _lookup = null; }

    [System.Serializable]
    public class SoundEntry
    {
        public SoundType type;
        public AudioClip clip;
    }
}

/// <summary>
/// Exposes SoundType.MaxValue + 1 as an int usable in a field initializer.
/// Enum.GetValues reflects the enum's actual values, so this works even
/// if SoundType uses arbitrary ordinals.
/// </summary>
public static class SoundTypes
{
    /// <summary>
    /// Evaluated once, when the type is first initialised. The table is sized from this value, so
    /// an enum member added later is picked up without further edits.
    /// </summary>
    public static readonly int Count = ComputeCount();

    private static int ComputeCount()
    {
        // Starting at 0 keeps the count at least 1. Negative enum values do not raise it, and
        // GetClip never finds them.
        int max = 0;
        foreach (SoundType t in System.Enum.GetValues(typeof(SoundType)))
            max = Mathf.Max(max, (int)t);
        return max + 1;
    }
}
