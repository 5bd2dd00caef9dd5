namespace WaveEngine.Box2D
{
    /// <summary>
    /// Creation of the native joint, the other half of <see cref="Box2DJoint{T, K, L}"/>.
    /// </summary>
    public abstract partial class Box2DJoint<T, K, L>
    {
        /// <summary>
        /// Creates the native joint in the world from the filled definition. While the world is
        /// locked during a step nothing is created, and the simulation regenerates the joint once
        /// the step is over. A breakable joint is registered once, so CheckJointIntegrity watches it
        /// while the native joint lives; DestroyJoint unregisters it.
        /// </summary>
        /// <param name="b2Def">The filled Box2D definition.</param>
        private void CreateBox2DJoint(L b2Def)
        {
            if (this.simulation.World.IsLocked())
            {
                return;
            }

            this.Joint = (T)this.simulation.World.CreateJoint(b2Def);

            if (this.Joint != null && this.def.BreakPoint > 1.1920929E-07f)
            {
                this.simulation.UnregisterBreakableJoint(this);
                this.simulation.RegisterBreakableJoint(this);
            }
        }
    }
}
