using System.Runtime.CompilerServices;

// The tests drive the curve model (curve drawables, Bezier evaluation), which is internal.
[assembly: InternalsVisibleTo("WaveEngine.Tests")]
