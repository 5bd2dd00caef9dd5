namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// Join Types
    /// </summary>
    public enum JointType2D
    {
        /// <summary>
        /// Unknown Joint
        /// </summary>
        [global::System.ComponentModel.Description("Unknown Joint")]
        UnknownJoint = 0,

        /// <summary>
        /// Revolute Joint
        /// </summary>
        [global::System.ComponentModel.Description("Revolute Joint")]
        RevoluteJoint = 1,

        /// <summary>
        /// Prismatic Joint
        /// </summary>
        [global::System.ComponentModel.Description("Prismatic Joint")]
        PrismaticJoint = 2,

        /// <summary>
        /// Distance Joint
        /// </summary>
        [global::System.ComponentModel.Description("Distance Joint")]
        DistanceJoint = 3,

        /// <summary>
        /// Pulley Joint
        /// </summary>
        [global::System.ComponentModel.Description("Pulley Joint")]
        PulleyJoint = 4,

        /// <summary>
        /// Mouse Joint
        /// </summary>
        [global::System.ComponentModel.Description("Mouse Joint")]
        MouseJoint = 5,

        /// <summary>
        /// Gear Joint
        /// </summary>
        [global::System.ComponentModel.Description("Gear Joint")]
        GearJoint = 6,

        /// <summary>
        /// Wheel Joint
        /// </summary>
        [global::System.ComponentModel.Description("Wheel Joint")]
        WheelJoint = 7,

        /// <summary>
        /// Weld Joint
        /// </summary>
        [global::System.ComponentModel.Description("Weld Joint")]
        WeldJoint = 8,

        /// <summary>
        /// Friction Joint
        /// </summary>
        [global::System.ComponentModel.Description("Friction Joint")]
        FrictionJoint = 9,

        /// <summary>
        /// Rope Joint
        /// </summary>
        [global::System.ComponentModel.Description("Rope Joint")]
        RopeJoint = 10,

        /// <summary>
        /// Motor Joint
        /// </summary>
        [global::System.ComponentModel.Description("Motor Joint")]
        MotorJoint = 11,
    }
}
