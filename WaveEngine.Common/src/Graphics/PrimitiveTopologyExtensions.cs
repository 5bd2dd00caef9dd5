using System;

namespace WaveEngine.Common.Graphics
{
    public static class PrimitiveTopologyExtensions
    {
        /// <summary>
        /// Extension method to set the number of Control points if the <see cref="PrimitiveTopology"/> is PrimitiveTopology.Patch_List
        /// </summary>
        /// <param name="topology">To change the Patch_List</param>
        /// <param name="points">Number of control points must be higher than 0 and lower than 33</param>
        /// <returns>PrimitiveTopology extended with the number of control points</returns>
        /// <exception cref="System.InvalidOperationException">When the PrimitiveTopology is not a Patch_List</exception>
        /// <exception cref="ArgumentOutOfRangeException">When the range of control points are not between 1 and 32</exception>
        public static PrimitiveTopology ControlPoints(this PrimitiveTopology topology, int points)
        {
            if (topology != PrimitiveTopology.Patch_List)
            {
                throw new InvalidOperationException("Control points method apply only to PrimitiveTopology.Patch_List");
            }

            // Accepts 1 to 32 control points inclusive.
            if (points < 1 || points > 32)
            {
                throw new ArgumentOutOfRangeException("Control points value must be in between 1 and 32");
            }

            // Patch topologies are consecutive values starting at Patch_List for one control
            // point. Example: 3 points give Patch_List + 2.
            return (PrimitiveTopology)(PrimitiveTopology.Patch_List + points - 1);
        }
    }
}
