using System;
using System.Reflection;
using System.Runtime.InteropServices;
using WaveEngine.Common.Attributes;

// The assembly attributes take their values from AssemblyVersionInformation, as WaveEditor.Exporter's do.
[assembly: AssemblyTitle(AssemblyVersionInformation.AssemblyTitle)]
[assembly: AssemblyCompany(AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyDescription(AssemblyVersionInformation.AssemblyDescription)]
[assembly: AssemblyCopyright(AssemblyVersionInformation.AssemblyCopyright)]
[assembly: ComVisible(AssemblyVersionInformation.ComVisible)]
[assembly: Guid(AssemblyVersionInformation.Guid)]
[assembly: AssemblyVersion(AssemblyVersionInformation.AssemblyVersion)]

// Marks the framework's types as engine types for the serializers and the proto exporter.
[assembly: WaveEngineAssembly]
