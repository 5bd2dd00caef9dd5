namespace WaveEngine.Components.Lines
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// A line in the 2D world: a shape (<see cref="LineType"/>) through points local to the
    /// entity, drawn in a colour through the render manager's 2D line batch.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Lines")]
    public class Line2D : Drawable2D
    {
        [RequiredComponent]
        private Transform2D transform;

        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        [DataMember]
        public LineType Type { get; set; }

        /// <summary>
        /// Gets or sets the points, local to the entity.
        /// </summary>
        [DataMember]
        public List<Vector2> Points { get; set; }

        /// <summary>
        /// Gets or sets the colour.
        /// </summary>
        [DataMember]
        public Color Color { get; set; }

        /// <summary>
        /// Draws the shape's segments, moved by the entity's transform, at its draw order.
        /// </summary>
        /// <param name="gameTime">The time since the last frame.</param>
        public override void Draw(TimeSpan gameTime)
        {
            List<Vector3> vertices = LineShape.Polyline(this.Type, this.Points.Select(p => new Vector3(p.X, p.Y, 0)).ToList());
            Matrix world = this.transform.WorldTransform;
            Color color = this.Color;
            for (int i = 1; i < vertices.Count; i++)
            {
                Vector2 start = Vector3.Transform(vertices[i - 1], world).ToVector2();
                Vector2 end = Vector3.Transform(vertices[i], world).ToVector2();
                this.RenderManager.LineBatch2D.DrawLine(ref start, ref end, ref color, this.transform.DrawOrder);
            }
        }

        /// <summary>
        /// Sets the default values: no points, white.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Points = new List<Vector2>();
            this.Color = Color.White;
        }

        /// <summary>
        /// Gives the transform the size of the points' bounds, as the editor picks by it.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            if (this.Points.Count > 0)
            {
                this.transform.Rectangle = new RectangleF(0, 0, this.Points.Max(p => p.X) - this.Points.Min(p => p.X), this.Points.Max(p => p.Y) - this.Points.Min(p => p.Y));
            }
        }
    }
}
