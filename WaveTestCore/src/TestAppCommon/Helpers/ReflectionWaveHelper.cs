namespace TestAppCommon.Helpers
{
    using System;
    using System.Linq;
    using WaveEngine.Framework;

    /// <summary>
    /// Util class for Reflection Test classes
    /// </summary>
    public static class ReflectionWaveHelper
    {
        /// <summary>
        /// Test name convention (Suffix)
        /// </summary>
        private const string TestNameConvention = "Test";

        /// <summary>
        /// Finds the game to test.
        /// </summary>
        /// <param name="gameToTest">The game to test.</param>
        /// <returns>Class instance</returns>
        /// <exception cref="System.Exception">Game to test {game} was not found</exception>
        public static Game FindGameToTest(string gameToTest)
        {
            var gameType = typeof(Game);
            // Scans every loaded assembly, so the test game's assembly must already be loaded.
            // Only direct subclasses of Game qualify, and the name must end with "Test" and match
            // exactly; "Test" is compared ordinally, so case matters.
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes())
                                .Where(p => p.BaseType == gameType && p.IsClass && p.Name.EndsWith(TestNameConvention, StringComparison.Ordinal))
                                .FirstOrDefault(p => p.Name == gameToTest);
            // A missing or misspelled name fails here rather than returning null.
            if (type == null)
            {
                throw new Exception($"Game to test {gameToTest} was not found");
            }

            // Needs a public parameterless constructor.
            return Activator.CreateInstance(type) as Game;
        }
    }
}
