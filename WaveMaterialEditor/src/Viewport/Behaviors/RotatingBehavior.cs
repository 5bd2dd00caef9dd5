/*
 * Turns left-button mouse drags into an orbit of a model. Horizontal motion accumulates into theta
 * and vertical motion into phi. The angles go to two transforms: phi is the X rotation of the
 * owning entity, and negated theta is the Y rotation of its first child. Each Update polls the
 * mouse, Orbit accumulates and clamps the angles and marks them dirty, and CommitChanges applies
 * them once. Callers needing the angles applied before the next Update can commit directly through
 * the two-argument Orbit.
 */
using System;
using System.Linq;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveMaterialEditor.Viewport.Behaviors
{
    public class RotatingBehavior : Behavior
    {
        [RequiredComponent]
        public Transform3D Transform;

        /// <summary>
        /// True from the first frame the left button is seen pressed until a frame sees it
        /// released; that first pressed frame only records the position, so no jump is computed
        /// from a stale lastMousePosition.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// Radians per pixel: a 100-pixel drag changes the angle by 0.5 radians.
        /// </summary>
        private const float OrbitScale = 0.005f;
        private static readonly float halfPi = (float)Math.PI / 2;

        private Vector2 pressedPoint;
        private WaveEngine.Framework.Services.Input input;
        private bool isMouseConnected;
        private WaveEngine.Common.Input.MouseState currentMouseState;
        private Vector2 lastMousePosition;

        private float theta; //Rotate Y
        private float phi; //Rotate X
        private bool isDirty;

        private Transform3D childTransform;

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            // The yaw goes to the first child rather than the owner, so the owner needs at least
            // one child; First throws otherwise.
            this.childTransform = this.Owner.ChildEntities.First().FindComponent<Transform3D>();
        }

        protected override void Update(TimeSpan gameTime)
        {
            this.HandleInput();

            // Apply the changes if they are dirty
            if (isDirty)
            {
                this.CommitChanges();
                isDirty = false;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.phi = 0f;
            this.theta = 0f;

            this.pressedPoint = Vector2.Zero;
            this.isDragging = false;

            // Forces the first Update to commit the zero angles, overwriting whatever X rotation
            // the owner and Y rotation the child had before.
            this.isDirty = true;
        }

        private void HandleInput()
        {
            this.input = WaveEngine.Framework.Services.WaveServices.Input;
            this.isMouseConnected = this.input.MouseState.IsConnected;

            if (isMouseConnected)
            {
                this.currentMouseState = this.input.MouseState;
                if (this.currentMouseState.LeftButton == WaveEngine.Common.Input.ButtonState.Pressed)
                {
                    if (!isDragging)
                    {
                        //Start click
                        this.isDragging = true;
                    }
                    else
                    {
                        Vector2 delta = Vector2.Zero;

                        // Dragging so that X grows makes delta.X negative and decreases theta,
                        // while motion that makes Y grow increases phi.
                        delta.X = -currentMouseState.X + lastMousePosition.X;
                        delta.Y = currentMouseState.Y - lastMousePosition.Y;

                        this.Orbit(delta * OrbitScale);
                    }

                    lastMousePosition.X = currentMouseState.X;
                    lastMousePosition.Y = currentMouseState.Y;
                }
                else
                {
                    isDragging = false;
                }
            }
        }

        public void Orbit(Vector2 delta)
        {
            // Theta is not bounded and keeps growing over repeated drags; only phi is clamped
            // below.
            this.theta += delta.X;
            this.phi += delta.Y;

            // Limit the movements in axis Y
            if (this.phi > RotatingBehavior.halfPi)
            {
                // Phi stays within plus or minus half pi, so the tilt never passes a quarter turn
                // either way.
                this.phi = RotatingBehavior.halfPi;
            }
            else if (this.phi < -RotatingBehavior.halfPi)
            {
                this.phi = -RotatingBehavior.halfPi;
            }

            //We need commit changes to dirty
            this.isDirty = true;
        }

        /// <summary>
        /// Orbits, and with <paramref name="commit"/> applies the angles at once, for a frame drawn
        /// before the next Update (the asset viewer's thumbnail).
        /// </summary>
        public void Orbit(Vector2 delta, bool commit)
        {
            this.Orbit(delta);

            if (commit)
            {
                this.CommitChanges();
                this.isDirty = false;
            }
        }

        public void CommitChanges()
        {
            // Only X of the owner and Y of the child are replaced; the other rotation components
            // keep their values and are written back through the setters.
            var localRotation = this.Transform.LocalRotation;
            localRotation.X = this.phi;
            this.Transform.LocalRotation = localRotation;

            var childLocalRotation = this.childTransform.LocalRotation;
            childLocalRotation.Y = -this.theta;
            this.childTransform.LocalRotation = childLocalRotation;
        }
    }
}
