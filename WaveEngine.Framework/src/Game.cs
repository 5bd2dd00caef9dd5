/*
 * Hosts the game for one platform application. Initialize turns the adapter's graphics, input,
 * audio, storage and other subsystems into services registered with WaveServices. Load then reads
 * a game info file and registers any extra services it lists. After that the host drives
 * UpdateFrame and DrawFrame each frame, and calls OnActivated and OnDeactivated when the game
 * moves between foreground and background. Initialize must run first, because the frame methods,
 * HasExited and Load depend on the fields, services and serializer setting it creates.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using WaveEngine.Framework.Exceptions;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Settings;
using WaveEngine.Framework.Models.Settings.Categories;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;

namespace WaveEngine.Framework
{
    public class Game : IGame
    {
        /// <summary>
        /// Every constructor call sets this, so Current returns the most recently constructed Game,
        /// which is not necessarily the one that was initialized.
        /// </summary>
        private static Game instance;
        /// <summary>
        /// Created in Initialize from the graphics device; UpdateFrame and DrawFrame call it
        /// without a null check, so it is null until Initialize runs.
        /// </summary>
        private ScreenContextManager screenContextManager;
        /// <summary>
        /// Assigned inline when the Platform service is registered in Initialize; HasExited reads
        /// it, so HasExited throws NullReferenceException before Initialize.
        /// </summary>
        private Platform platform;

        /// <summary>
        /// The error handler used by the framework to deal with exceptions.
        /// </summary>
        private ErrorHandler errorHandler;

        /// <summary>
        /// Indicates if the <see cref="Game"/> is active.
        /// </summary>
        private bool active;

        /// <summary>
        /// The application.
        /// </summary>
        private IApplication application;

        /// <summary>
        /// The clock service.
        /// </summary>
        private Clock clockService;

        /// <summary>
        /// Created empty in Initialize and null before that; nothing in this class adds entries to
        /// it.
        /// </summary>
        public List<RenderLayerDescription> RenderLayerDescriptions { get; private set; }

        /// <summary>
        /// Gets a value indicating whether wave has exited.
        /// </summary>
        public bool HasExited => platform.HasExited;

        /// <summary>
        /// Gets the game application context.
        /// </summary>
        public IApplication Application => application;

        /// <summary>
        /// Gets the current game controller.
        /// </summary>
        /// <value>
        /// The current game controller.
        /// </value>
        public static Game Current => instance;

        /// <summary>
        /// Gets or sets the game information.
        /// </summary>
        public GameInfoModel GameInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Game" /> class.
        /// </summary>
        public Game()
        {
            // The game starts active, so UpdateFrame does work before any OnActivated call.
            this.active = true;
            // A second Game replaces the static reference that Current returns.
            instance = this;
        }

        /// <summary>
        /// Initializes the general game for a platform.   
        /// </summary>
        /// <param name="application">the application host.</param>
        public virtual void Initialize(IApplication application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("Application object cannot be null");
            }

            // Stored before RegisterAssemblies, which reads it back through the Application
            // property to find the user assembly.
            this.application = application;
            var adapter = this.application.Adapter;
            if (adapter == null)
            {
                throw new ArgumentNullException("Adapter object cannot be null");
            }

            // Registers the assemblies with SerializationUtils before ConfigureSerializer runs and
            // before any later Load.
            this.RegisterAssemblies();

            // Kept in a field because the exception filters in UpdateFrame and DrawFrame call it
            // directly.
            this.errorHandler = new ErrorHandler();

            GraphicsDevice graphicsDevice = new GraphicsDevice(adapter.Graphics);
            this.screenContextManager = new ScreenContextManager(graphicsDevice);

            // The same Input instance is wrapped by the TouchPanel below and registered as a
            // service.
            var input = new Input(adapter.InputManager, new SensorFactory(adapter));

            // This player is shared: it is handed to the Microphone and also registered as a
            // service on its own.
            var soundPlayer = new SoundPlayer(adapter.SoundManager);

            TouchPanel panel = new TouchPanel(input);

            // Kept in a field: UpdateFrame advances it with the frame time, and DrawFrame calls
            // its Draw.
            this.clockService = new Clock();

            // This one scheduler instance backs the foreground scheduler and is also registered as
            // a service; the background scheduler is configured from the adapter instead.
            InternalTaskSchedulerService taskScheduler = new InternalTaskSchedulerService();
            ForegroundTaskScheduler.Foreground.Configure(taskScheduler);
            BackgroundTaskScheduler.Background.Configure(adapter);

            this.RenderLayerDescriptions = new List<RenderLayerDescription>();

            // Register services
            WaveServices.RegisterService(taskScheduler);
            WaveServices.RegisterService(this.clockService);
            WaveServices.RegisterService(this.errorHandler);
            WaveServices.RegisterService(this.screenContextManager);
            WaveServices.RegisterService(graphicsDevice);
            WaveServices.RegisterService(new Assets(adapter.IOManager));
            WaveServices.RegisterService(input);
            WaveServices.RegisterService(new MusicPlayer(adapter.MusicPlayer));
            WaveServices.RegisterService(new Microphone(adapter.Microphone, soundPlayer));
            // The assignment inside the call keeps the Platform in a field for HasExited.
            WaveServices.RegisterService(this.platform = new Platform(this.application));
            WaveServices.RegisterService(new Services.Random());
            WaveServices.RegisterService(new FastRandom());
            WaveServices.RegisterService(soundPlayer);
            WaveServices.RegisterService(new Storage(adapter.IOManager));
            WaveServices.RegisterService(new TimerFactory());
            WaveServices.RegisterService(panel);
            WaveServices.RegisterService(new VideoPlayer(adapter.VideoPlayer));
            WaveServices.RegisterService(new Layout(adapter));
            WaveServices.RegisterService(new InAppPurchase(adapter.InAppPurchase));
            WaveServices.RegisterService(new CameraCapture(adapter.CameraCapture));
            WaveServices.RegisterService(new GameActionScheduler());

            // Called only after every service above has been registered.
            WaveServices.InitializeServices();

            // This last step resolves an AUTO serialization type; Load asks for the default
            // serializer, so it must come after Initialize.
            this.ConfigureSerializer(adapter.IOManager);
        }

        /// <summary>
        /// Loads the game info file.
        /// </summary>
        /// <param name="path">The game info file path.</param>
        public void Load(string path)
        {
            // Throws FileNotFoundException when the content file is absent, before any
            // deserialization.
            if (!WaveServices.Storage.ExistsContentFile(path))
            {
                throw new System.IO.FileNotFoundException(string.Format("Missing game info file '{0}'", path));
            }

            // Uses the default serialization type; if that is still AUTO, GetSerializer throws
            // InvalidOperationException.
            ISerializer serializer = SerializerFactory.GetSerializer<GameInfoModel>();

            using (var stream = WaveServices.Storage.OpenContentFile(path))
            {
                this.GameInfo = serializer.Deserialize(stream) as GameInfoModel;
                this.GameInfo.Path = path;
            }

            // Settings are optional; without them only GameInfo and its Path are set.
            if (this.GameInfo.GameSettings != null)
            {
                // Only a category that is a ServicesData is used; a category of any other type is
                // ignored.
                if (this.GameInfo.GameSettings.Categories["Services"] is ServicesData serviceSettings)
                {
                    if (serviceSettings.ServiceItems != null)
                    {
                        foreach (var item in serviceSettings.ServiceItems)
                        {
                            // Each listed item is registered in list order, after the built-in
                            // services from Initialize.
                            WaveServices.RegisterService(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates this instance of the game.  Once per frame.            
        /// </summary>
        public virtual void UpdateFrame(TimeSpan gameTime)
        {
            // While the game is inactive (after OnDeactivated), neither the clock, the services
            // nor the screen contexts advance.
            if (this.active)
            {
                // The clock is updated outside the try, so an exception here does not reach the
                // error handler.
                this.clockService.Update(gameTime);
                // The filter asks the error handler first. An exception is swallowed when
                // CaptureException returns false and propagates unchanged when it returns true.
                // For example, a handler that returns false for every exception keeps the loop
                // running.
                try
                {
                    // Services are updated before the screen contexts in each frame.
                    WaveServices.UpdateServices(gameTime);
                    this.screenContextManager.Update(gameTime);
                }
                catch (Exception updateFrameException) when (!this.errorHandler.CaptureException(new WaveEngineException("UpdateFrame exception", updateFrameException)))
                {
                }
            }
        }

        /// <summary>
        /// Draws one frame of the game.
        /// </summary>
        public virtual void DrawFrame(TimeSpan gameTime)
        {
            // Unlike UpdateFrame, drawing ignores the active flag, and the clock's Draw runs
            // before the screens draw.
            this.clockService.Draw();
            // Uses the same filter as UpdateFrame: exceptions for which CaptureException returns
            // false are swallowed, and all others propagate.
            try
            {
                this.screenContextManager.Draw(gameTime);
            }
            catch (Exception drawFrameException) when (!this.errorHandler.CaptureException(new WaveEngineException("DrawFrame exception", drawFrameException)))
            {
            }
        }

        /// <summary>
        /// Invoked when the game enters a foreground state.           
        /// </summary>
        public virtual void OnActivated()
        {
            // The flag is set before services are notified, so the game is already active when
            // they react.
            this.active = true;
            WaveServices.OnActivated();
        }

        /// <summary>
        /// Invoked when the game enters a background state.        
        /// </summary>
        public virtual void OnDeactivated()
        {
            // Services are notified while the game is still flagged active; the flag is cleared
            // only afterwards.
            WaveServices.OnDeactivated();
            this.active = false;
        }

        /// <summary>
        /// Register the assemblies which contains WaveEngine types.
        /// </summary>
        /// <param name="additionalAssemblies">The additional assemblies.</param>
        protected virtual void RegisterAdditionalAssemblies(List<Assembly> additionalAssemblies)
        {
        }

        /// <summary>
        /// Sets the user assembly from the application object's assembly, then lets a subclass add
        /// more through RegisterAdditionalAssemblies and registers each one in list order.
        /// </summary>
        private void RegisterAssemblies()
        {
            // We use the assembly of the Application.
            SerializationUtils.SetUserAssembly(ReflectionHelper.GetMemberAssembly(this.Application));

            // A fresh list is made on each call; an override that adds nothing registers nothing
            // extra.
            var additionalAssemblies = new List<Assembly>();
            this.RegisterAdditionalAssemblies(additionalAssemblies);

            foreach (var assembly in additionalAssemblies)
            {
                SerializationUtils.RegisterAditionalAssembly(assembly);
            }
        }

        private void ConfigureSerializer(WaveEngine.Common.IO.IIOManager iOManager)
        {
            // Only an AUTO setting is replaced; a concrete type set before Initialize is kept.
            if (SerializerFactory.DefaultSerializationType == SerializationType.AUTO)
            {
                // A proto schema file found through the IO manager selects PROTOBUF; otherwise
                // DATACONTRACT is used.
                if (SerializerProtobuf.ExistProtoSchemaFile(iOManager))
                {
                    SerializerFactory.DefaultSerializationType = SerializationType.PROTOBUF;
                }
                else
                {
                    SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
                }
            }
        }
    }
}
