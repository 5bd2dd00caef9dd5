/*
 * Connection address and port, plus a test-mode flag that defaults to false.
 */
namespace WaveTestCore.Model
{
    public class VisualTestConfig
    {
        public string Ip { get; set; }

        public int Port { get; set; }

        public bool InTestMode { get; set; } = false;
    }
}
