// Stand-in for the BulletSharp binding's worlds and their set-up objects that
// WaveEngine.Bullet uses (Native, CollisionConfiguration, DefaultCollisionConfiguration,
// CollisionDispatcher, GImpactCollisionAlgorithm, BroadphaseInterface, DbvtBroadphase,
// OverlappingPairCache, GhostPairCallback, SequentialImpulseConstraintSolver, IAction,
// CollisionWorld, DynamicsWorld, DiscreteDynamicsWorld). The world holds its objects, constraints
// and actions; a step integrates velocity, gravity and forces; ray, sweep, point and contact
// queries answer from the objects' shapes and bounds into native-style result buffers. No
// collision or constraint solver runs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace BulletSharp
{
    /// <summary>
    /// Loading of the native engine; the stand-in is managed and has nothing to load.
    /// </summary>
    public static class Native
    {
        internal static bool Loaded { get; private set; }

        public static void LoadNativeLibrary()
        {
            Loaded = true;
        }
    }

    public abstract class CollisionConfiguration : IDisposable
    {
        /// <summary>
        /// Does nothing, whereas BulletSharp's Dispose frees the native object behind the
        /// configuration.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DefaultCollisionConfiguration : CollisionConfiguration
    {
    }

    public class CollisionDispatcher : IDisposable
    {
        public CollisionDispatcher(CollisionConfiguration collisionConfiguration)
        {
            this.CollisionConfiguration = collisionConfiguration;
        }

        internal CollisionConfiguration CollisionConfiguration { get; }

        /// <summary>
        /// Gets whether GImpact was registered for this dispatcher; the stand-in's queries answer
        /// meshes by their bounds either way.
        /// </summary>
        internal bool GImpactRegistered { get; set; }

        public void Dispose()
        {
        }
    }

    public static class GImpactCollisionAlgorithm
    {
        public static void RegisterAlgorithm(CollisionDispatcher dispatcher)
        {
            // Only sets a flag. BulletSharp's RegisterAlgorithm registers the GImpact algorithm
            // with the dispatcher so that GImpact meshes collide by their triangles; here,
            // contacts and sweeps against meshes come from bounds alone.
            dispatcher.GImpactRegistered = true;
        }
    }

    public class GhostPairCallback
    {
    }

    public class OverlappingPairCache
    {
        internal GhostPairCallback GhostPairCallback { get; private set; }

        public void SetInternalGhostPairCallback(GhostPairCallback ghostPairCallback)
        {
            // Only stored, and nothing in this file reads it. In Bullet, this callback makes the
            // broadphase keep ghost objects' overlapping-pair lists up to date.
            this.GhostPairCallback = ghostPairCallback;
        }
    }

    public abstract class BroadphaseInterface : IDisposable
    {
        protected BroadphaseInterface(OverlappingPairCache pairCache)
        {
            this.OverlappingPairCache = pairCache ?? new OverlappingPairCache();
        }

        public OverlappingPairCache OverlappingPairCache { get; }

        public void Dispose()
        {
        }
    }

    public class DbvtBroadphase : BroadphaseInterface
    {
        public DbvtBroadphase(OverlappingPairCache pairCache)
            : base(pairCache)
        {
        }
    }

    /// <summary>
    /// Solves nothing and has no settings. In Bullet, this solver resolves contacts and constraints
    /// on every step; this world's step applies no contact response at all.
    /// </summary>
    public class SequentialImpulseConstraintSolver : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Something the world updates on every step.
    /// </summary>
    public interface IAction
    {
        void UpdateAction(CollisionWorld collisionWorld, float deltaTimeStep);
    }

    /// <summary>
    /// One ray or sweep hit, laid out as the native result records are.
    /// </summary>
    internal struct RayResultRecord
    {
        public IntPtr Body;
        public int ShapePart;
        public int TriangleIndex;
        public float HitFraction;
        public Vector3 Point;
        public Vector3 Normal;
    }

    /// <summary>
    /// One contact, laid out as the native result records are.
    /// </summary>
    internal struct ContactResultRecord
    {
        public IntPtr BodyA;
        public IntPtr BodyB;
        public int PartIdA;
        public int PartIdB;
        public int IndexA;
        public int IndexB;
        public InternalContactPoint3D ContactPoint3D;
    }

    /// <summary>
    /// A world of collision objects that answers queries.
    /// </summary>
    public class CollisionWorld : IDisposable
    {
        internal readonly List<CollisionObject> Objects = new List<CollisionObject>();
        private IntPtr rayBuffer;
        private int rayCapacity;
        private IntPtr contactBuffer;
        private int contactCapacity;

        ~CollisionWorld()
        {
            this.FreeBuffers();
        }

        public DebugDraw DebugDrawer { get; set; }

        public void AddCollisionObject(CollisionObject collisionObject, int collisionFilterGroup, int collisionFilterMask)
        {
            if (!this.Objects.Contains(collisionObject))
            {
                this.Objects.Add(collisionObject);
            }

            collisionObject.BroadphaseHandle.CollisionFilterGroup = collisionFilterGroup;
            collisionObject.BroadphaseHandle.CollisionFilterMask = collisionFilterMask;
        }

        public virtual void RemoveCollisionObject(CollisionObject collisionObject)
        {
            this.Objects.Remove(collisionObject);
        }

        /// <summary>
        /// Closest object the segment from-to enters; results holds one record while count is 1.
        /// </summary>
        public void RayTest(ref Vector3 from, ref Vector3 to, int filterMask, out IntPtr results, out int count)
        {
            List<RayResultRecord> hits = this.CastRay(from, to, filterMask);
            this.WriteRays(hits, true, out results, out count);
        }

        /// <summary>
        /// Every object the segment from-to enters, nearest first.
        /// </summary>
        public void RayTestAll(ref Vector3 from, ref Vector3 to, int filterMask, out IntPtr results, out int count)
        {
            List<RayResultRecord> hits = this.CastRay(from, to, filterMask);
            this.WriteRays(hits, false, out results, out count);
        }

        /// <summary>
        /// Closest object the cast shape's bounds meet when moved from one transform to the other;
        /// castObject itself is skipped.
        /// </summary>
        public void SweepTest(ConvexShape castShape, CollisionObject castObject, ref Matrix from, ref Matrix to, int filterMask, out IntPtr results, out int count)
        {
            List<RayResultRecord> hits = this.Sweep(castShape, castObject, from, to, filterMask);
            this.WriteRays(hits, true, out results, out count);
        }

        public void SweepTestAll(ConvexShape castShape, CollisionObject castObject, ref Matrix from, ref Matrix to, int filterMask, out IntPtr results, out int count)
        {
            List<RayResultRecord> hits = this.Sweep(castShape, castObject, from, to, filterMask);
            this.WriteRays(hits, false, out results, out count);
        }

        /// <summary>
        /// Whether the point object's position (with its sphere radius) lies inside the body's
        /// shape.
        /// </summary>
        public bool GetPointTest(CollisionObject body, CollisionObject point)
        {
            Vector3 local;
            float tolerance;
            if (!PointInBody(body, point, out local, out tolerance))
            {
                return false;
            }

            return body.CollisionShape.ContainsLocal(local, tolerance);
        }

        /// <summary>
        /// As GetPointTest, against one child of a compound shape (index 0 of any other shape).
        /// </summary>
        public bool GetShapePointTest(CollisionObject body, CollisionObject point, int index)
        {
            Vector3 local;
            float tolerance;
            if (!PointInBody(body, point, out local, out tolerance))
            {
                return false;
            }

            if (body.CollisionShape is CompoundShape compound)
            {
                return index >= 0 && index < compound.NumChildShapes && compound.ChildContains(index, local, tolerance);
            }

            return index == 0 && body.CollisionShape.ContainsLocal(local, tolerance);
        }

        /// <summary>
        /// Contacts of an object with every other object whose bounds overlap it; the records are
        /// valid until the next query.
        /// </summary>
        public void GetCollisions(CollisionObject collisionObject, out IntPtr contacts, out int count)
        {
            var records = new List<ContactResultRecord>();
            foreach (CollisionObject other in this.Objects)
            {
                if (other != collisionObject)
                {
                    this.AddContacts(collisionObject, other, records);
                }
            }

            this.WriteContacts(records, out contacts, out count);
        }

        /// <summary>
        /// Contacts between two objects.
        /// </summary>
        public void GetPairCollisions(CollisionObject objectA, CollisionObject objectB, out IntPtr contacts, out int count)
        {
            var records = new List<ContactResultRecord>();
            if (objectA != objectB)
            {
                this.AddContacts(objectA, objectB, records);
            }

            this.WriteContacts(records, out contacts, out count);
        }

        /// <summary>
        /// Draws through DebugDraw.Instance, once the world was given a drawer, what its mode asks
        /// for: shapes as wireframes and bounds.
        /// </summary>
        public virtual void DebugDrawWorld()
        {
            // The drawer set on the world is only tested for null, and drawing always goes to
            // DebugDraw.Instance, whereas Bullet draws through the drawer it was given.
            DebugDraw draw = this.DebugDrawer != null ? DebugDraw.Instance : null;
            if (draw == null)
            {
                return;
            }

            DebugDrawModes mode = draw.DebugMode;
            foreach (CollisionObject collisionObject in this.Objects)
            {
                if ((collisionObject.CollisionFlags & CollisionFlags.DisableVisualizeObject) != 0 || collisionObject.CollisionShape == null)
                {
                    continue;
                }

                if ((mode & DebugDrawModes.DrawWireframe) != 0)
                {
                    Vector3 color = collisionObject.IsActive ? new Vector3(1, 1, 1) : new Vector3(0, 1, 0);
                    DrawShape(draw, collisionObject.CollisionShape, collisionObject.WorldTransform, color);
                }

                if ((mode & DebugDrawModes.DrawAabb) != 0 && collisionObject.CollisionShape.HasVolume)
                {
                    Vector3 min;
                    Vector3 max;
                    collisionObject.GetAabb(out min, out max);
                    DrawBox(draw, min, max, BM.Identity(), new Vector3(1, 0, 0));
                }
            }
        }

        public void Dispose()
        {
            this.FreeBuffers();
            GC.SuppressFinalize(this);
        }

        internal static void DrawBox(DebugDraw draw, Vector3 min, Vector3 max, Matrix transform, Vector3 color)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = BM.TransformPoint(new Vector3((i & 1) == 0 ? min.X : max.X, (i & 2) == 0 ? min.Y : max.Y, (i & 4) == 0 ? min.Z : max.Z), transform);
            }

            for (int i = 0; i < 8; i++)
            {
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((i & bit) == 0)
                    {
                        draw.DrawLine(ref corners[i], ref corners[i | bit], ref color);
                    }
                }
            }
        }

        /// <summary>
        /// Whether the two objects may meet: they pass each other's filter, and at least one of
        /// them is moved by the world or is a ghost.
        /// </summary>
        internal virtual bool MayCollide(CollisionObject a, CollisionObject b)
        {
            if ((a.BroadphaseHandle.CollisionFilterGroup & b.BroadphaseHandle.CollisionFilterMask) == 0
                || (b.BroadphaseHandle.CollisionFilterGroup & a.BroadphaseHandle.CollisionFilterMask) == 0)
            {
                return false;
            }

            // A pair is skipped only when neither object is dynamic or a ghost. Bullet's
            // dispatcher also skips a pair when both objects are inactive, so two sleeping dynamic
            // bodies still pair here but not in Bullet.
            return IsMoving(a) || IsMoving(b);
        }

        private static bool IsMoving(CollisionObject o)
        {
            return o is PairCachingGhostObject || (o is RigidBody body && body.IsDynamic);
        }

        private static bool PointInBody(CollisionObject body, CollisionObject point, out Vector3 local, out float tolerance)
        {
            local = BM.Zero;
            tolerance = 0;
            if (body == null || point == null || body.CollisionShape == null || !body.CollisionShape.HasVolume)
            {
                return false;
            }

            tolerance = point.CollisionShape is SphereShape sphere ? sphere.Radius : 0;
            local = BM.TransformPoint(BM.GetTranslation(point.WorldTransform), BM.Invert(body.WorldTransform));
            return true;
        }

        /// <summary>
        /// The parts of an object's shape with their world transforms: the children of a compound
        /// (part id index + 1), or the shape itself (part 0).
        /// </summary>
        private static IEnumerable<KeyValuePair<int, KeyValuePair<CollisionShape, Matrix>>> Parts(CollisionObject o)
        {
            if (o.CollisionShape is CompoundShape compound)
            {
                for (int i = 0; i < compound.NumChildShapes; i++)
                {
                    CollisionShape child = compound.GetChildShape(i);
                    if (child.HasVolume)
                    {
                        yield return new KeyValuePair<int, KeyValuePair<CollisionShape, Matrix>>(i + 1, new KeyValuePair<CollisionShape, Matrix>(child, BM.Mul(compound.ChildTransform(i), o.WorldTransform)));
                    }
                }
            }
            else if (o.CollisionShape != null && o.CollisionShape.HasVolume)
            {
                yield return new KeyValuePair<int, KeyValuePair<CollisionShape, Matrix>>(0, new KeyValuePair<CollisionShape, Matrix>(o.CollisionShape, o.WorldTransform));
            }
        }

        private List<RayResultRecord> CastRay(Vector3 from, Vector3 to, int filterMask)
        {
            var hits = new List<RayResultRecord>();
            foreach (CollisionObject o in this.Objects)
            {
                // Only the object's group is checked against the ray's mask. Bullet's default ray
                // callback also requires the ray's own group (the default filter) to pass the
                // object's mask, so an object whose mask leaves out the default group is hit here
                // but not in Bullet.
                if ((o.BroadphaseHandle.CollisionFilterGroup & filterMask) == 0)
                {
                    continue;
                }

                RayResultRecord best = default(RayResultRecord);
                best.HitFraction = float.MaxValue;
                foreach (var part in Parts(o))
                {
                    Matrix transform = part.Value.Value;
                    Matrix toLocal = BM.Invert(transform);
                    float fraction;
                    Vector3 normal;
                    if (part.Value.Key.RayTestLocal(BM.TransformPoint(from, toLocal), BM.TransformPoint(to, toLocal), out fraction, out normal)
                        && fraction < best.HitFraction)
                    {
                        best = this.MakeHit(o, part.Key, fraction, BM.Add(from, BM.Mul(BM.Sub(to, from), fraction)), BM.Normalize(BM.TransformNormal(normal, transform)));
                    }
                }

                if (best.HitFraction <= 1)
                {
                    hits.Add(best);
                }
            }

            hits.Sort((a, b) => a.HitFraction.CompareTo(b.HitFraction));
            return hits;
        }

        private List<RayResultRecord> Sweep(ConvexShape castShape, CollisionObject castObject, Matrix from, Matrix to, int filterMask)
        {
            var hits = new List<RayResultRecord>();
            if (castShape == null)
            {
                return hits;
            }

            Vector3 castMin;
            Vector3 castMax;
            // The cast shape is reduced to its box at the start rotation and swept, without
            // turning, as a moving box against each part's world box. Bullet's convex sweep tests
            // the actual shapes and interpolates the rotation, so here a sphere reports a hit
            // where its box corner first touches, earlier than in Bullet.
            castShape.GetAabb(BM.Rotation(from), out castMin, out castMax);
            Vector3 half = BM.Mul(BM.Sub(castMax, castMin), 0.5f);
            Vector3 centerOffset = BM.Mul(BM.Add(castMax, castMin), 0.5f);
            Vector3 start = BM.Add(BM.GetTranslation(from), centerOffset);
            Vector3 end = BM.Add(BM.GetTranslation(to), centerOffset);

            foreach (CollisionObject o in this.Objects)
            {
                if (o == castObject || (o.BroadphaseHandle.CollisionFilterGroup & filterMask) == 0)
                {
                    continue;
                }

                RayResultRecord best = default(RayResultRecord);
                best.HitFraction = float.MaxValue;
                foreach (var part in Parts(o))
                {
                    Vector3 min;
                    Vector3 max;
                    part.Value.Key.GetAabb(part.Value.Value, out min, out max);
                    float fraction;
                    Vector3 normal;
                    if (CollisionShape.RayBox(start, end, BM.Sub(min, half), BM.Add(max, half), out fraction, out normal) && fraction < best.HitFraction)
                    {
                        Vector3 center = BM.Add(start, BM.Mul(BM.Sub(end, start), fraction));
                        Vector3 point = BM.Sub(center, BM.Mul(normal, Math.Abs(BM.Dot(half, normal))));
                        best = this.MakeHit(o, part.Key, fraction, point, normal);
                    }
                }

                if (best.HitFraction <= 1)
                {
                    hits.Add(best);
                }
            }

            hits.Sort((a, b) => a.HitFraction.CompareTo(b.HitFraction));
            return hits;
        }

        private RayResultRecord MakeHit(CollisionObject o, int part, float fraction, Vector3 point, Vector3 normal)
        {
            return new RayResultRecord
            {
                Body = o.Handle,
                ShapePart = part,
                TriangleIndex = part > 0 ? -1 : 0,
                HitFraction = fraction,
                Point = point,
                Normal = normal,
            };
        }

        /// <summary>
        /// One contact per pair of overlapping parts: the normal points from B to A along the axis
        /// of least overlap of their bounds, and the distance is minus that overlap.
        /// </summary>
        private void AddContacts(CollisionObject a, CollisionObject b, List<ContactResultRecord> records)
        {
            // Contacts come from the overlap of world-aligned bounds, one contact per pair of
            // parts. Bullet's narrowphase uses the real shapes and keeps up to four points per
            // manifold, so two spheres whose boxes overlap only at their corners report a contact
            // here but none in Bullet.
            if (a == null || b == null || !this.MayCollide(a, b))
            {
                return;
            }

            foreach (var partA in Parts(a))
            {
                Vector3 minA;
                Vector3 maxA;
                partA.Value.Key.GetAabb(partA.Value.Value, out minA, out maxA);
                foreach (var partB in Parts(b))
                {
                    Vector3 minB;
                    Vector3 maxB;
                    partB.Value.Key.GetAabb(partB.Value.Value, out minB, out maxB);
                    Vector3 low = BM.Max(minA, minB);
                    Vector3 high = BM.Min(maxA, maxB);
                    if (low.X > high.X || low.Y > high.Y || low.Z > high.Z)
                    {
                        continue;
                    }

                    int axis = 0;
                    float depth = high.X - low.X;
                    for (int i = 1; i < 3; i++)
                    {
                        float overlap = BM.Get(high, i) - BM.Get(low, i);
                        if (overlap < depth)
                        {
                            depth = overlap;
                            axis = i;
                        }
                    }

                    float centerA = 0.5f * (BM.Get(minA, axis) + BM.Get(maxA, axis));
                    float centerB = 0.5f * (BM.Get(minB, axis) + BM.Get(maxB, axis));
                    Vector3 normal = BM.Set(BM.Zero, axis, centerA >= centerB ? 1 : -1);
                    Vector3 middle = BM.Mul(BM.Add(low, high), 0.5f);
                    records.Add(new ContactResultRecord
                    {
                        BodyA = a.Handle,
                        BodyB = b.Handle,
                        PartIdA = -1,
                        PartIdB = -1,
                        IndexA = Math.Max(partA.Key - 1, 0),
                        IndexB = Math.Max(partB.Key - 1, 0),
                        ContactPoint3D = new InternalContactPoint3D
                        {
                            Distance = -depth,
                            Normal = normal,
                            PositionOnThis = BM.Sub(middle, BM.Mul(normal, 0.5f * depth)),
                            PositionOnOther = BM.Add(middle, BM.Mul(normal, 0.5f * depth)),
                        },
                    });
                }
            }
        }

        private unsafe void WriteRays(List<RayResultRecord> hits, bool closestOnly, out IntPtr results, out int count)
        {
            count = closestOnly ? Math.Min(1, hits.Count) : hits.Count;
            EnsureCapacity(ref this.rayBuffer, ref this.rayCapacity, count, sizeof(RayResultRecord));
            var target = (RayResultRecord*)this.rayBuffer;
            for (int i = 0; i < count; i++)
            {
                target[i] = hits[i];
            }

            results = this.rayBuffer;
        }

        private unsafe void WriteContacts(List<ContactResultRecord> records, out IntPtr contacts, out int count)
        {
            count = records.Count;
            EnsureCapacity(ref this.contactBuffer, ref this.contactCapacity, count, sizeof(ContactResultRecord));
            var target = (ContactResultRecord*)this.contactBuffer;
            for (int i = 0; i < count; i++)
            {
                target[i] = records[i];
            }

            contacts = this.contactBuffer;
        }

        private static void EnsureCapacity(ref IntPtr buffer, ref int capacity, int count, int recordSize)
        {
            if (buffer != IntPtr.Zero && capacity >= Math.Max(count, 1))
            {
                return;
            }

            int newCapacity = Math.Max(Math.Max(count, 1), capacity * 2);
            buffer = buffer == IntPtr.Zero ? Marshal.AllocHGlobal(newCapacity * recordSize) : Marshal.ReAllocHGlobal(buffer, (IntPtr)(newCapacity * recordSize));
            capacity = newCapacity;
        }

        private static void DrawShape(DebugDraw draw, CollisionShape shape, Matrix transform, Vector3 color)
        {
            if (!shape.HasVolume)
            {
                return;
            }

            if (shape is SphereShape sphere)
            {
                draw.DrawSphere(sphere.Radius, ref transform, ref color);
            }
            else if (shape is CompoundShape compound)
            {
                for (int i = 0; i < compound.NumChildShapes; i++)
                {
                    DrawShape(draw, compound.GetChildShape(i), BM.Mul(compound.ChildTransform(i), transform), color);
                }
            }
            else
            {
                Vector3 min;
                Vector3 max;
                shape.GetLocalBounds(out min, out max);
                DrawBox(draw, min, max, transform, color);
            }
        }

        private void FreeBuffers()
        {
            if (this.rayBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.rayBuffer);
                this.rayBuffer = IntPtr.Zero;
            }

            if (this.contactBuffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.contactBuffer);
                this.contactBuffer = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// A collision world whose rigid bodies move, held by constraints and updated by actions.
    /// </summary>
    public abstract class DynamicsWorld : CollisionWorld
    {
        private readonly List<TypedConstraint> constraints = new List<TypedConstraint>();
        private readonly HashSet<TypedConstraint> noCollisionBetweenLinked = new HashSet<TypedConstraint>();
        private readonly List<IAction> actions = new List<IAction>();
        private Vector3 gravity = new Vector3(0, -10, 0);
        private float localTime;

        public void SetGravity(ref Vector3 gravity)
        {
            this.gravity = gravity;
            foreach (CollisionObject o in this.Objects)
            {
                (o as RigidBody)?.TakeWorldGravity(gravity);
            }
        }

        /// <summary>
        /// Adds a body; unless its own gravity was set, it takes the world's.
        /// </summary>
        public void AddRigidBody(RigidBody body, int group, int mask)
        {
            body.TakeWorldGravity(this.gravity);
            this.AddCollisionObject(body, group, mask);
            body.IsInWorld = true;
        }

        public void RemoveRigidBody(RigidBody body)
        {
            this.RemoveCollisionObject(body);
        }

        public override void RemoveCollisionObject(CollisionObject collisionObject)
        {
            base.RemoveCollisionObject(collisionObject);
            if (collisionObject is RigidBody body)
            {
                body.IsInWorld = false;
            }
        }

        /// <summary>
        /// Adds a constraint; with disableCollisionsBetweenLinkedBodies its bodies report no
        /// contacts with each other.
        /// </summary>
        public void AddConstraint(TypedConstraint constraint, bool disableCollisionsBetweenLinkedBodies)
        {
            if (!this.constraints.Contains(constraint))
            {
                this.constraints.Add(constraint);
            }

            if (disableCollisionsBetweenLinkedBodies)
            {
                this.noCollisionBetweenLinked.Add(constraint);
            }
            else
            {
                this.noCollisionBetweenLinked.Remove(constraint);
            }
        }

        public void RemoveConstraint(TypedConstraint constraint)
        {
            this.constraints.Remove(constraint);
            this.noCollisionBetweenLinked.Remove(constraint);
        }

        public void AddAction(IAction action)
        {
            if (!this.actions.Contains(action))
            {
                this.actions.Add(action);
            }
        }

        public void RemoveAction(IAction action)
        {
            this.actions.Remove(action);
        }

        /// <summary>
        /// Advances the world. With maxSubSteps above zero, time is taken in fixed steps of
        /// fixedTimeStep (at most maxSubSteps of them, the rest carried over); with zero, one step
        /// of timeStep. Applied forces act over all the steps of one call and are cleared after them.
        /// Returns the number of steps taken.
        /// </summary>
        public int StepSimulation(float timeStep, int maxSubSteps, float fixedTimeStep)
        {
            int steps;
            if (maxSubSteps > 0)
            {
                this.localTime += timeStep;
                steps = fixedTimeStep > 0 ? (int)(this.localTime / fixedTimeStep) : 0;
                this.localTime -= steps * fixedTimeStep;
                steps = Math.Min(steps, maxSubSteps);
            }
            else
            {
                fixedTimeStep = timeStep;
                steps = timeStep > 0 ? 1 : 0;
            }

            if (steps > 0)
            {
                foreach (CollisionObject o in this.Objects)
                {
                    if (o is RigidBody body && body.IsActive)
                    {
                        body.ApplyGravity();
                    }
                }

                for (int i = 0; i < steps; i++)
                {
                    this.SingleStep(fixedTimeStep);
                }

                foreach (CollisionObject o in this.Objects)
                {
                    (o as RigidBody)?.ClearForces();
                }
            }

            return steps;
        }

        /// <summary>
        /// Also draws the constraints: the line between their pivots and their frames.
        /// </summary>
        public override void DebugDrawWorld()
        {
            base.DebugDrawWorld();
            DebugDraw draw = this.DebugDrawer != null ? DebugDraw.Instance : null;
            if (draw == null || (draw.DebugMode & DebugDrawModes.DrawConstraints) == 0)
            {
                return;
            }

            var lineColor = new Vector3(1, 1, 0);
            foreach (TypedConstraint constraint in this.constraints)
            {
                Vector3 pivotA = constraint.PivotA;
                Vector3 pivotB = constraint.PivotB;
                draw.DrawLine(ref pivotA, ref pivotB, ref lineColor);
                if (constraint.DebugDrawSize > 0)
                {
                    DrawFrame(draw, constraint.WorldFrameA, constraint.DebugDrawSize);
                    DrawFrame(draw, constraint.WorldFrameB, constraint.DebugDrawSize);
                }
            }
        }

        internal override bool MayCollide(CollisionObject a, CollisionObject b)
        {
            foreach (TypedConstraint constraint in this.noCollisionBetweenLinked)
            {
                if ((constraint.RigidBodyA == a && constraint.RigidBodyB == b) || (constraint.RigidBodyA == b && constraint.RigidBodyB == a))
                {
                    return false;
                }
            }

            return base.MayCollide(a, b);
        }

        private static void DrawFrame(DebugDraw draw, Matrix frame, float size)
        {
            Vector3 origin = BM.GetTranslation(frame);
            for (int i = 0; i < 3; i++)
            {
                Vector3 end = BM.Add(origin, BM.Mul(BM.Normalize(BM.Axis(frame, i)), size));
                Vector3 color = BM.Set(BM.Zero, i, 0.7f);
                draw.DrawLine(ref origin, ref end, ref color);
            }
        }

        /// <summary>
        /// Runs the actions, integrates the awake dynamic bodies (velocity, damping, then position
        /// and orientation), puts bodies that stayed slow long enough to sleep, and works out the
        /// constraints' holding impulses.
        /// </summary>
        private void SingleStep(float dt)
        {
            // Actions run before any body moves. Bullet updates actions after integrating
            // transforms, so an action here sees the positions left by the previous step.
            foreach (IAction action in this.actions.ToArray())
            {
                action.UpdateAction(this, dt);
            }

            foreach (CollisionObject o in this.Objects)
            {
                var body = o as RigidBody;
                if (body == null || !body.IsDynamic || !body.IsActive)
                {
                    continue;
                }

                body.IntegrateVelocities(dt);
                body.ApplyDamping(dt);

                Matrix transform = body.WorldTransform;
                Vector3 position = BM.Add(BM.GetTranslation(transform), BM.Mul(body.LinearVelocity, dt));
                Vector3 w = body.AngularVelocity;
                float angle = BM.Length(w) * dt;
                Matrix rotation = BM.Rotation(transform);
                if (angle > 1e-9f)
                {
                    rotation = BM.Orthonormalize(BM.Mul(rotation, BM.AxisAngle(BM.Normalize(w), angle)));
                }

                body.WorldTransform = BM.WithTranslation(rotation, position);
                body.InterpolationWorldTransform = body.WorldTransform;
                body.InterpolationLinearVelocity = body.LinearVelocity;
                body.InterpolationAngularVelocity = body.AngularVelocity;
                body.UpdateInertiaTensor();

                body.UpdateDeactivation(dt);
                // A body goes to sleep on its own as soon as it wants to. Bullet only moves an
                // active body to wants-deactivation, and then sends a whole simulation island to
                // sleep together.
                if (body.WantsSleeping() && body.ActivationState == ActivationState.ActiveTag)
                {
                    body.ActivationState = CollisionObject.IslandSleeping;
                    body.LinearVelocity = BM.Zero;
                    body.AngularVelocity = BM.Zero;
                }
            }

            // Constraints are evaluated after positions are integrated. Bullet solves constraints
            // before integrating transforms, so there their impulses shape that same step's
            // motion.
            foreach (TypedConstraint constraint in this.constraints)
            {
                if (constraint.IsEnabled)
                {
                    constraint.Evaluate(dt);
                }
            }
        }
    }

    /// <summary>
    /// The dynamics world the simulation uses.
    /// </summary>
    public class DiscreteDynamicsWorld : DynamicsWorld
    {
        /// <summary>
        /// collisionConfiguration is ignored, and the dispatcher, broadphase and solver are only
        /// stored; stepping and queries never consult them. Bullet's world runs its collision
        /// detection and solving through these objects.
        /// </summary>
        public DiscreteDynamicsWorld(CollisionDispatcher dispatcher, BroadphaseInterface pairCache, SequentialImpulseConstraintSolver constraintSolver, CollisionConfiguration collisionConfiguration)
        {
            this.Dispatcher = dispatcher;
            this.Broadphase = pairCache;
            this.ConstraintSolver = constraintSolver;
        }

        /// <summary>
        /// Stored only and read nowhere in this file; in Bullet it turns on restitution for
        /// speculative contacts.
        /// </summary>
        public bool ApplySpeculativeContactRestitution { get; set; }

        internal CollisionDispatcher Dispatcher { get; }

        internal BroadphaseInterface Broadphase { get; }

        internal SequentialImpulseConstraintSolver ConstraintSolver { get; }
    }
}
