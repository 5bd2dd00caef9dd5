/*
 * Writes exporter log output to the console, coloured by level. A one-slot semaphore makes setting
 * the colour and writing the line a single unit when several threads log at once. Plain messages
 * appear only in verbose mode, while errors and warnings always print.
 */
using System;
using System.Threading;

namespace WaveEditor.Exporter.Console
{
    public class ConsoleLogger : IExporterLogger
    {
        public bool VerboseActive { get; set; }

        private SemaphoreSlim sem;


        public ConsoleLogger()
        {
            // Initial count 1 makes this a mutual-exclusion lock, because the colour is shared
            // console state and another thread could recolour a line mid-write.
            sem = new SemaphoreSlim(1);    
        }

        public void LogError(Exception exception)
        {
            this.sem.Wait();
            System.Console.ForegroundColor = ConsoleColor.Red;
            System.Console.WriteLine(exception.Message);
            if (this.VerboseActive)
            {               
                System.Console.WriteLine(exception.ToString());
            }

            // Only one level of inner exception is printed here, whether or not verbose mode added
            // the full dump.
            if (exception.InnerException != null)
            {
                System.Console.WriteLine(exception.InnerException.Message);
            }
            this.sem.Release();
        }

        public void LogError(string message)
        {
            this.sem.Wait();
            System.Console.ForegroundColor = ConsoleColor.Red;
            System.Console.WriteLine(message);
            this.sem.Release();
        }

        public void LogMessage(string message)
        {
            if (this.VerboseActive)
            {
                this.sem.Wait();
                System.Console.ForegroundColor = ConsoleColor.White;
                System.Console.WriteLine(message);
                this.sem.Release();
            }         
        }

        public void LogWarning(string message)
        {
            this.sem.Wait();
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.WriteLine(message);
            this.sem.Release();
        }
    }
}
