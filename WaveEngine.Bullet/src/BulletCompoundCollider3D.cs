/*
 * Groups colliders into one Bullet compound shape. It keeps a list of the added colliders and a
 * map from each collider to its child slot in the native shape. Adding a collider subscribes to
 * its scaling, offset and shape-instance events. An offset change updates the child transform in
 * place, while a scaling or instance change removes the native child and appends it again. After
 * every structural change, RefreshIndices rebuilds the map from each native child's UserObject, so
 * each child shape must carry its collider there.
 */
using System;
using System.Collections.Generic;
using BulletSharp;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public sealed class BulletCompoundCollider3D : BulletCollider3D<CompoundShape>
    {
        /// <summary>
        /// Insertion order; the native child order can differ once a child has been re-appended, so
        /// index lookups go through the native children.
        /// </summary>
        internal List<BulletCollider3D> colliders;

        /// <summary>
        /// Maps each collider to its current native child index; rebuilt entirely by
        /// RefreshIndices.
        /// </summary>
        private Dictionary<BulletCollider3D, int> colliderIndices;

        public BulletCompoundCollider3D(BulletPhysicBody3D body)
        {
            this.Body = body;
            // In BulletSharp, true turns on the compound's dynamic AABB tree and 0 is the initial
            // child capacity.
            this.Shape = new CompoundShape(true, 0);
            this.Shape.UserObject = this;

            this.colliders = new List<BulletCollider3D>();
            this.colliderIndices = new Dictionary<BulletCollider3D, int>();
        }

        public void AddCollider(BulletCollider3D collider)
        {
            this.colliders.Add(collider);
            this.Shape.AddChildShape(collider.OffsetTransform, collider.InternalShape);

            // Removing each handler before adding it keeps a collider that is added again from
            // getting the same handler twice.
            collider.OnLocalScalingChanged -= this.Collider_OnLocalScalingChanged;
            collider.OnLocalScalingChanged += this.Collider_OnLocalScalingChanged;

            collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;
            collider.OnOffsetTransformChanged += this.Collider_OnOffsetTransformChanged;

            // A new shape instance goes to the scaling handler too, since both need the native
            // child to be replaced.
            collider.OnShapeInstanceChanged -= this.Collider_OnLocalScalingChanged;
            collider.OnShapeInstanceChanged += this.Collider_OnLocalScalingChanged;

            this.RefreshIndices();
        }      

        private void RefreshIndices()
        {
            this.colliderIndices.Clear();
            for(int index = 0; index < this.Shape.NumChildShapes; index++)
            {
                BulletCollider3D collider = this.Shape.GetChildShape(index).UserObject as BulletCollider3D;
                // Dictionary.Add throws on a null or repeated key, so every child's UserObject
                // must be a distinct BulletCollider3D.
                this.colliderIndices.Add(collider, index);
            }
        }

        public void RemoveCollider(BulletCollider3D collider)
        {
            // Only colliders in the list are detached; any other collider is ignored.
            if (this.colliders.Remove(collider))
            {
                // The slot is found by scanning the native children, not taken from
                // colliderIndices.
                int shapeIndex = this.GetShapeIndex(collider);
                if (shapeIndex < 0)
                {
                    return;
                }

                this.Shape.RemoveChildShapeByIndex(shapeIndex);

                collider.OnLocalScalingChanged -= this.Collider_OnLocalScalingChanged;
                collider.OnOffsetTransformChanged -= this.Collider_OnOffsetTransformChanged;
                collider.OnShapeInstanceChanged -= this.Collider_OnLocalScalingChanged;

                this.RefreshIndices();
            }
        }

        internal IColliderShape3D GetColliderShapeByIndex(int index)
        {
            // Bounds are checked against the list count, but the lookup reads the native child at
            // that index.
            if (index < 0 || index >= this.colliders.Count)
            {
                return null;
            }

            return this.Shape.GetChildShape(index).UserObject as IColliderShape3D;
        }

        internal override BulletCollider3D GetSubCollider(int index)
        {
            if (index < 0 || index >= this.colliders.Count)
            {
                return null;
            }

            return this.Shape.GetChildShape(index).UserObject as BulletCollider3D;
        }

        internal override BulletCollider3D GetConvexShape()
        {
            // Returns the first child that yields a convex shape; mesh children return null and
            // are skipped, and null comes back if no child qualifies.
            for (int i = 0; i < this.colliders.Count; ++i)
            {
                BulletCollider3D collider = this.colliders[i].GetConvexShape();
                if (collider != null)
                {
                    return collider;
                }
            }

            return null;
        }

        private int GetShapeIndex(BulletCollider3D collider)
        {
            // A linear scan; the last matching slot wins, and -1 means the collider is not a
            // child.
            int shapeIndex = -1;

            int numChildShapes = this.Shape.NumChildShapes;
            for (int i = 0; i < numChildShapes; ++i)
            {
                if (this.Shape.ChildList[i].ChildShape.UserObject == collider)
                {
                    shapeIndex = i;
                }
            }

            return shapeIndex;
        }

        private void Collider_OnOffsetTransformChanged(object sender, EventArgs e)
        {
            var collider = sender as BulletCollider3D;
            int index = 0;
            // Senders not in the map are ignored.
            if (this.colliderIndices.TryGetValue(collider, out index))
            {
                // The true argument asks Bullet to recompute the compound's bounds after the
                // change.
                this.Shape.UpdateChildTransform(index, collider.OffsetTransform, true);
            }
        }

        private void Collider_OnLocalScalingChanged(object sender, EventArgs e)
        {
            var collider = sender as BulletCollider3D;

            // Looked up by scan because the map may hold an older slot during a swap.
            int shapeIndex = this.GetShapeIndex(collider);
            if (shapeIndex < 0)
            {
                return;
            }
            
            // Re-adding appends the child at the end, so colliderIndices is rebuilt afterwards.
            this.Shape.RemoveChildShapeByIndex(shapeIndex);
            this.Shape.AddChildShape(collider.OffsetTransform, collider.InternalShape);
            this.RefreshIndices();
        }

        /// <inheritdoc/>
        internal override void RefreshShapeDimension()
        {
        }
    }
}
