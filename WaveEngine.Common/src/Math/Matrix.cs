using System;
using System.Runtime.Serialization;

namespace WaveEngine.Common.Math
{
    /// <summary>
    /// A 4x4 matrix for row vectors: a point is transformed as v * M, so the translation is
    /// in M41, M42, M43 and a product A * B applies A first. Views and projections are
    /// right-handed (the camera looks down -Z) and project depth into [0, 1]. The fields are
    /// laid out row by row, M11..M14 first.
    /// </summary>
    [DataContract]
    public struct Matrix : IEquatable<Matrix>
    {
        /// <summary>Row 1, column 1.</summary>
        [DataMember]
        public float M11;

        /// <summary>Row 1, column 2.</summary>
        [DataMember]
        public float M12;

        /// <summary>Row 1, column 3.</summary>
        [DataMember]
        public float M13;

        /// <summary>Row 1, column 4.</summary>
        [DataMember]
        public float M14;

        /// <summary>Row 2, column 1.</summary>
        [DataMember]
        public float M21;

        /// <summary>Row 2, column 2.</summary>
        [DataMember]
        public float M22;

        /// <summary>Row 2, column 3.</summary>
        [DataMember]
        public float M23;

        /// <summary>Row 2, column 4.</summary>
        [DataMember]
        public float M24;

        /// <summary>Row 3, column 1.</summary>
        [DataMember]
        public float M31;

        /// <summary>Row 3, column 2.</summary>
        [DataMember]
        public float M32;

        /// <summary>Row 3, column 3.</summary>
        [DataMember]
        public float M33;

        /// <summary>Row 3, column 4.</summary>
        [DataMember]
        public float M34;

        /// <summary>Row 4, column 1 (translation X).</summary>
        [DataMember]
        public float M41;

        /// <summary>Row 4, column 2 (translation Y).</summary>
        [DataMember]
        public float M42;

        /// <summary>Row 4, column 3 (translation Z).</summary>
        [DataMember]
        public float M43;

        /// <summary>Row 4, column 4.</summary>
        [DataMember]
        public float M44;

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> struct, row by row.
        /// </summary>
        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24, float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            this.M11 = m11; this.M12 = m12; this.M13 = m13; this.M14 = m14;
            this.M21 = m21; this.M22 = m22; this.M23 = m23; this.M24 = m24;
            this.M31 = m31; this.M32 = m32; this.M33 = m33; this.M34 = m34;
            this.M41 = m41; this.M42 = m42; this.M43 = m43; this.M44 = m44;
        }

        /// <summary>
        /// Gets the identity matrix.
        /// </summary>
        public static Matrix Identity => new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);

        /// <summary>
        /// Gets or sets the translation row (M41, M42, M43).
        /// </summary>
        public Vector3 Translation
        {
            get => new Vector3(this.M41, this.M42, this.M43);
            set
            {
                this.M41 = value.X;
                this.M42 = value.Y;
                this.M43 = value.Z;
            }
        }

        /// <summary>
        /// Gets the right direction (the first row).
        /// </summary>
        public Vector3 Right => new Vector3(this.M11, this.M12, this.M13);

        /// <summary>
        /// Gets the left direction (the first row negated).
        /// </summary>
        public Vector3 Left => new Vector3(-this.M11, -this.M12, -this.M13);

        /// <summary>
        /// Gets the up direction (the second row).
        /// </summary>
        public Vector3 Up => new Vector3(this.M21, this.M22, this.M23);

        /// <summary>
        /// Gets the down direction (the second row negated).
        /// </summary>
        public Vector3 Down => new Vector3(-this.M21, -this.M22, -this.M23);

        /// <summary>
        /// Gets the forward direction, -Z: the third row negated.
        /// </summary>
        public Vector3 Forward => new Vector3(-this.M31, -this.M32, -this.M33);

        /// <summary>
        /// Gets the backward direction, +Z: the third row.
        /// </summary>
        public Vector3 Backward => new Vector3(this.M31, this.M32, this.M33);

        /// <summary>
        /// Gets the scale of this matrix: the length of each of its first three rows.
        /// </summary>
        public Vector3 Scale => new Vector3(
            (float)global::System.Math.Sqrt((this.M11 * this.M11) + (this.M12 * this.M12) + (this.M13 * this.M13)),
            (float)global::System.Math.Sqrt((this.M21 * this.M21) + (this.M22 * this.M22) + (this.M23 * this.M23)),
            (float)global::System.Math.Sqrt((this.M31 * this.M31) + (this.M32 * this.M32) + (this.M33 * this.M33)));

        /// <summary>
        /// Gets the rotation of this matrix, with the scale of each row taken out.
        /// </summary>
        public Quaternion Orientation
        {
            get
            {
                float sx = (float)global::System.Math.Sqrt((this.M11 * this.M11) + (this.M12 * this.M12) + (this.M13 * this.M13));
                float sy = (float)global::System.Math.Sqrt((this.M21 * this.M21) + (this.M22 * this.M22) + (this.M23 * this.M23));
                float sz = (float)global::System.Math.Sqrt((this.M31 * this.M31) + (this.M32 * this.M32) + (this.M33 * this.M33));
                float m11 = this.M11 / sx, m12 = this.M12 / sx, m13 = this.M13 / sx;
                float m21 = this.M21 / sy, m22 = this.M22 / sy, m23 = this.M23 / sy;
                float m31 = this.M31 / sz, m32 = this.M32 / sz, m33 = this.M33 / sz;

                Quaternion q;
                float trace = m11 + m22 + m33;
                if (trace > 0f)
                {
                    float s = (float)global::System.Math.Sqrt(trace + 1f) * 2f;
                    q.W = 0.25f * s;
                    q.X = (m23 - m32) / s;
                    q.Y = (m31 - m13) / s;
                    q.Z = (m12 - m21) / s;
                }
                else if (m11 >= m22 && m11 >= m33)
                {
                    float s = (float)global::System.Math.Sqrt(1f + m11 - m22 - m33) * 2f;
                    q.W = (m23 - m32) / s;
                    q.X = 0.25f * s;
                    q.Y = (m12 + m21) / s;
                    q.Z = (m13 + m31) / s;
                }
                else if (m22 > m33)
                {
                    float s = (float)global::System.Math.Sqrt(1f + m22 - m11 - m33) * 2f;
                    q.W = (m31 - m13) / s;
                    q.X = (m12 + m21) / s;
                    q.Y = 0.25f * s;
                    q.Z = (m23 + m32) / s;
                }
                else
                {
                    float s = (float)global::System.Math.Sqrt(1f + m33 - m11 - m22) * 2f;
                    q.W = (m12 - m21) / s;
                    q.X = (m13 + m31) / s;
                    q.Y = (m23 + m32) / s;
                    q.Z = 0.25f * s;
                }

                return q;
            }
        }

        /// <summary>
        /// A rotation around an axis.
        /// </summary>
        /// <param name="axis">The axis; it should be of length one.</param>
        /// <param name="angle">The angle in radians.</param>
        /// <returns>The rotation matrix.</returns>
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            Quaternion rotation = Quaternion.CreateFromAxisAngle(axis, angle);
            CreateFromQuaternion(ref rotation, out Matrix result);
            return result;
        }

        /// <summary>
        /// The rotation matrix of a quaternion.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <returns>The rotation matrix.</returns>
        public static Matrix CreateFromQuaternion(Quaternion rotation)
        {
            CreateFromQuaternion(ref rotation, out Matrix result);
            return result;
        }

        /// <summary>
        /// The rotation matrix of a quaternion.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <param name="result">The rotation matrix.</param>
        public static void CreateFromQuaternion(ref Quaternion rotation, out Matrix result)
        {
            float xx = rotation.X * rotation.X, yy = rotation.Y * rotation.Y, zz = rotation.Z * rotation.Z;
            float xy = rotation.X * rotation.Y, zw = rotation.Z * rotation.W, zx = rotation.Z * rotation.X;
            float yw = rotation.Y * rotation.W, yz = rotation.Y * rotation.Z, xw = rotation.X * rotation.W;
            result.M11 = 1f - (2f * (yy + zz));
            result.M12 = 2f * (xy + zw);
            result.M13 = 2f * (zx - yw);
            result.M14 = 0f;
            result.M21 = 2f * (xy - zw);
            result.M22 = 1f - (2f * (zz + xx));
            result.M23 = 2f * (yz + xw);
            result.M24 = 0f;
            result.M31 = 2f * (zx + yw);
            result.M32 = 2f * (yz - xw);
            result.M33 = 1f - (2f * (yy + xx));
            result.M34 = 0f;
            result.M41 = 0f;
            result.M42 = 0f;
            result.M43 = 0f;
            result.M44 = 1f;
        }

        /// <summary>
        /// A world matrix from translation, rotation and scale: scaled first, then rotated, then moved.
        /// </summary>
        /// <param name="translation">The translation.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>The world matrix.</returns>
        public static Matrix CreateFromTRS(Vector3 translation, Quaternion rotation, Vector3 scale)
        {
            Matrix result = default(Matrix);
            CreateFromTRS(ref translation, ref rotation, ref scale, ref result);
            return result;
        }

        /// <summary>
        /// A world matrix from translation, rotation and scale: scaled first, then rotated, then moved.
        /// </summary>
        /// <param name="translation">The translation.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="result">The world matrix; every field is overwritten.</param>
        public static void CreateFromTRS(ref Vector3 translation, ref Quaternion rotation, ref Vector3 scale, ref Matrix result)
        {
            CreateFromQuaternion(ref rotation, out result);
            result.M11 *= scale.X;
            result.M12 *= scale.X;
            result.M13 *= scale.X;
            result.M21 *= scale.Y;
            result.M22 *= scale.Y;
            result.M23 *= scale.Y;
            result.M31 *= scale.Z;
            result.M32 *= scale.Z;
            result.M33 *= scale.Z;
            result.M41 = translation.X;
            result.M42 = translation.Y;
            result.M43 = translation.Z;
        }

        /// <summary>
        /// A rotation from Euler angles, as <see cref="Quaternion.CreateFromYawPitchRoll"/>.
        /// </summary>
        /// <param name="yaw">The angle around Y, in radians.</param>
        /// <param name="pitch">The angle around X, in radians.</param>
        /// <param name="roll">The angle around Z, in radians.</param>
        /// <param name="result">The rotation matrix.</param>
        public static void CreateFromYawPitchRoll(float yaw, float pitch, float roll, out Matrix result)
        {
            Quaternion rotation = Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll);
            CreateFromQuaternion(ref rotation, out result);
        }

        /// <summary>
        /// A right-handed view matrix: the camera at <paramref name="cameraPosition"/> looks
        /// towards <paramref name="cameraTarget"/>, along its -Z.
        /// </summary>
        /// <param name="cameraPosition">The eye.</param>
        /// <param name="cameraTarget">The point looked at.</param>
        /// <param name="cameraUpVector">The up direction.</param>
        /// <returns>The view matrix.</returns>
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            CreateLookAt(ref cameraPosition, ref cameraTarget, ref cameraUpVector, out Matrix result);
            return result;
        }

        /// <summary>
        /// A right-handed view matrix: the camera at <paramref name="cameraPosition"/> looks
        /// towards <paramref name="cameraTarget"/>, along its -Z.
        /// </summary>
        /// <param name="cameraPosition">The eye.</param>
        /// <param name="cameraTarget">The point looked at.</param>
        /// <param name="cameraUpVector">The up direction.</param>
        /// <param name="result">The view matrix.</param>
        public static void CreateLookAt(ref Vector3 cameraPosition, ref Vector3 cameraTarget, ref Vector3 cameraUpVector, out Matrix result)
        {
            Vector3 zaxis = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 xaxis = Vector3.Normalize(Vector3.Cross(cameraUpVector, zaxis));
            Vector3 yaxis = Vector3.Cross(zaxis, xaxis);
            result.M11 = xaxis.X;
            result.M12 = yaxis.X;
            result.M13 = zaxis.X;
            result.M14 = 0f;
            result.M21 = xaxis.Y;
            result.M22 = yaxis.Y;
            result.M23 = zaxis.Y;
            result.M24 = 0f;
            result.M31 = xaxis.Z;
            result.M32 = yaxis.Z;
            result.M33 = zaxis.Z;
            result.M34 = 0f;
            result.M41 = -Vector3.Dot(xaxis, cameraPosition);
            result.M42 = -Vector3.Dot(yaxis, cameraPosition);
            result.M43 = -Vector3.Dot(zaxis, cameraPosition);
            result.M44 = 1f;
        }

        /// <summary>
        /// A right-handed orthographic projection centred on the view axis; depth goes from 0 at
        /// the near plane to 1 at the far plane.
        /// </summary>
        /// <param name="width">The width of the view volume.</param>
        /// <param name="height">The height of the view volume.</param>
        /// <param name="zNearPlane">The near distance.</param>
        /// <param name="zFarPlane">The far distance.</param>
        /// <returns>The projection.</returns>
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            CreateOrthographic(width, height, zNearPlane, zFarPlane, out Matrix result);
            return result;
        }

        /// <summary>
        /// A right-handed orthographic projection centred on the view axis; depth goes from 0 at
        /// the near plane to 1 at the far plane.
        /// </summary>
        /// <param name="width">The width of the view volume.</param>
        /// <param name="height">The height of the view volume.</param>
        /// <param name="zNearPlane">The near distance.</param>
        /// <param name="zFarPlane">The far distance.</param>
        /// <param name="result">The projection.</param>
        public static void CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane, out Matrix result)
        {
            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;
            CreateOrthographicOffCenter(-halfWidth, halfWidth, -halfHeight, halfHeight, zNearPlane, zFarPlane, out result);
        }

        /// <summary>
        /// A right-handed orthographic projection of the given view volume; depth goes from 0 at
        /// the near plane to 1 at the far plane.
        /// </summary>
        /// <param name="left">The minimum X.</param>
        /// <param name="right">The maximum X.</param>
        /// <param name="bottom">The minimum Y.</param>
        /// <param name="top">The maximum Y.</param>
        /// <param name="zNearPlane">The near distance.</param>
        /// <param name="zFarPlane">The far distance.</param>
        /// <returns>The projection.</returns>
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane, out Matrix result);
            return result;
        }

        /// <summary>
        /// A right-handed orthographic projection of the given view volume; depth goes from 0 at
        /// the near plane to 1 at the far plane.
        /// </summary>
        /// <param name="left">The minimum X.</param>
        /// <param name="right">The maximum X.</param>
        /// <param name="bottom">The minimum Y.</param>
        /// <param name="top">The maximum Y.</param>
        /// <param name="zNearPlane">The near distance.</param>
        /// <param name="zFarPlane">The far distance.</param>
        /// <param name="result">The projection.</param>
        public static void CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane, out Matrix result)
        {
            result = Identity;
            result.M11 = 2f / (right - left);
            result.M22 = 2f / (top - bottom);
            result.M33 = 1f / (zNearPlane - zFarPlane);
            result.M41 = (left + right) / (left - right);
            result.M42 = (top + bottom) / (bottom - top);
            result.M43 = zNearPlane / (zNearPlane - zFarPlane);
        }

        /// <summary>
        /// A right-handed perspective projection; depth goes from 0 at the near plane to 1 at the
        /// far plane, and W is the distance in front of the camera.
        /// </summary>
        /// <param name="fieldOfView">The vertical field of view, in radians.</param>
        /// <param name="aspectRatio">The width divided by the height.</param>
        /// <param name="nearPlaneDistance">The near distance, above 0.</param>
        /// <param name="farPlaneDistance">The far distance.</param>
        /// <param name="result">The projection.</param>
        public static void CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance, out Matrix result)
        {
            float yScale = 1f / (float)global::System.Math.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            result = default(Matrix);
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
        }

        /// <summary>
        /// A right-handed perspective projection of the view volume whose near face is bounded
        /// by the given values; depth goes from 0 at the near plane to 1 at the far plane.
        /// </summary>
        /// <param name="left">The minimum X at the near plane.</param>
        /// <param name="right">The maximum X at the near plane.</param>
        /// <param name="bottom">The minimum Y at the near plane.</param>
        /// <param name="top">The maximum Y at the near plane.</param>
        /// <param name="nearPlaneDistance">The near distance, above 0.</param>
        /// <param name="farPlaneDistance">The far distance.</param>
        /// <param name="result">The projection.</param>
        public static void CreatePerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlaneDistance, float farPlaneDistance, out Matrix result)
        {
            result = default(Matrix);
            result.M11 = 2f * nearPlaneDistance / (right - left);
            result.M22 = 2f * nearPlaneDistance / (top - bottom);
            result.M31 = (left + right) / (right - left);
            result.M32 = (top + bottom) / (top - bottom);
            result.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
        }

        /// <summary>
        /// A rotation around the Y axis, turning +Z towards +X.
        /// </summary>
        /// <param name="radians">The angle.</param>
        /// <returns>The rotation matrix.</returns>
        public static Matrix CreateRotationY(float radians)
        {
            float cos = (float)global::System.Math.Cos(radians), sin = (float)global::System.Math.Sin(radians);
            Matrix result = Identity;
            result.M11 = cos;
            result.M13 = -sin;
            result.M31 = sin;
            result.M33 = cos;
            return result;
        }

        /// <summary>
        /// A rotation around the Z axis, turning +X towards +Y.
        /// </summary>
        /// <param name="radians">The angle.</param>
        /// <returns>The rotation matrix.</returns>
        public static Matrix CreateRotationZ(float radians)
        {
            CreateRotationZ(radians, out Matrix result);
            return result;
        }

        /// <summary>
        /// A rotation around the Z axis, turning +X towards +Y.
        /// </summary>
        /// <param name="radians">The angle.</param>
        /// <param name="result">The rotation matrix.</param>
        public static void CreateRotationZ(float radians, out Matrix result)
        {
            float cos = (float)global::System.Math.Cos(radians), sin = (float)global::System.Math.Sin(radians);
            result = Identity;
            result.M11 = cos;
            result.M12 = sin;
            result.M21 = -sin;
            result.M22 = cos;
        }

        /// <summary>
        /// A scale matrix.
        /// </summary>
        /// <param name="scales">The scale on each axis.</param>
        /// <returns>The scale matrix.</returns>
        public static Matrix CreateScale(Vector3 scales)
        {
            Matrix result = Identity;
            result.M11 = scales.X;
            result.M22 = scales.Y;
            result.M33 = scales.Z;
            return result;
        }

        /// <summary>
        /// A translation matrix.
        /// </summary>
        /// <param name="position">The translation.</param>
        /// <returns>The translation matrix.</returns>
        public static Matrix CreateTranslation(Vector3 position)
        {
            CreateTranslation(position.X, position.Y, position.Z, out Matrix result);
            return result;
        }

        /// <summary>
        /// A translation matrix.
        /// </summary>
        /// <param name="position">The translation.</param>
        /// <param name="result">The translation matrix.</param>
        public static void CreateTranslation(ref Vector3 position, out Matrix result)
        {
            CreateTranslation(position.X, position.Y, position.Z, out result);
        }

        /// <summary>
        /// A translation matrix.
        /// </summary>
        /// <param name="xPosition">The X translation.</param>
        /// <param name="yPosition">The Y translation.</param>
        /// <param name="zPosition">The Z translation.</param>
        /// <returns>The translation matrix.</returns>
        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            CreateTranslation(xPosition, yPosition, zPosition, out Matrix result);
            return result;
        }

        /// <summary>
        /// A translation matrix.
        /// </summary>
        /// <param name="xPosition">The X translation.</param>
        /// <param name="yPosition">The Y translation.</param>
        /// <param name="zPosition">The Z translation.</param>
        /// <param name="result">The translation matrix.</param>
        public static void CreateTranslation(float xPosition, float yPosition, float zPosition, out Matrix result)
        {
            result = Identity;
            result.M41 = xPosition;
            result.M42 = yPosition;
            result.M43 = zPosition;
        }

        /// <summary>
        /// The inverse of a matrix.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <returns>The inverse.</returns>
        public static Matrix Invert(Matrix matrix)
        {
            Invert(ref matrix, out Matrix result);
            return result;
        }

        /// <summary>
        /// The inverse of a matrix, by cofactors. A singular matrix gives non-finite values.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="result">The inverse.</param>
        public static void Invert(ref Matrix matrix, out Matrix result)
        {
            float a = matrix.M11, b = matrix.M12, c = matrix.M13, d = matrix.M14;
            float e = matrix.M21, f = matrix.M22, g = matrix.M23, h = matrix.M24;
            float i = matrix.M31, j = matrix.M32, k = matrix.M33, l = matrix.M34;
            float m = matrix.M41, n = matrix.M42, o = matrix.M43, p = matrix.M44;

            float kp_lo = (k * p) - (l * o), jp_ln = (j * p) - (l * n), jo_kn = (j * o) - (k * n);
            float ip_lm = (i * p) - (l * m), io_km = (i * o) - (k * m), in_jm = (i * n) - (j * m);

            float a11 = (f * kp_lo) - (g * jp_ln) + (h * jo_kn);
            float a12 = -((e * kp_lo) - (g * ip_lm) + (h * io_km));
            float a13 = (e * jp_ln) - (f * ip_lm) + (h * in_jm);
            float a14 = -((e * jo_kn) - (f * io_km) + (g * in_jm));

            float invDet = 1f / ((a * a11) + (b * a12) + (c * a13) + (d * a14));

            float gp_ho = (g * p) - (h * o), fp_hn = (f * p) - (h * n), fo_gn = (f * o) - (g * n);
            float ep_hm = (e * p) - (h * m), eo_gm = (e * o) - (g * m), en_fm = (e * n) - (f * m);
            float gl_hk = (g * l) - (h * k), fl_hj = (f * l) - (h * j), fk_gj = (f * k) - (g * j);
            float el_hi = (e * l) - (h * i), ek_gi = (e * k) - (g * i), ej_fi = (e * j) - (f * i);

            result.M11 = a11 * invDet;
            result.M21 = a12 * invDet;
            result.M31 = a13 * invDet;
            result.M41 = a14 * invDet;

            result.M12 = -((b * kp_lo) - (c * jp_ln) + (d * jo_kn)) * invDet;
            result.M22 = ((a * kp_lo) - (c * ip_lm) + (d * io_km)) * invDet;
            result.M32 = -((a * jp_ln) - (b * ip_lm) + (d * in_jm)) * invDet;
            result.M42 = ((a * jo_kn) - (b * io_km) + (c * in_jm)) * invDet;

            result.M13 = ((b * gp_ho) - (c * fp_hn) + (d * fo_gn)) * invDet;
            result.M23 = -((a * gp_ho) - (c * ep_hm) + (d * eo_gm)) * invDet;
            result.M33 = ((a * fp_hn) - (b * ep_hm) + (d * en_fm)) * invDet;
            result.M43 = -((a * fo_gn) - (b * eo_gm) + (c * en_fm)) * invDet;

            result.M14 = -((b * gl_hk) - (c * fl_hj) + (d * fk_gj)) * invDet;
            result.M24 = ((a * gl_hk) - (c * el_hi) + (d * ek_gi)) * invDet;
            result.M34 = -((a * fl_hj) - (b * el_hi) + (d * ej_fi)) * invDet;
            result.M44 = ((a * fk_gj) - (b * ek_gi) + (c * ej_fi)) * invDet;
        }

        /// <summary>
        /// The product of two matrices: <paramref name="matrix1"/> applied first.
        /// </summary>
        /// <param name="matrix1">The first matrix.</param>
        /// <param name="matrix2">The second matrix.</param>
        /// <returns>The product.</returns>
        public static Matrix Multiply(Matrix matrix1, Matrix matrix2)
        {
            Multiply(ref matrix1, ref matrix2, out Matrix result);
            return result;
        }

        /// <summary>
        /// The product of two matrices: <paramref name="matrix1"/> applied first. The result may
        /// be one of the operands.
        /// </summary>
        /// <param name="matrix1">The first matrix.</param>
        /// <param name="matrix2">The second matrix.</param>
        /// <param name="result">The product.</param>
        public static void Multiply(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            Matrix a = matrix1, b = matrix2;
            result.M11 = (a.M11 * b.M11) + (a.M12 * b.M21) + (a.M13 * b.M31) + (a.M14 * b.M41);
            result.M12 = (a.M11 * b.M12) + (a.M12 * b.M22) + (a.M13 * b.M32) + (a.M14 * b.M42);
            result.M13 = (a.M11 * b.M13) + (a.M12 * b.M23) + (a.M13 * b.M33) + (a.M14 * b.M43);
            result.M14 = (a.M11 * b.M14) + (a.M12 * b.M24) + (a.M13 * b.M34) + (a.M14 * b.M44);
            result.M21 = (a.M21 * b.M11) + (a.M22 * b.M21) + (a.M23 * b.M31) + (a.M24 * b.M41);
            result.M22 = (a.M21 * b.M12) + (a.M22 * b.M22) + (a.M23 * b.M32) + (a.M24 * b.M42);
            result.M23 = (a.M21 * b.M13) + (a.M22 * b.M23) + (a.M23 * b.M33) + (a.M24 * b.M43);
            result.M24 = (a.M21 * b.M14) + (a.M22 * b.M24) + (a.M23 * b.M34) + (a.M24 * b.M44);
            result.M31 = (a.M31 * b.M11) + (a.M32 * b.M21) + (a.M33 * b.M31) + (a.M34 * b.M41);
            result.M32 = (a.M31 * b.M12) + (a.M32 * b.M22) + (a.M33 * b.M32) + (a.M34 * b.M42);
            result.M33 = (a.M31 * b.M13) + (a.M32 * b.M23) + (a.M33 * b.M33) + (a.M34 * b.M43);
            result.M34 = (a.M31 * b.M14) + (a.M32 * b.M24) + (a.M33 * b.M34) + (a.M34 * b.M44);
            result.M41 = (a.M41 * b.M11) + (a.M42 * b.M21) + (a.M43 * b.M31) + (a.M44 * b.M41);
            result.M42 = (a.M41 * b.M12) + (a.M42 * b.M22) + (a.M43 * b.M32) + (a.M44 * b.M42);
            result.M43 = (a.M41 * b.M13) + (a.M42 * b.M23) + (a.M43 * b.M33) + (a.M44 * b.M43);
            result.M44 = (a.M41 * b.M14) + (a.M42 * b.M24) + (a.M43 * b.M34) + (a.M44 * b.M44);
        }

        /// <summary>
        /// The transpose of a matrix.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="result">The transpose; every field is overwritten.</param>
        public static void Transpose(ref Matrix matrix, ref Matrix result)
        {
            Matrix m = matrix;
            result.M11 = m.M11; result.M12 = m.M21; result.M13 = m.M31; result.M14 = m.M41;
            result.M21 = m.M12; result.M22 = m.M22; result.M23 = m.M32; result.M24 = m.M42;
            result.M31 = m.M13; result.M32 = m.M23; result.M33 = m.M33; result.M34 = m.M43;
            result.M41 = m.M14; result.M42 = m.M24; result.M43 = m.M34; result.M44 = m.M44;
        }

        /// <summary>
        /// Inverts this matrix in place.
        /// </summary>
        public void Invert()
        {
            Matrix source = this;
            Invert(ref source, out this);
        }

        /// <inheritdoc />
        public bool Equals(Matrix other)
        {
            return this.M11 == other.M11 && this.M12 == other.M12 && this.M13 == other.M13 && this.M14 == other.M14
                && this.M21 == other.M21 && this.M22 == other.M22 && this.M23 == other.M23 && this.M24 == other.M24
                && this.M31 == other.M31 && this.M32 == other.M32 && this.M33 == other.M33 && this.M34 == other.M34
                && this.M41 == other.M41 && this.M42 == other.M42 && this.M43 == other.M43 && this.M44 == other.M44;
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Matrix other && this.Equals(other);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.M11.GetHashCode() ^ this.M12.GetHashCode() ^ this.M13.GetHashCode() ^ this.M14.GetHashCode()
                ^ this.M21.GetHashCode() ^ this.M22.GetHashCode() ^ this.M23.GetHashCode() ^ this.M24.GetHashCode()
                ^ this.M31.GetHashCode() ^ this.M32.GetHashCode() ^ this.M33.GetHashCode() ^ this.M34.GetHashCode()
                ^ this.M41.GetHashCode() ^ this.M42.GetHashCode() ^ this.M43.GetHashCode() ^ this.M44.GetHashCode();
        }

        /// <summary>The product: the left matrix applied first.</summary>
        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            Multiply(ref matrix1, ref matrix2, out Matrix result);
            return result;
        }

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Matrix matrix1, Matrix matrix2) => matrix1.Equals(matrix2);

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Matrix matrix1, Matrix matrix2) => !matrix1.Equals(matrix2);
    }
}
