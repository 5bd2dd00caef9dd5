/*
 * Runs ray casts and convex sweeps against the simulation's Bullet world and turns the native hit
 * records into HitResult3D values. Each query receives a pointer to a native array of
 * BulletRaycastResult records and a count. The closest-hit queries read only the first record. The
 * all-hit queries walk the array and append one result per record to the caller's list.
 * FillHitResult maps each record back to the engine body through the collision object's UserObject
 * and picks the collider from the shape part or the triangle index.
 */
using System;
using System.Collections.Generic;
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public class BulletRayTestManager
    {
        /// <summary>
        /// The simulation whose World is queried; also available to subclasses.
        /// </summary>
        protected BulletSimulation3D simulation;

        public BulletRayTestManager(BulletSimulation3D simulation)
        {
            this.simulation = simulation;
        }

        public unsafe void ClosestRaycast(ref Vector3 from, ref Vector3 to, CollisionCategory3D filterMask, out HitResult3D result)
        {
            IntPtr raycastPointer;
            int raycastCount;


            ((CollisionWorld)simulation.World).RayTest(ref from, ref to, (int)filterMask, out raycastPointer, out raycastCount);
            BulletRaycastResult* rayResult = (BulletRaycastResult*)raycastPointer;

            // The pointer is only read when at least one hit came back; otherwise a default
            // HitResult3D is returned, with Succeeded false.
            if (raycastCount > 0)
            {
                this.FillHitResult(rayResult, false, out result);
            }
            else
            {
                result = new HitResult3D();
            }
        }

        /// <inheritdoc/>
        public unsafe void AllRaycast(ref Vector3 from, ref Vector3 to, CollisionCategory3D filterMask, IList<HitResult3D> resultList)
        {
            IntPtr raycastPointer;
            int raycastCount;

            ((CollisionWorld)simulation.World).RayTestAll(ref from, ref to, (int)filterMask, out raycastPointer, out raycastCount);
            BulletRaycastResult* rayResult = (BulletRaycastResult*)raycastPointer;

            // Results are appended to the list without clearing it; the pointer moves forward one
            // record per hit.
            for (int i = 0; i < raycastCount; ++i)
            {
                HitResult3D result;
                this.FillHitResult(rayResult, false, out result);

                resultList.Add(result);

                rayResult++;
            }
        }

        /// <inheritdoc/>
        public unsafe void ClosestConvexTest(BulletCollider3D castShape, ref Matrix from, ref Matrix to, CollisionCategory3D filterMask, out HitResult3D result)
        {
            IntPtr raycastPointer;
            int raycastCount;

            // The caster's own physic body is passed to the sweep, or null when the collider is
            // not attached to a body.
            CollisionObject castBody = castShape.Body != null ? castShape.Body.physicBody : null;

            ((CollisionWorld)simulation.World).SweepTest(castShape.InternalShape as ConvexShape, castBody, ref from, ref to, (int)filterMask, out raycastPointer, out raycastCount);

            // As with the ray, the record is only read when the count is positive.
            BulletRaycastResult* rayResult = (BulletRaycastResult*)raycastPointer;
            if (raycastCount > 0)
            {
                this.FillHitResult(rayResult, false, out result);
            }
            else
            {
                result = new HitResult3D();
            }
        }

        /// <inheritdoc/>
        public unsafe void AllConvexTest(BulletCollider3D castShape, ref Matrix from, ref Matrix to, CollisionCategory3D filterMask, IList<HitResult3D> resultList)
        {
            IntPtr raycastPointer;
            int raycastCount;

            CollisionObject castBody = castShape.Body != null ? castShape.Body.physicBody : null;

            ((CollisionWorld)simulation.World).SweepTestAll(castShape.InternalShape as ConvexShape, castBody, ref from, ref to, (int)filterMask, out raycastPointer, out raycastCount);

            BulletRaycastResult* rayResult = (BulletRaycastResult*)raycastPointer;

            // Appends one result per swept hit and moves forward one native record each time, as
            // in AllRaycast.
            for (int i = 0; i < raycastCount; ++i)
            {
                HitResult3D result;
                this.FillHitResult(rayResult, false, out result);

                resultList.Add(result);

                rayResult++;
            }
        }

        /// <summary>
        /// Fills a BulletHitResult with the hit data from the BulletHitsResult.
        /// </summary> 
        /// <param name="rayResult">The native ray result.</param>
        /// <param name="normalInWorldSpace">Whether the normal is in world space.</param>
        /// <param name="result">The filled hit result.</param>
        protected unsafe void FillHitResult(BulletRaycastResult* rayResult, bool normalInWorldSpace, out HitResult3D result)
        {
            // The native body handle is turned into its managed CollisionObject, whose UserObject
            // must be a BulletPhysicBody3D because hitBody is used without a check.
            BulletPhysicBody3D hitBody = CollisionObject.GetManaged((*rayResult).Body).UserObject as BulletPhysicBody3D;

            int shapeIndex = 0;

            //// ShapePart -1 means a rigid body without any shape. 
            shapeIndex = (*rayResult).ShapePart - 1;

            // ShapePart is shifted down by one; for example, a part of 3 gives collider index 2. A
            // part of 0 or less gives a negative index, and then the triangle index is used
            // instead.
            if (shapeIndex < 0)
            {
                shapeIndex = (*rayResult).TriangleIndex;
            }

            IColliderShape3D collider = hitBody.GetColliderShapeByIndex(shapeIndex);

            result.PhysicBody = hitBody;
            result.Collider = collider;
            // Every record that reaches here counts as a hit.
            result.Succeeded = true;
            result.HitFraction = (*rayResult).HitFraction;
            result.Point = (*rayResult).Point;
            result.Normal = (*rayResult).Normal;
        }
    }
}
