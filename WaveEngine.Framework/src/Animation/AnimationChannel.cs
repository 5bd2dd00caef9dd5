using System;
using System.IO;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// One animated property of one node of a model: the curve that drives the property
    /// <see cref="PropertyName"/> of the component <see cref="ComponentName"/> on the node
    /// <see cref="NodeIndex"/>.
    /// </summary>
    public class AnimationChannel
    {
        /// <summary>
        /// Gets or sets the clip that holds this channel.
        /// </summary>
        public AnimationClip Track { get; set; }

        /// <summary>
        /// Gets or sets the index of the animated node in the model.
        /// </summary>
        public int NodeIndex { get; set; }

        /// <summary>
        /// Gets or sets the full type name of the animated component.
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        /// Gets or sets the name of the animated property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the duration of the channel in seconds.
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// Gets or sets the curve of values.
        /// </summary>
        public AnimationCurve Curve { get; set; }

        /// <summary>
        /// Gets the key that names the animated property: the same node, component and property
        /// give the same key in every clip of a model.
        /// </summary>
        public string ChannelKey
        {
            get { return $"{this.NodeIndex}/{this.ComponentName}/{this.PropertyName}"; }
        }

        /// <summary>
        /// Gets a new channel over the part of this one between two times.
        /// </summary>
        /// <param name="startTime">The start time in seconds.</param>
        /// <param name="endTime">The end time in seconds.</param>
        /// <returns>The new channel, starting at time 0.</returns>
        public AnimationChannel SubChannel(float startTime, float endTime)
        {
            return new AnimationChannel()
            {
                NodeIndex = this.NodeIndex,
                ComponentName = this.ComponentName,
                PropertyName = this.PropertyName,
                Duration = endTime - startTime,
                Curve = this.Curve.SubChannel(startTime, endTime),
            };
        }

        /// <summary>
        /// Writes the channel: node, component, property, duration, the curve's value type and
        /// the curve.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.NodeIndex);
            writer.Write(this.ComponentName ?? string.Empty);
            writer.Write(this.PropertyName ?? string.Empty);
            writer.Write(this.Duration);
            writer.Write((int)GetEvaluatedType(this.Curve.EvaluatedType));
            this.Curve.Write(writer);
        }

        /// <summary>
        /// Reads a channel written by <see cref="Write"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The channel.</returns>
        public static AnimationChannel Read(BinaryReader reader)
        {
            var channel = new AnimationChannel();
            channel.NodeIndex = reader.ReadInt32();
            channel.ComponentName = reader.ReadString();
            channel.PropertyName = reader.ReadString();
            channel.Duration = reader.ReadSingle();
            var type = (AnimationCurve.AnimationEvaluatedType)reader.ReadInt32();
            switch (type)
            {
                case AnimationCurve.AnimationEvaluatedType.Float:
                    channel.Curve = AnimationCurve<float>.Read(reader);
                    break;
                case AnimationCurve.AnimationEvaluatedType.FloatArray:
                    channel.Curve = AnimationCurve<float[]>.Read(reader);
                    break;
                case AnimationCurve.AnimationEvaluatedType.Vector2:
                    channel.Curve = AnimationCurve<Vector2>.Read(reader);
                    break;
                case AnimationCurve.AnimationEvaluatedType.Vector3:
                    channel.Curve = AnimationCurve<Vector3>.Read(reader);
                    break;
                case AnimationCurve.AnimationEvaluatedType.Vector4:
                    channel.Curve = AnimationCurve<Vector4>.Read(reader);
                    break;
                case AnimationCurve.AnimationEvaluatedType.Quaternion:
                    channel.Curve = AnimationCurve<Quaternion>.Read(reader);
                    break;
                default:
                    throw new InvalidDataException($"Unknown animation curve type {type}");
            }

            return channel;
        }

        private static AnimationCurve.AnimationEvaluatedType GetEvaluatedType(Type type)
        {
            if (type == typeof(float))
            {
                return AnimationCurve.AnimationEvaluatedType.Float;
            }
            else if (type == typeof(float[]))
            {
                return AnimationCurve.AnimationEvaluatedType.FloatArray;
            }
            else if (type == typeof(Vector2))
            {
                return AnimationCurve.AnimationEvaluatedType.Vector2;
            }
            else if (type == typeof(Vector3))
            {
                return AnimationCurve.AnimationEvaluatedType.Vector3;
            }
            else if (type == typeof(Vector4))
            {
                return AnimationCurve.AnimationEvaluatedType.Vector4;
            }
            else if (type == typeof(Quaternion))
            {
                return AnimationCurve.AnimationEvaluatedType.Quaternion;
            }

            throw new InvalidOperationException($"Animation curves of {type} can't be written");
        }
    }
}
