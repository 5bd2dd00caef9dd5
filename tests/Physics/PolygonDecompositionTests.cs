using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.Physics
{
    /// <summary>
    /// Polygon colliders of WaveEngine.Framework built as a game builds them: from the alpha of their texture.
    /// The Box2D back end traces the outline of the solid pixels and the Bayazit decomposer splits
    /// it into the convex pieces that become the fixtures of the rigid body.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class PolygonDecompositionTests
    {
        public static IEnumerable<object[]> ConcaveShapes()
        {
            // A U: the cuts go from each reflex corner to a vertex it sees.
            yield return new object[] { "U", 30, 30, new Func<int, int, bool>((x, y) => x < 10 || x >= 20 || y >= 20) };

            // A notch whose reflex tip sees no vertex between its edges' extensions: the cut ends
            // at a new point on the opposite edge.
            yield return new object[] { "Notch", 40, 20, new Func<int, int, bool>((x, y) => y >= 10 - (2.5f * Math.Abs(x - 20))) };

            // A disk: more outline vertices than a Box2D polygon may have.
            yield return new object[] { "Disk", 32, 32, new Func<int, int, bool>((x, y) => ((x - 15.5f) * (x - 15.5f)) + ((y - 15.5f) * (y - 15.5f)) < 15 * 15) };
        }

        [Theory]
        [MemberData(nameof(ConcaveShapes))]
        public void TextureOutlineBecomesConvexFixturesCoveringIt(string name, int width, int height, Func<int, int, bool> solid)
        {
            PolygonCollider2D collider = CreatePolygonCollider(name, width, height, solid);

            var shape = (IPolygonColliderShape2D)collider.PhysicColliderShape;
            float outlineArea = Math.Abs(Area(collider.Vertices));
            int solidPixels = Enumerable.Range(0, width * height).Count(i => solid(i % width, i / width));
            Assert.InRange(outlineArea, 0.8f * solidPixels, solidPixels);

            List<List<Vector2>> pieces = shape.Data;
            Assert.True(pieces.Count > 1);
            foreach (List<Vector2> piece in pieces)
            {
                Assert.InRange(piece.Count, 3, 8);
                for (int i = 0; i < piece.Count; i++)
                {
                    Assert.True(Turn(piece[i], piece[(i + 1) % piece.Count], piece[(i + 2) % piece.Count]) >= -1e-3f, "a piece turns right");
                }
            }

            float piecesArea = pieces.Sum(p => Area(p.ToArray()));
            Assert.Equal(outlineArea, piecesArea, 2);

            // Density 1: the body weighs the pieces' area, in square meters of 100 pixels.
            Assert.InRange(collider.RigidBody.Mass / (piecesArea / (100 * 100)), 0.999f, 1.001f);
        }

        [Fact]
        public void TextureLineTooThinForAPolygonGivesNoPieceAndNoFixture()
        {
            PolygonCollider2D collider = CreatePolygonCollider("Line", 20, 5, (x, y) => y == 2);

            var shape = (IPolygonColliderShape2D)collider.PhysicColliderShape;
            Assert.Empty(shape.Data);
            Assert.Null(collider.PhysicCollider.InternalCollider);
        }

        /// <summary>
        /// Adds the texture as the exporter writes it (RGBA8, one level) to the content, and a
        /// dynamic body with a polygon collider over it, drawn at the texture's size, to a scene.
        /// </summary>
        private static PolygonCollider2D CreatePolygonCollider(string name, int width, int height, Func<int, int, bool> solid)
        {
            string path = "Content/" + name + ".wpk";
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((int)PixelFormat.R8G8B8A8);
                writer.Write(width);
                writer.Write(height);
                writer.Write(false);
                writer.Write((int)TextureAddressMode.Clamp);
                writer.Write((int)TextureAddressMode.Clamp);
                writer.Write((int)TextureAddressMode.Clamp);
                writer.Write(0u);
                writer.Write((int)ComparisonFunction.Never);
                writer.Write((int)TextureFilter.MinPointMagPointMipPoint);
                writer.Write(1);
                writer.Write(float.MaxValue);
                writer.Write(0f);
                writer.Write(0f);
                writer.Write(1);
                writer.Write(width * height * 4);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        writer.Write(solid(x, y) ? 0xffffffffu : 0x00ffffffu);
                    }
                }

                writer.Flush();
                FrameworkEnvironment.ContentFiles[path] = stream.ToArray();
            }

            var scene = FrameworkEnvironment.CreateInitializedScene();
            var collider = new PolygonCollider2D { TexturePath = path, Density = 1 };
            scene.EntityManager.Add(new Entity(name)
                .AddComponent(new Transform2D { Rectangle = new RectangleF(0, 0, width, height) })
                .AddComponent(new RigidBody2D())
                .AddComponent(collider));
            return collider;
        }

        private static float Turn(Vector2 a, Vector2 b, Vector2 c) => ((b.X - a.X) * (c.Y - a.Y)) - ((c.X - a.X) * (b.Y - a.Y));

        private static float Area(Vector2[] polygon)
        {
            float area = 0;
            for (int i = 0; i < polygon.Length; i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[(i + 1) % polygon.Length];
                area += (a.X * b.Y) - (b.X * a.Y);
            }

            return area / 2;
        }
    }
}
