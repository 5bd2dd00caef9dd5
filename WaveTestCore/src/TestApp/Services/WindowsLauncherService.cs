/*
 * Asks the Wave platform to exit, and writes any exception from that call to the console instead
 * of letting it propagate.
 */
using System;
using TestAppCommon.Services.Interfaces;
using WaveEngine.Framework.Services;

namespace TestApp.Services
{
    public class WindowsLauncherService : ITestLauncherService
    {
        public void ForceExitWave()
        {
            try
            {
                WaveServices.Platform.Exit();
            }
            catch (Exception e)
            {                
                Console.WriteLine(e);
            }


        }
    }
}
