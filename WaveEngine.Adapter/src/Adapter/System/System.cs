/*
 * Supplies timing and background-task hooks for desktop: Stopwatch wraps the .NET stopwatch and
 * reports elapsed time in fractional milliseconds, and System hands out already started
 * stopwatches and lets worker code draw through the adapter's background GL context, flushing
 * queued GL commands when a task ends.
 */
using OpenTK.Graphics.OpenGL;
using System;
namespace WaveEngine.Adapter.System
{
    public class Stopwatch : WaveEngine.Common.System.IStopwatch
    {
        private global::System.Diagnostics.Stopwatch stopwatch;

        public double ElapsedMilliseconds
        {
            get
            {
                return this.stopwatch.Elapsed.TotalMilliseconds;
            }
        }

        public Stopwatch()
        {
            this.stopwatch = new global::System.Diagnostics.Stopwatch();
        }

        public void Reset()
        {
            this.stopwatch.Reset();
        }

        public void Start()
        {
            this.stopwatch.Start();
        }

        public void Stop()
        {
            this.stopwatch.Stop();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public class System : WaveEngine.Common.System.ISystem
    {
        private Adapter adapter;

        public System(Adapter adapter)
        {
            this.adapter = adapter;
        }

        public WaveEngine.Common.System.IStopwatch StartStopwatch()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            return sw;
        }


        public void SetTaskContext()
        {
            // Makes the adapter's background context current on the calling thread against the
            // game window, so a worker's GL calls do not need the window's own context.
            this.adapter.BgContext.MakeCurrent(this.adapter.GameView.WindowInfo);
        }

        public void BeginTask()
        {
        }

        public void EndTask()
        {
            GL.Flush();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }    
}
