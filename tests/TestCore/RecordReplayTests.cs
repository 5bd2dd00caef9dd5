using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ScreenShot.Models;
using TestAppCommon.Services;
using WaveTestCore;
using WaveTestCore.Messages;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;
using WaveTestCore.Services;
using WaveTestCoreExample;
using WaveTestRunner;
using Xunit;

namespace WaveEngine.Tests.TestCore
{
    /// <summary>
    /// The host example, started as its own program in a folder of its own, recorded and replayed
    /// by the loopback runner. Its headless keyboard plays A on frames 1-4, B on 2, Escape on 6;
    /// the game writes the keys it sees on each frame.
    /// </summary>
    public class RecordReplayTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly JsonSerializatorService json = new JsonSerializatorService();

        public RecordReplayTests()
        {
            Directory.CreateDirectory(this.directory);
        }

        public void Dispose()
        {
            Directory.Delete(this.directory, true);
        }

        [Fact]
        public void RecordingKeepsTheKeysFrameByFrameAndTheCaptureTakenOnB()
        {
            var result = (RecResultMessage)this.Exchange(new RecMessage { Platform = Platform.Linux }).Answer;

            Assert.True(result.ResultState.Successfull, result.ResultState.StackTraceError);
            var timeline = new TimelineService(this.json).DeSerializeTimeline(result.Timeline);
            Assert.Equal(Platform.Linux, timeline.Platform);
            Assert.Equal(new[] { "A", "A B", "A B-", "A", "A-", "Escape", "Escape-" }, timeline.Updates.Select(Keys));
            var capture = Assert.Single(result.ScreenShots);
            Assert.Equal(320 * 240 * 4, capture.Data.Length);
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, capture.Data.Take(4));
        }

        [Fact]
        public void ReplayHandsTheTimelinesKeysToTheGameOnTheirFrames()
        {
            var (answer, seen) = this.Exchange(new RunMessage { Platform = Platform.Linux, Timeline = this.Timeline("D", "W D", "W D-") });

            var result = (RunResultMessage)answer;
            Assert.True(result.ResultState.Successfull, result.ResultState.StackTraceError);
            Assert.Equal(new[] { "frame 1: D", "frame 2: W D", "frame 3: W" }, seen);
            Assert.Equal(3, result.Screenshots.Count);
        }

        [Fact]
        public void AFailingReplayIsReportedWithItsException()
        {
            var result = (RunResultMessage)this.Exchange(new RunMessage { Platform = Platform.Linux, Timeline = this.Timeline("D", "NoSuchKey") }).Answer;

            Assert.False(result.ResultState.Successfull);
            Assert.Contains(nameof(InvalidOperationException), result.ResultState.StackTraceError);
        }

        [Fact]
        public void WithoutTestModeTheGameRunsOnItsOwnAndNothingConnects()
        {
            Assert.Contains("frame 1: A", this.RunGame(out int exitCode));
            Assert.Equal(0, exitCode);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var config = new VisualTestConfig { Ip = IPAddress.Loopback.ToString(), Port = ((IPEndPoint)listener.LocalEndpoint).Port, InTestMode = false };
                File.WriteAllText(Path.Combine(this.directory, TestsConstants.ConfigFileName), this.json.Serialize(config));

                Assert.Contains("frame 1: A", this.RunGame(out exitCode));
                Assert.Equal(0, exitCode);
                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// One key set a frame, "K-" for a release.
        /// </summary>
        private string Timeline(params string[] frames)
        {
            var timeline = new Timeline { Platform = Platform.Linux };
            foreach (string frame in frames)
            {
                var update = new Update { Instant = TimeSpan.FromMilliseconds(16).Ticks };
                update.InputState.KeyboardEvents = frame.Split(' ')
                    .Select(k => new KeyboardEvent { Key = k.TrimEnd('-'), State = k.EndsWith("-") ? "Released" : "Pressed" })
                    .ToList();
                timeline.Updates.Add(update);
            }

            return this.json.Serialize(timeline);
        }

        private static string Keys(Update update)
        {
            return string.Join(" ", update.InputState.KeyboardEvents.Select(e => e.State == "Released" ? e.Key + "-" : e.Key));
        }

        private (IMessage Answer, string[] Seen) Exchange(IMessage command)
        {
            using (var runner = new LoopbackRunner(this.directory))
            {
                var game = Task.Run(() => this.RunGame(out int exitCode));
                IMessage answer = runner.ExchangeAsync(command, game).GetAwaiter().GetResult();
                return (answer, game.Result);
            }
        }

        /// <summary>
        /// Runs the example (from where it was built, not xunit's shadow copy) in the test's folder;
        /// gives the lines it wrote.
        /// </summary>
        private string[] RunGame(out int exitCode)
        {
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(ExampleApplication).Assembly.CodeBase).LocalPath + "\"")
            {
                WorkingDirectory = this.directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var game = Process.Start(start))
            {
                string output = game.StandardOutput.ReadToEnd();
                game.WaitForExit();
                exitCode = game.ExitCode;
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
