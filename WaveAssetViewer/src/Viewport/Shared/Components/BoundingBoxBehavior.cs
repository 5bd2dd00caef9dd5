/*
 * Keeps a bounding box around the mesh and skinned mesh renderers collected once in Initialize. It
 * recomputes the box on each Draw and moves the owner's transform to its center. On the first
 * frame with a usable box it also places a child camera at a distance that fits the box's bounding
 * sphere inside the field of view, and sets the far plane. Draw renders nothing itself.
 */
using WaveEngine.Framework.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Components.Graphics3D;
using System.Linq;
using System;
using System.Collections.Generic;

namespace WaveAssetViewer.Viewport.Shared.Components
{
    /// <summary>
    /// BoundingBoxBehavior for 3D Object.
    /// </summary>
    public class BoundingBoxBehavior : Drawable3D
    {
        //Transform3D
        [RequiredComponent]
        protected Transform3D transform;

        //InternalModel
        public InternalModel InternalModel;

        //skinned list
        public List<SkinnedMeshRenderer> skinedMeshes;

        //mesh list
        public List<MeshRenderer> meshes;

        //zoom setted
        private bool zoomSetted;

        //Initialize
        protected override void Initialize()
        {
            base.Initialize();

            //skinned
            this.skinedMeshes = this.Owner.Scene.EntityManager
                                         .FindComponentsOfType<SkinnedMeshRenderer>(true)
                                         .ToList();

            //mesh
            this.meshes = this.Owner.Scene.EntityManager
                                    .FindComponentsOfType<MeshRenderer>(true)
                                    .ToList();

            //Calculate
            this.CalculateBoundingBox();
        }

        //CalculateBoundingBox
        private void CalculateBoundingBox()
        {
            // The first available box is taken as it is and later ones are merged in; renderers
            // with no box are skipped. If none has a box, BoundingBox keeps its previous value.
            bool firstAssignment = true;
            foreach (var mesh in this.meshes)
            {
                if (mesh.BoundingBox.HasValue)
                {
                    if (firstAssignment)
                    {
                        this.BoundingBox = mesh.BoundingBox.Value;
                        firstAssignment = false;
                    }
                    else
                    {
                        this.BoundingBox = WaveEngine.Common.Math.BoundingBox.CreateMerged(this.BoundingBox.Value, mesh.BoundingBox.Value);
                    }
                }
            }

            // Skinned meshes join the same merge, so the result covers both lists.
            foreach (var mesh in this.skinedMeshes)
            {
                if (mesh.BoundingBox.HasValue)
                {
                    if (firstAssignment)
                    {
                        this.BoundingBox = mesh.BoundingBox.Value;
                        firstAssignment = false;
                    }
                    else
                    {
                        this.BoundingBox = WaveEngine.Common.Math.BoundingBox.CreateMerged(this.BoundingBox.Value, mesh.BoundingBox.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the entity from the specified camera.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            //Calculate
            CalculateBoundingBox();

            //null
            if (!this.BoundingBox.HasValue)
            {
                return;
            }

            //check position
            this.transform.Position = this.BoundingBox.Value.Center;

            //setzoom
            if (!this.zoomSetted)
            {
                // Radius of the sphere through the box corners: a half-extent of (1, 2, 2) gives
                // 3.
                float radius = this.BoundingBox.Value.HalfExtent.Length();
                Camera3D camera = this.Owner.FindComponentInChildren<Camera3D>(true);
                float halfFOV = camera.FieldOfView * 0.5f;

                // r times cos over sin is r / tan(halfFOV). With a radius of 3 and a 90 degree
                // field of view, halfFOV is pi/4 and the distance is 3.
                var cameraDistance = (float)(radius * Math.Cos(halfFOV) / Math.Sin(halfFOV));

                // Position Camera
                camera.Transform.LocalPosition = cameraDistance * Vector3.UnitZ;

                // Configure Near and Far Planes adjusted to the mesh bounding volume
                float minDist = (cameraDistance - radius) * 0.5f;
                // The far plane is at least 1000. With a distance of 3 and a radius of 3, farDist
                // is 9, so the far plane becomes 1000.
                float farDist = cameraDistance + 2 * radius;
                camera.NearPlane = Math.Min(minDist > 0f ? minDist : 0.001f, 0.001f);
                camera.FarPlane = Math.Max(farDist > 0f ? farDist : 100, 1000);
                // Stays false while the distance is not positive, so the fitting is retried on the
                // next Draw.
                this.zoomSetted = cameraDistance > 0f;
            }
        }

        /// <summary>
        /// Disposers.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
