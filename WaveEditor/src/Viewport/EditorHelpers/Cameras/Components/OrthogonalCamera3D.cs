/*
 * A Camera3D that switches between perspective and orthographic projection. Changing
 * CurrentCameraProjection rebuilds the projection. The orthographic extent comes from the field of
 * view and the camera's distance from the origin, so Refresh rebuilds it after the camera moves.
 * RefreshView guards against an up vector that is parallel to the view direction.
 */
namespace WaveEditor.Viewport.EditorHelpers.Cameras.Components
{
    using System;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;

    public class OrthogonalCamera3D : Camera3D
    {
        private CameraProjection currentCameraProjection;

        private float orthogonalWidth;

        private float orthogonalHeight;

        public CameraProjection CurrentCameraProjection
        {
            get
            {
                return this.currentCameraProjection;
            }

            set
            {
                // Only a real change of mode rebuilds the projection.
                if (this.currentCameraProjection != value)
                {
                    this.currentCameraProjection = value;
                    this.RefreshProjection();
                }
            }
        }

        protected override void RefreshView()
        {
            Vector3 oldUp = this.upVector;
            Vector3 nextForward = this.Transform.WorldTransform.Forward;
            nextForward.Normalize();
            this.upVector.Normalize();

            // When up and forward are exactly parallel, the view basis is degenerate. Up is nudged
            // along Z for this one build, and the old value is put back once the base view is
            // built.
            float dot = Vector3.Dot(oldUp, nextForward);
            if (dot == 1 || dot == -1)
            {
                this.upVector += Vector3.UnitZ * 0.0001f;
            }

            base.RefreshView();

            this.upVector = oldUp;
        }

        protected override void RefreshProjection()
        {
            switch (this.currentCameraProjection)
            {
                case CameraProjection.Perpective:
                    Matrix.CreatePerspectiveFieldOfView(this.fieldOfView, this.aspectRatio, this.nearPlane, this.farPlane, out this.projection);
                    break;
                case CameraProjection.Orthogonal:
                    // Example: a field of view of 0.5 gives 0.3927 rad and tan ≈ 0.4142. At
                    // distance 10 the width is ≈ 8.28, and with aspect 1.6 the height is ≈ 5.18.
                    float FOVRad = MathHelper.PiOver2 * (this.fieldOfView / 2f);
                    this.orthogonalWidth = ((float)(Math.Tan(FOVRad)) * this.Transform.Position.Length()) * 2; // HACK to define orthogonal width.
                    this.orthogonalHeight = this.orthogonalWidth / this.aspectRatio;
                    this.projection = Matrix.CreateOrthographic(this.orthogonalWidth, this.orthogonalHeight, this.nearPlane, this.farPlane);
                    break;
                // Any other value leaves the previous projection in place.
                default:
                    break;
            }

            this.projectionRenderTarget = this.projection;
            // For adapters other than DirectX, the render target copy has its Y axis flipped by
            // negating M22.
            if (platformService.AdapterType != WaveEngine.Common.Graphics.AdapterType.DirectX)
            {
                this.projectionRenderTarget.M22 = -this.projectionRenderTarget.M22;
            }

            // These flags tell the base camera to recompute its cached projection and
            // view-projection.
            this.dirtyProjection = true;
            this.dirtyViewProjection = true;
        }

        public void Refresh()
        {
            this.RefreshProjection();
        }
    }
}
