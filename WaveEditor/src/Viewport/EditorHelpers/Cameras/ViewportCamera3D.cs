/*
 * Wraps an editor helper entity built from a Transform3D, an OrthogonalCamera3D and a
 * ViewportCameraBehavior3D, and exposes their settings as properties. Each accessor looks up its
 * component on the current entity at call time instead of caching it. After Refresh swaps the
 * entity, the properties therefore act on the new one. Camera settings go to the camera component,
 * projection mode to OrthogonalCamera3D, movement to the behaviour and placement to the transform.
 */
using System.Collections.Generic;
using WaveEditor.Viewport.EditorHelpers.Cameras.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Cameras.Components;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Cameras
{
    public class ViewportCamera3D : BaseDecorator
    {
        /// <summary>
        /// Camera3D lookups pass false, unlike the lookups of the exact types added in the
        /// constructor, which pass true. The camera component built here is an OrthogonalCamera3D,
        /// a subclass of Camera3D.
        /// </summary>
        public float FieldOfView
        {
            get => entity.FindComponent<Camera3D>(false).FieldOfView;
            set => entity.FindComponent<Camera3D>(false).FieldOfView = value;
        }

        public float AspectRatio
        {
            get => entity.FindComponent<Camera3D>(false).AspectRatio;
            set => entity.FindComponent<Camera3D>(false).AspectRatio = value;
        }

        public float FarPlane
        {
            get => entity.FindComponent<Camera3D>(false).FarPlane;
            set => entity.FindComponent<Camera3D>(false).FarPlane = value;
        }

        public float NearPlane
        {
            get => entity.FindComponent<Camera3D>(false).NearPlane;
            set => entity.FindComponent<Camera3D>(false).NearPlane = value;
        }

        public RenderTarget RenderTarget
        {
            get => entity.FindComponent<Camera3D>(false).RenderTarget;
            set => entity.FindComponent<Camera3D>(false).RenderTarget = value;
        }

        public ClearFlags ClearFlags
        {
            get => entity.FindComponent<Camera3D>(false).ClearFlags;
            set => entity.FindComponent<Camera3D>(false).ClearFlags = value;
        }

        public Color BackgroundColor
        {
            get => entity.FindComponent<Camera3D>(false).BackgroundColor;
            set => entity.FindComponent<Camera3D>(false).BackgroundColor = value;
        }

        public bool IsActive
        {
            get => entity.FindComponent<Camera3D>(false).IsActive;
            set => entity.FindComponent<Camera3D>(false).IsActive = value;
        }

        public IDictionary<int, bool> LayerMask => entity.FindComponent<Camera3D>(false).LayerMask;

        /// <summary>
        /// Setting a different mode rebuilds the projection matrix right away.
        /// </summary>
        public CameraProjection CameraProjection
        {
            get => entity.FindComponent<OrthogonalCamera3D>(true).CurrentCameraProjection;
            set => entity.FindComponent<OrthogonalCamera3D>(true).CurrentCameraProjection = value;
        }

        /// <summary>
        /// Set-only: assigning a view hands it to the behaviour's ConfigureView, and no stored
        /// value can be read back.
        /// </summary>
        public CameraView CameraView { set => entity.FindComponent<ViewportCameraBehavior3D>(true).ConfigureView(value); }

        /// <summary>
        /// Same pattern: assigning a point passes it to the behaviour's ZoomEntity.
        /// </summary>
        public Vector3 ZoomEntity { set => entity.FindComponent<ViewportCameraBehavior3D>(true).ZoomEntity(value); }

        public float Speed
        {
            get => entity.FindComponent<ViewportCameraBehavior3D>(true).Speed;
            set => entity.FindComponent<ViewportCameraBehavior3D>(true).Speed = value;
        }

        public Vector3 Position
        {
            get => entity.FindComponent<Transform3D>(true).Position;
            set => entity.FindComponent<Transform3D>(true).Position = value;
        }

        public Vector3 Rotation
        {
            get => entity.FindComponent<Transform3D>(true).Rotation;
            set => entity.FindComponent<Transform3D>(true).Rotation = value;
        }

        /// <summary>
        /// The entity gets the editor helper tag.
        /// </summary>
        public ViewportCamera3D(string name, Vector3 position, Vector3 lookAt)
        {
            entity = new Entity(name) { Tag = EditorScene.HelperTag }
                .AddComponent(new Transform3D { Position = position })
                .AddComponent(new OrthogonalCamera3D())
                .AddComponent(new ViewportCameraBehavior3D());

            // Runs after the transform is attached, so the starting orientation faces the lookAt
            // point.
            entity.FindComponent<Transform3D>(true).LookAt(lookAt);
        }

        internal void Refresh(Entity camera)
        {
            // A null entity keeps the current one.
            if (camera != null)
            {
                Entity = camera;
            }
        }
    }
}
