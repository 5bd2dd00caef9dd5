using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Base generic class for a 3D Joint with Auto configure connected body feature.
    /// The restrictions only exists between two objects.
    /// </summary>
    /// <typeparam name="T">The Type of IJoint3D.</typeparam>
    /// <typeparam name="K">The Type of JointDef3D.</typeparam>
    [DataContract(Namespace = "WaveEngine.Framework.Physics3D")]
    public abstract class AutoConfigureConnectedJoint3D<T, K> : Joint3D<T, K>
        where T : IJoint3D
        where K : JointDef3D<T>
    {
        #region Public properties
        /// <summary>
        /// Determines whether the ConnectedAnchor and ConnectedAxis properties are taken automatically.
        /// </summary>
        [DataMember]
        [RenderProperty(Tag = 1, RenderPosition = RenderPosition.HorizontalTop)]
        public bool AutoConfigureConnected { get; set; }
        #endregion

        #region Initialize
        /// <inheritdoc />
        protected override void DefaultValues()
        {
            // The base defaults run first so that this class can then override them.
            base.DefaultValues();
            // Turned on by default, so the connected values come from the bodies' current
            // placement until the user turns it off.
            this.AutoConfigureConnected = true;
        }
        #endregion
    }
}
