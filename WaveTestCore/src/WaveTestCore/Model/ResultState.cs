/*
 * Outcome of a job: a success flag, error text and an info message.
 */
namespace WaveTestCore.Model
{
    public class ResultState
    {
        public bool Successfull { get; set; }

        public string StackTraceError { get; set; }

        public string InfoMessage { get; set; }
    }
}
