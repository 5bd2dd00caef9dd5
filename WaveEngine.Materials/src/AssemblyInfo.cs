using System.Reflection;
using WaveEngine.Common.Attributes;

[assembly: AssemblyTitle("WaveEngine.Materials")]

// Marks the materials as engine types, so the serializers know them when a .wmat is read.
[assembly: WaveEngineAssembly]
