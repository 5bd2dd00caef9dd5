/*
 * Drives a host application in one of two test modes chosen by a remote controller. Initialize
 * builds the services, with all the networking ones sharing one TcpSocketClient. It then blocks
 * while it reads a local config file and, if that file enables test mode, connects, sends a hello
 * and waits for one job message. In record mode, each VisualTestUpdate wraps the application's
 * update with input sampling and logs key, mouse and screenshot events. In run mode, each call
 * replays the next stored update with its recorded time and injected input. SendResponse reports
 * the results, then disconnects.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ScreenShot.Models;
using ScreenShot.Models.States;
using Sockets.Plugin;
using TestApp.Services;
using TestAppCommon;
using TestAppCommon.Helpers;
using TestAppCommon.Services;
using TestAppCommon.Services.Interfaces;
using WaveEngine.Adapter;
using WaveEngine.Common;
using WaveEngine.Common.Input;
using WaveEngine.Framework.Services;
using WaveTestCore.Helpers;
using WaveTestCore.Messages;
using WaveTestCore.Messages.Base;
using WaveTestCore.Messages.Interfaces;
using WaveTestCore.Model;
using WaveTestCore.Services;
using WaveTestCore.Services.Interfaces;
using IFileService = TestAppCommon.Services.Interfaces.IFileService;

namespace WaveTestCore
{
    public class TestingEngine : ITestingEngine
    {
        private readonly IApplication application;

        /// <summary>
        /// Index of the next timeline step to replay. It is reset to 0 when a run job arrives.
        /// </summary>
        private int updateIndex;
        private Timeline timeline;

        private IJsonSerializatorService jsonSerializatorService;
        private IEventCaptureService eventCaptureService;
        private IPlatformConceptService platformConceptService;
        private IScreenshotService screenshotService;
        private ISenderService senderService;
        private ITimelineService timelineService;
        private IConnectionService connectionService;
        private IReceiverService receiverService;
        private IFileService fileService;

        /// <summary>
        /// Recorded time of the current replay step. It is used for both Update and Draw, so
        /// playback follows the recorded frame times rather than real ones.
        /// </summary>
        private TimeSpan currentInstant;

        /// <summary>
        /// In record mode, last holds input sampled just before application.Update and current
        /// holds input sampled just after it. Their difference is the input that frame saw.
        /// </summary>
        private KeyboardState lastKeyboardState;
        private KeyboardState currentKeyboardState;

        private MouseState lastMouseState;
        private MouseState currentMouseState;

        public bool InRec { get; private set; }
        public bool InRun { get; private set; }
        public bool IsInTestMode { get; private set; }

        public TestingEngine(IApplication application)
        {
            this.application = application;
        }

        public void Initialize()
        {
            var socket = new TcpSocketClient();
            var bsonSerializatorService = new BsonSerializatorService();
            var emptyBeaconService = new EmptyBeaconService();

            fileService = new WindowsFileService();
            platformConceptService = new WindowsPlatformConceptService();

            jsonSerializatorService = new JsonSerializatorService();
            timelineService = new TimelineService(jsonSerializatorService);
            screenshotService = new ScreenshotService();
            connectionService = new ConnectionService(socket);
            senderService = new SenderService(socket, bsonSerializatorService);
            eventCaptureService = new EventCaptureService(timelineService, screenshotService);
            receiverService = new ReceiverService(socket, bsonSerializatorService, emptyBeaconService);

            // Blocks the caller until the handshake and the job message have arrived. InRec and
            // InRun are settled only after this returns.
            InternalInitialize().GetAwaiter().GetResult();
        }

        public void VisualTestUpdate(TimeSpan elapsedTime)
        {
            if (InRec)
            {
                // Uses the states sampled during the previous frame. On the first frame they have
                // not yet been sampled.
                if (platformConceptService.ManageGameExit(lastKeyboardState, currentKeyboardState))
                {
                    this.application.Exit();
                    return;
                }

                var currentUpdate = this.eventCaptureService.InitializeUpdate(elapsedTime.Ticks);

                if (platformConceptService.GetScreenShot(lastKeyboardState, currentKeyboardState))
                {
                    var screenshotState = this.eventCaptureService.TakeVisualCapture(elapsedTime);
                    currentUpdate.ScreenshotState = screenshotState;
                }

                // WaveServices.Input can be null, in which case the frame runs without input
                // sampling or logging.
                if (WaveServices.Input != null)
                {
                    lastKeyboardState = WaveServices.Input.KeyboardState;
                    lastMouseState = WaveServices.Input.MouseState;
                }

                // Input is read on both sides of this call, so LogKeyboard and LogMouse compare
                // exactly the states around one application update.
                this.application.Update(elapsedTime);

                if (WaveServices.Input != null)
                {
                    currentKeyboardState = WaveServices.Input.KeyboardState;
                    currentMouseState = WaveServices.Input.MouseState;

                    LogKeyboard(currentUpdate);
                    LogMouse(currentUpdate);
                }
            }
            else if (InRun)
            {
                // Each call consumes one recorded step. After the last one, the application is
                // told to exit.
                if (updateIndex < timeline.Updates.Count)
                {
                    var currentUpdate = timeline.Updates[updateIndex];
                    this.currentInstant = TimeSpan.FromTicks(currentUpdate.Instant);
                    // The engine's own input poll would overwrite the injected keys and buttons.
                    WaveServices.Input.IsEnabled = false;
                    // Input is injected before application.Update so that this step's update sees
                    // it.
                    this.ProcessUpdateStates(currentUpdate);
                    this.application.Update(this.currentInstant);
                    updateIndex++;
                }
                else
                {
                    this.application.Exit();
                }
            }
        }

        public void VisualTestDraw(TimeSpan elapsedTime)
        {
            if (InRec)
            {
                this.application.Draw(elapsedTime);
            }
            else if (InRun)
            {
                // Drawing with currentInstant keeps draw timing equal to the step that Update just
                // replayed.
                this.application.Draw(currentInstant);
            }
        }

        /// <summary>
        /// ReceiveJobCommand sets at most one of InRec or InRun, so at most one result message type
        /// is built per job.
        /// </summary>
        public async Task SendResponse(Exception exceptionResult)
        {
            try
            {
                IMessage responseMessage = null;

                if (InRec)
                {
                    var recResult = this.eventCaptureService.GetRecResultData();
                    var resultState = this.CreateResultState(exceptionResult);

                    responseMessage = new RecResultMessage()
                    {
                        ScreenShots = recResult?.ScreenShots ?? new System.Collections.Generic.List<Model.ScreenShot>(),
                        Timeline = recResult?.Timeline ?? String.Empty,
                        ResultState = resultState
                    };
                }

                else if (InRun)
                {
                    var screenshots = this.screenshotService.GetScreenshots();
                    var resultState = this.CreateResultState(exceptionResult);

                    responseMessage = new RunResultMessage()
                    {
                        Screenshots = screenshots ?? new System.Collections.Generic.List<Model.ScreenShot>(),
                        ResultState = resultState
                    };
                }

                // Sending comes before Disconnect because the reply travels over the same socket
                // that Disconnect closes.
                await this.senderService.SendMsg(responseMessage);
                
                await this.connectionService.Disconnect();
            }
            catch (Exception ex)
            {
                // Failures while building, sending or disconnecting are written to the trace and
                // not rethrown, so callers cannot observe them.
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        private ResultState CreateResultState(Exception exceptionResult)
        {
            // A null exception means success. Otherwise the exception's ToString text, which
            // includes its stack trace, is stored. InfoMessage is left unset.
            var successful = exceptionResult == null;

            ResultState resultState = new ResultState()
            {
                Successfull = successful,
                StackTraceError = exceptionResult?.ToString() ?? string.Empty                
            };
            return resultState;
        }

        private async Task InternalInitialize()
        {
            // The config must load first because it is what sets IsInTestMode. Without a config
            // file, the engine stays idle and neither updates nor draws the application.
            var visualTestConfig = await LoadVisualTestConfig();

            if (IsInTestMode)
            {
                // Connect must succeed before anything is sent, and the job is read only after the
                // hello has been written.
                await Connect(visualTestConfig);
                await SendHello();
                await ReceiveJobCommand();
            }
        }

        private async Task<VisualTestConfig> LoadVisualTestConfig()
        {
            var result = new VisualTestConfig();

            if (await fileService.CheckExistsAsync(TestsConstants.ConfigFileName))
            {
                var configString = await fileService.GetFileAsync(TestsConstants.ConfigFileName);
                result = jsonSerializatorService.Deserialize<VisualTestConfig>(configString);
                IsInTestMode = result.InTestMode;
            }

            return result;
        }

        private async Task ReceiveJobCommand()
        {
            // Exactly one message is read, and its concrete type decides the mode.
            var request = await this.receiverService.ReadMsg(false);

            if (request is RecMessage)
            {
                this.InRec = true;
            }
            else if (request is RunMessage)
            {
                this.InRun = true;
                // Screenshot storage is initialized before any replay step calls AddScreenshot.
                this.screenshotService.Init();
                var runMessage = request as RunMessage;
                timeline = timelineService.DeSerializeTimeline(runMessage.Timeline);
                this.updateIndex = 0;
            }

            // Runs for both record and run jobs, using the platform carried by the request.
            this.eventCaptureService.Initialize(request.Platform);
        }

        private async Task Connect(VisualTestConfig visualTestconfig)
        {
            await this.connectionService.Connect(visualTestconfig.Ip, visualTestconfig.Port);
        }

        private async Task SendHello()
        {
            // Platform is not set here, so the hello carries the enum's default value.
            var helloMessage = new HelloMessage()
            {
                HelloMsg = "HI"
            };
            await this.senderService.SendMsg(helloMessage);
        }

        private void LogKeyboard(Update currentUpdate)
        {
            var keyboardEvents = eventCaptureService.TakeKeystrokeState(lastKeyboardState, currentKeyboardState);
            // The list is replaced only when events exist. Otherwise the update's existing list is
            // left as it is.
            if (keyboardEvents.Any())
            {
                currentUpdate.InputState.KeyboardEvents = keyboardEvents;
            }
        }

        private void LogMouse(Update currentUpdate)
        {
            var mouseEvents = eventCaptureService.TakeMouseState(lastMouseState, currentMouseState);
            if (mouseEvents.Any())
            {
                currentUpdate.InputState.MouseEvents = mouseEvents;
            }

            // A position event is stored only when the pointer moved, so frames where the pointer
            // stays still keep their existing position entry.
            if (eventCaptureService.MousePositionChanged(lastMouseState, currentMouseState))
            {
                currentUpdate.InputState.MousePositionEvent = eventCaptureService.TakeMousePositionState(lastMouseState, currentMouseState);
            }
        }

        private void ProcessUpdateStates(Update update)
        {
            // A screenshot is taken for every step whose ScreenshotState is present, at that
            // step's recorded time.
            if (update.ScreenshotState != null)
            {
                var screenshotBytes = ScreenshotHelper.GetWaveCapture(this.currentInstant);
                int width = ScreenshotHelper.GetWaveCaptureWidth();
                int height = ScreenshotHelper.GetWaveCaptureHeight();
                this.screenshotService.AddScreenshot(screenshotBytes, width, height);
            }

            if (update.InputState != null)
            {
                this.eventCaptureService.InjectInput(update.InputState);
            }
        }
    }
}
