using System;
using WaveEngine.Common;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// The viewport manager scales and translates all the elements proportionally to
    /// achieve the desired visualization
    /// </summary>
    public class ViewportManager : Service
    {
        /// <summary>
        /// Occurs when expanding or shrinking the view.
        /// </summary>
        public event EventHandler<ViewportManager> OnRefresh;

        /// <summary>
        /// The Viewport width.
        /// </summary>
        private float viewportWidth = 480;

        /// <summary>
        /// The Viewport height.
        /// </summary>
        private float viewportHeight = 800;

        /// <summary>
        /// The Screen width
        /// </summary>
        private float screenWidth;

        /// <summary>
        /// The Screen height.
        /// </summary>
        private float screenHeight;

        /// <summary>
        /// Translation X coordinate.
        /// </summary>
        private float x;

        /// <summary>
        /// Translation Y coordinate.
        /// </summary>
        private float y;

        /// <summary>
        /// Scaling x-coordinate.
        /// </summary>
        private float ratioX;

        /// <summary>
        /// Scaling y-coordinate.
        /// </summary>
        private float ratioY;

        /// <summary>
        /// Transformation mode that is controlled by this instance.
        /// </summary>
        private StretchMode stretch = StretchMode.Uniform;

        /// <summary>
        /// Top edge boundary coordinate.
        /// </summary>
        private float topEdge;

        /// <summary>
        /// Bottom edge boundary coordinate.
        /// </summary>
        private float bottomEdge;

        /// <summary>
        /// Left edge boundary coordinate.
        /// </summary>
        private float leftEdge;

        /// <summary>
        /// Right edge boundary coordinate.
        /// </summary>
        private float rightEdge;

        /// <summary>
        /// It indicates if viewport expansion is enabled.
        /// </summary>
        private bool expand;

        /// <summary>
        /// Screen to Viewport transform matrix.
        /// </summary>
        private Matrix screenToVirtualTransform;

        /// <summary>
        /// This is set only by Activate and never cleared, so the manager stays active after it is
        /// first activated.
        /// </summary>
        private bool activated = false;

        /// <summary>
        /// The platform adapter
        /// </summary>
        private IAdapter adapter;

        /// <summary>
        /// Gets a value indicating the scaling x-coordinate.
        /// </summary>
        /// <value>A value indicating the scaling x-coordinate.</value>
        public float RatioX
        {
            get
            {
                // The design-space properties throw until Activate has been called. The edge and
                // matrix getters do not check, and return zeros before the first update.
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.ratioX;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the scaling y-coordinate.
        /// </summary>
        /// <value>A value indicating the scaling y-coordinate.</value>
        public float RatioY
        {
            get
            {
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.ratioY;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the screen width.
        /// </summary>
        /// <value>A value indicating the screen width.</value>
        public float ScreenWidth
        {
            get
            {
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.screenWidth;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the screen height.
        /// </summary>
        /// <value>A value indicating the screen height.</value>
        public float ScreenHeight
        {
            get
            {
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.screenHeight;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the viewport width.
        /// </summary>
        /// <value>A value indicating the viewport width.</value>
        public float VirtualWidth
        {
            get
            {
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.viewportWidth;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the viewport height.
        /// </summary>
        /// <value>A value indicating the viewport height.</value>
        public float VirtualHeight
        {
            get
            {
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.viewportHeight;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the transformation mode that is controlled by this instance.
        /// </summary>
        /// <value>A value indicating the transformation mode that is controlled by this instance.</value>
        public StretchMode Stretch
        {
            get
            {
                if (!this.activated)
                {
                    throw new InvalidOperationException("the ViewportManager isn't activated");
                }
                else
                {
                    return this.stretch;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the manager is activated.
        /// </summary>
        /// <value>A value indicating whether the manager is activated.</value>
        public bool IsActivated
        {
            get
            {
                // This property never throws, so callers can test it before reading the guarded
                // properties.
                return this.activated;
            }
        }

        /// <summary>
        /// Gets a value indicating the top edge boundary coordinate.
        /// </summary>
        /// <value>A value indicating the top edge boundary coordinate.</value>
        public float TopEdge
        {
            get
            {
                // This value is in virtual units and is negative when the screen shows space
                // beyond the top of the design.
                return this.topEdge;
            }
        }

        /// <summary>
        /// Gets a value indicating the left edge boundary coordinate.
        /// </summary>
        /// <value>A value indicating the left edge boundary coordinate.</value>
        public float LeftEdge
        {
            get
            {
                return this.leftEdge;
            }
        }

        /// <summary>
        /// Gets the right edge boundary coordinate.
        /// </summary>
        /// <value>A value indicating the right edge boundary coordinate.</value>
        public float RightEdge
        {
            get
            {
                return this.rightEdge;
            }
        }

        /// <summary>
        /// Gets the bottom edge boundary coordinate.
        /// </summary>
        /// <value>A value indicating the bottom edge boundary coordinate.</value>
        public float BottomEdge
        {
            get
            {
                return this.bottomEdge;
            }
        }

        /// <summary>
        /// Gets the screen to virtual transform matrix.
        /// </summary>
        /// <value>A value indicating the screen to virtual transform matrix.</value>
        public Matrix ScreenToVirtualTransform
        {
            get
            {
                // This holds the last value built by UpdateProperties, which is the default matrix
                // before the first update.
                return this.screenToVirtualTransform;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewportManager" /> class.
        /// </summary>
        /// <param name="adapter">The platform adapter</param>
        public ViewportManager(IAdapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Initialize this viewport manager.
        /// </summary>
        protected override void Initialize()
        {
            // The screen size is taken from the adapter here. Until then it is zero, so an
            // Activate call made earlier produces zero ratios, and those ratios are recomputed
            // below.
            this.screenWidth = this.adapter.Width;
            this.screenHeight = this.adapter.Height;
            this.adapter.OnScreenSizeChanged += this.OnScreenSizeChanged;

            // Activate may run before the service is initialized. In that case the mapping is
            // rebuilt now that the real screen size is known.
            if (this.activated)
            {
                this.UpdateProperties();
            }
        }

        /// <summary>
        /// Terminate this viewport manager.
        /// </summary>
        protected override void Terminate()
        {
            // Nothing to do here
        }

        /// <summary>
        /// Activates the viewport manager with selected parameters.
        /// </summary>
        /// <param name="width">The viewport width.</param>
        /// <param name="height">The viewport height.</param>
        /// <param name="stretch">The transformation mode that is controlled by this instance.</param>
        /// <param name="expand">Plane expansion mode.</param>
        public void Activate(float width, float height, StretchMode stretch, bool expand = true)
        {
            // All fields must be assigned before UpdateProperties, because it reads every one of
            // them. A zero width or height here divides by zero and produces infinite or NaN
            // ratios, not an exception.
            this.viewportWidth = width;
            this.viewportHeight = height;
            this.stretch = stretch;
            this.activated = true;
            this.expand = expand;

            // Every call rebuilds the ratios, offsets, edges and matrix, and then raises
            // OnRefresh.
            this.UpdateProperties();
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="position">The x, y coordinate</param>
        /// <param name="scale">The scale</param>
        public void Translate(ref Vector2 position, ref Vector2 scale)
        {
            // Positions are multiplied by the ratio, which is screen size per design unit, and
            // then the centring offset is added. Sizes only use the ratio, because an offset does
            // not apply to a length.
            position.X = (position.X * this.ratioX) + this.x;
            position.Y = (position.Y * this.ratioY) + this.y;

            scale.X = scale.X * this.ratioX;
            scale.Y = scale.Y * this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        public void Translate(ref RectangleF rectangle)
        {
            rectangle.X = (rectangle.X * this.ratioX) + this.x;
            rectangle.Y = (rectangle.Y * this.ratioY) + this.y;
            rectangle.Width = rectangle.Width * this.ratioX;
            rectangle.Height = rectangle.Height * this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="rectangle">The rectangle with integer values.</param>
        public void Translate(ref Rectangle rectangle)
        {
            // The float results are cast to int, so fractions are truncated toward zero and small
            // rectangles can shrink by up to one unit per field.
            rectangle.X = (int)((rectangle.X * this.ratioX) + this.x);
            rectangle.Y = (int)((rectangle.Y * this.ratioY) + this.y);
            rectangle.Width = (int)(rectangle.Width * this.ratioX);
            rectangle.Height = (int)(rectangle.Height * this.ratioY);
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="position">The x, y coordinate</param>
        public void TranslatePosition(ref Vector2 position)
        {
            position.X = (position.X * this.ratioX) + this.x;
            position.Y = (position.Y * this.ratioY) + this.y;
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="scale">The scale</param>
        public void TranslateScale(ref Vector2 scale)
        {
            scale.X = scale.X * this.ratioX;
            scale.Y = scale.Y * this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="x">The x-coordinate.</param>
        /// <returns>The x-coordinate in virtual space.</returns>
        public float TranslateX(float x)
        {
            return (x * this.ratioX) + this.x;
        }

        /// <summary>
        /// Transform the value form 'Screen space' to 'Virtual space'
        /// </summary>
        /// <param name="y">The y-coordinate.</param>
        /// <returns>The y-coordinate in virtual space.</returns>
        public float TranslateY(float y)
        {
            return (y * this.ratioY) + this.y;
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="position">The x, y coordinate</param>
        /// <param name="scale">The scale</param>
        public void Recover(ref Vector2 position, ref Vector2 scale)
        {
            // The offset is removed before dividing, which makes this the exact inverse of
            // Translate. If a ratio is zero, which happens when the screen size is zero, float
            // division yields infinity or NaN.
            position.X = (position.X - this.x) / this.ratioX;
            position.Y = (position.Y - this.y) / this.ratioY;

            scale.X = scale.X / this.ratioX;
            scale.Y = scale.Y / this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="rectangle">The rectangle with integer values.</param>
        public void Recover(ref Rectangle rectangle)
        {
            // Truncation to int means that Translate followed by Recover may not return the
            // starting rectangle.
            rectangle.X = (int)((rectangle.X - this.x) / this.ratioX);
            rectangle.Y = (int)((rectangle.Y - this.y) / this.ratioY);
            rectangle.Width = (int)(rectangle.Width / this.ratioX);
            rectangle.Height = (int)(rectangle.Height / this.ratioY);
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        public void Recover(ref RectangleF rectangle)
        {
            rectangle.X = (rectangle.X - this.x) / this.ratioX;
            rectangle.Y = (rectangle.Y - this.y) / this.ratioY;
            rectangle.Width = rectangle.Width / this.ratioX;
            rectangle.Height = rectangle.Height / this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="position">The x, y coordinate</param>
        public void RecoverPosition(ref Vector2 position)
        {
            position.X = (position.X - this.x) / this.ratioX;
            position.Y = (position.Y - this.y) / this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="scale">The scale</param>
        public void RecoverScale(ref Vector2 scale)
        {
            scale.X = scale.X / this.ratioX;
            scale.Y = scale.Y / this.ratioY;
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="x">The x-coordinate.</param>
        /// <returns>The x-coordinate in screen space.</returns>
        public float RecoverX(float x)
        {
            // This undoes TranslateX: the offset is subtracted, then the result is divided by
            // ratioX.
            return (x - this.x) / this.ratioX;
        }

        /// <summary>
        /// Transform the value form 'Virtual space' to 'Screen space'
        /// </summary>
        /// <param name="y">The y-coordinate.</param>
        /// <returns>The y-coordinate in the screen space.</returns>
        public float RecoverY(float y)
        {
            return (y - this.y) / this.ratioY;
        }

        /// <summary>
        /// Update the viewport properties
        /// </summary>
        private void UpdateProperties()
        {
            switch (this.stretch)
            {
                // Fill scales each axis on its own with no offset, so the aspect ratio may change
                // and the edges match the design bounds exactly.
                case StretchMode.Fill:
                    this.x = 0;
                    this.y = 0;
                    this.ratioX = this.screenWidth / this.viewportWidth;
                    this.ratioY = this.screenHeight / this.viewportHeight;
                    break;
                case StretchMode.Uniform:
                    // In Uniform mode with a landscape or square design, the height is fitted
                    // first. If the scaled width then overflows the screen, it refits to the width
                    // and centres vertically; otherwise it centres horizontally. Both ratios end
                    // up equal, so the aspect ratio is kept.
                    if (this.viewportWidth >= this.viewportHeight)
                    {
                        this.ratioY = this.screenHeight / this.viewportHeight;
                        // Without expansion the scale is capped at 1, so the design is never
                        // enlarged beyond its native size. The cap is applied before the overflow
                        // test, so a smaller screen can still lower the ratio below 1.
                        if (!this.expand && this.ratioY > 1)
                        {
                            this.ratioY = 1;
                        }

                        var w = this.viewportWidth * this.ratioY;
                        if (this.screenWidth < w)
                        {
                            this.ratioX = this.screenWidth / this.viewportWidth;
                            this.ratioY = this.ratioX;
                            this.x = 0;
                            // The leftover height is split evenly, giving equal bands above and
                            // below. Example: 1080x1920 with 480x800 leaves (1920 - 1800) / 2 =
                            // 60.
                            this.y = (this.screenHeight - (this.viewportHeight * this.ratioY)) / 2f;
                        }
                        else
                        {
                            this.ratioX = this.ratioY;
                            this.x = (this.screenWidth - (this.viewportWidth * this.ratioX)) / 2f;
                            this.y = 0;
                        }
                    }
                    else
                    {
                        this.ratioX = this.screenWidth / this.viewportWidth;
                        if (!this.expand && this.ratioX > 1)
                        {
                            this.ratioX = 1;
                        }

                        var h = this.viewportHeight * this.ratioX;
                        if (this.screenHeight < h)
                        {
                            this.ratioY = this.screenHeight / this.viewportHeight;
                            this.ratioX = this.ratioY;
                            this.x = (this.screenWidth - (this.viewportWidth * this.ratioX)) / 2f;
                            this.y = 0;
                        }
                        else
                        {
                            this.ratioY = this.ratioX;
                            this.x = 0;
                            this.y = (this.screenHeight - (this.viewportHeight * this.ratioY)) / 2f;
                        }
                    }

                    break;
                // UniformToFill picks the larger of the two fits, so the screen is always covered.
                // The centring offset on the other axis is then zero or negative, which pushes
                // part of the design off screen. The expand flag is not consulted here.
                case StretchMode.UniformToFill:
                    if (this.viewportWidth >= this.viewportHeight)
                    {
                        this.ratioX = this.screenWidth / this.viewportWidth;
                        var h = this.viewportHeight * this.ratioX;
                        if (this.screenHeight > h)
                        {
                            this.ratioY = this.screenHeight / this.viewportHeight;
                            this.ratioX = this.ratioY;
                            this.x = (this.screenWidth - (this.viewportWidth * this.ratioX)) / 2f;
                            this.y = 0;
                        }
                        else
                        {
                            this.ratioY = this.ratioX;
                            this.x = 0;
                            this.y = (this.screenHeight - (this.viewportHeight * this.ratioY)) / 2f;
                        }
                    }
                    else
                    {
                        // For a portrait design the height is fitted first, and the mapping
                        // switches to the width fit when the screen is wider than the scaled
                        // design.
                        this.ratioY = this.screenHeight / this.viewportHeight;
                        var w = this.viewportWidth * this.ratioY;
                        if (this.screenWidth > w)
                        {
                            this.ratioX = this.screenWidth / this.viewportWidth;
                            this.ratioY = this.ratioX;
                            this.x = 0;
                            this.y = (this.screenHeight - (this.viewportHeight * this.ratioY)) / 2f;
                        }
                        else
                        {
                            this.ratioX = this.ratioY;
                            this.x = (this.screenWidth - (this.viewportWidth * this.ratioX)) / 2f;
                            this.y = 0;
                        }
                    }

                    break;
            }

            // Edges are in virtual units: the screen size divided by the ratio, minus the design
            // size, split evenly over both sides. Example: a 480x800 design on a 1080x1920 screen
            // in Uniform gives ratio 2.25, vMargin = (853.33 - 800) / 2 = 26.67, so TopEdge is
            // -26.67 and BottomEdge is 826.67. Fill always gives zero margins, and UniformToFill
            // gives negative margins on the cropped axis.
            float hMargin = ((this.screenWidth / this.ratioX) - this.viewportWidth) / 2f;
            float vMargin = ((this.screenHeight / this.ratioY) - this.viewportHeight) / 2f;

            this.leftEdge = -hMargin;
            this.topEdge = -vMargin;
            this.rightEdge = this.viewportWidth + hMargin;
            this.bottomEdge = this.viewportHeight + vMargin;

            // The scale uses the same screen-per-virtual ratios as the Translate methods, and the
            // translation uses the negated virtual edges; it is applied first, as in Translate.
            var scaleMatrix = Matrix.CreateScale(new Vector3(this.ratioX, this.ratioY, 1));
            var translateMatrix = Matrix.CreateTranslation(new Vector3(-this.leftEdge, -this.topEdge, 0));
            Matrix.Multiply(ref translateMatrix, ref scaleMatrix, out this.screenToVirtualTransform);

            // Listeners are told after every recalculation, including each screen resize, and they
            // receive this manager as the event argument.
            if (this.OnRefresh != null)
            {
                this.OnRefresh(this, this);
            }
        }

        /// <summary>
        /// Called when the screen has changed size
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The EventArgs</param>
        private void OnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            // The mapping is recomputed on every resize, even before Activate. In that case the
            // default 480x800 Uniform settings are used.
            this.screenWidth = e.Width;
            this.screenHeight = e.Height;
            this.UpdateProperties();
        }

        /// <summary>
        /// Full framework StretchMode enum.
        /// </summary>
        public enum StretchMode
        {
            /// <summary>
            /// Streches the view to fill the app window.
            /// </summary>
            Fill,

            /// <summary>
            /// Uniformly scales until one dimension is filled to match the screen size. If the aspect ratio
            /// doesn't match, the remaining space is left empty at the sides.
            /// </summary>
            Uniform,

            /// <summary>
            /// Uniformly scales to fill the whole screen, at the cost of part of the view being cut off.
            /// </summary>
            UniformToFill,
        }
    }
}
