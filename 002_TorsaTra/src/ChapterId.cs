/*
 * Wraps a chapter's integer id in a serializable value type whose equality, hash and text all come
 * from that single integer.
 */
using System;
using UnityEngine;

[Serializable]
public struct ChapterId : IEquatable<ChapterId>
{
    [SerializeField]
    private int value;

    public int Value => value;

    public ChapterId(int value)
    {
        this.value = value;
    }

    /// <summary>
    /// Conversion is implicit in one direction only; an int becomes a ChapterId only through the
    /// constructor.
    /// </summary>
    public static implicit operator int(ChapterId id) => id.value;

    public bool Equals(ChapterId other) => value == other.value;

    public override bool Equals(object obj) => obj is ChapterId other && Equals(other);

    public override int GetHashCode() => value;

    public override string ToString() => value.ToString();
}
