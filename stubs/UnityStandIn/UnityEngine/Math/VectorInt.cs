// Stand-in for UnityEngine (core module): Vector2Int, Vector3Int. Plain, real math; written from the scripts' calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        int m_X;
        int m_Y;

        public Vector2Int(int x, int y) { m_X = x; m_Y = y; }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }

        public static Vector2Int zero => new Vector2Int(0, 0);
        public static Vector2Int one => new Vector2Int(1, 1);
        public static Vector2Int up => new Vector2Int(0, 1);
        public static Vector2Int down => new Vector2Int(0, -1);
        public static Vector2Int left => new Vector2Int(-1, 0);
        public static Vector2Int right => new Vector2Int(1, 0);

        public int this[int index]
        {
            get => index == 0 ? m_X : index == 1 ? m_Y : throw new IndexOutOfRangeException("Invalid Vector2Int index!");
            set
            {
                if (index == 0) m_X = value;
                else if (index == 1) m_Y = value;
                else throw new IndexOutOfRangeException("Invalid Vector2Int index!");
            }
        }

        public void Set(int x, int y) { m_X = x; m_Y = y; }
        public int sqrMagnitude => m_X * m_X + m_Y * m_Y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.m_X + b.m_X, a.m_Y + b.m_Y);
        public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.m_X - b.m_X, a.m_Y - b.m_Y);
        public static Vector2Int operator -(Vector2Int a) => new Vector2Int(-a.m_X, -a.m_Y);
        public static Vector2Int operator *(Vector2Int a, int b) => new Vector2Int(a.m_X * b, a.m_Y * b);
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.m_X == b.m_X && a.m_Y == b.m_Y;
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.m_X, v.m_Y);
        public static explicit operator Vector3Int(Vector2Int v) => new Vector3Int(v.m_X, v.m_Y, 0);

        public bool Equals(Vector2Int other) => this == other;
        public override bool Equals(object other) => other is Vector2Int v && this == v;
        public override int GetHashCode() => m_X.GetHashCode() ^ (m_Y.GetHashCode() << 2);
        public override string ToString() => "(" + m_X + ", " + m_Y + ")";
    }

    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        int m_X;
        int m_Y;
        int m_Z;

        public Vector3Int(int x, int y, int z) { m_X = x; m_Y = y; m_Z = z; }
        public Vector3Int(int x, int y) { m_X = x; m_Y = y; m_Z = 0; }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }
        public int z { get => m_Z; set => m_Z = value; }

        public static Vector3Int zero => new Vector3Int(0, 0, 0);
        public static Vector3Int one => new Vector3Int(1, 1, 1);

        public int this[int index]
        {
            get => index == 0 ? m_X : index == 1 ? m_Y : index == 2 ? m_Z : throw new IndexOutOfRangeException("Invalid Vector3Int index!");
            set
            {
                if (index == 0) m_X = value;
                else if (index == 1) m_Y = value;
                else if (index == 2) m_Z = value;
                else throw new IndexOutOfRangeException("Invalid Vector3Int index!");
            }
        }

        public void Set(int x, int y, int z) { m_X = x; m_Y = y; m_Z = z; }
        public int sqrMagnitude => m_X * m_X + m_Y * m_Y + m_Z * m_Z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new Vector3Int(a.m_X + b.m_X, a.m_Y + b.m_Y, a.m_Z + b.m_Z);
        public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new Vector3Int(a.m_X - b.m_X, a.m_Y - b.m_Y, a.m_Z - b.m_Z);
        public static Vector3Int operator -(Vector3Int a) => new Vector3Int(-a.m_X, -a.m_Y, -a.m_Z);
        public static Vector3Int operator *(Vector3Int a, int b) => new Vector3Int(a.m_X * b, a.m_Y * b, a.m_Z * b);
        public static bool operator ==(Vector3Int a, Vector3Int b) => a.m_X == b.m_X && a.m_Y == b.m_Y && a.m_Z == b.m_Z;
        public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);

        public static implicit operator Vector3(Vector3Int v) => new Vector3(v.m_X, v.m_Y, v.m_Z);
        public static explicit operator Vector2Int(Vector3Int v) => new Vector2Int(v.m_X, v.m_Y);

        public bool Equals(Vector3Int other) => this == other;
        public override bool Equals(object other) => other is Vector3Int v && this == v;
        public override int GetHashCode() => m_X.GetHashCode() ^ (m_Y.GetHashCode() << 4) ^ (m_Z.GetHashCode() >> 4);
        public override string ToString() => "(" + m_X + ", " + m_Y + ", " + m_Z + ")";
    }
}
