/*
 * Forwards mouse input that falls on a rectangle showing a render target to another scene, in that
 * scene's coordinates. Each frame Update tests the cursor against the collider and converts it
 * from screen space into render-target space. It then calls NotifyMouseEvent with a flag that is
 * true only on the frame the left button goes down.
 */
using System;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Common.Input;
using WaveEditor.Viewport.EditorHelpers.Scenes;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public class RenderTargetMouseInteraction : Behavior
    {
        #region Dependency properties

        [RequiredComponent]
        private Transform2D transform2D;
        [RequiredComponent]
        private RectangleCollider2D rectangleCollider;
        #endregion

        #region Services 

        private Platform platform;
        private Input input;

        #endregion

        /// <summary>
        /// Previous frame's mouse state, used to detect the press edge. It is updated only while a
        /// mouse is connected, including when the cursor is outside the rectangle.
        /// </summary>
        private MouseState lastMouseState;

        private Vector2 mousePosition;

        private IMouseNotify renderTargetScene;

        /// <summary>
        /// Forwards the mouse events over the render target to the given scene
        /// </summary>
        /// <param name="rtScene">The scene that receives the mouse events</param>
        public RenderTargetMouseInteraction(IMouseNotify rtScene)
            : base("RenderTargetMouseInteraction", FamilyType.Matrix)
        {
            this.lastMouseState = new MouseState();
            this.renderTargetScene = rtScene;
        }

        /// <summary>
        /// Resolve the services dependencies
        /// </summary>
        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();

            this.input = WaveServices.Input;
            this.platform = WaveServices.Platform;
        }

        /// <summary>
        /// Update the control
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void Update(TimeSpan gameTime)
        {
            if (this.input.MouseState.IsConnected)
            {
                this.mousePosition.X = this.input.MouseState.X;
                this.mousePosition.Y = this.input.MouseState.Y;

                // The collider test uses raw screen coordinates, before any scaling.
                if (this.rectangleCollider.Contain(mousePosition))
                {
                    Vector2 localMouse = this.TranslateMousePosition(this.input.MouseState);
                    // A press edge sends true; a held button, a release or plain hovering sends
                    // false, so the scene gets a hover event on every frame the cursor is inside.
                    if (this.input.MouseState.LeftButton == ButtonState.Pressed &&
                        lastMouseState.LeftButton == ButtonState.Released)
                    {
                        // Perform a click operation

                        // ||RenderTarget mouse over at RenderTarget's name
                        // ||RenderTarget mouse button pressed
                        this.renderTargetScene.NotifyMouseEvent(localMouse, true);
                    }
                    else
                    {
                        // ||RenderTarget mouse over at RenderTarget's name
                        this.renderTargetScene.NotifyMouseEvent(localMouse, false);
                    }
                }
                this.lastMouseState = this.input.MouseState;
            }
        }

        #region Private    

        /// <summary>
        /// Maps a screen point to render-target space by scaling its offset from the entity's
        /// position by screen size over rectangle size on each axis. With a rectangle 400 wide on a
        /// 1280-wide screen, a cursor 100 pixels right of the entity's X maps to 320.
        /// </summary>
        private Vector2 TranslateMousePosition(MouseState mouseState)
        {
            Vector2 localPosition = Vector2.Zero;

            float localX = mouseState.X - this.transform2D.X;
            localPosition.X = localX * this.platform.ScreenWidth / transform2D.Rectangle.Width;

            float localY = mouseState.Y - this.transform2D.Y;
            localPosition.Y = localY * this.platform.ScreenHeight / transform2D.Rectangle.Height;

            return localPosition;
        }

        #endregion
    }
}
