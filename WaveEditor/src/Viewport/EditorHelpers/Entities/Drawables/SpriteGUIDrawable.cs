namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the entity's sprite (such as a render target) at its 2D position in screen pixels,
    /// in a GUI layer, whichever camera of the scene is active; a sprite renderer needs an active
    /// 2D camera, which the 3D view has not.
    /// </summary>
    public class SpriteGUIDrawable : DrawableGUI
    {
        private static int instances = 0;

        [RequiredComponent]
        private Transform2D transform2D;

        [RequiredComponent]
        private Sprite sprite;

        public SpriteGUIDrawable(int layerId)
            : base("SpriteGUIDrawable" + instances++, layerId)
        {
        }

        /// <summary>
        /// Gives the transform's rectangle the texture's size, for the colliders that read it.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.transform2D.Rectangle = new RectangleF(0, 0, this.sprite.Texture.Width, this.sprite.Texture.Height);
        }

        public override void Draw(TimeSpan gameTime)
        {
            Color color = this.sprite.TintColor;
            Vector2 origin = this.transform2D.Origin;
            Matrix world = this.transform2D.WorldTransform;
            this.layer.SpriteBatch.Draw(this.sprite.Texture, null, ref color, ref origin, default(SpriteEffects), ref world, this.transform2D.DrawOrder);
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
