// Stand-in for the Box2D engine's world (b2World) as the native Box2D binding exposes it to
// WaveEngine.Box2D. It holds bodies, fixtures, joints and contacts; Step integrates velocity,
// gravity and forces, works out each joint's holding impulse (not applied), then finds the fixture
// pairs whose bounds overlap and whether their shapes touch, and reports begin and end of
// touching. No collision or joint solver runs.
using System;
using System.Collections.Generic;
using WaveEngine.Common.Physics2D;

namespace Box2D
{
    /// <summary>
    /// The world: owns bodies, joints and contacts.
    /// </summary>
    public class b2World : IDisposable
    {
        private readonly List<b2Body> bodies = new List<b2Body>();
        private readonly List<b2Joint> joints = new List<b2Joint>();
        private readonly Dictionary<(b2Fixture, b2Fixture), b2ContactRecord> contactsByPair = new Dictionary<(b2Fixture, b2Fixture), b2ContactRecord>();
        private b2ContactRecord contactList;
        private b2Vec2 gravity;
        private bool allowSleeping;
        private bool locked;
        private b2ContactListener contactListener;
        private b2Draw debugDraw;

        public b2World(b2Vec2 gravity)
        {
            this.gravity = gravity;
            this.allowSleeping = true;
        }

        public void SetGravity(b2Vec2 gravity)
        {
            this.gravity = gravity;
        }

        /// <summary>
        /// With sleeping off every sleeping body is woken.
        /// </summary>
        public void SetAllowSleeping(bool flag)
        {
            this.allowSleeping = flag;
            if (!flag)
            {
                foreach (b2Body body in this.bodies)
                {
                    body.SetAwake(true);
                }
            }
        }

        /// <summary>
        /// Gets whether the world is in the middle of a step.
        /// </summary>
        public bool IsLocked() => this.locked;

        public void SetContactListener(b2ContactListener listener)
        {
            this.contactListener = listener;
        }

        public void SetDebugDraw(b2Draw debugDraw)
        {
            this.debugDraw = debugDraw;
        }

        /// <summary>
        /// Creates a body; null while the world steps.
        /// </summary>
        public b2Body CreateBody(b2BodyDef def)
        {
            if (this.locked)
            {
                return null;
            }

            var body = new b2Body(this, def);
            this.bodies.Add(body);
            return body;
        }

        /// <summary>
        /// Destroys a body with its joints, fixtures and contacts.
        /// </summary>
        public void DestroyBody(b2Body body)
        {
            if (this.locked || !this.bodies.Contains(body))
            {
                return;
            }

            foreach (b2Joint joint in body.m_joints.ToArray())
            {
                this.DestroyJoint(joint);
            }

            foreach (b2Fixture fixture in body.m_fixtures)
            {
                this.DestroyContactsOf(fixture);
            }

            body.m_fixtures.Clear();
            this.bodies.Remove(body);
        }

        /// <summary>
        /// Creates the joint its definition describes; null while the world steps.
        /// </summary>
        public b2Joint CreateJoint(b2JointDef def)
        {
            if (this.locked)
            {
                return null;
            }

            b2Joint joint;
            if (def is b2DistanceJointDef distanceDef)
            {
                joint = new b2DistanceJoint(distanceDef);
            }
            else if (def is b2MouseJointDef mouseDef)
            {
                joint = new b2MouseJoint(mouseDef);
            }
            else if (def is b2PrismaticJointDef prismaticDef)
            {
                joint = new b2PrismaticJoint(prismaticDef);
            }
            else if (def is b2RevoluteJointDef revoluteDef)
            {
                joint = new b2RevoluteJoint(revoluteDef);
            }
            else if (def is b2RopeJointDef ropeDef)
            {
                joint = new b2RopeJoint(ropeDef);
            }
            else if (def is b2WeldJointDef weldDef)
            {
                joint = new b2WeldJoint(weldDef);
            }
            else if (def is b2WheelJointDef wheelDef)
            {
                joint = new b2WheelJoint(wheelDef);
            }
            else
            {
                throw new ArgumentException("Unknown joint definition: " + def.GetType().Name, nameof(def));
            }

            this.joints.Add(joint);
            joint.m_bodyA.m_joints.Add(joint);
            joint.m_bodyB.m_joints.Add(joint);
            return joint;
        }

        public void DestroyJoint(b2Joint joint)
        {
            if (this.locked || !this.joints.Remove(joint))
            {
                return;
            }

            joint.m_bodyA.m_joints.Remove(joint);
            joint.m_bodyB.m_joints.Remove(joint);
        }

        /// <summary>
        /// Gets the id of the first contact, or IntPtr.Zero when there is none; b2Contact.GetNext
        /// walks the rest.
        /// </summary>
        public IntPtr GetContactList() => this.contactList != null ? this.contactList.Id : IntPtr.Zero;

        /// <summary>
        /// Advances the world by timeStep seconds. The iteration counts are for a solver and are
        /// not used by the stand-in.
        /// </summary>
        public void Step(float timeStep, int velocityIterations, int positionIterations)
        {
            this.locked = true;
            try
            {
                if (timeStep > 0)
                {
                    foreach (b2Body body in this.bodies)
                    {
                        body.Integrate(timeStep, this.gravity);
                    }

                    foreach (b2Joint joint in this.joints)
                    {
                        joint.ComputeImpulses(timeStep);
                    }
                }

                // Here contacts are found and tested after the bodies have moved, within the same
                // step. Box2D's Step instead updates existing contacts before solving and adds new
                // contacts only after the solve, so a new pair's BeginContact comes one step later
                // there than here.
                this.UpdateContacts();
            }
            finally
            {
                this.locked = false;
            }
        }

        /// <summary>
        /// Draws through b2DebugDraw.Instance what its Flags ask for.
        /// </summary>
        public void DrawDebugData()
        {
            b2DebugDraw draw = b2DebugDraw.Instance;
            if (this.debugDraw == null || draw == null)
            {
                return;
            }

            DebugDrawFlags flags = draw.Flags;
            foreach (b2Body body in this.bodies)
            {
                b2Color color = BodyColor(body);
                foreach (b2Fixture fixture in body.m_fixtures)
                {
                    if ((flags & DebugDrawFlags.Shape) != 0)
                    {
                        DrawShape(draw, fixture.m_shape, body.m_xf, color);
                    }

                    if ((flags & DebugDrawFlags.Aabb) != 0)
                    {
                        fixture.UpdateAABB();
                        b2AABB aabb = fixture.m_aabb;
                        var corners = new[]
                        {
                            aabb.lowerBound,
                            new b2Vec2(aabb.upperBound.x, aabb.lowerBound.y),
                            aabb.upperBound,
                            new b2Vec2(aabb.lowerBound.x, aabb.upperBound.y),
                        };
                        draw.DrawPolygon(corners, corners.Length, new b2Color(0.9f, 0.3f, 0.9f, 1));
                    }
                }

                if ((flags & DebugDrawFlags.CenterOfMass) != 0)
                {
                    draw.DrawTransform(new b2Transform(body.WorldCenter, body.m_angle));
                }
            }

            if ((flags & DebugDrawFlags.Joint) != 0)
            {
                var jointColor = new b2Color(0.5f, 0.8f, 0.8f, 1);
                foreach (b2Joint joint in this.joints)
                {
                    draw.DrawSegment(joint.m_bodyA.m_xf.p, joint.AnchorA, jointColor);
                    draw.DrawSegment(joint.AnchorA, joint.AnchorB, jointColor);
                    draw.DrawSegment(joint.m_bodyB.m_xf.p, joint.AnchorB, jointColor);
                }
            }

            if ((flags & DebugDrawFlags.Pair) != 0)
            {
                var pairColor = new b2Color(0.3f, 0.9f, 0.9f, 1);
                for (b2ContactRecord contact = this.contactList; contact != null; contact = contact.Next)
                {
                    draw.DrawSegment(Center(contact.FixtureA.m_aabb), Center(contact.FixtureB.m_aabb), pairColor);
                }
            }
        }

        /// <summary>
        /// Ends the world's contacts; the world then holds nothing.
        /// </summary>
        public void Dispose()
        {
            for (b2ContactRecord contact = this.contactList; contact != null; contact = contact.Next)
            {
                contact.Release();
            }

            this.contactList = null;
            this.contactsByPair.Clear();
            this.joints.Clear();
            this.bodies.Clear();
        }

        /// <summary>
        /// Removes every contact of a fixture, reporting the end of those that touch.
        /// </summary>
        internal void DestroyContactsOf(b2Fixture fixture)
        {
            var doomed = new List<b2ContactRecord>();
            for (b2ContactRecord contact = this.contactList; contact != null; contact = contact.Next)
            {
                if (contact.FixtureA == fixture || contact.FixtureB == fixture)
                {
                    doomed.Add(contact);
                }
            }

            foreach (b2ContactRecord contact in doomed)
            {
                this.DestroyContact(contact);
            }
        }

        private void UpdateContacts()
        {
            var fixtures = new List<b2Fixture>();
            foreach (b2Body body in this.bodies)
            {
                foreach (b2Fixture fixture in body.m_fixtures)
                {
                    fixture.UpdateAABB();
                    fixtures.Add(fixture);
                }
            }

            // Pairs whose bounds overlap get a contact; the newest contact heads the list.
            for (int i = 0; i < fixtures.Count; i++)
            {
                for (int j = i + 1; j < fixtures.Count; j++)
                {
                    b2Fixture fixtureA = fixtures[i];
                    b2Fixture fixtureB = fixtures[j];
                    if (!this.contactsByPair.ContainsKey((fixtureA, fixtureB))
                        && !this.contactsByPair.ContainsKey((fixtureB, fixtureA))
                        && this.ShouldCollide(fixtureA, fixtureB)
                        && fixtureA.m_aabb.Overlaps(fixtureB.m_aabb))
                    {
                        var contact = new b2ContactRecord(fixtureA, fixtureB) { Next = this.contactList };
                        this.contactList = contact;
                        this.contactsByPair.Add((fixtureA, fixtureB), contact);
                    }
                }
            }

            var ended = new List<b2ContactRecord>();
            for (b2ContactRecord contact = this.contactList; contact != null; contact = contact.Next)
            {
                if (!this.ShouldCollide(contact.FixtureA, contact.FixtureB) || !contact.FixtureA.m_aabb.Overlaps(contact.FixtureB.m_aabb))
                {
                    ended.Add(contact);
                    continue;
                }

                // Every contact is evaluated on every step here, even when both bodies are asleep
                // or static. Box2D's contact update skips a contact when neither of its bodies is
                // both awake and non-static.
                this.Evaluate(contact);
            }

            foreach (b2ContactRecord contact in ended)
            {
                this.DestroyContact(contact);
            }
        }

        /// <summary>
        /// Tests whether the pair's shapes touch and reports the change. A sensor touches when the
        /// shapes overlap, but its manifold holds no points.
        /// </summary>
        private void Evaluate(b2ContactRecord contact)
        {
            bool wasTouching = contact.Touching;
            contact.Enabled = true;
            b2Fixture fixtureA = contact.FixtureA;
            b2Fixture fixtureB = contact.FixtureB;
            b2Narrowphase.Collide(contact.Manifold, fixtureA.m_shape, fixtureA.m_body.m_xf, fixtureB.m_shape, fixtureB.m_body.m_xf);
            contact.Touching = contact.Manifold.pointCount > 0;
            if (fixtureA.m_isSensor || fixtureB.m_isSensor)
            {
                contact.Manifold.pointCount = 0;
            }

            // Only BeginContact and EndContact are ever reported here; unlike Box2D, no PreSolve
            // or PostSolve callback is made.
            if (!wasTouching && contact.Touching)
            {
                this.Listener?.BeginContact(contact.Id);
            }
            else if (wasTouching && !contact.Touching)
            {
                this.Listener?.EndContact(contact.Id);
            }
        }

        private void DestroyContact(b2ContactRecord contact)
        {
            if (contact.Touching)
            {
                this.Listener?.EndContact(contact.Id);
            }

            if (this.contactList == contact)
            {
                this.contactList = contact.Next;
            }
            else
            {
                for (b2ContactRecord previous = this.contactList; previous != null; previous = previous.Next)
                {
                    if (previous.Next == contact)
                    {
                        previous.Next = contact.Next;
                        break;
                    }
                }
            }

            this.contactsByPair.Remove((contact.FixtureA, contact.FixtureB));
            contact.Release();
        }

        /// <summary>
        /// Callbacks go to the listener in b2RawContactListener.Instance, once the world was given
        /// a listener.
        /// </summary>
        private b2RawContactListener Listener => this.contactListener != null ? b2RawContactListener.Instance : null;

        /// <summary>
        /// Fixtures of two bodies meet when both bodies are active, at least one is dynamic, no
        /// joint between them forbids it and their filters agree.
        /// </summary>
        private bool ShouldCollide(b2Fixture fixtureA, b2Fixture fixtureB)
        {
            b2Body bodyA = fixtureA.m_body;
            b2Body bodyB = fixtureB.m_body;
            if (bodyA == bodyB || !bodyA.m_active || !bodyB.m_active)
            {
                return false;
            }

            if (bodyA.m_type != RigidBodyType2D.Dynamic && bodyB.m_type != RigidBodyType2D.Dynamic)
            {
                return false;
            }

            foreach (b2Joint joint in bodyA.m_joints)
            {
                if (!joint.m_collideConnected && (joint.m_bodyA == bodyB || joint.m_bodyB == bodyB))
                {
                    return false;
                }
            }

            return b2Fixture.ShouldCollide(fixtureA, fixtureB);
        }

        private static b2Color BodyColor(b2Body body)
        {
            if (!body.m_active)
            {
                return new b2Color(0.4f, 0.4f, 0.4f, 1);
            }

            switch (body.m_type)
            {
                case RigidBodyType2D.Static:
                    return new b2Color(0.4f, 0.8f, 0.4f, 1);
                case RigidBodyType2D.Kinematic:
                    return new b2Color(0.4f, 0.4f, 0.8f, 1);
                default:
                    return body.m_awake ? new b2Color(0.8f, 0.6f, 0.6f, 1) : new b2Color(0.6f, 0.6f, 0.6f, 1);
            }
        }

        private static void DrawShape(b2DebugDraw draw, b2Shape shape, b2Transform xf, b2Color color)
        {
            if (shape is b2CircleShape circle)
            {
                b2Vec2 center = b2MathUtil.Mul(xf, circle.m_p);
                b2Vec2 axis = b2MathUtil.Rotate(xf.q, new b2Vec2(1, 0));
                draw.DrawSolidCircle(center, circle.m_radius, axis, color);
            }
            else if (shape is b2EdgeShape edge)
            {
                draw.DrawSegment(b2MathUtil.Mul(xf, edge.m_vertex1), b2MathUtil.Mul(xf, edge.m_vertex2), color);
            }
            else if (shape is b2PolygonShape polygon)
            {
                var vertices = new b2Vec2[polygon.m_vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = b2MathUtil.Mul(xf, polygon.m_vertices[i]);
                }

                draw.DrawSolidPolygon(vertices, vertices.Length, color);
            }
        }

        private static b2Vec2 Center(b2AABB aabb)
        {
            return b2MathUtil.Mul(0.5f, b2MathUtil.Add(aabb.lowerBound, aabb.upperBound));
        }
    }
}
