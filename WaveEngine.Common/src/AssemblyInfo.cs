using System.Runtime.CompilerServices;
using WaveEngine.Common.Attributes;

[assembly: WaveEngineAssembly]
[assembly: InternalsVisibleTo("WaveEngine.Framework")]
