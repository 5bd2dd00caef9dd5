/*
 * Wraps an X3DAudio emitter so its 3D sound settings can be read and set with the engine's Vector3
 * type. Each vector property copies the three components into or out of the emitter's own fields,
 * so a read returns the values last written.
 */
using System;
using SharpDX.X3DAudio;
using WaveEngine.Common.Math;

namespace WaveEngine.Adapter.Media
{
    internal class Sound3DEmitter : IDisposable
    {
        private X3DAudio x3dAudio;
        private Emitter emitter;

        /// <summary>
        /// CurveDistanceScaler and ChannelCount pass straight through to the emitter, with no range
        /// checks here.
        /// </summary>
        public float CurveDistanceScaler
        {
            get { return this.emitter.CurveDistanceScaler; }
            set { this.emitter.CurveDistanceScaler = value; }
        }

        public int ChannelCount
        {
            get { return this.emitter.ChannelCount; }
            set { this.emitter.ChannelCount = value; }
        }

        public Vector3 OrientFront
        {
            // The getter builds a new Vector3, so changing components of the returned value does
            // not touch the emitter. Assign the whole vector back to update it.
            get { return new Vector3(this.emitter.OrientFront.X, this.emitter.OrientFront.Y, this.emitter.OrientFront.Z); }
            set { this.emitter.OrientFront.X = value.X; this.emitter.OrientFront.Y = value.Y; this.emitter.OrientFront.Z = value.Z; }
        }

        public Vector3 OrientTop
        {
            get { return new Vector3(this.emitter.OrientTop.X, this.emitter.OrientTop.Y, this.emitter.OrientTop.Z); }
            set { this.emitter.OrientTop.X = value.X; this.emitter.OrientTop.Y = value.Y; this.emitter.OrientTop.Z = value.Z; }
        }

        public Vector3 Position
        {
            get { return new Vector3(this.emitter.Position.X, this.emitter.Position.Y, this.emitter.Position.Z); }
            set { this.emitter.Position.X = value.X; this.emitter.Position.Y = value.Y; this.emitter.Position.Z = value.Z; }
        }

        public Vector3 Velocity
        {
            get { return new Vector3(this.emitter.Velocity.X, this.emitter.Velocity.Y, this.emitter.Velocity.Z); }
            set { this.emitter.Velocity.X = value.X; this.emitter.Velocity.Y = value.Y; this.emitter.Velocity.Z = value.Z; }
        }

        public Sound3DEmitter(X3DAudio x3dAudio)
        {
            this.x3dAudio = x3dAudio;
            this.emitter = new Emitter();
        }

        public void Dispose()
        {
        }
    }
}
