namespace WaveEngine.Physics
{
    /// <summary>
    /// JointType3D enum, indicates joint type
    /// </summary>
    public enum JointType3D
    {
        /// <summary>
        /// BallSocket joint type
        /// </summary>
        BallSocket,
        
        /// <summary>
        /// Fixed joint type
        /// </summary>
        Fixed,

        /// <summary>
        /// Hinge joint type
        /// </summary>
        Hinge,

        /// <summary>
        /// PointPointDistance joint type
        /// </summary>
        PointPointDistance,

        /// <summary>
        /// LineSlider joint type
        /// </summary>
        LineSlider,

        /// <summary>
        /// PlaneSlider joint type
        /// </summary>
        PlaneSlider,

        /// <summary>
        /// Prismatic joint type
        /// </summary>
        Prismatic,

        /// <summary>
        /// SwivelHinge joint type
        /// </summary>
        SwivelHinge,

        /// <summary>
        /// Universal joint type
        /// </summary>
        Universal,

        /// <summary>
        /// Motorized grab spring joint type
        /// </summary>
        MotorizedGrabSpring
    }
}
