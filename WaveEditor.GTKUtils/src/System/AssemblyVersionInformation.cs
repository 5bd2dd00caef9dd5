using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System {
	static class AssemblyVersionInformation {
		internal const string AssemblyTitle = "WaveEditor.GTKUtils Windows";

		internal const string AssemblyCompany = "Wave Engine";
		internal const string AssemblyDescription = "Windows";
		internal const string AssemblyCopyright= "Copyright (c) Wave Engine 2018";

		internal const string Guid = "77c87c92-50b0-11e5-885d-feff819cdc9f";
		internal const bool ComVisible = false;
		internal const string AssemblyVersion = "2.5.0.170";
	}
}
