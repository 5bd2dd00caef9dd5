using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System {

	internal static class AssemblyVersionInformation {

	#region Constants
		
		internal const string AssemblyTitle       = "WaveEditor.GTK Windows";
		internal const string AssemblyCompany     = "Wave Engine";
		internal const string AssemblyDescription = "Windows";
		internal const string AssemblyCopyright   = "Copyright (c) Wave Engine 2018";
		
		internal const string Guid                = "49dc1d8e-50b0-11e5-885d-feff819cdc9f";
		internal const bool   ComVisible          = false;
		/// <summary>
		/// Being const, this string is copied into each referencing call site at compile time, so
		/// changes need those callers rebuilt.
		/// </summary>
		internal const string AssemblyVersion     = "2.5.0.170";
	#endregion
	}
}
