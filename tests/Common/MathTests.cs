using System;
using System.Runtime.InteropServices;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using Xunit;

namespace WaveEngine.Tests.Common
{
    /// <summary>
    /// The math rules that cameras, transforms, culling and picking rest on: row vectors with the
    /// translation in M41..M43, right-handed views looking down -Z, depth in [0, 1], and colours
    /// laid out as R, G, B, A bytes.
    /// </summary>
    public class MathTests
    {
        private const int Precision = 4;

        [Fact]
        public void APointThroughLookAtAndPerspectiveLandsWhereTheCameraExpects()
        {
            // As Camera3D: an eye at +10 on Z looking at the origin, 90 degrees, square, near 1, far 100.
            Vector3 eye = new Vector3(0, 0, 10), target = Vector3.Zero, up = Vector3.Up;
            Matrix.CreateLookAt(ref eye, ref target, ref up, out Matrix view);
            Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1f, 1f, 100f, out Matrix projection);
            Matrix viewProjection = Matrix.Multiply(view, projection);

            // The view puts the origin 10 units down -Z; the camera's forward is -Z.
            Assert.Equal(new Vector3(0, 0, -10), Vector3.Transform(Vector3.Zero, view));
            Assert.Equal(new Vector3(0, 0, -1), Matrix.Invert(view).Forward);
            Assert.Equal(eye, Matrix.Invert(view).Translation);
            Assert.Equal(0f, projection.M44); // Camera.CalculateRay tells perspective from orthographic by M44.

            // Camera.Project: transform, then divide by the W built from the fourth column.
            Vector3 Ndc(Vector3 p)
            {
                Vector3.Transform(ref p, ref viewProjection, out Vector3 r);
                float w = (p.X * viewProjection.M14) + (p.Y * viewProjection.M24) + (p.Z * viewProjection.M34) + viewProjection.M44;
                return r / w;
            }

            Vector3 near = Ndc(new Vector3(0, 0, 9)), far = Ndc(new Vector3(0, 0, -90)), right = Ndc(new Vector3(5, 5, 0));
            Assert.Equal(0f, near.Z, Precision);
            Assert.Equal(1f, far.Z, Precision);
            Assert.Equal(0.5f, right.X, Precision);
            Assert.Equal(0.5f, right.Y, Precision);
            Assert.Equal(100f / 99f * 0.9f, right.Z, Precision);

            // The frustum of the same matrix culls and finds its near plane.
            var frustum = new BoundingFrustum(viewProjection);
            Assert.True(frustum.Intersects(new BoundingSphere { Center = Vector3.Zero, Radius = 1 }));
            Assert.False(frustum.Intersects(new BoundingSphere { Center = new Vector3(0, 0, 12), Radius = 1 }));
            Assert.False(frustum.Intersects(new BoundingSphere { Center = new Vector3(30, 0, 0), Radius = 1 }));
            Assert.Equal(PlaneIntersectionType.Intersecting, frustum.Near.Intersects(new BoundingSphere { Center = new Vector3(0, 0, 9), Radius = 0.5f }));
            Assert.Equal(PlaneIntersectionType.Back, frustum.Near.Intersects(new BoundingSphere { Center = Vector3.Zero, Radius = 1 }));
            Vector3[] corners = frustum.GetCorners();
            AssertNear(new Vector3(-1, 1, 9), corners[0]);
            AssertNear(new Vector3(1, -1, -0.9f), corners[6] / 100f);
        }

        [Fact]
        public void AnOrthographicViewMapsTheScreenRectangleToClipSpace()
        {
            // As Camera2D: the eye at z = -1 looks at +Z with up = -Y, so screen Y grows downwards.
            Matrix view = Matrix.CreateLookAt(new Vector3(400, 300, -1), new Vector3(400, 300, 0), -Vector3.Up);
            Matrix.CreateOrthographic(800, 600, -1000, 1000, out Matrix projection);
            Matrix viewProjection = view * projection;

            AssertNear(new Vector3(-1, 1, 0.5f), Vector3.Transform(new Vector3(0, 0, -1), viewProjection));
            AssertNear(new Vector3(1, -1, 0.5f), Vector3.Transform(new Vector3(800, 600, -1), viewProjection));
            Assert.Equal(1f, projection.M44);
        }

        [Fact]
        public void AQuaternionGoesToAMatrixAndBack()
        {
            Quaternion rotation = Quaternion.CreateFromYawPitchRoll(0.3f, -0.5f, 1.1f);
            var translation = new Vector3(1, 2, 3);
            Matrix world = Matrix.CreateFromTRS(translation, rotation, new Vector3(2, 3, 4));

            // The world matrix keeps the translation row and gives back the rotation without its scale.
            Assert.Equal(translation, world.Translation);
            AssertSameRotation(rotation, world.Orientation);

            // Rotating by the quaternion and by its matrix agree.
            var v = new Vector3(0.2f, -1.5f, 4f);
            AssertNear(Vector3.Transform(v, rotation), Vector3.TransformNormal(v, Matrix.CreateFromQuaternion(rotation)));

            // Euler angles come back as (pitch, yaw, roll), as the colliders' Rotation properties use them.
            Vector3 euler = Quaternion.ToEuler(rotation);
            AssertNear(new Vector3(-0.5f, 0.3f, 1.1f), euler);
            AssertSameRotation(rotation, Quaternion.CreateFromYawPitchRoll(euler.Y, euler.X, euler.Z));

            // parent * local applies local first, as a matrix product local * parent does.
            Quaternion parent = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);
            Quaternion local = Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathHelper.PiOver2);
            AssertNear(Vector3.TransformNormal(Vector3.UnitY, Matrix.CreateFromQuaternion(local) * Matrix.CreateFromQuaternion(parent)), Vector3.Transform(Vector3.UnitY, parent * local));
            AssertNear(new Vector3(1, 0, 0), Vector3.Transform(Vector3.UnitY, parent * local));
            AssertSameRotation(local, Quaternion.Inverse(parent) * (parent * local));

            // The inverse undoes the world matrix, in place as well.
            Matrix inverse = world;
            inverse.Invert();
            AssertNear(v, Vector3.Transform(Vector3.Transform(v, world), inverse));
        }

        [Fact]
        public void BoundingBoxesMergeAndTransform()
        {
            var a = new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            var b = new BoundingBox(new Vector3(0, 2, -3), new Vector3(4, 3, 0));
            BoundingBox merged = BoundingBox.CreateMerged(a, b);
            Assert.Equal(new Vector3(-1, -1, -3), merged.Min);
            Assert.Equal(new Vector3(4, 3, 1), merged.Max);
            Assert.Equal(new Vector3(1.5f, 1, -1), merged.Center);
            Assert.Equal(new Vector3(2.5f, 2, 2), merged.HalfExtent);

            // Turned a quarter about Z and moved: the box around the turned corners.
            BoundingBox moved = BoundingBox.Transform(b, Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateTranslation(10, 0, 0));
            AssertNear(new Vector3(7, 0, -3), moved.Min);
            AssertNear(new Vector3(8, 4, 0), moved.Max);

            // Corner i and i + 4 share an edge, as LineBatch3D draws them.
            var corners = new Vector3[8];
            b.GetCorners(corners);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(corners[i].X, corners[i + 4].X);
                Assert.Equal(corners[i].Y, corners[i + 4].Y);
                Assert.NotEqual(corners[i].Z, corners[i + 4].Z);
            }
        }

        [Fact]
        public void ARayHitsABoxAndAPlane()
        {
            // An oriented box from a unit box, turned 45 degrees about Y and moved to z = -10.
            BoundingOrientedBox box = BoundingOrientedBox.CreateFromBoundingBox(new BoundingBox(new Vector3(-1), new Vector3(1)));
            box.Center = new Vector3(0, 0, -10);
            box.Orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver4);

            var ray = new Ray(Vector3.Zero, new Vector3(0, 0, -1));
            float? distance = box.Intersects(ref ray);
            Assert.True(distance.HasValue);
            Assert.Equal(10f - (float)Math.Sqrt(2), distance.Value, Precision);
            AssertNear(new Vector3(0, 0, -10 + (float)Math.Sqrt(2)), ray.GetPoint(distance.Value));

            var miss = new Ray(new Vector3(0, 1.5f, 0), new Vector3(0, 0, -1));
            Assert.Null(box.Intersects(ref miss));
            var behind = new Ray(Vector3.Zero, new Vector3(0, 0, 1));
            Assert.Null(box.Intersects(ref behind));
            var inside = new Ray(new Vector3(0, 0, -10), Vector3.UnitX);
            Assert.Equal(0f, box.Intersects(ref inside));

            // A picking ray crosses the plane of a 2D collider at its depth.
            var pick = new Ray(new Vector3(1, 2, 10), Vector3.Normalize(new Vector3(1, 0, -1)));
            pick.IntersectionZPlane(4f, out Vector3 point);
            AssertNear(new Vector3(7, 2, 4), point);
        }

        [Fact]
        public void ColorsPackAsRgbaBytes()
        {
            var color = new Color(0x10, 0x20, 0x30, 0x40);

            // The GL adapter reads RGBA8 pixels straight into Color arrays, and vertex colours are four normalized bytes.
            Assert.Equal(4, Marshal.SizeOf(typeof(Color)));
            var handle = GCHandle.Alloc(new[] { color }, GCHandleType.Pinned);
            try
            {
                var bytes = new byte[4];
                Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, 4);
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0x40 }, bytes);
            }
            finally
            {
                handle.Free();
            }

            // The texture exporter writes ToUnsignedInt and Texture2D reads it back with new Color(uint).
            Assert.Equal(0x40302010u, color.ToUnsignedInt());
            Assert.Equal(color, new Color(color.ToUnsignedInt()));

            // The other ways callers build colours.
            Assert.Equal(new Color(0x80, 0xFF, 0x80, 0xFF), new Color("#80ff80"));
            Assert.Equal(new Color(0xD7, 0xD7, 0xD7, 0xFF), new Color(0xD7));
            Assert.Equal(new Color(255, 128, 0, 255), new Color(1f, 0.5f, 0f));
            Assert.Equal(new Vector4(1, 0, 0, 1), Color.Red.ToVector4());
            var v = new Vector3(0, 1, 2);
            Assert.Equal(new Color(0, 255, 255, 255), Color.FromVector3(ref v));
            Assert.Equal(new Color(128, 128, 128, 128), Color.White * 0.5f);
            Assert.Equal(new Color(128, 128, 128, 255), Color.Lerp(Color.Black, Color.White, 0.5f));
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.X, actual.X, Precision);
            Assert.Equal(expected.Y, actual.Y, Precision);
            Assert.Equal(expected.Z, actual.Z, Precision);
        }

        private static void AssertSameRotation(Quaternion expected, Quaternion actual)
        {
            // q and -q are the same rotation.
            float dot = (expected.X * actual.X) + (expected.Y * actual.Y) + (expected.Z * actual.Z) + (expected.W * actual.W);
            Assert.Equal(1f, Math.Abs(dot), Precision);
        }
    }
}
