/*
 * Outlines a 3D entity with corner brackets. At each of the eight corners of its oriented bounding
 * box, three short lines run a quarter of the way along the adjacent edges. The local box comes
 * from the entity's model in Initialize, and again whenever a MeshComponent refreshes. Each draw
 * moves, scales and turns the box with the entity's transform and enlarges it by 5 percent. It
 * starts hidden, so visibility must be switched on from outside.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using WaveEditor.Core.Helpers;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Graphics3D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class SelectedDrawable : Drawable3D
    {
        [RequiredComponent]
        private Transform3D transform3d;

        private BaseModel model;

        private Vector3 offsetSize;

        private RenderLayer layer;
        private Color color;

        private BoundingOrientedBox initBoundingOrientedBox;
        private BoundingOrientedBox currentBoundingOrientedBox;

        private Vector3 halfExtent;
        private Vector3[] vertex;

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.layer = this.RenderManager.FindLayer(DefaultEditorLayers.Grid3D);

            this.model = this.Owner.FindComponent<BaseModel>(isExactType: false);

            // Only a MeshComponent model gets the refresh hook; other model kinds keep the box
            // taken in Initialize.
            if (this.model is MeshComponent)
            {
                (this.model as MeshComponent).Refreshed += (s, e) =>
                {
                    this.UpdateBoundingOrientedBox();
                };
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.IsVisible = false;

            // Eight slots for the eight corners that GetCorners writes.
            this.vertex = new Vector3[8];

            this.color = Color.White;

            // A 5 percent margin keeps the outline just outside the model: a half extent of (1, 1,
            // 1) at scale 1 draws as (1.05, 1.05, 1.05).
            this.offsetSize = new Vector3(1.05f);

            this.UpdateBoundingOrientedBox();
        }

        public void UpdateBoundingOrientedBox()
        {
            // With no model or no bounds, the method returns early and the previously computed box
            // is kept.
            if (this.model == null || !this.model.BoundingBox.HasValue)
            {
                return;
            }

            this.initBoundingOrientedBox = BoundingOrientedBox.CreateFromBoundingBox(this.model.BoundingBox.Value);
            this.currentBoundingOrientedBox = this.initBoundingOrientedBox;

            this.halfExtent = this.currentBoundingOrientedBox.HalfExtent;
        }

        public override void Draw(TimeSpan gameTime)
        {
            // The center goes through the full world transform, while the half extent and
            // orientation are taken from Scale and Orientation separately on the next lines.
            var position = Vector3.Transform(this.initBoundingOrientedBox.Center, this.transform3d.WorldTransform);

            this.currentBoundingOrientedBox.Center = position;
            // A half extent of (0.5, 1, 0.5) at scale (2, 2, 2) becomes (1.05, 2.1, 1.05).
            this.currentBoundingOrientedBox.HalfExtent = this.halfExtent * this.transform3d.Scale * this.offsetSize;
            this.currentBoundingOrientedBox.Orientation = this.transform3d.Orientation;

            this.currentBoundingOrientedBox.GetCorners(this.vertex, 0);

            // Each call passes a corner and its three edge neighbors. Corners 0 to 3 form one face
            // and 4 to 7 the other, and each corner i joins i + 4.
            this.DrawVertex(ref this.vertex[0], ref this.vertex[1], ref this.vertex[3], ref this.vertex[4]);
            this.DrawVertex(ref this.vertex[1], ref this.vertex[0], ref this.vertex[5], ref this.vertex[2]);
            this.DrawVertex(ref this.vertex[2], ref this.vertex[1], ref this.vertex[6], ref this.vertex[3]);
            this.DrawVertex(ref this.vertex[3], ref this.vertex[0], ref this.vertex[7], ref this.vertex[2]);
            this.DrawVertex(ref this.vertex[4], ref this.vertex[0], ref this.vertex[7], ref this.vertex[5]);
            this.DrawVertex(ref this.vertex[5], ref this.vertex[4], ref this.vertex[6], ref this.vertex[1]);
            this.DrawVertex(ref this.vertex[6], ref this.vertex[5], ref this.vertex[7], ref this.vertex[2]);
            this.DrawVertex(ref this.vertex[7], ref this.vertex[4], ref this.vertex[6], ref this.vertex[3]);
        }

        public void DrawVertex(ref Vector3 point, ref Vector3 adjacent1, ref Vector3 adjacent2, ref Vector3 adjacent3)
        {
            Vector3 result;

            // Every edge is drawn from both of its ends, so a quarter from each corner leaves the
            // middle half of the edge open.
            this.GetPartialLine(ref point, ref adjacent1, out result);
            this.layer.LineBatch3D.DrawLine(ref point, ref result, ref this.color);

            this.GetPartialLine(ref point, ref adjacent2, out result);
            this.layer.LineBatch3D.DrawLine(ref point, ref result, ref this.color);

            this.GetPartialLine(ref point, ref adjacent3, out result);
            this.layer.LineBatch3D.DrawLine(ref point, ref result, ref this.color);
        }

        public void GetPartialLine(ref Vector3 start, ref Vector3 end, out Vector3 result)
        {
            // From (0, 0, 0) toward (4, 0, 0), the length is 4 * 0.25 = 1, so the result is (1, 0,
            // 0).
            var vector = end - start;
            var lineLenght = vector.Length() * 0.25f;
            vector.Normalize();
            result = start + (vector * lineLenght);
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
