namespace WaveEngine.Components.Lines
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// A line in the 3D world: a shape (<see cref="LineType"/>) through points local to the
    /// entity, drawn in a colour through the render manager's 3D line batch.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Lines")]
    public class Line3D : Drawable3D
    {
        [RequiredComponent]
        private Transform3D transform;

        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        [DataMember]
        public LineType Type { get; set; }

        /// <summary>
        /// Gets or sets the points, local to the entity.
        /// </summary>
        [DataMember]
        public List<Vector3> Points { get; set; }

        /// <summary>
        /// Gets or sets the colour.
        /// </summary>
        [DataMember]
        public Color Color { get; set; }

        /// <summary>
        /// Draws the shape's segments, moved by the entity's transform.
        /// </summary>
        /// <param name="gameTime">The time since the last frame.</param>
        public override void Draw(TimeSpan gameTime)
        {
            List<Vector3> vertices = LineShape.Polyline(this.Type, this.Points);
            Matrix world = this.transform.WorldTransform;
            Color color = this.Color;
            for (int i = 1; i < vertices.Count; i++)
            {
                Vector3 start = Vector3.Transform(vertices[i - 1], world);
                Vector3 end = Vector3.Transform(vertices[i], world);
                this.RenderManager.LineBatch3D.DrawLine(ref start, ref end, ref color);
            }
        }

        /// <summary>
        /// Sets the default values: no points, white.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Points = new List<Vector3>();
            this.Color = Color.White;
        }

        /// <summary>
        /// Releases nothing: the line batch belongs to the render manager.
        /// </summary>
        /// <param name="disposing">Whether the call comes from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
