/*
 * Steers a CharacterController3D from the keyboard. On each update with a connected keyboard,
 * Space triggers Jump, and W, S, D and A add unit steps along -Z, +Z, +X and -X. The summed
 * direction times Speed is passed to SetVelocity. Because the velocity is set on every such frame,
 * it becomes zero when none of the movement keys reports pressed.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Input;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Physics3D
{
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public class TestCharacterController : Behavior
    {
        [RequiredComponent]
        private CharacterController3D character;

        [RequiredService]
        private Services.Input input;

        private KeyboardState currentState;
        private KeyboardState lastState;

        [DataMember]
        public float Speed { get; set; }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Speed = 4;
        }

        protected override void Update(TimeSpan gameTime)
        {
            if (this.input.KeyboardState.IsConnected)
            {
                this.currentState = this.input.KeyboardState;

                if (this.OnKeyPressed(Keys.Space))
                {
                    this.character.Jump();
                }

                // The direction is not normalized. W with D gives (1, 0, -1), which times the
                // default Speed 4 is (4, 0, -4), about 5.66 long, while W with S cancels to zero.
                Vector3 dir = Vector3.Zero;

                if (this.OnKeyPressed(Keys.W))
                {
                    dir += -Vector3.UnitZ;
                }

                if (this.OnKeyPressed(Keys.S))
                {
                    dir += Vector3.UnitZ;
                }

                if (this.OnKeyPressed(Keys.D))
                {
                    dir += Vector3.UnitX;
                }

                if (this.OnKeyPressed(Keys.A))
                {
                    dir += -Vector3.UnitX;
                }

                this.character.SetVelocity(dir * this.Speed);
                this.lastState = this.currentState;
            }
        }

        /// <summary>
        /// Checks if a key is pressed
        /// </summary>
        /// <param name="key">Key to read</param>
        /// <returns>True if the key is pressed</returns>
        private bool OnKeyPressed(Keys key)
        {
            // Only the current state is consulted, so the result follows whatever IsKeyPressed
            // reports for this frame alone.
            return this.currentState.IsKeyPressed(key);
        }
    }
}
