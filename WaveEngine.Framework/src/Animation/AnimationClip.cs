using System;
using System.Collections.Generic;
using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// An animation of a model: the channels that animate its nodes' properties over time, with
    /// its events and root motion. The model exporter writes clips with <see cref="Write"/> and a
    /// model loader reads them back with <see cref="Read"/>.
    /// </summary>
    public class AnimationClip
    {
        private const string PositionProperty = "LocalPosition";
        private const string OrientationProperty = "LocalOrientation";

        /// <summary>
        /// Channel index by channel key, built by <see cref="Initialize"/>.
        /// </summary>
        private Dictionary<string, int> channelsByKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationClip"/> class.
        /// </summary>
        public AnimationClip()
        {
            this.Channels = new List<AnimationChannel>();
            this.Events = new SortedList<float, AnimationKeyframeEvent>();
            this.RootMotionNodeIndex = -1;
            this.RootMotionOrientation = Quaternion.Identity;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the duration in seconds.
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// Gets or sets the framerate of the source animation.
        /// </summary>
        public float Framerate { get; set; }

        /// <summary>
        /// Gets or sets how the clip is played: a pose, or a difference added to another pose.
        /// </summary>
        public AnimationClipType Type { get; set; }

        /// <summary>
        /// Gets or sets the in-place mode applied by <see cref="ComputeRootMotion"/>.
        /// </summary>
        public AnimationInPlaceMode InPlaceMode { get; set; }

        /// <summary>
        /// Gets or sets the index of the root motion node, or -1 without root motion.
        /// </summary>
        public int RootMotionNodeIndex { get; set; }

        /// <summary>
        /// Gets or sets the translation of the root motion node over the clip, in the space of
        /// its parent's transform.
        /// </summary>
        public Vector3 RootMotionTranslation { get; set; }

        /// <summary>
        /// Gets or sets the rotation of the root motion node over the clip.
        /// </summary>
        public Quaternion RootMotionOrientation { get; set; }

        /// <summary>
        /// Gets the channels.
        /// </summary>
        public List<AnimationChannel> Channels { get; private set; }

        /// <summary>
        /// Gets the events by time.
        /// </summary>
        public SortedList<float, AnimationKeyframeEvent> Events { get; private set; }

        /// <summary>
        /// Adds a channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void AddChannel(AnimationChannel channel)
        {
            channel.Track = this;
            this.Channels.Add(channel);
            this.channelsByKey = null;
        }

        /// <summary>
        /// Prepares the clip for sampling.
        /// </summary>
        public void Initialize()
        {
            this.channelsByKey = new Dictionary<string, int>();
            for (int i = 0; i < this.Channels.Count; i++)
            {
                this.channelsByKey[this.Channels[i].ChannelKey] = i;
            }
        }

        /// <summary>
        /// Gets a new clip over the part of this one between two times.
        /// </summary>
        /// <param name="name">The name of the new clip.</param>
        /// <param name="startTime">The start time in seconds.</param>
        /// <param name="endTime">The end time in seconds.</param>
        /// <returns>The new clip.</returns>
        public AnimationClip GetSubAnimation(string name, float startTime, float endTime)
        {
            var clip = new AnimationClip()
            {
                Name = name,
                Duration = endTime - startTime,
                Framerate = this.Framerate,
                Type = this.Type,
            };

            foreach (var channel in this.Channels)
            {
                clip.AddChannel(channel.SubChannel(startTime, endTime));
            }

            return clip;
        }

        /// <summary>
        /// Evaluates the clip at a time into the poses of a sample that name its channels.
        /// </summary>
        /// <param name="time">The time in seconds.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="context">The context initialized for this clip.</param>
        /// <param name="weight">The weight of this clip in the pose: 1 replaces the value.</param>
        /// <param name="blendType">Default blends the pose towards the clip's value; Difference adds the clip's value.</param>
        public void GetSample(float time, AnimationSample sample, AnimationTrackContext context, float weight, AnimationClipType blendType)
        {
            if (this.channelsByKey == null)
            {
                this.Initialize();
            }

            for (int i = 0; i < sample.Poses.Length; i++)
            {
                var channel = sample.Poses[i].Channel;
                int channelIndex;
                if (channel == null || !this.channelsByKey.TryGetValue(channel.ChannelKey, out channelIndex))
                {
                    continue;
                }

                var curve = this.Channels[channelIndex].Curve;
                object value = context.Values[channelIndex];
                curve.GetValue(time, ref value);
                context.Values[channelIndex] = value;

                object current = sample.Poses[i].Value;
                if (current == null || (blendType == AnimationClipType.Default && weight >= 1))
                {
                    sample.Poses[i].Value = value;
                }
                else
                {
                    object result = null;
                    if (blendType == AnimationClipType.Difference)
                    {
                        curve.Evaluator.Add(ref current, ref value, weight, ref result);
                    }
                    else
                    {
                        curve.Evaluator.Lerp(ref current, ref value, weight, ref result);
                    }

                    sample.Poses[i].Value = result;
                }
            }
        }

        /// <summary>
        /// Subtracts a pose from every channel of this clip that the sample holds, so that the
        /// clip keeps the difference from that pose (an additive clip).
        /// </summary>
        /// <param name="sample">The sample.</param>
        public void SubstractSample(AnimationSample sample)
        {
            var posesByKey = new Dictionary<string, object>();
            foreach (var pose in sample.Poses)
            {
                if (pose.Channel != null && pose.Value != null)
                {
                    posesByKey[pose.Channel.ChannelKey] = pose.Value;
                }
            }

            foreach (var channel in this.Channels)
            {
                object value;
                if (posesByKey.TryGetValue(channel.ChannelKey, out value))
                {
                    object inverse = channel.Curve.Evaluator.InverseValue(value);
                    channel.Curve.AddValue(ref inverse);

                    object defaultValue = channel.Curve.DefaultValue;
                    if (defaultValue != null)
                    {
                        object result = null;
                        channel.Curve.Evaluator.Add(ref defaultValue, ref inverse, ref result);
                        channel.Curve.DefaultValue = result;
                    }
                }
            }
        }

        /// <summary>
        /// Computes the motion of the root motion node over the clip and, as the in-place mode
        /// says, removes it from the node's keys so that the clip plays in place.
        /// </summary>
        /// <param name="rootMatrix">The absolute transform of the root motion node's parent.</param>
        public void ComputeRootMotion(Matrix rootMatrix)
        {
            bool inPlacePosition = this.InPlaceMode == AnimationInPlaceMode.Center || this.InPlaceMode == AnimationInPlaceMode.CenterOnlyPosition;
            bool inPlaceRotation = this.InPlaceMode == AnimationInPlaceMode.Center || this.InPlaceMode == AnimationInPlaceMode.CenterOnlyRotation;

            foreach (var channel in this.Channels)
            {
                if (channel.NodeIndex != this.RootMotionNodeIndex)
                {
                    continue;
                }

                var positionCurve = channel.Curve as AnimationCurve<Vector3>;
                if (channel.PropertyName == PositionProperty && positionCurve != null && positionCurve.KeyCount > 0)
                {
                    var keys = positionCurve.Keyframes;
                    Vector3 delta = keys[positionCurve.KeyCount - 1].Value - keys[0].Value;
                    this.RootMotionTranslation = Vector3.TransformNormal(delta, rootMatrix);

                    if (inPlacePosition && this.Duration > 0)
                    {
                        for (int i = 0; i < positionCurve.KeyCount; i++)
                        {
                            keys[i].Value = keys[i].Value - (delta * (keys[i].Time / this.Duration));
                        }
                    }
                }

                var orientationCurve = channel.Curve as AnimationCurve<Quaternion>;
                if (channel.PropertyName == OrientationProperty && orientationCurve != null && orientationCurve.KeyCount > 0)
                {
                    var evaluator = orientationCurve.Evaluator;
                    var keys = orientationCurve.Keyframes;
                    object start = keys[0].Value;
                    object end = keys[orientationCurve.KeyCount - 1].Value;
                    object inverseStart = evaluator.InverseValue(start);
                    object delta = null;
                    evaluator.Add(ref inverseStart, ref end, ref delta);
                    this.RootMotionOrientation = (Quaternion)delta;

                    if (inPlaceRotation && this.Duration > 0)
                    {
                        object identity = Quaternion.Identity;
                        for (int i = 0; i < orientationCurve.KeyCount; i++)
                        {
                            object partial = null;
                            evaluator.Lerp(ref identity, ref delta, keys[i].Time / this.Duration, ref partial);
                            object key = keys[i].Value;
                            object inversePartial = evaluator.InverseValue(partial);
                            object result = null;
                            evaluator.Add(ref key, ref inversePartial, ref result);
                            keys[i].Value = (Quaternion)result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the clip.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Name ?? string.Empty);
            writer.Write(this.Duration);
            writer.Write(this.Framerate);
            writer.Write((int)this.Type);
            writer.Write((int)this.InPlaceMode);
            writer.Write(this.RootMotionNodeIndex);
            writer.Write(this.RootMotionTranslation);
            writer.Write(this.RootMotionOrientation);

            writer.Write(this.Events.Count);
            foreach (var animationEvent in this.Events.Values)
            {
                writer.Write(animationEvent.Time);
            }

            writer.Write(this.Channels.Count);
            foreach (var channel in this.Channels)
            {
                channel.Write(writer);
            }
        }

        /// <summary>
        /// Reads a clip written by <see cref="Write"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The clip.</returns>
        public static AnimationClip Read(BinaryReader reader)
        {
            var clip = new AnimationClip();
            clip.Name = reader.ReadString();
            clip.Duration = reader.ReadSingle();
            clip.Framerate = reader.ReadSingle();
            clip.Type = (AnimationClipType)reader.ReadInt32();
            clip.InPlaceMode = (AnimationInPlaceMode)reader.ReadInt32();
            clip.RootMotionNodeIndex = reader.ReadInt32();
            clip.RootMotionTranslation = reader.ReadVector3();
            clip.RootMotionOrientation = reader.ReadQuaternion();

            int eventCount = reader.ReadInt32();
            for (int i = 0; i < eventCount; i++)
            {
                var animationEvent = new AnimationKeyframeEvent() { Time = reader.ReadSingle() };
                clip.Events[animationEvent.Time] = animationEvent;
            }

            int channelCount = reader.ReadInt32();
            for (int i = 0; i < channelCount; i++)
            {
                clip.AddChannel(AnimationChannel.Read(reader));
            }

            return clip;
        }
    }
}
