// Stand-in test runner's command line: records a game or replays a recorded timeline through
// LoopbackRunner and writes what comes back into an output folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using WaveTestCore;
using WaveTestCore.Messages;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;
using WaveTestCore.Services;

namespace WaveTestRunner
{
    /// <summary>
    /// Records or replays a game from the command line. The LoopbackRunner writes the .wetest file
    /// before the game starts. Then one Rec or Run command goes out, with the platform fixed to
    /// Linux, and the runner waits for the game to exit. It saves the timeline when recording, the
    /// result state as JSON, and each screenshot as a numbered PNG with red and blue swapped. It
    /// returns 0 on success, 1 on failure and 2 on bad arguments.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: WaveTestRunner rec <output dir> <game command...>\n" +
            "       WaveTestRunner run <output dir> <timeline.json> <game command...>\n" +
            "The game is started in the current directory, where .wetest is written.";

        public static int Main(string[] args)
        {
            bool rec = args.Length >= 3 && args[0] == "rec";
            bool run = args.Length >= 4 && args[0] == "run";
            if (!rec && !run)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            string output = args[1];
            IMessage command = rec
                ? (IMessage)new RecMessage { Platform = Platform.Linux }
                : new RunMessage { Platform = Platform.Linux, Timeline = File.ReadAllText(args[2]) };
            string[] game = args.Skip(rec ? 2 : 3).ToArray();

            using (var runner = new LoopbackRunner(Directory.GetCurrentDirectory()))
            using (var process = Process.Start(new ProcessStartInfo(game[0], string.Join(" ", game.Skip(1).Select(a => "\"" + a + "\""))) { UseShellExecute = false }))
            {
                var exited = new System.Threading.Tasks.TaskCompletionSource<bool>();
                process.EnableRaisingEvents = true;
                process.Exited += (s, e) => exited.TrySetResult(true);
                if (process.HasExited)
                {
                    exited.TrySetResult(true);
                }

                IMessage answer = runner.ExchangeAsync(command, exited.Task).GetAwaiter().GetResult();
                process.WaitForExit();

                ResultState state = rec ? ((RecResultMessage)answer).ResultState : ((RunResultMessage)answer).ResultState;
                List<WaveTestCore.Model.ScreenShot> shots = rec ? ((RecResultMessage)answer).ScreenShots : ((RunResultMessage)answer).Screenshots;
                Save(output, rec ? ((RecResultMessage)answer).Timeline : null, state, shots);
                Console.WriteLine("{0}: {1}, {2} screenshot(s) in {3}", rec ? "RecResult" : "RunResult", state.Successfull ? "successful" : "failed", shots.Count, output);
                return state.Successfull ? 0 : 1;
            }
        }

        private static void Save(string output, string timeline, ResultState state, List<WaveTestCore.Model.ScreenShot> shots)
        {
            string captures = Path.Combine(output, TestsConstants.CapturesFolderName);
            Directory.CreateDirectory(captures);
            if (timeline != null)
            {
                File.WriteAllText(Path.Combine(output, TestsConstants.TimelineFileName), timeline);
            }

            File.WriteAllText(Path.Combine(output, TestsConstants.ResultFileName), new JsonSerializatorService().Serialize(state));
            for (int i = 0; i < shots.Count; i++)
            {
                SavePng(shots[i], Path.Combine(captures, i + ".png"));
            }
        }

        /// <summary>
        /// Writes RGBA bytes, row 0 first, as a PNG.
        /// </summary>
        private static void SavePng(WaveTestCore.Model.ScreenShot shot, string path)
        {
            using (var bitmap = new Bitmap(shot.Width, shot.Height, PixelFormat.Format32bppArgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, shot.Width, shot.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var bgra = new byte[shot.Data.Length];
                for (int i = 0; i < bgra.Length; i += 4)
                {
                    bgra[i] = shot.Data[i + 2];
                    bgra[i + 1] = shot.Data[i + 1];
                    bgra[i + 2] = shot.Data[i];
                    bgra[i + 3] = shot.Data[i + 3];
                }

                Marshal.Copy(bgra, 0, data.Scan0, Math.Min(bgra.Length, data.Stride * shot.Height));
                bitmap.UnlockBits(data);
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
