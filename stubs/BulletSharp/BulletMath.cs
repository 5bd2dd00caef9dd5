// Stand-in support for the BulletSharp binding that WaveEngine.Bullet calls: the binding works
// on WaveEngine.Common.Math's Vector3, Matrix and Quaternion; these helpers give the stand-in its
// arithmetic on them (row vectors, translation in M41..M43, right-handed rotations), calling
// WaveEngine.Common.Math where it has the operation.
using System;
using WaveEngine.Common.Math;

namespace BulletSharp
{
    internal static class BM
    {
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 One = new Vector3(1, 1, 1);

        public static Vector3 Add(Vector3 a, Vector3 b) => a + b;

        public static Vector3 Sub(Vector3 a, Vector3 b) => a - b;

        public static Vector3 Mul(Vector3 v, float s) => v * s;

        public static Vector3 Mul(Vector3 a, Vector3 b) => a * b;

        public static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(SafeDiv(a.X, b.X), SafeDiv(a.Y, b.Y), SafeDiv(a.Z, b.Z));

        public static float Dot(Vector3 a, Vector3 b) => Vector3.Dot(a, b);

        public static Vector3 Cross(Vector3 a, Vector3 b) => Vector3.Cross(a, b);

        public static float LengthSquared(Vector3 v) => v.LengthSquared();

        public static float Length(Vector3 v) => v.Length();

        public static Vector3 Normalize(Vector3 v) => Vector3.Normalize(v);

        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));

        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        public static float Get(Vector3 v, int i) => v[i];

        public static Vector3 Set(Vector3 v, int i, float value)
        {
            if (i == 0)
            {
                v.X = value;
            }
            else if (i == 1)
            {
                v.Y = value;
            }
            else
            {
                v.Z = value;
            }

            return v;
        }

        public static Matrix Identity() => Matrix.Identity;

        /// <summary>
        /// Product a * b: with row vectors, a is applied first.
        /// </summary>
        public static Matrix Mul(Matrix a, Matrix b) => a * b;

        public static Vector3 TransformPoint(Vector3 v, Matrix m) => Vector3.Transform(v, m);

        public static Vector3 TransformNormal(Vector3 v, Matrix m) => Vector3.TransformNormal(v, m);

        public static Vector3 GetTranslation(Matrix m) => m.Translation;

        public static Matrix WithTranslation(Matrix m, Vector3 t)
        {
            m.Translation = t;
            return m;
        }

        public static Matrix Translation(Vector3 t) => Matrix.CreateTranslation(t);

        /// <summary>
        /// Axis i (0 = X, 1 = Y, 2 = Z) of a frame, in the frame's parent space.
        /// </summary>
        public static Vector3 Axis(Matrix m, int i)
        {
            return i == 0 ? new Vector3(m.M11, m.M12, m.M13) : (i == 1 ? new Vector3(m.M21, m.M22, m.M23) : new Vector3(m.M31, m.M32, m.M33));
        }

        public static Matrix FromAxes(Vector3 x, Vector3 y, Vector3 z, Vector3 origin)
        {
            Matrix m = Identity();
            m.M11 = x.X;
            m.M12 = x.Y;
            m.M13 = x.Z;
            m.M21 = y.X;
            m.M22 = y.Y;
            m.M23 = y.Z;
            m.M31 = z.X;
            m.M32 = z.Y;
            m.M33 = z.Z;
            return WithTranslation(m, origin);
        }

        /// <summary>
        /// The rotation part alone.
        /// </summary>
        public static Matrix Rotation(Matrix m) => FromAxes(Axis(m, 0), Axis(m, 1), Axis(m, 2), Zero);

        /// <summary>
        /// Right-handed rotation of angle radians about a unit axis.
        /// </summary>
        public static Matrix AxisAngle(Vector3 a, float angle) => Matrix.CreateFromAxisAngle(a, angle);

        public static Matrix FromQuaternion(Quaternion q, Vector3 origin) => WithTranslation(Matrix.CreateFromQuaternion(q), origin);

        public static Quaternion ToQuaternion(Matrix m)
        {
            float trace = m.M11 + m.M22 + m.M33;
            float x;
            float y;
            float z;
            float w;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                w = 0.25f * s;
                x = (m.M23 - m.M32) / s;
                y = (m.M31 - m.M13) / s;
                z = (m.M12 - m.M21) / s;
            }
            else if (m.M11 > m.M22 && m.M11 > m.M33)
            {
                float s = (float)Math.Sqrt(1 + m.M11 - m.M22 - m.M33) * 2;
                w = (m.M23 - m.M32) / s;
                x = 0.25f * s;
                y = (m.M12 + m.M21) / s;
                z = (m.M31 + m.M13) / s;
            }
            else if (m.M22 > m.M33)
            {
                float s = (float)Math.Sqrt(1 + m.M22 - m.M11 - m.M33) * 2;
                w = (m.M31 - m.M13) / s;
                x = (m.M12 + m.M21) / s;
                y = 0.25f * s;
                z = (m.M23 + m.M32) / s;
            }
            else
            {
                float s = (float)Math.Sqrt(1 + m.M33 - m.M11 - m.M22) * 2;
                w = (m.M12 - m.M21) / s;
                x = (m.M31 + m.M13) / s;
                y = (m.M23 + m.M32) / s;
                z = 0.25f * s;
            }

            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Inverse of a transform (every transform the stand-in inverts can be inverted).
        /// </summary>
        public static Matrix Invert(Matrix matrix) => Matrix.Invert(matrix);

        /// <summary>
        /// Re-orthonormalizes the rotation of a rigid transform.
        /// </summary>
        public static Matrix Orthonormalize(Matrix m)
        {
            Vector3 x = Normalize(Axis(m, 0));
            Vector3 z = Normalize(Cross(x, Axis(m, 1)));
            Vector3 y = Cross(z, x);
            return FromAxes(x, y, z, GetTranslation(m));
        }

        /// <summary>
        /// R * diag(d) * R^T, with R the body-to-world rotation whose rows of r are the body axes
        /// (for example the world inverse inertia from the local diagonal).
        /// </summary>
        public static Matrix3 InertiaWorld(Matrix r, Vector3 diagonal)
        {
            var result = new Matrix3();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    float sum = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        sum += Get(Axis(r, k), i) * Get(diagonal, k) * Get(Axis(r, k), j);
                    }

                    result[i, j] = sum;
                }
            }

            return result;
        }

        private static float SafeDiv(float a, float b) => b != 0 ? a / b : a;
    }

    /// <summary>
    /// A symmetric-friendly 3x3 matrix acting on column vectors.
    /// </summary>
    internal class Matrix3
    {
        private readonly float[] m = new float[9];

        public float this[int row, int column]
        {
            get => this.m[(row * 3) + column];
            set => this.m[(row * 3) + column] = value;
        }

        public static Matrix3 Diagonal(Vector3 d)
        {
            var r = new Matrix3();
            r[0, 0] = d.X;
            r[1, 1] = d.Y;
            r[2, 2] = d.Z;
            return r;
        }

        /// <summary>
        /// Cross-product matrix: Skew(a) * v = a x v.
        /// </summary>
        public static Matrix3 Skew(Vector3 a)
        {
            var r = new Matrix3();
            r[0, 1] = -a.Z;
            r[0, 2] = a.Y;
            r[1, 0] = a.Z;
            r[1, 2] = -a.X;
            r[2, 0] = -a.Y;
            r[2, 1] = a.X;
            return r;
        }

        public static Matrix3 operator +(Matrix3 a, Matrix3 b)
        {
            var r = new Matrix3();
            for (int i = 0; i < 9; i++)
            {
                r.m[i] = a.m[i] + b.m[i];
            }

            return r;
        }

        public static Matrix3 operator -(Matrix3 a, Matrix3 b)
        {
            var r = new Matrix3();
            for (int i = 0; i < 9; i++)
            {
                r.m[i] = a.m[i] - b.m[i];
            }

            return r;
        }

        public static Matrix3 operator *(Matrix3 a, float s)
        {
            var r = new Matrix3();
            for (int i = 0; i < 9; i++)
            {
                r.m[i] = a.m[i] * s;
            }

            return r;
        }

        public static Matrix3 operator *(Matrix3 a, Matrix3 b)
        {
            var r = new Matrix3();
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    r[i, j] = (a[i, 0] * b[0, j]) + (a[i, 1] * b[1, j]) + (a[i, 2] * b[2, j]);
                }
            }

            return r;
        }

        public static Vector3 operator *(Matrix3 a, Vector3 v)
        {
            return new Vector3(
                (a[0, 0] * v.X) + (a[0, 1] * v.Y) + (a[0, 2] * v.Z),
                (a[1, 0] * v.X) + (a[1, 1] * v.Y) + (a[1, 2] * v.Z),
                (a[2, 0] * v.X) + (a[2, 1] * v.Y) + (a[2, 2] * v.Z));
        }

        /// <summary>
        /// Solves this * x = b; zero when the matrix is singular.
        /// </summary>
        public Vector3 Solve(Vector3 b)
        {
            float det = (this[0, 0] * ((this[1, 1] * this[2, 2]) - (this[1, 2] * this[2, 1])))
                - (this[0, 1] * ((this[1, 0] * this[2, 2]) - (this[1, 2] * this[2, 0])))
                + (this[0, 2] * ((this[1, 0] * this[2, 1]) - (this[1, 1] * this[2, 0])));
            if (Math.Abs(det) < 1e-20f)
            {
                return BM.Zero;
            }

            float inv = 1f / det;
            var r = new Matrix3();
            r[0, 0] = ((this[1, 1] * this[2, 2]) - (this[1, 2] * this[2, 1])) * inv;
            r[0, 1] = ((this[0, 2] * this[2, 1]) - (this[0, 1] * this[2, 2])) * inv;
            r[0, 2] = ((this[0, 1] * this[1, 2]) - (this[0, 2] * this[1, 1])) * inv;
            r[1, 0] = ((this[1, 2] * this[2, 0]) - (this[1, 0] * this[2, 2])) * inv;
            r[1, 1] = ((this[0, 0] * this[2, 2]) - (this[0, 2] * this[2, 0])) * inv;
            r[1, 2] = ((this[0, 2] * this[1, 0]) - (this[0, 0] * this[1, 2])) * inv;
            r[2, 0] = ((this[1, 0] * this[2, 1]) - (this[1, 1] * this[2, 0])) * inv;
            r[2, 1] = ((this[0, 1] * this[2, 0]) - (this[0, 0] * this[2, 1])) * inv;
            r[2, 2] = ((this[0, 0] * this[1, 1]) - (this[0, 1] * this[1, 0])) * inv;
            return r * b;
        }

        /// <summary>
        /// As a row-vector Matrix (the transpose, with a unit M44).
        /// </summary>
        public Matrix ToMatrix()
        {
            return BM.FromAxes(
                new Vector3(this[0, 0], this[1, 0], this[2, 0]),
                new Vector3(this[0, 1], this[1, 1], this[2, 1]),
                new Vector3(this[0, 2], this[1, 2], this[2, 2]),
                BM.Zero);
        }
    }
}
