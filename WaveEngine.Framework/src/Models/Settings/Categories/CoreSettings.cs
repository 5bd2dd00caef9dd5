namespace WaveEngine.Framework.Models.Settings.Categories
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;

    /// <summary>
    /// Settings Data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "PhysicCategory")]
    public class PhysicCategory : ISettingCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicCategory"/> class.
        /// </summary>
        public PhysicCategory()
        {
            // 2D gravity points down the positive Y axis; 3D gravity down the negative Y axis.
            this.Gravity2D = new Vector2(0, 9.8f);
            this.Gravity3D = new Vector3(0, -9.8f, 0f);
            this.AllowSleep = true;
        }

        /// <summary>
        /// Gets or sets the gravity for 2D physics.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        [DataMember]
        public Vector2 Gravity2D { get; set; }

        /// <summary>
        /// Gets or sets the gravity for 3D physics.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        [DataMember]
        public Vector3 Gravity3D { get; set; }

        /// <summary>
        /// Gets or sets the allow sleep.
        /// </summary>
        /// <value>
        /// The allow sleep.
        /// </value>
        [DataMember]
        public bool AllowSleep { get; set; }

        /// <summary>
        /// Clone Object.
        /// </summary>
        /// <returns>Object copy.</returns>
        public object Clone()
        {
            // Vectors are value types, so this copy shares no state with the source.
            return new PhysicCategory()
            {
                Gravity2D = this.Gravity2D,
                Gravity3D = this.Gravity3D,
                AllowSleep = this.AllowSleep
            };
        }

        /// <summary>
        /// Fix potentials errors.
        /// This calss is not mandatory and values are restored by using serialization defaults
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            // Never reports a change.
            return false;
        }
    }

    /// <summary>
    /// Platform data class.
    /// </summary>
    public class PlatformData : ISettingCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformData" /> class.
        /// </summary>
        public PlatformData()
        {
            this.Platforms = new Dictionary<PlatformType, bool>();
        }

        /// <summary>
        /// Gets or sets the platforms.
        /// </summary>
        [DataMember]
        public Dictionary<PlatformType, bool> Platforms { get; set; }

        /// <summary>
        /// Checks the consistency.
        /// </summary>
        /// <returns>True if any change was made</returns>
        public bool CheckConsistency()
        {
            // A null dictionary is replaced with an empty one and reported as a change.
            if (this.Platforms == null)
            {
                this.Platforms = new Dictionary<PlatformType, bool>();
                return true;
            }

            return false;
        }
    }
}
