/*
 * Shows the world coordinates under the mouse pointer as text. While a mouse is connected, each
 * draw unprojects the cursor's screen position through the Camera2D of the entity named
 * viewportCamera2D. It then writes the result, rounded to whole units, at the entity's own 2D
 * position.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using WaveEditor.Core.Helpers;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Resources;
    using WaveEngine.Framework.Services;

    public class CoordinatesHelperDrawable : DrawableGUI
    {
        /// <summary>
        /// Shared counter appended to the drawable name so each instance gets a distinct name.
        /// </summary>
        private static int instances = 0;

        [RequiredComponent]
        private Transform2D transform2D;
        private Input input;
        private string message;
        private Camera2D camera2D;

        private Vector2 cursorPosition;
        private Vector2 worldPosition;

        public CoordinatesHelperDrawable(int layerId)
            : base("CoordinatesHelperDrawable" + instances++, layerId)
        {
            // Initial text only; the first draw with a mouse connected replaces it.
            this.message = "X:0.0 Y:0.0";
        }

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            this.input = WaveServices.Input;

            var cameraEntity = this.Owner.Scene.EntityManager.Find("viewportCamera2D");
            if (cameraEntity != null)
            {
                // If no entity has that name, camera2D stays null, but Draw still uses it whenever
                // a mouse is connected.
                this.camera2D = cameraEntity.FindComponent<Camera2D>();
            }
        }

        public override void Draw(TimeSpan gameTime)
        {
            // With no mouse connected, nothing is drawn, so the text disappears.
            if (this.input.MouseState.IsConnected)
            {
                var mouseState = this.input.MouseState;
                this.cursorPosition.X = mouseState.X;
                this.cursorPosition.Y = mouseState.Y;
                this.camera2D.Unproject(ref this.cursorPosition, out this.worldPosition);
                // The {0:0} format rounds to a whole number, so world point (12.6, -3.2) shows as
                // "X:13, Y:-3".
                this.message = string.Format("X:{0:0}, Y:{1:0}", this.worldPosition.X, this.worldPosition.Y);
                this.layer.SpriteBatch.DrawString(StaticResources.DefaultSpriteFont, this.message, this.transform2D.Position, Color.WhiteSmoke);
            }
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
