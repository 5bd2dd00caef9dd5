namespace WaveEngine.Physics
{
    /// <summary>
    /// Type of Joint
    /// </summary>
    public enum JointType2D
    {
        /// <summary>
        /// Revolute joint
        /// </summary>
        Revolute,

        /// <summary>
        /// Fixed Joint
        /// </summary>
        Fixed,

        /// <summary>
        /// Prismatic Joint
        /// </summary>
        Prismatic,

        /// <summary>
        /// Line Joint
        /// </summary>
        Line,

        /// <summary>
        /// Angle Joint
        /// </summary>
        Angle,

        /// <summary>
        /// Distance Joint
        /// </summary>
        Distance,

        /// <summary>
        /// Friction Joint
        /// </summary>
        Friction,

        /// <summary>
        /// Gear Joint
        /// </summary>
        Gear,

        /// <summary>
        /// Pulley Joint
        /// </summary>
        Pulley,

        /// <summary>
        /// Slider Joint
        /// </summary>
        Slider,

        /// <summary>
        /// Rope Joint
        /// </summary>
        Rope,

        /// <summary>
        /// FixedMouseJoint
        /// </summary>
        FixedMouseJoint
    }
}
