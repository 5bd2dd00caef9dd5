/*
 * Polls keyboard, mouse, touch, gamepad and four sensors into public state fields on each Update.
 * The constructor gets the sensors from the factory and subscribes to platform input changes,
 * which re-run Initialize and rebuild every state. Sensor states refresh only while their sensor
 * is started, through the Start and Stop methods. Terminate stops and disposes the sensors, and
 * Dispose releases the factory.
 */
namespace WaveEngine.Framework.Services
{
    using System;
    using WaveEngine.Common.Input;
    using WaveEngine.Common.Input.Sensors;
    using WaveEngine.Common.Math;

    public class Input : UpdatableService, IDisposable
    {
        public KeyboardState KeyboardState;
        public MouseState MouseState;
        public GamePadState GamePadState;
        /// <summary>
        /// A field rather than a property so Update can pass it by ref for the platform to fill in
        /// place.
        /// </summary>
        public TouchPanelState TouchPanelState;
        public AccelerometerState AccelerometerState;
        internal IAccelerometer AccelerometerSensor;
        public CompassState CompassState;
        public MotionState MotionState;
        public GyroscopeState GyroscopeState;

        private readonly IInput input;
        /// <summary>
        /// When false, Update still advances the touch panel but reads no device, so every other
        /// state keeps its last value.
        /// </summary>
        public bool IsEnabled;
        private ISensorFactory sensorFactory;
        private bool disposed;

        internal ICompass CompassSensor;
        internal IGyroscope GyroscopeSensor;
        internal IMotionSensor MotionSensor;

        internal Input(IInput input, ISensorFactory sensorFactory)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            this.IsEnabled = true;
            this.input = input;
            // Any platform input change re-runs Initialize, so all current readings are discarded.
            this.input.OnInputChanged += OnInputchanged;
            this.sensorFactory = sensorFactory;
            
            // initialize sensors
            this.AccelerometerSensor = this.sensorFactory.GetAccelerometer();
            this.CompassSensor = this.sensorFactory.GetCompass();
            this.GyroscopeSensor = this.sensorFactory.GetGyroscope();
            this.MotionSensor = this.sensorFactory.GetMotion();
        }                

        private void OnInputchanged()
        {
            this.Initialize();
        }

        protected override void Initialize()
        {
            // Keyboard, mouse, gamepad and touch start out as connected. Each sensor state takes
            // its flag from whether that sensor exists.
            this.KeyboardState = new KeyboardState() { IsConnected = true };
            this.MouseState = new MouseState() { IsConnected = true };
            this.GamePadState = new GamePadState() { IsConnected = true };
            this.TouchPanelState = new TouchPanelState() { IsConnected = true };
            this.CompassState = new CompassState() { IsConnected = CompassSensor.Exist() };
            this.GyroscopeState = new GyroscopeState() { IsConnected = GyroscopeSensor.Exist() };
            this.AccelerometerState = new AccelerometerState() { IsConnected = AccelerometerSensor.Exist() };
            this.MotionState = new MotionState() { IsConnected = this.MotionSensor.Exist() };
        }

        protected override void Terminate()
        {
            // Each sensor is stopped only if it is running, and it is disposed either way.
            if (AccelerometerSensor.Started)
            {
                AccelerometerSensor.Stop();
            }
            AccelerometerSensor.Dispose();
            if (CompassSensor.Started)
            {
                CompassSensor.Stop();
            }
            CompassSensor.Dispose();
            if (GyroscopeSensor.Started)
            {
                GyroscopeSensor.Stop();
            }
            GyroscopeSensor.Dispose();
            if (this.MotionSensor.Started)
            {
                this.MotionSensor.Stop();
            }
            this.MotionSensor.Dispose();
        }

        public override void Update(TimeSpan gameTime)
        {
            // TouchPanel Update is allways
            if (this.TouchPanelState.IsConnected)
            {
                this.TouchPanelState.Update();
            }

            // Returning here leaves all readings frozen except touch, which was already advanced
            // above.
            if (!this.IsEnabled)
            {
                return;
            }
            
            // Get input state
            if (this.KeyboardState.IsConnected)
            {
                // Keyboard, mouse and gamepad states are replaced by fresh snapshots. Touch is
                // filled in place through ref.
                this.KeyboardState = input.KeyboardGetState();
            }

            if (this.MouseState.IsConnected)
            {
                this.MouseState = input.MouseGetState();
            }

            if (this.TouchPanelState.IsConnected)
            {
                this.input.TouchPanelGetState(ref this.TouchPanelState);
            }

            // Sensors are polled only while started, and their IsConnected flags are not checked
            // here. A stopped sensor keeps its last reading.
            if (this.AccelerometerSensor.Started)
            {
                AccelerometerState = AccelerometerSensor.GetState();
            }

            if (this.CompassSensor.Started)
            {
                GetCompassStateTakingInCareDeviceOrientation();
            }

            if (this.GyroscopeSensor.Started)
            {
                GyroscopeState = GyroscopeSensor.GetState();
            }

            if (this.MotionSensor.Started)
            {
                MotionState = MotionSensor.GetState();
            }

            if (this.GamePadState.IsConnected)
            {
                // Only player one feeds GamePadState. Other players are read on demand through
                // GamePadGetState.
                this.GamePadState = input.GamePadGetState(PlayerIndex.One);
            }            
        }

        private void GetCompassStateTakingInCareDeviceOrientation()
        {
            // Copies the sensor's state as is.
            CompassState compassState = CompassSensor.GetState();
            this.CompassState = compassState;
        }

        /// <summary>
        /// Get the gamepad state
        /// </summary>
        /// <returns>GamePad state</returns>
        public GamePadState GamePadGetState(PlayerIndex playerIndex)
        {
            return this.input.GamePadGetState(playerIndex);
        }
        
        public bool SetGamePadGetVibration(PlayerIndex playerIndex, float leftMotor, float leftTrigger, float rightMotor, float rightTrigger)
        {
            return this.input.SetGamePadGetVibration(playerIndex, leftMotor, leftTrigger, rightMotor, rightTrigger);
        }

        #region Sensors API
        public void StartAccelerometer()
        {
            // The Start methods throw when the sensor doesn't exist. The Stop methods call through
            // without any check.
            if (!AccelerometerSensor.Exist())
            {
                throw new SensorNotAvailableException("ACCELEROMETER");
            }
            AccelerometerSensor.Start();
        }

        public void StopAccelerometer()
        {
            AccelerometerSensor.Stop();
        }

        public void StartGyroscope()
        {
            if (!GyroscopeSensor.Exist())
            {
                throw new SensorNotAvailableException("GYROSCOPE");
            }
            GyroscopeSensor.Start();
        }

        public void StopGyroscope()
        {
            GyroscopeSensor.Stop();
        }

        public void StartCompass()
        {
            if (!CompassSensor.Exist())
            {
                throw new SensorNotAvailableException("COMPASS");
            }
            CompassSensor.Start();
        }

        public void StopCompass()
        {
            CompassSensor.Stop();
        }
        
        public void StartMotion()
        {
            if (!MotionSensor.Exist())
            {
                throw new SensorNotAvailableException("MOTION");
            }
            MotionSensor.Start();
        }

        public void StopMotion()
        {
            MotionSensor.Stop();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The factory is disposed only on the explicit Dispose path. Later calls find disposed set
        /// and do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.sensorFactory.Dispose();
                }
            }
            this.disposed = true;
        }
        #endregion
    }
}
