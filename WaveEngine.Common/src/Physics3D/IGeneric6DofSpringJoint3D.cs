namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A six degrees of freedom joint with a spring on each degree of freedom.
    /// </summary>
    public interface IGeneric6DofSpringJoint3D : IGeneric6DofJoint3D
    {
        /// <summary>
        /// Enables the spring.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="isEnabled">The is enabled.</param>
        void EnableSpring(DOFType index, bool isEnabled);

        /// <summary>
        /// Sets the stiffness.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="stiffness">The stiffness.</param>
        void SetStiffness(DOFType index, float stiffness);

        /// <summary>
        /// Sets the damping.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="damping">The damping.</param>
        void SetDamping(DOFType index, float damping);

        /// <summary>
        /// Sets the equilibrium point.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="equilibriumPoint">The equilibrium point.</param>
        void SetEquilibriumPoint(DOFType index, float equilibriumPoint);
    }
}
