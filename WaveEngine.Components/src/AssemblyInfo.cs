using System.Reflection;
using WaveEngine.Common.Attributes;

[assembly: AssemblyTitle("WaveEngine.Components")]

// Marks the components as engine types, for the serializers and the editor's component list.
[assembly: WaveEngineAssembly]
