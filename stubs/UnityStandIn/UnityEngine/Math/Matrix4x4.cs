// Stand-in for UnityEngine (core module): Matrix4x4. Plain, real math; written from the scripts' calls.
// Fields are mRC (row, column); points are column vectors, translation sits in column 3.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
            m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
            m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
            m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
        }

        public static Matrix4x4 zero => new Matrix4x4();

        public static Matrix4x4 identity => new Matrix4x4(
            new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f));

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        // Column-major index: row + column * 4.
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
        public Vector4 GetRow(int index) => new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

        public void SetColumn(int index, Vector4 column)
        {
            this[0, index] = column.x; this[1, index] = column.y; this[2, index] = column.z; this[3, index] = column.w;
        }

        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x; this[index, 1] = row.y; this[index, 2] = row.z; this[index, 3] = row.w;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    r[row, col] = a[row, 0] * b[0, col] + a[row, 1] * b[1, col] + a[row, 2] * b[2, col] + a[row, 3] * b[3, col];
            return r;
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(
            m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
            m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
            m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
            m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);

        /// <summary>
        /// This stub compares all sixteen entries exactly. Unity's == compares the four columns as
        /// Vector4 values, which tolerates tiny differences, so two matrices Unity treats as equal
        /// can be unequal here. isIdentity depends on this operator and is just as strict.
        /// </summary>
        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs) => lhs.Equals(rhs);
        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !lhs.Equals(rhs);

        // Full projective transform, divided by w.
        public Vector3 MultiplyPoint(Vector3 point)
        {
            Vector4 r = this * new Vector4(point.x, point.y, point.z, 1f);
            // A zero w leaves the point undivided in this stub, whereas Unity's MultiplyPoint
            // divides by w unconditionally and gives infinite or NaN components there.
            float w = r.w == 0f ? 1f : 1f / r.w;
            return new Vector3(r.x * w, r.y * w, r.z * w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(
            m00 * point.x + m01 * point.y + m02 * point.z + m03,
            m10 * point.x + m11 * point.y + m12 * point.z + m13,
            m20 * point.x + m21 * point.y + m22 * point.z + m23);

        public Vector3 MultiplyVector(Vector3 vector) => new Vector3(
            m00 * vector.x + m01 * vector.y + m02 * vector.z,
            m10 * vector.x + m11 * vector.y + m12 * vector.z,
            m20 * vector.x + m21 * vector.y + m22 * vector.z);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
            return new Matrix4x4(new Vector4(r.x * s.x, r.y * s.x, r.z * s.x, 0f), new Vector4(u.x * s.y, u.y * s.y, u.z * s.y, 0f),
                new Vector4(f.x * s.z, f.y * s.z, f.z * s.z, 0f), new Vector4(pos.x, pos.y, pos.z, 1f));
        }

        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) => this = TRS(pos, q, s);
        public static Matrix4x4 Translate(Vector3 vector) => TRS(vector, Quaternion.identity, Vector3.one);
        public static Matrix4x4 Rotate(Quaternion q) => TRS(Vector3.zero, q, Vector3.one);
        public static Matrix4x4 Scale(Vector3 vector) => TRS(Vector3.zero, Quaternion.identity, vector);

        public Matrix4x4 transpose
        {
            get
            {
                Matrix4x4 t = new Matrix4x4();
                for (int row = 0; row < 4; row++)
                    for (int col = 0; col < 4; col++)
                        t[row, col] = this[col, row];
                return t;
            }
        }

        public float determinant => Determinant(this);

        public static float Determinant(Matrix4x4 m)
        {
            float d = 0f;
            for (int col = 0; col < 4; col++)
                d += (col % 2 == 0 ? 1f : -1f) * m[0, col] * Minor(m, 0, col);
            return d;
        }

        // Adjugate over determinant; zero when the matrix is singular.
        public Matrix4x4 inverse
        {
            get
            {
                float det = Determinant(this);
                if (det == 0f) return zero;
                Matrix4x4 inv = new Matrix4x4();
                for (int row = 0; row < 4; row++)
                    for (int col = 0; col < 4; col++)
                        inv[col, row] = ((row + col) % 2 == 0 ? 1f : -1f) * Minor(this, row, col) / det;
                return inv;
            }
        }

        public static Matrix4x4 Inverse(Matrix4x4 m) => m.inverse;
        public static Matrix4x4 Transpose(Matrix4x4 m) => m.transpose;

        static float Minor(Matrix4x4 m, int skipRow, int skipCol)
        {
            float[] a = new float[9];
            int n = 0;
            for (int row = 0; row < 4; row++)
            {
                if (row == skipRow) continue;
                for (int col = 0; col < 4; col++)
                    if (col != skipCol) a[n++] = m[row, col];
            }
            return a[0] * (a[4] * a[8] - a[5] * a[7]) - a[1] * (a[3] * a[8] - a[5] * a[6]) + a[2] * (a[3] * a[7] - a[4] * a[6]);
        }

        public bool isIdentity => this == identity;

        public Vector3 lossyScale
        {
            get
            {
                float sx = ((Vector3)GetColumn(0)).magnitude, sy = ((Vector3)GetColumn(1)).magnitude, sz = ((Vector3)GetColumn(2)).magnitude;
                if (Determinant(this) < 0f) sx = -sx;
                return new Vector3(sx, sy, sz);
            }
        }

        public Quaternion rotation
        {
            get
            {
                Vector3 s = lossyScale;
                Vector3 r = (Vector3)GetColumn(0) / (s.x == 0f ? 1f : s.x);
                Vector3 u = (Vector3)GetColumn(1) / (s.y == 0f ? 1f : s.y);
                Vector3 f = (Vector3)GetColumn(2) / (s.z == 0f ? 1f : s.z);
                return Quaternion.FromMatrixColumns(r, u, f);
            }
        }

        public bool Equals(Matrix4x4 other)
        {
            for (int i = 0; i < 16; i++) if (this[i] != other[i]) return false;
            return true;
        }

        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);

        public override int GetHashCode()
        {
            int h = 0;
            for (int i = 0; i < 16; i++) h = h * 31 + this[i].GetHashCode();
            return h;
        }

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F5";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            string s = "";
            for (int row = 0; row < 4; row++)
                s += this[row, 0].ToString(format, formatProvider) + "\t" + this[row, 1].ToString(format, formatProvider) + "\t"
                    + this[row, 2].ToString(format, formatProvider) + "\t" + this[row, 3].ToString(format, formatProvider) + "\n";
            return s;
        }
    }
}
