using System;
using System.IO;
using System.Linq;
using WaveEditor.Core.Services.Analytics.Hardware;

namespace WaveEditor.Core.Services.Analytics.OperationSystem
{
    /// <summary>
    /// Gives the description of the running operating system.
    /// </summary>
    public static class OperatingSystemFactory
    {
        /// <summary>
        /// Gets the running operating system.
        /// </summary>
        /// <returns>The operating system.</returns>
        public static IOperatingSystem GetOperatingSystem()
        {
            return new RunningOperatingSystem();
        }

        /// <summary>
        /// The operating system as the runtime reports it.
        /// </summary>
        private class RunningOperatingSystem : IOperatingSystem, IHardware
        {
            public string Platform
            {
                get { return Environment.OSVersion.Platform.ToString(); }
            }

            public string Version
            {
                get { return Environment.OSVersion.Version.ToString(); }
            }

            public IHardware Hardware
            {
                get { return this; }
            }

            /// <summary>
            /// Gets the processor name: on Windows from the environment, elsewhere from the first
            /// "model name" of /proc/cpuinfo when there is one.
            /// </summary>
            public string ProcessorName
            {
                get
                {
                    string name = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                    if (string.IsNullOrEmpty(name) && File.Exists("/proc/cpuinfo"))
                    {
                        name = File.ReadLines("/proc/cpuinfo")
                            .Where(l => l.StartsWith("model name"))
                            .Select(l => l.Substring(l.IndexOf(':') + 1).Trim())
                            .FirstOrDefault();
                    }

                    return name ?? string.Empty;
                }
            }
        }
    }
}
