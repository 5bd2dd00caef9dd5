namespace WaveEngine.Framework.Models.Profiles
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.IO;
    using WaveEngine.Common.Serialization;
    using WaveEngine.Framework.Animation;
    using WaveEngine.Framework.Models.Assets;

    /// <summary>
    /// Clip Of model.
    /// A clip defines de time interval of an AnimationTrack.
    /// </summary>
    [DataContract]
    public class AnimationTrackModel
    {
        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Duration of the original Animation
        /// </summary>
        [DataMember]
        public float Duration { get; set; }

        /// <summary>
        /// Gets or sets the Framerate.
        /// </summary>
        [DataMember]
        public float Framerate { get; set; }
    }

    /// <summary>
    /// Animation Model.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Profiles", Name = "Animation")]
    public class AnimationClipModel : SerializableObject
    {
        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets current track names
        /// </summary>
        public IEnumerable<string> SourceTrackNames
        {
            get
            {
                ModelAssetModel asset = this.ModelAsset;
                if (asset != null)
                {
                    // The sequence is lazy and reads the asset's tracks when enumerated. Null when
                    // no asset is set.
                    return asset.SourceAnimationTracks.Select(t => t.Name);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the current source track duration in frames
        /// </summary>
        public float SourceTrackLength
        {
            get
            {
                if (this.ModelAsset != null)
                {
                    AnimationTrackModel track = this.ModelAsset.FindTrack(this.SourceTrack);
                    if (track != null)
                    {
                        // Converts seconds to frames. Example: a 2 second track at 30 fps gives
                        // 60.
                        return track.Duration * this.Framerate;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets current track names
        /// </summary>
        public IEnumerable<string> SourceTra
        {
            get
            {
                ModelAssetModel asset = this.ModelAsset;
                if (asset != null)
                {
                    return asset.SourceAnimationTracks.Select(t => t.Name);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets current node names
        /// </summary>
        public IEnumerable<string> NodeNames
        {
            get
            {
                // Throws when ModelAsset is null, unlike the track name properties.
                return this.ModelAsset.Nodes;
            }
        }

        /// <summary>
        /// The editor draws this timeline from StartFrame, EndFrame, Framerate and
        /// SourceTrackLength; the field itself carries no value.
        /// </summary>
        [RenderPropertyAsTimeline("StartFrame", "EndFrame", "Framerate", "SourceTrackLength", true, RenderPosition = RenderPosition.FirstColumn)]
        public int TimeLine;

        /// <summary>
        /// Source track name.
        /// </summary>
        [RenderPropertyAsSelector("SourceTrackNames")]
        [DataMember]
        public string SourceTrack
        {
            get
            {
                return this.sourceTrack;
            }

            set
            {
                string oldValue = this.sourceTrack;
                this.sourceTrack = value;
                // The time range resets to the whole new track only when replacing a previous
                // track, so the first assignment, as during deserialization, keeps the stored
                // start and end.
                if (!string.IsNullOrEmpty(oldValue))
                {
                    AnimationTrackModel track = this.ModelAsset?.FindTrack(this.sourceTrack);
                    if (track != null)
                    {
                        this.StartTime = 0;
                        this.EndTime = track.Duration;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        [DataMember(Name = "Start")]
        [DontRenderProperty]
        public float StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        [DataMember(Name = "End")]
        [DontRenderProperty]
        public float EndTime { get; set; }

        /// <summary>
        /// Gets or sets the start frame.
        /// </summary>
        /// <value>
        /// The start frame.
        /// </value>
        [DontRenderProperty]
        public float StartFrame
        {
            get
            {
                // Frames are seconds times framerate. Example: 1.5 s at 30 fps is frame 45.
                return this.StartTime * this.Framerate;
            }

            set
            {
                // A zero Framerate makes the stored time infinite or NaN.
                this.StartTime = value / this.Framerate;
            }
        }

        /// <summary>
        /// Gets or sets the end frame.
        /// </summary>
        /// <value>
        /// The end frame.
        /// </value>
        [DontRenderProperty]
        public float EndFrame
        {
            get
            {
                return this.EndTime * this.Framerate;
            }

            set
            {
                this.EndTime = value / this.Framerate;
            }
        }

        /// <summary>
        /// Gets o sets whether a clip Is AditiveClip
        /// </summary>
        [DataMember]
        [RenderProperty(Tag = 1)]
        public bool IsAditiveClip { get; set; }

        /// <summary>
        /// Animation is this is a additive clip and this is the reference frame to be substracted.
        /// </summary>
        [DataMember]
        [RenderProperty(AttatchToTag = 1, AttachToValue = true)]
        public int AdditiveReferenceFrame { get; set; }

        /// <summary>
        /// Animation is this is a additive clip and this is the reference source track to be substracted.
        /// </summary>
        [RenderPropertyAsSelector("SourceTrackNames", AttatchToTag = 1, AttachToValue = true)]
        [DataMember]
        public string AdditiveReferenceSourceTrack { get; set; }

        /// <summary>
        /// Gets o sets whether a clip Uses RootMotion
        /// </summary>
        [DataMember]
        [RenderProperty(Tag = 2)]
        public bool RootMotion { get; set; }

        /// <summary>
        /// Gets or sets the root motion node.
        /// </summary>
        /// <value>
        /// The root motion node.
        /// </value>
        [DataMember]
        [RenderPropertyAsSelector("NodeNames", AttatchToTag = 2, AttachToValue = true)]
        public string RootMotionNode { get; set; }

        /// <summary>
        /// Gets o sets whether a clip Uses InPlace
        /// </summary>
        [DataMember]
        [RenderProperty(AttatchToTag = 2, AttachToValue = true)]
        public AnimationInPlaceMode InPlaceMode { get; set; }

        /// <summary>
        /// Gets or sets the framerate.
        /// </summary>
        /// <value>
        /// The framerate.
        /// </value>
        [DataMember]
        public float Framerate { get; set; }

        /// <summary>
        /// Gets or sets ModelAsset
        /// </summary>
        [DontRenderProperty]
        public ModelAssetModel ModelAsset { get; set; }

        /// <summary>
        /// Gets the type of the animation track
        /// </summary>
        public AnimationClipType Type
        {
            get
            {
                // Additive clips are played as difference clips.
                return this.IsAditiveClip ? AnimationClipType.Difference : AnimationClipType.Default;
            }
        }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        /// <value>
        /// The events.
        /// </value>
        [DataMember]
        [RenderPropertyAsList(true, false, false, false)]
        public List<AnimationKeyframeEvent> Events { get; set; }

        /// <summary>
        /// Overwrite to check explicit values.
        /// </summary>
        protected override void DefaultValues()
        {
            // Events start as an empty list when no serialized value is present.
            base.DefaultValues();
            this.Events = new List<AnimationKeyframeEvent>();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Frames are shown as floats, so fractional frames appear as they are.
            return $"{this.Name}\t\t({this.StartFrame} - {this.EndFrame})";
        }

        /// <summary>
        /// The default source track name.
        /// </summary>
        private string sourceTrack;
    }
}
