/*
 * Checks WaveEngine's 2D and 3D physics components against their simulations. Each test builds its
 * own scene with FrameworkEnvironment.CreateInitializedScene, adds entities carrying transforms,
 * rigid bodies, colliders or joints, and then advances the scene with Step in fixed 17 ms frames.
 * AssertFell compares velocity and displacement with uniform acceleration. AddBox2D and
 * AddJointedToAnchor build the shared setups. JointSegments counts joints through a SegmentCounter
 * installed as the 2D simulation's debug drawer. CubeAfterEmptyMesh provides a model whose first
 * mesh is empty, for the mesh collider test.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics2D;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Framework.Physics3D;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.Physics
{
    /// <summary>
    /// Rigid bodies and joints of WaveEngine.Framework's physics components, created when their entities join an
    /// initialized scene and moved as the scene's physics manager steps the 2D (Box2D) and 3D
    /// (Bullet) simulations.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class PhysicsSteppingTests
    {
        /// <summary>
        /// About 1/60 s; AssertFell assumes each frame is one physics step of that length.
        /// </summary>
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(17);

        [Fact]
        public void RigidBody2DWithColliderFallsUnderGravity()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var transform = new Transform2D { Position = new Vector2(100, 50), Rectangle = new RectangleF(0, 0, 20, 20) };
            var body = new RigidBody2D();
            var collider = new RectangleCollider2D();
            scene.EntityManager.Add(new Entity("Box").AddComponent(transform).AddComponent(body).AddComponent(collider));

            // The Box2D fixture already exists once the entity has joined the initialized scene,
            // before any step.
            Assert.NotNull(collider.PhysicCollider.InternalCollider);

            Step(scene, 30);

            // Gravity (0, 9.8) m/s² at 100 pixels per meter.
            float gravity = scene.PhysicsManager.Simulation2D.Gravity.Y * scene.PhysicsManager.Simulation2D.WorldScale;
            // 2D Y grows downward, so the fall is the rise of Y from its start of 50.
            AssertFell(gravity, 30, body.LinearVelocity.Y, transform.Y - 50);
            // Gravity has no X part, so X stays at 100 to three decimals.
            Assert.Equal(100, transform.X, 3);
        }

        [Fact]
        public void RigidBody3DWithColliderFallsUnderTheSceneGravity()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();

            // Scene.Load sets the gravity of the scene's physics settings this way, before any
            // body exists.
            scene.PhysicsManager.Simulation3D.Gravity = new Vector3(0, -20, 0);

            var transform = new Transform3D { Position = new Vector3(1, 10, 2) };
            var body = new RigidBody3D();
            scene.EntityManager.Add(new Entity("Ball").AddComponent(transform).AddComponent(body).AddComponent(new SphereCollider3D()));

            Step(scene, 30);

            // Gravity and fall are both negative here, so their ratios in AssertFell come out
            // positive.
            AssertFell(-20, 30, body.LinearVelocity.Y, transform.Position.Y - 10);
            Assert.Equal(1, transform.Position.X, 3);
            Assert.Equal(2, transform.Position.Z, 3);
            // PointTest checks where the simulation put the body: its current centre is inside it,
            // while its starting point no longer is.
            Assert.True(body.PointTest(transform.Position));
            Assert.False(body.PointTest(new Vector3(1, 10, 2)));
        }

        [Fact]
        public void RigidBody3DFollowsItsEntityWhileTheSimulationIsPaused()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var transform = new Transform3D { Position = new Vector3(0, 10, 0) };
            scene.EntityManager.Add(new Entity("Ball").AddComponent(transform).AddComponent(new RigidBody3D()).AddComponent(new SphereCollider3D()));

            // As with 2D bodies, the entity places the body until the simulation steps it.
            scene.PhysicsManager.Simulation3D.Pause();
            // One paused step, then the transform moves the entity to X 5 while the body is still
            // at 0.
            Step(scene, 1);
            transform.Position = new Vector3(5, 10, 0);
            scene.PhysicsManager.Simulation3D.Resume();
            Step(scene, 1);

            // After resuming, X stays at 5: the body took the entity's new position rather than
            // pulling it back to 0.
            Assert.Equal(5, transform.Position.X, 3);
        }

        [Fact]
        public void BodiesAddedWhileTheSimulationsArePausedJoinTheSameWorlds()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var body2D = AddBox2D(scene, out Transform2D transform2D);
            var transform3D = new Transform3D { Position = new Vector3(0, 10, 0) };
            scene.EntityManager.Add(new Entity("Ball").AddComponent(transform3D).AddComponent(new RigidBody3D()).AddComponent(new SphereCollider3D()));
            var simulation2D = scene.PhysicsManager.Simulation2D;
            var simulation3D = scene.PhysicsManager.Simulation3D;
            simulation2D.Pause();
            simulation3D.Pause();

            scene.EntityManager.Add(new Entity("Other box").AddComponent(new Transform2D()).AddComponent(new RigidBody2D()).AddComponent(new RectangleCollider2D()));
            scene.EntityManager.Add(new Entity("Other ball").AddComponent(new Transform3D()).AddComponent(new RigidBody3D()).AddComponent(new SphereCollider3D()));
            // Adding bodies does not resume the simulations.
            Assert.Equal(ExecutionState.Paused, simulation2D.State);
            Assert.Equal(ExecutionState.Paused, simulation3D.State);

            simulation2D.Resume();
            simulation3D.Resume();
            Step(scene, 10);

            // Both first bodies fall once stepped: the box's Y grows and the ball's Y drops.
            Assert.True(transform2D.Y > 50);
            Assert.True(transform3D.Position.Y < 10);
        }

        [Fact]
        public void Joint2DBetweenTwoBodiesIsCreatedAndRemoved()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            // "Anchor" names the static entity that AddJointedToAnchor adds.
            var joint = new DistanceJoint2D { ConnectedEntityPath = "Anchor" };
            Entity pendulum = AddJointedToAnchor(scene, joint);

            // The simulation draws each joint it holds as three segments.
            Assert.Equal(3, JointSegments(scene));

            // Removing the component also removes the joint from the simulation, leaving nothing
            // to draw.
            pendulum.RemoveComponent(joint);
            Assert.Equal(0, JointSegments(scene));
        }

        [Fact]
        public void RigidBody2DLinearImpulseChangesTheVelocityByImpulseOverMass()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var body = AddBox2D(scene, out Transform2D transform);

            // The impulse is applied at the entity's position.
            body.ApplyLinearImpulse(new Vector2(2, 0), transform.Position);

            // A change in velocity of impulse over mass: for J = 2 and mass m, LinearVelocity.X
            // must be 2/m to within 0.1%.
            Assert.InRange(body.LinearVelocity.X / (2 / body.Mass), 0.999f, 1.001f);
        }

        [Fact]
        public void RigidBody2DResetPositionTakesTheGivenAngle()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var body = AddBox2D(scene, out Transform2D transform);

            // A new position (200, 50) and angle 1 are given; the transform picks them up on the
            // next step.
            body.ResetPosition(new Vector2(200, 50), 1);
            Step(scene, 1);

            Assert.Equal(1, transform.Rotation, 3);
            // One step of gravity moves only Y, so X stays within a tenth of 200.
            Assert.Equal(200, transform.X, 1);
        }

        [Fact]
        public void Collider2DIntersectsARectangleThatCrossesItWithoutEnclosingIt()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var collider = new RectangleCollider2D();
            scene.EntityManager.Add(new Entity("Box")
                .AddComponent(new Transform2D { Position = new Vector2(100, 50), Rectangle = new RectangleF(0, 0, 20, 20) })
                .AddComponent(new RigidBody2D())
                .AddComponent(collider));

            // A strip one unit high across the box, and one far below it.
            Assert.True(collider.Intersects(new RectangleF(0, 55, 1000, 1)));
            // The box covers Y 50 to 70, so a strip at Y 500 misses it.
            Assert.False(collider.Intersects(new RectangleF(0, 500, 1000, 1)));
        }

        [Fact]
        public void Collider2DContainsThePointsOfItsShapeWhateverTheRectangleCorner()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var collider = new RectangleCollider2D();
            scene.EntityManager.Add(new Entity("Box")
                .AddComponent(new Transform2D { Position = new Vector2(100, 50), Rectangle = new RectangleF(30, 0, 20, 20) })
                .AddComponent(new RigidBody2D())
                .AddComponent(collider));

            // The box spans x 100 to 120, as the intersection tests see it.
            Assert.True(collider.Intersects(new RectangleF(110, 0, 1, 1000)));
            // Point (110, 60) is inside the box over X 100 to 120; (140, 60) would be inside if
            // the rectangle's X of 30 moved the shape to 130 to 150.
            Assert.True(collider.Contain(new Vector2(110, 60)));
            Assert.False(collider.Contain(new Vector2(140, 60)));
        }

        [Fact]
        public void RevoluteJoint2DLimitsCanBeSetWhileTheJointIsInactive()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var joint = new RevoluteJoint2D { ConnectedEntityPath = "Anchor" };
            AddJointedToAnchor(scene, joint);

            // The limits are set while the joint is inactive; reactivating it must bring the joint
            // back into the simulation.
            joint.IsActive = false;
            joint.LowerAngle = -0.5f;
            joint.UpperAngle = 0.5f;
            joint.IsActive = true;

            Assert.Equal(3, JointSegments(scene));
        }

        [Fact]
        public void ColliderOffsetMovesItsOwnShapeAfterAnotherColliderOfTheBodyWasRescaled()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var box = new BoxCollider3D();
            var sphere = new SphereCollider3D();
            var boxTransform = new Transform3D();
            var body = new Entity("Body").AddComponent(new Transform3D()).AddComponent(new RigidBody3D());
            body.AddChild(new Entity("Box").AddComponent(boxTransform).AddComponent(box));
            body.AddChild(new Entity("Sphere").AddComponent(new Transform3D { LocalPosition = new Vector3(5, 0, 0) }).AddComponent(sphere));
            scene.EntityManager.Add(body);

            // Rescaling the first collider of the body moves its shape behind the other one in
            // the body's compound shape; the offset set afterwards must still move the box.
            boxTransform.Scale = new Vector3(2);
            // The offset is set after the rescale, which has already reordered the child shapes of
            // the compound.
            box.Offset = new Vector3(0, 3, 0);

            Assert.True(box.PointTest(new Vector3(0, 6, 0)));
            // The origin outside the box shows the offset moved it, and the sphere test shows the
            // other shape kept its place at (5, 0, 0).
            Assert.False(box.PointTest(Vector3.Zero));
            Assert.True(sphere.PointTest(new Vector3(5, 0, 0)));
        }

        [Fact]
        public void MeshCollider3DOfAModelWithAnEmptyMeshIsCreated()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var collider = new MeshCollider3D();
            scene.EntityManager.Add(new Entity("Model")
                .AddComponent(new Transform3D())
                .AddComponent(new CubeAfterEmptyMesh())
                .AddComponent(new RigidBody3D())
                .AddComponent(collider));

            Assert.NotNull(collider.InternalColliderShape);
            // The empty first mesh is skipped or tolerated, and the cube still fills the origin.
            Assert.True(collider.PhysicBody.PointTest(Vector3.Zero));
        }

        [Fact]
        public void RigidBody3DCollisionHandlerCanRemoveTheOtherBody()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var body = new RigidBody3D();
            scene.EntityManager.Add(new Entity("A").AddComponent(new Transform3D()).AddComponent(body).AddComponent(new SphereCollider3D()));
            // The centres are 0.5 apart, so the two spheres overlap from the start.
            var other = new Entity("B").AddComponent(new Transform3D { Position = new Vector3(0.5f, 0, 0) }).AddComponent(new RigidBody3D()).AddComponent(new SphereCollider3D());
            scene.EntityManager.Add(other);
            int begun = 0;
            body.BeginCollision += (s, e) =>
            {
                begun++;
                // The other entity is removed from inside the collision callback, during a step.
                scene.EntityManager.Remove(other);
            };

            Step(scene, 2);

            // The contact is reported once, and removal during the step leaves no entity named B.
            Assert.Equal(1, begun);
            Assert.Null(scene.EntityManager.Find("B"));
        }

        /// <summary>
        /// A body falling from rest for the given frames (each about one 1/60 s physics step)
        /// has the speed and the fall of uniform acceleration, give or take one step.
        /// </summary>
        private static void AssertFell(float gravity, int frames, float velocity, float displacement)
        {
            // Gravity gains per 1/60 s step: at 980 px/s² (9.8 × 100) one step is about 16.33, and
            // after 30 frames a velocity of 29 to 31 steps is about 474 to 506.
            float step = gravity / 60;
            Assert.InRange(velocity / step, frames - 1, frames + 1);
            // A fall from rest over n steps sums 1 + 2 + ... + n gains of step/60, that is
            // n(n+1)/2 of them, bounded here one step either way; for n = 30 this is 435 to 496
            // units of about 0.272, roughly 118 to 135 pixels.
            Assert.InRange(displacement / (step / 60), (frames - 1) * frames / 2f, (frames + 1) * (frames + 2) / 2f);
        }

        /// <summary>
        /// Adds a 20x20 box with a rigid body at (100, 50).
        /// </summary>
        private static RigidBody2D AddBox2D(Scene scene, out Transform2D transform)
        {
            // The same box as in the falling 2D test: 20 by 20 at (100, 50), with a rectangle
            // collider.
            transform = new Transform2D { Position = new Vector2(100, 50), Rectangle = new RectangleF(0, 0, 20, 20) };
            var body = new RigidBody2D();
            scene.EntityManager.Add(new Entity("Box").AddComponent(transform).AddComponent(body).AddComponent(new RectangleCollider2D()));
            return body;
        }

        /// <summary>
        /// A static "Anchor" at the origin and, 50 units right of it, a body holding the joint.
        /// </summary>
        private static Entity AddJointedToAnchor(Scene scene, Component joint)
        {
            // The anchor is added first, so it is in the scene when the pendulum's joint is
            // created. Neither body has a collider.
            scene.EntityManager.Add(new Entity("Anchor")
                .AddComponent(new Transform2D { Position = new Vector2(0, 0) })
                .AddComponent(new RigidBody2D { PhysicBodyType = RigidBodyType2D.Static }));
            var body = new Entity("Pendulum")
                .AddComponent(new Transform2D { Position = new Vector2(50, 0) })
                .AddComponent(new RigidBody2D())
                .AddComponent(joint);
            scene.EntityManager.Add(body);
            return body;
        }

        /// <summary>
        /// The segments the simulation draws for the joints it holds.
        /// </summary>
        private static int JointSegments(Scene scene)
        {
            // A new counter each call, so counts from earlier calls are not added in.
            var simulation = scene.PhysicsManager.Simulation2D;
            var drawing = new SegmentCounter();
            simulation.SetDebugDraw(drawing);
            // With only joints flagged, the bodies' shapes add no segments to the count.
            simulation.DrawFlags = DebugDrawFlags.Joint;
            simulation.DebugDraw();
            return drawing.Segments;
        }

        private static void Step(Scene scene, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Each call advances the scene, physics included, by one 17 ms frame.
                scene.NextStep(Frame);
            }
        }

        /// <summary>
        /// A cube model whose first mesh has no vertices and no primitives.
        /// </summary>
        private class CubeAfterEmptyMesh : CubeMesh
        {
            protected override List<Mesh> CreateMeshes()
            {
                // The cube's first mesh supplies the buffers that the empty mesh shares.
                Mesh cube = base.CreateMeshes()[0];
                // The empty mesh comes first, so anything reading the meshes in order meets it
                // before the cube.
                return new List<Mesh> { new Mesh(0, 0, 0, 0, cube.VertexBuffer, cube.IndexBuffer, PrimitiveType.TriangleList), cube };
            }
        }

        /// <summary>
        /// Counts DrawSegment calls only; every other drawing call is ignored.
        /// </summary>
        private class SegmentCounter : ISimulationDebugDraw2D
        {
            public int Segments { get; set; }

            public void DrawSegment(Vector2 p1, Vector2 p2, Color color) => this.Segments++;

            public void DrawCircle(Vector2 center, float radius, Color color)
            {
            }

            public void DrawPolygon(Vector2[] vertices, Color color)
            {
            }

            public void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color)
            {
            }

            public void DrawSolidPolygon(Vector2[] vertices, Color color)
            {
            }

            public void DrawTransform(Vector2 position, float angle)
            {
            }
        }
    }
}
