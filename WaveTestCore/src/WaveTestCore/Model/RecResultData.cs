using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WaveTestCore.Model
{
    /// <summary>
    /// Result of one recording, sent back for comparison; both members are data contract members so
    /// they serialize together.
    /// </summary>
    [DataContract]
    public class RecResultData
    {
        /// <summary>
        /// Gets or sets the screen shots.
        /// </summary>
        /// <value>The screen shots.</value>
        [DataMember]
        public List<ScreenShot> ScreenShots { get; set; }

        /// <summary>
        /// Gets or sets the timeline json.
        /// </summary>
        /// <value>The timeline json.</value>
        [DataMember]
        public string Timeline { get; set; }
    }
}
