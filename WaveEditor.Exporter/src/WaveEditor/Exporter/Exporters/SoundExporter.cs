/*
 * Exports a sound asset by running the SOX tool as an external process. The profile's quality and
 * channel settings become a sample rate, bit depth and channel count. ReadSoundInfo fills the
 * SoundModel with the source file's header values, and ConvertWavFile has SOX transcode the source
 * into a temporary WAV with the chosen settings. ExportElement writes the three settings and the
 * WAV's length, copies the WAV bytes to the output, and deletes the temporary file. Every SOX call
 * runs the executable in ProcessHelper's working directory, and the export waits for each call to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// SoundExporter
    /// </summary>
    public class SoundExporter : AExporter
    {
        /// <summary>
        /// The SOX executable
        /// </summary>
        private const string SOXEXECUTABLE = "sox";

        /// <summary>
        /// The SOX path
        /// </summary>
        private String soxPath;

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override Type Type
        {
            get { return typeof(SoundModel); }
        }

        /// <summary>
        /// Gets the type of the export.
        /// </summary>
        /// <value>The type of the export.</value>
        public override string ExportType
        {
            get { return "WaveEngine.Framework.Sound.SoundEffect"; }
        }

        /// <summary>
        /// Gets the export assembly.
        /// </summary>
        /// <value>The export assembly.</value>
        public override string ExportAssembly
        {
            get { return "WaveEngine.Framework"; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundExporter"/> class.
        /// </summary>
        public SoundExporter()
            : base()
        {
            // Built once per exporter; every SOX call below runs this path.
            this.soxPath = Path.Combine(ProcessHelper.WORKING_DIRECTORY, SOXEXECUTABLE);
        }

        /// <summary>
        /// Exports the element.
        /// </summary>
        /// <param name="assetInfo">The asset.</param>
        /// <param name="assetPath">The asset path.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// input
        /// or
        /// output
        /// </exception>
        protected override bool ExportElement(AssetModel assetInfo, string assetPath, PlatformType platform, string profileName, Stream output, ProjectModel project, string intermediateDirectory)
        {
            if (assetInfo == null)
            {
                throw new ArgumentNullException("input");
            }

            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            // The profile for profileName must be a SoundProfileModel; a missing profile, or one
            // of another type, stops the export with an exception instead of a false return.
            SoundProfileModel exportProperties = GetExportProfile(assetInfo, profileName) as SoundProfileModel;
            if (exportProperties == null)
            {
                throw new ArgumentNullException("exportProperties");
            }

            int sampleRate;
            int bits;

            // Any quality not listed falls back to the High settings, 44100 Hz at 16 bits.
            switch (exportProperties.AudioQuality)
            {
                case SoundProfileModel.AudioQualityType.Low:
                    sampleRate = 22050;
                    bits = 8;
                    break;

                case SoundProfileModel.AudioQualityType.Medium:
                    sampleRate = 22050;
                    bits = 16;
                    break;

                case SoundProfileModel.AudioQualityType.High:
                default:
                    sampleRate = 44100;
                    bits = 16;
                    break;
            }

            int channels;
            // Only Mono gives one channel; every other format, listed or not, becomes two
            // channels.
            switch (exportProperties.ChannelFormat)
            {
                case SoundProfileModel.ChannelFormatType.Mono:
                    channels = 1;
                    break;
                case SoundProfileModel.ChannelFormatType.Stereo:
                default:
                    channels = 2;
                    break;
            }

            // The model gets the source file's own values, not the converted settings written
            // below.
            this.ReadSoundInfo(assetPath, (SoundModel)assetInfo.Asset);
            // A failed conversion surfaces as an InvalidOperationException from ConvertWavFile,
            // not as a false return.
            string newSoundFile = this.ConvertWavFile(assetPath, sampleRate, bits, channels);
            if (!String.IsNullOrEmpty(newSoundFile))
            {
                using (Stream file = File.OpenRead(newSoundFile))
                {
                    // Disposing the writer also closes output, so nothing more can be written to
                    // that stream after this block.
                    using (BinaryWriter writer = new BinaryWriter(output))
                    {
                        // The header is four 32-bit integers: sample rate, bits, channels and the
                        // converted file's byte length, followed by the whole converted file.
                        writer.Write(sampleRate);
                        writer.Write(bits);
                        writer.Write(channels);
                        writer.Write((int)file.Length);
                        // Rewinds the file so the copy starts at its first byte.
                        file.Seek(0, SeekOrigin.Begin);
                        // The copy buffer is as large as the file.
                        file.CopyTo(output, (int)file.Length);
                    }
                }

                // Delete the file                
                File.Delete(newSoundFile);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the sound's duration, sample rate, bits and channels from its file, as SOX reads
        /// them; a file that SOX can't read leaves them at 0.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="sound">The sound asset.</param>
        public void ReadSoundInfo(string sourcePath, SoundModel sound)
        {
            // Runs SOX once per option: -r, -b and -c are truncated to int, and -D is taken as
            // seconds.
            sound.SampleRate = (int)this.ReadSoxInfo(sourcePath, "-r");
            sound.Bits = (int)this.ReadSoxInfo(sourcePath, "-b");
            sound.Channels = (int)this.ReadSoxInfo(sourcePath, "-c");
            sound.Duration = TimeSpan.FromSeconds(this.ReadSoxInfo(sourcePath, "-D"));
        }

        /// <summary>
        /// Reads one value of a sound file's header through SOX's --i option.
        /// </summary>
        private double ReadSoxInfo(string sourcePath, string option)
        {
            // Double quotes keep a path that contains spaces a single argument.
            var info = ProcessHelper.CreateProcessStartInfo(this.soxPath, "--i " + option + " \"" + sourcePath + "\"");
            using (var process = System.Diagnostics.Process.Start(info))
            {
                double value;
                // The invariant culture reads the decimal point the same way under any system
                // locale; NumberStyles.Float allows the trailing newline, and text that fails to
                // parse leaves value at 0.
                double.TryParse(process.StandardOutput.ReadToEnd(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                // Standard output is read to the end first, so the wait only starts after SOX has
                // closed its output.
                process.WaitForExit();
                return value;
            }
        }

        /// <summary>
        /// Converts the WAV file.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        private string ConvertWavFile(String sourcePath, int sampleRate = -1, int bits = -1, int channels = -1)
        {
            // Generate destination path
            string tmpFile = ExportService.PathCombine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".WAV");

            // Generate the SOX parameters
            string parameters = this.GenerateSoxArguments(sourcePath, tmpFile, sampleRate, bits, channels);

            // Each conversion writes to a new GUID-named file in the temp folder, so concurrent
            // exports never share an output file.
            var info = ProcessHelper.CreateProcessStartInfo(this.soxPath, parameters);
            info.WorkingDirectory = Path.GetDirectoryName(ProcessHelper.WORKING_DIRECTORY);

            using (var process = System.Diagnostics.Process.Start(info))
            {
                // Both pipes are drained asynchronously and echoed to the console, tagged with the
                // full SOX arguments, so SOX never blocks on a full pipe while the export waits.
                process.EnableRaisingEvents = true;
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                process.OutputDataReceived += (object sender, System.Diagnostics.DataReceivedEventArgs ev) =>
                {
                    string line = ev.Data;
                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        Console.WriteLine("[sox " + parameters + " OUTPUT]: " + line);
                    }
                };

                process.ErrorDataReceived += (object sender, System.Diagnostics.DataReceivedEventArgs ev) =>
                {
                    string line = ev.Data;
                    if (!String.IsNullOrWhiteSpace(line))
                    {
                        Console.WriteLine("[sox " + parameters + " ERROR]: " + line);
                    }
                };

                // RUN!
                process.WaitForExit();
                process.CancelErrorRead();
                process.CancelOutputRead();

                // Finish
                if (process.ExitCode == 0)
                {
                    // On success the caller owns the temporary file and must delete it, as
                    // ExportElement does.
                    return tmpFile;
                }
                else
                {
                    throw new InvalidOperationException("Error transcoding file: " + sourcePath);
                }
            }
        }

        /// <summary>
        /// Generates the sox arguments.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <returns></returns>
        private string GenerateSoxArguments(String sourcePath, String destinationPath, int sampleRate, int bits, int channels)
        {
            // For source a.wav, 44100 Hz, 16 bits, 2 channels and destination t.WAV, this builds
            // "a.wav" -r 44100 -b 16 -c 2 "t.WAV".
            var parameters = new System.Text.StringBuilder();
            var quote = "\"";

            parameters.Append(quote).Append(sourcePath).Append(quote);
            // A negative value, such as the -1 defaults of ConvertWavFile, leaves that option out.
            if (sampleRate >= 0)
            {
                parameters.Append(" -r ").Append(sampleRate);
            }

            if (bits >= 0)
            {
                parameters.Append(" -b ").Append(bits);
            }

            if (channels >= 0)
            {
                parameters.Append(" -c ").Append(channels);
            }

            parameters.Append(" ").Append(quote).Append(destinationPath).Append(quote);

            return parameters.ToString();
        }
    }
}
