using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
    /// <summary>
    /// Utility class to handle units conversions to simulation units
    /// </summary>
    /// <remarks>
    /// The default conversion is: 1 meter = 100 pixels.
    /// </remarks>
    public class Physic2DConvertUnits
    {
        /// <summary>
        /// Display units per simulation unit; multiplying by it turns meters into pixels, e.g. 2.5
        /// m * 100 = 250 px.
        /// </summary>
        private static float displayUnitsToSimUnitsRatio = 100f;
        /// <summary>
        /// The reciprocal of the ratio above, used to go the other way, e.g. 250 px * 0.01 = 2.5 m.
        /// Both fields must always stay reciprocal.
        /// </summary>
        private static float simUnitsToDisplayUnitsRatio = 1f / displayUnitsToSimUnitsRatio;

        /// <summary>
        /// Sets the display to simulation ratio.
        /// </summary>
        /// <param name="displayUnitsPerSimUnit">The desired display units to simulation units ratio.</param>
        /// <remarks>
        /// This method should only be called once in a game, and only before any bodies are created.
        /// It is generally strongly discouraged to use pixels as display units as the physics engine does
        /// not like large numbers. (one meter is about 100 pixels, so 100 is a good number to use)
        /// <para/>
        /// Bodies often behave badly if they are very small, e.g. 20x20 units big.
        /// </remarks>
        public static void SetDisplayUnitToSimUnitRatio(float displayUnitsPerSimUnit)
        {
            // Both ratios are updated together so the two conversion directions stay inverse to
            // each other. A value of zero gives an infinite reciprocal. Bodies already built keep
            // the sizes they were converted with.
            displayUnitsToSimUnitsRatio = displayUnitsPerSimUnit;
            simUnitsToDisplayUnitsRatio = 1f / displayUnitsPerSimUnit;
        }

        /// <summary>
        /// Converts a float from simulation units to display units.
        /// </summary>
        /// <param name="simUnits">The units in simulation units.</param>
        /// <returns>The value in display units.</returns>
        /// <remarks>
        /// This should only be used if you need to convert a single float from simulation
        /// units to display units, otherwise use the vector implementation.
        /// </remarks>
        public static float ToDisplayUnits(float simUnits)
        {
            // Simulation to display always multiplies by displayUnitsToSimUnitsRatio, despite the
            // field's name.
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// The int overload lets integer meter values convert without an explicit cast; the result
        /// is a float.
        /// </summary>
        public static float ToDisplayUnits(int simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from simulation units to display units.
        /// </summary>
        /// <param name="simUnits">The vector in simulation units.</param>
        /// <returns>The value in display units.</returns>
        public static Vector2 ToDisplayUnits(Vector2 simUnits)
        {
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from simulation units to display units.
        /// </summary>
        /// <param name="simUnits">The vector in simulation units.</param>
        /// <param name="displayUnits">The vector in display units.</param>
        public static void ToDisplayUnits(ref Vector2 simUnits, out Vector2 displayUnits)
        {
            // The ref/out form avoids copying the vector, for hot paths.
            Vector2.Multiply(ref simUnits, displayUnitsToSimUnitsRatio, out displayUnits);
        }

        /// <summary>
        /// Converts a vector from simulation units to display units.
        /// </summary>
        /// <param name="simUnits">The vector in simulation units.</param>
        /// <returns>The vector in display units.</returns>
        public static Vector3 ToDisplayUnits(Vector3 simUnits)
        {
            // All three components are scaled, including Z.
            return simUnits * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from simulation units to display units.
        /// </summary>
        /// <param name="x">The x position in simulation units.</param>
        /// <param name="y">The y position in simulation units.</param>
        /// <returns>The vector in display units.</returns>
        public static Vector2 ToDisplayUnits(float x, float y)
        {
            return new Vector2(x, y) * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from simulation units to display units.
        /// </summary>
        /// <param name="x">The x position in simulation units.</param>
        /// <param name="y">The y position in simulation units.</param>
        /// <param name="displayUnits">The vector in display units.</param>
        public static void ToDisplayUnits(float x, float y, out Vector2 displayUnits)
        {
            // The out parameter must be assigned before its fields are written, hence the zero
            // initialisation.
            displayUnits = Vector2.Zero;
            displayUnits.X = x * displayUnitsToSimUnitsRatio;
            displayUnits.Y = y * displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// Converts a float from display units to simulation units.
        /// </summary>
        /// <param name="displayUnits">The units in display units.</param>
        /// <returns>The value in simulation units.</returns>
        /// <remarks>
        /// This should only be used if you need to convert a single float from display
        /// units to simulation units, otherwise use the vector implementation.
        /// </remarks>
        public static float ToSimUnits(float displayUnits)
        {
            // Display to simulation always multiplies by the reciprocal ratio, e.g. 50 px * 0.01 =
            // 0.5 m.
            return displayUnits * simUnitsToDisplayUnitsRatio;
        }

        /// <summary>
        /// The double is narrowed to float before scaling, so precision beyond float is lost.
        /// </summary>
        public static float ToSimUnits(double displayUnits)
        {
            return (float)displayUnits * simUnitsToDisplayUnitsRatio;
        }

        public static float ToSimUnits(int displayUnits)
        {
            return (float)displayUnits * simUnitsToDisplayUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from display units to simulation units.
        /// </summary>
        /// <param name="displayUnits">The vector in display units.</param>
        /// <returns>The vector in simulation units.</returns>
        public static Vector2 ToSimUnits(Vector2 displayUnits)
        {
            return displayUnits * simUnitsToDisplayUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from display units to simulation units.
        /// </summary>
        /// <param name="displayUnits">The vector in display units.</param>
        /// <returns>The vector in simulation units.</returns>
        public static Vector3 ToSimUnits(Vector3 displayUnits)
        {
            return displayUnits * simUnitsToDisplayUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from display units to simulation units.
        /// </summary>
        /// <param name="displayUnits">The vector in display units.</param>
        /// <param name="simUnits">The vector in simulation units.</param>
        public static void ToSimUnits(ref Vector2 displayUnits, out Vector2 simUnits)
        {
            Vector2.Multiply(ref displayUnits, simUnitsToDisplayUnitsRatio, out simUnits);
        }

        /// <summary>
        /// Converts a vector from display units to simulation units.
        /// </summary>
        /// <param name="x">The x position in display units.</param>
        /// <param name="y">The y position in display units.</param>
        /// <returns>The vector in simulation units.</returns>
        public static Vector2 ToSimUnits(float x, float y)
        {
            return new Vector2(x, y) * simUnitsToDisplayUnitsRatio;
        }

        /// <summary>
        /// Both coordinates are narrowed to float before scaling.
        /// </summary>
        public static Vector2 ToSimUnits(double x, double y)
        {
            return new Vector2((float)x, (float)y) * simUnitsToDisplayUnitsRatio;
        }

        /// <summary>
        /// Converts a vector from display units to simulation units.
        /// </summary>
        /// <param name="x">The x position in display units.</param>
        /// <param name="y">The y position in display units.</param>
        /// <param name="simUnits">The vector in simulation units.</param>
        public static void ToSimUnits(float x, float y, out Vector2 simUnits)
        {
            // The out parameter must be assigned before its fields are written, hence the zero
            // initialisation.
            simUnits = Vector2.Zero;
            simUnits.X = x * simUnitsToDisplayUnitsRatio;
            simUnits.Y = y * simUnitsToDisplayUnitsRatio;
        }
    }
}
