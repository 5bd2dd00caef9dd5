using System;
using System.Linq;
using System.Runtime.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Multiple Screen Manager
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Managers", Name = "VirtualScreenManager")]
    public class VirtualScreenManager : Common.IO.SerializableObject, Models.Settings.ISettingCategory
    {
        /// <summary>
        /// The virtual width
        /// </summary>
        private float virtualWidth;

        /// <summary>
        /// The virtual height
        /// </summary>
        private float virtualHeight;

        /// <summary>
        /// The actual screen width
        /// </summary>
        private float screenWidth;

        /// <summary>
        /// The actual screen height
        /// </summary>
        private float screenHeight;

        /// <summary>
        /// The width
        /// </summary>
        protected float width;

        /// <summary>
        /// The height
        /// </summary>
        protected float height;

        /// <summary>
        /// the stretch applied
        /// </summary>
        private StretchMode stretch;

        /// <summary>
        /// The horizontal center location
        /// </summary>
        private float x;

        /// <summary>
        /// The vertical center location
        /// </summary>
        private float y;

        /// <summary>
        /// The horizontal ratio
        /// </summary>
        private float ratioX;

        /// <summary>
        /// The vertical ratio
        /// </summary>
        private float ratioY;

        /// <summary>
        /// The top virtual edge
        /// </summary>
        private float topEdge;

        /// <summary>
        /// The bottom virtual edge
        /// </summary>
        private float bottomEdge;

        /// <summary>
        /// The left virtual edge
        /// </summary>
        private float leftEdge;

        /// <summary>
        /// The right virtual edge
        /// </summary>
        private float rightEdge;

        /// <summary>
        /// The expand value is true if the screen size can be expanded under the virtual size
        /// </summary>
        private bool expand;

        /// <summary>
        /// The enable value is true if the virtual screen manager is enabled
        /// </summary>
        private bool enabled;

        /// <summary>
        /// The virtual screen rectangle
        /// </summary>
        private RectangleF virtualScreenRectangle;

        /// <summary>
        /// The screen matrix transformation
        /// </summary>
        private Matrix screenToVirtualTransform;

        /// <summary>
        /// The OnRefresh event
        /// </summary>
        public event EventHandler<VirtualScreenManager> OnRefresh;

        /// <summary>
        /// Gets the horizontal ratio.
        /// </summary>
        /// <value>
        /// The horizontal ratio.
        /// </value>
        public float RatioX
        {
            get { return this.ratioX; }
        }

        /// <summary>
        /// Gets the virtual screen rectangle.
        /// </summary>
        /// <value>
        /// The virtual screen rectangle.
        /// </value>
        public RectangleF VirtualScreenRectangle
        { 
            get { return this.virtualScreenRectangle; }
        }

        /// <summary>
        /// Gets the vertical ratio.
        /// </summary>
        /// <value>
        /// The vertical ratio.
        /// </value>
        public float RatioY
        {
            get { return this.ratioY; }
        }

        /// <summary>
        /// Gets the top edge.
        /// </summary>
        /// <value>
        /// The top edge.
        /// </value>
        public float TopEdge
        {
            get
            {
                return this.topEdge;
            }
        }

        /// <summary>
        /// Gets the left edge.
        /// </summary>
        /// <value>
        /// The left edge.
        /// </value>
        public float LeftEdge
        {
            get
            {
                return this.leftEdge;
            }
        }

        /// <summary>
        /// Gets the right edge.
        /// </summary>
        /// <value>
        /// The right edge.
        /// </value>
        public float RightEdge
        {
            get
            {
                return this.rightEdge;
            }
        }

        /// <summary>
        /// Gets the bottom edge.
        /// </summary>
        /// <value>
        /// The bottom edge.
        /// </value>
        public float BottomEdge
        {
            get
            {
                return this.bottomEdge;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the virtual screen is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets or sets the virtual width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        [DataMember]
        public float VirtualWidth
        {
            // While disabled the virtual size reads as the real screen size, so callers get pixel
            // units; the stored virtual size is kept for when it is enabled again.
            get { return this.enabled ? this.virtualWidth : this.screenWidth; }
            set
            {
                // Unlike Enabled and Stretch, this refreshes even when the value is unchanged, so
                // each assignment recomputes the mapping and raises OnRefresh.
                this.virtualWidth = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the virtual height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        [DataMember]
        public float VirtualHeight
        {
            get { return this.enabled ? this.virtualHeight : this.screenHeight; }
            set
            {
                this.virtualHeight = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets the real screen width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public float ScreenWidth
        {
            get { return this.screenWidth; }
        }

        /// <summary>
        /// Gets the screen height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float ScreenHeight
        {
            get { return this.screenHeight; }
        }

        /// <summary>
        /// Gets or sets the stretch.
        /// </summary>
        /// <value>
        /// The stretch.
        /// </value>
        [DataMember]
        public StretchMode Stretch
        {
            get { return this.stretch; }
            set
            {
                if (this.stretch != value)
                {
                    this.stretch = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the size of virtual screen can expand to
        /// fit the real size (true) or must be the exact size (false)
        /// </summary>
        /// <value>
        /// <c>true</c> if the [expand]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool Expand
        {
            get { return this.expand; }
            set
            {
                this.expand = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets the screen matrix transformation.
        /// </summary>
        /// <value>
        /// The screen matrix transformation.
        /// </value>
        public Matrix ScreenToVirtualTransform
        {
            get { return this.screenToVirtualTransform; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualScreenManager"/> class.
        /// </summary>
        public VirtualScreenManager()
            : base()
        {
        }

        /// <summary>
        /// Assigns the default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            this.enabled = false;
            this.virtualWidth = 1280;
            this.virtualHeight = 720;
            this.stretch = StretchMode.Uniform;
            this.expand = true;

            // Refresh returns early when no platform is registered, so a manager built before the
            // platform exists keeps zero screen sizes and ratios until Refresh is called again.
            this.Refresh();
        }

        /// <summary>
        /// Refresh screen dimensions.
        /// </summary>
        public void Refresh()
        {
            Services.Platform platform = Services.WaveServices.Platform;
            if (platform == null)
            {
                return;
            }
            // The screen size is re-read from the platform on every refresh, so a call after a
            // window resize picks up the new dimensions.
            this.screenWidth = platform.ScreenWidth;
            this.screenHeight = platform.ScreenHeight;

            // The out arguments write straight into the fields, so the offsets, ratios and edges
            // always come from the same computation.
            this.GetVirtualScreenManagerProperties(this.screenWidth, this.screenHeight, out this.x, out this.y, out this.ratioX, out this.ratioY, out this.leftEdge, out this.rightEdge, out this.topEdge, out this.bottomEdge);

            if (this.enabled)
            {
                // The translation by the negative top-left edge is applied first and then the
                // scale, following the operand order in Multiply.
                Matrix scale = Matrix.CreateScale(new Vector3(this.ratioX, this.ratioY, 1));
                Matrix translation = Matrix.CreateTranslation(new Vector3(-this.leftEdge, -this.topEdge, 0));

                Matrix.Multiply(ref translation, ref scale, out this.screenToVirtualTransform);
            }
            else
            {
                this.screenToVirtualTransform = Matrix.Identity;
            }

            // In virtual units this rectangle covers the whole real screen, letterbox bars
            // included. For example a 1280x720 design on a 1280x1024 Uniform screen gives Y = -152
            // and Height = 1024.
            this.virtualScreenRectangle = new RectangleF
                                          {
                                              X = this.leftEdge,
                                              Y = this.topEdge,
                                              Width = this.rightEdge - this.leftEdge,
                                              Height = this.bottomEdge - this.topEdge
                                          };

            // Listeners run after every field has been updated, so they can read a consistent
            // state from the manager they receive.
            if (this.OnRefresh != null)
            {
                this.OnRefresh(this, this);
            }
        }

        /// <summary>
        /// Gets the dimensions and properties of virtual screen manager
        /// </summary>
        /// <param name="screenWidth">Screen width in real pixels</param>
        /// <param name="screenHeight">Screen height in real pixels</param>
        /// <param name="x">The x screen position in real pixels</param>
        /// <param name="y">The y screen position in real pixels</param>
        /// <param name="ratioX">The pixel horizontal ratio</param>
        /// <param name="ratioY">The pixel vertical ratio</param>
        /// <param name="leftEdge">The current left edge</param>
        /// <param name="rightEdge">The current right edge</param>
        /// <param name="topEdge">the current top edge</param>
        /// <param name="bottomEdge">the current bottom edge</param>
        internal void GetVirtualScreenManagerProperties(
            float screenWidth, 
            float screenHeight, 
            out float x, 
            out float y, 
            out float ratioX, 
            out float ratioY,
            out float leftEdge,
            out float rightEdge,
            out float topEdge,
            out float bottomEdge)
        {
            // The x and y outputs are real-pixel offsets of the virtual origin, and the ratios are
            // real pixels per virtual unit. Each branch must assign all of them before the edge
            // step.
            if (this.enabled)
            {
                switch (this.stretch)
                {
                    case StretchMode.Fill:
                        x = 0;
                        y = 0;
                        // Fill scales each axis on its own and distorts the aspect ratio. For
                        // example 1280x720 on 1920x1200 gives ratioX 1.5 and ratioY about 1.667.
                        ratioX = screenWidth / this.virtualWidth;
                        ratioY = screenHeight / this.virtualHeight;
                        break;

                    case StretchMode.Uniform:
                        // Uniform fits the whole virtual area on screen and centres it on the
                        // slack axis. For 1280x720 on 1920x1200, ratioY 1.667 would need 2133 px
                        // of width, so both ratios become 1.5 and y = (1200 - 1080) / 2 = 60.
                        if (this.virtualWidth >= this.virtualHeight)
                        {
                            // Landscape virtual screen
                            ratioY = screenHeight / this.virtualHeight;
                            // With expand off, the scale is capped at 1, so the virtual area is
                            // never enlarged beyond its design size. The cap applies only on this
                            // first axis, but the comparison that follows still uses the capped
                            // value.
                            if (!this.expand && ratioY > 1)
                            {
                                ratioY = 1;
                            }

                            float virtualScreenWidth = this.virtualWidth * ratioY;

                            if (screenWidth < virtualScreenWidth)
                            {
                                // Landscape
                                ratioX = screenWidth / this.virtualWidth;
                                ratioY = ratioX;
                                x = 0;
                                y = (screenHeight - (this.virtualHeight * ratioY)) / 2.0f;
                            }
                            else
                            {
                                // Portrait
                                ratioX = ratioY;
                                x = (screenWidth - (this.virtualWidth * ratioX)) / 2.0f;
                                y = 0;
                            }
                        }
                        else
                        {
                            //Portrait virtual screen
                            ratioX = screenWidth / this.virtualWidth;
                            if (!this.expand && ratioX > 1)
                            {
                                ratioX = 1;
                            }

                            float virtualScreenHeight = this.virtualHeight * ratioX;

                            if (screenHeight < virtualScreenHeight)
                            {
                                // Landscape
                                ratioY = screenHeight / this.virtualHeight;
                                ratioX = ratioY;
                                x = (screenWidth - (this.virtualWidth * ratioX)) / 2.0f;
                                y = 0;
                            }
                            else
                            {
                                // Portrait
                                ratioY = ratioX;
                                x = 0;
                                y = (screenHeight - (this.virtualHeight * ratioY)) / 2.0f;
                            }
                        }
                        break;

                    case StretchMode.UniformToFill:
                    default:
                        // UniformToFill covers the whole screen and crops the overflowing axis, so
                        // x or y comes out negative. For 1280x720 on 1024x768, ratioX 0.8 leaves
                        // 576 px of height, so both ratios become about 1.067 and x = (1024 -
                        // 1365.3) / 2 ≈ -171.
                        if (this.virtualWidth >= this.virtualHeight)
                        {
                            // Landscape virtual screen
                            ratioX = screenWidth / this.virtualWidth;

                            float virtualScreenHeight = this.virtualHeight * ratioX;

                            if (screenHeight > virtualScreenHeight)
                            {
                                // Portrait screen
                                ratioY = screenHeight / this.virtualHeight;
                                ratioX = ratioY;
                                x = (screenWidth - (this.virtualWidth * ratioX)) / 2;
                                y = 0;
                            }
                            else
                            {
                                // Landscape screen
                                ratioY = ratioX;
                                x = 0;
                                y = (screenHeight - (this.virtualHeight * ratioY)) / 2;
                            }
                        }
                        else
                        {
                            //Portrait virtual screen
                            ratioY = screenHeight / this.virtualHeight;

                            float virtualScreenWidth = this.virtualWidth * ratioY;

                            if (screenWidth > virtualScreenWidth)
                            {
                                // Portrait screen
                                ratioX = screenWidth / this.virtualWidth;
                                ratioY = ratioX;
                                x = 0;
                                y = (screenHeight - (this.virtualHeight * ratioY)) / 2.0f;
                            }
                            else
                            {
                                // Landscape screen
                                ratioX = ratioY;
                                x = (screenWidth - (this.virtualWidth * ratioX)) / 2.0f;
                                y = 0;
                            }
                        }
                        break;
                }

                // Edges are the visible screen expressed in virtual units. The slack is split
                // evenly, so edges sit outside 0..virtual size under Uniform and inside it under
                // UniformToFill.
                float leftRightTranslation = ((screenWidth / ratioX) - this.virtualWidth) / 2f;
                float topBottomTranslation = ((screenHeight / ratioY) - this.virtualHeight) / 2f;

                leftEdge = -leftRightTranslation;   
                topEdge = -topBottomTranslation;
                rightEdge = this.virtualWidth + leftRightTranslation;
                bottomEdge = this.virtualHeight + topBottomTranslation;
            }
            else
            {
                // When disabled the mapping is identity, and the edges are the real screen in
                // pixels.
                leftEdge = 0;
                rightEdge = screenWidth;
                topEdge = 0;
                bottomEdge = screenHeight;

                x = 0;
                y = 0;   
                ratioX = 1; 
                ratioY = 1;
            }
        }

        /// <summary>
        /// Calculates the location and scale in screen of a virtual position.
        /// </summary>
        /// <param name="position">The position to transform.</param>
        /// <param name="scale">The scale to transform.</param>
        public void ToScreen(ref Vector2 position, ref Vector2 scale)
        {
            // All of the ToScreen methods use the ratios and offsets from the last Refresh and go
            // stale after a screen change until Refresh runs again.
            position.X = (position.X * this.RatioX) + this.x;
            position.Y = (position.Y * this.ratioY) + this.y;
            scale.X *= this.ratioX;
            scale.Y *= this.ratioY;
        }

        /// <summary>
        /// Calculates the rectangle location and scale in screen of a virtual position.
        /// </summary>
        /// <param name="rectangle">The rectangle to transform.</param>
        public void ToScreen(ref RectangleF rectangle)
        {
            rectangle.X = (rectangle.X * this.ratioX) + this.x;
            rectangle.Y = (rectangle.Y * this.ratioY) + this.y;
            rectangle.Width *= this.ratioX;
            rectangle.Height *= this.ratioY;
        }

        /// <summary>
        /// Calculates the rectangle location and scale in screen of a virtual position.
        /// </summary>
        /// <param name="rectangle">The rectangle to transform.</param>
        public void ToScreen(ref Rectangle rectangle)
        {
            // The int casts truncate toward zero, so a converted integer rectangle can lose up to
            // a pixel on each value.
            rectangle.X = (int)((rectangle.X * this.ratioX) + this.x);
            rectangle.Y = (int)((rectangle.Y * this.ratioY) + this.y);
            rectangle.Width = (int)(rectangle.Width * this.ratioX);
            rectangle.Height = (int)(rectangle.Height * this.ratioY);
        }

        /// <summary>
        /// Calculates the location in screen of a virtual position.
        /// </summary>
        /// <param name="position">The position to transform.</param>
        public void ToScreenPosition(ref Vector2 position)
        {
            position.X = (position.X * this.RatioX) + this.x;
            position.Y = (position.Y * this.ratioY) + this.y;
        }

        /// <summary>
        /// Calculates the scale in screen of virtual scale.
        /// </summary>
        /// <param name="scale">The scale to transform.</param>
        public void ToScreenScale(ref Vector2 scale)
        {
            scale.X *= this.ratioX;
            scale.Y *= this.ratioY;
        }

        /// <summary>
        /// Calculates the x location in screen of a virtual position.
        /// </summary>
        /// <param name="x">The position x to transform.</param>
        /// <returns>Returns the x location of a virtual position in screen</returns>
        public float ToScreenX(float x)
        {
            return (x * this.ratioX) + this.x;
        }

        /// <summary>
        /// Calculates the y location in screen of a virtual position.
        /// </summary>
        /// <param name="y">The position y to transform.</param>
        /// <returns>Returns the y location of a virtual position in screen</returns>
        public float ToScreenY(float y)
        {
            return (y * this.ratioY) + this.y;
        }

        /// <summary>
        /// Calculates the location and scale in virtual size of a screen position.
        /// </summary>
        /// <param name="position">The position to transform.</param>
        /// <param name="scale">The scale to transform.</param>
        public void ToVirtual(ref Vector2 position, ref Vector2 scale)
        {
            // The ToVirtual methods invert ToScreen by dividing by the ratios. A zero ratio, for
            // example from a zero screen size with expand off, yields infinity or NaN.
            position.X = (position.X - this.x) / this.ratioX;
            position.Y = (position.Y - this.y) / this.ratioY;
            scale.X /= this.ratioX;
            scale.Y /= this.ratioY;
        }

        /// <summary>
        /// Calculates the rectangle location and scale in virtual size of a screen position.
        /// </summary>
        /// <param name="rectangle">The rectangle to transform.</param>
        public void ToVirtual(ref Rectangle rectangle)
        {
            // Each value is truncated after the conversion, so an integer round trip through
            // ToScreen and ToVirtual is not exact.
            rectangle.X = (int)((rectangle.X - this.x) / this.ratioX);
            rectangle.Y = (int)((rectangle.Y - this.y) / this.ratioY);
            rectangle.Width = (int)(rectangle.Width / this.ratioX);
            rectangle.Height = (int)(rectangle.Height / this.ratioY);
        }

        /// <summary>
        /// Calculates the rectangle location and scale in virtual size of a screen position.
        /// </summary>
        /// <param name="rectangle">The rectangle to transform.</param>
        public void ToVirtual(ref RectangleF rectangle)
        {
            rectangle.X = (rectangle.X - this.x) / this.ratioX;
            rectangle.Y = (rectangle.Y - this.y) / this.ratioY;
            rectangle.Width = rectangle.Width / this.ratioX;
            rectangle.Height = rectangle.Height / this.ratioY;
        }

        /// <summary>
        /// Calculates the location in virtual size of a screen position.
        /// </summary>
        /// <param name="position">The position to transform.</param>
        public void ToVirtualPosition(ref Vector2 position)
        {
            position.X = (position.X - this.x) / this.ratioX;
            position.Y = (position.Y - this.y) / this.ratioY;
        }

        /// <summary>
        /// Calculates the scale in virtual size of a screen scale.
        /// </summary>
        /// <param name="scale">The scale to transform.</param>
        public void ToVirtualScale(ref Vector2 scale)
        {
            scale.X /= this.ratioX;
            scale.Y /= this.ratioY;
        }

        /// <summary>
        /// Calculates the x location in virtual size of a screen position.
        /// </summary>
        /// <param name="x">The x screen position to transform.</param>
        /// <returns>Returns the x virtual position</returns>
        public float ToVirtualX(float x)
        {
            return (x - this.x) / this.ratioX;
        }

        /// <summary>
        /// Calculates the y location in virtual size of a screen position.
        /// </summary>
        /// <param name="y">The y screen position to transform.</param>
        /// <returns>Returns the y virtual position</returns>
        public float ToVirtualY(float y)
        {
            return (y - this.y) / this.ratioY;
        }

        /// <summary>
        /// Activates the Virtual Screen Manager
        /// </summary>
        /// <param name="virtualWidth">The virtual width</param>
        /// <param name="virtualHeight">The virtual height</param>
        /// <param name="stretch">The type of stretch</param>
        /// <param name="expand">The expand value </param>
        /// <remarks>The expand value is true if the screen size can expand to fit the real size</remarks>
        public void Activate(float virtualWidth, float virtualHeight, StretchMode stretch, bool expand = true)
        {
            // The settings are assigned directly, skipping the setter refreshes, so that only one
            // Refresh runs, at the end.
            this.virtualWidth = virtualWidth;
            this.virtualHeight = virtualHeight;
            this.stretch = stretch;
            this.expand = expand;

            this.enabled = true;
            this.Refresh();
        }

        /// <summary>
        /// Deactivates the virtual screen manager
        /// </summary>
        public void Deactivate()
        {
            // This goes through the property, so it refreshes only when the manager was enabled.
            this.Enabled = false;
        }

        /// <summary>
        /// Copies the values from another virtual screen manager.
        /// </summary>
        /// <param name="virtualScreen">The source virtual screen manager.</param>
        internal void CopyValues(VirtualScreenManager virtualScreen)
        {
            // The values are read through the source's properties. A disabled source therefore
            // passes its screen size instead of its stored virtual size.
            this.virtualWidth = virtualScreen.VirtualWidth;
            this.virtualHeight = virtualScreen.VirtualHeight;
            this.stretch = virtualScreen.Stretch;
            this.expand = virtualScreen.Expand;

            this.enabled = virtualScreen.Enabled;

            this.Refresh();
        }

        /// <summary>
        /// Checks the consistency.
        /// </summary>
        /// <returns>Always returns false.</returns>
        public bool CheckConsistency()
        {
            return false;
        }
    }
}
