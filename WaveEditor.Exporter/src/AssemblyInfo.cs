using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle(AssemblyVersionInformation.AssemblyTitle)]
[assembly: AssemblyCompany(AssemblyVersionInformation.AssemblyCompany)]
[assembly: AssemblyDescription(AssemblyVersionInformation.AssemblyDescription)]
[assembly: AssemblyCopyright(AssemblyVersionInformation.AssemblyCopyright)]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(AssemblyVersionInformation.ComVisible)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid(AssemblyVersionInformation.Guid)]

//  Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//      
[assembly: AssemblyVersion(AssemblyVersionInformation.AssemblyVersion)]
