using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Box2D;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using Xunit;

namespace WaveEngine.Tests.Physics
{
    /// <summary>
    /// Polygon colliders built from vertices through the Box2D back end: the outline is split by
    /// the Bayazit decomposer into the convex pieces that become the collider's fixtures.
    /// </summary>
    public class PolygonDecompositionTests
    {
        public static IEnumerable<object[]> ConcaveOutlines()
        {
            // A U: the cuts go from each reflex corner to a vertex it sees.
            yield return new object[] { new[] { V(0, 0), V(30, 0), V(30, 30), V(20, 30), V(20, 10), V(10, 10), V(10, 30), V(0, 30) } };

            // A notch whose reflex corner sees no vertex between its edges' extensions: the cut
            // ends at a new point on the opposite edge. Given clockwise.
            yield return new object[] { new[] { V(0, 20), V(18, 20), V(20, 15), V(22, 20), V(40, 20), V(40, 0), V(0, 0) } };

            // A convex 16-gon: more vertices than a Box2D polygon may have.
            yield return new object[] { Enumerable.Range(0, 16).Select(i => V(10 * (float)Math.Cos(i * Math.PI / 8), 10 * (float)Math.Sin(i * Math.PI / 8))).ToArray() };
        }

        [Theory]
        [MemberData(nameof(ConcaveOutlines))]
        public void OutlineBecomesConvexPiecesCoveringItsArea(Vector2[] outline)
        {
            var simulation = new Box2DSimulation();
            var shape = simulation.CreateColliderShape<IPolygonColliderShape2D>();

            shape.SetShapeFromVertices(outline);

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

            Assert.Equal(Math.Abs(Area(outline)), pieces.Sum(p => Area(p.ToArray())), 2);
        }

        [Fact]
        public void OutlineOfTwoVerticesGivesNoPieceAndNoFixture()
        {
            var simulation = new Box2DSimulation();
            var shape = simulation.CreateColliderShape<IPolygonColliderShape2D>();
            shape.SetShapeFromVertices(new[] { V(0, 0), V(10, 0) });

            Assert.Empty(shape.Data);

            IRigidBody2D body = simulation.CreateRigidBody(new RigidBodyDef2D { Type = RigidBodyType2D.Dynamic });
            ICollider2D collider = body.CreateCollider(new ColliderDef2D { Shape = shape, Density = 1 });
            Assert.Null(collider.InternalCollider);
        }

        private static Vector2 V(float x, float y) => new Vector2(x, y);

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
