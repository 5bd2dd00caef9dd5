using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
    /// The host example, started as its own program in the adapter's window (under the test run's
    /// X server) in a folder of its own, recorded and replayed by the loopback runner. Keys reach
    /// its window through xdotool; the game writes the keys it sees on each frame.
    /// </summary>
    public class RecordReplayTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly JsonSerializatorService json = new JsonSerializatorService();
        private readonly BlockingCollection<string> seen = new BlockingCollection<string>();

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
            var result = (RecResultMessage)this.Exchange(new RecMessage { Platform = Platform.Linux }, game =>
            {
                this.Keys("keydown a", ": A");
                this.Keys("keydown b", ": A B");
                this.Keys("keyup b", ": A");
                this.Keys(null, ": A");
                this.Keys("keyup a sleep 0.2 keydown Escape", ": Escape");
                this.Keys("keyup Escape", null);
            });

            Assert.True(result.ResultState.Successfull, result.ResultState.StackTraceError);
            var timeline = new TimelineService(this.json).DeSerializeTimeline(result.Timeline);
            Assert.Equal(Platform.Linux, timeline.Platform);
            var frames = timeline.Updates.Select(Keys).Where(k => k.Length > 0).ToList();
            Assert.Equal(new[] { "A", "A B", "A B-", "A", "A-", "Escape", "Escape-" }, frames.Where((k, i) => i == 0 || frames[i - 1] != k));
            var capture = Assert.Single(result.ScreenShots);
            Assert.Equal(320 * 240 * 4, capture.Data.Length);
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, capture.Data.Take(4));
        }

        [Fact]
        public void ReplayHandsTheTimelinesKeysToTheGameOnTheirFrames()
        {
            var result = (RunResultMessage)this.Exchange(new RunMessage { Platform = Platform.Linux, Timeline = this.Timeline("D", "W D", "W D-") }, null);

            Assert.True(result.ResultState.Successfull, result.ResultState.StackTraceError);
            Assert.Equal(new[] { "frame 1: D", "frame 2: W D", "frame 3: W" }, this.seen);
            Assert.Equal(3, result.Screenshots.Count);
        }

        [Fact]
        public void AFailingReplayIsReportedWithItsException()
        {
            var result = (RunResultMessage)this.Exchange(new RunMessage { Platform = Platform.Linux, Timeline = this.Timeline("D", "NoSuchKey") }, null);

            Assert.False(result.ResultState.Successfull);
            Assert.Contains(nameof(InvalidOperationException), result.ResultState.StackTraceError);
        }

        [Fact]
        public void WithoutTestModeTheGameRunsOnItsOwnAndNothingConnects()
        {
            this.RunOnItsOwn();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var config = new VisualTestConfig { Ip = IPAddress.Loopback.ToString(), Port = ((IPEndPoint)listener.LocalEndpoint).Port, InTestMode = false };
                File.WriteAllText(Path.Combine(this.directory, TestsConstants.ConfigFileName), this.json.Serialize(config));

                this.RunOnItsOwn();
                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// The game sees the window's keys; it runs until its window is closed.
        /// </summary>
        private void RunOnItsOwn()
        {
            using (var game = this.StartGame())
            {
                this.Keys("keydown a", ": A");
                this.Keys("keyup a", null);
                game.Kill();
                game.WaitForExit();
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

        /// <summary>
        /// Sends the runner's command to the game while <paramref name="play"/> plays its part;
        /// gives the game's answer once the game has ended.
        /// </summary>
        private IMessage Exchange(IMessage command, Action<Process> play)
        {
            using (var runner = new LoopbackRunner(this.directory))
            using (var game = this.StartGame())
            {
                var ended = Task.Run(() => game.WaitForExit());
                var answer = runner.ExchangeAsync(command, ended);
                play?.Invoke(game);
                IMessage result = answer.GetAwaiter().GetResult();
                ended.Wait();
                return result;
            }
        }

        /// <summary>
        /// Sends X key events, if any; then, when <paramref name="until"/> is given, waits for the
        /// game to write a frame whose keys end so, sending them again while its window is not up
        /// yet.
        /// </summary>
        private void Keys(string xdotool, string until)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                if (xdotool != null)
                {
                    using (var keys = Process.Start(new ProcessStartInfo("xdotool", xdotool) { UseShellExecute = false }))
                    {
                        keys.WaitForExit();
                    }
                }

                if (until == null)
                {
                    return;
                }

                while (DateTime.UtcNow < deadline && this.seen.TryTake(out string line, 500))
                {
                    if (line.EndsWith(until))
                    {
                        return;
                    }
                }
            }

            throw new TimeoutException("The game did not see " + until);
        }

        /// <summary>
        /// Starts the example (from where it was built, not xunit's shadow copy) in the test's
        /// folder; the lines it writes go to <see cref="seen"/>.
        /// </summary>
        private Process StartGame()
        {
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(ExampleApplication).Assembly.CodeBase).LocalPath + "\"")
            {
                WorkingDirectory = this.directory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            var game = new Process { StartInfo = start };
            game.OutputDataReceived += (sender, line) =>
            {
                if (!string.IsNullOrEmpty(line.Data))
                {
                    this.seen.Add(line.Data);
                }
            };
            game.Start();
            game.BeginOutputReadLine();
            return game;
        }
    }
}
