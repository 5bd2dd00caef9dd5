using System.Runtime.Serialization;

namespace WaveEngine.Common
{
    /// <summary>
    /// Base class of the engine services. The framework registers them and drives their
    /// lifetime through <see cref="BaseInitialize"/> and <see cref="BaseTerminate"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common")]
    public abstract class Service
    {
        /// <summary>
        /// Initializes the service.
        /// </summary>
        internal void BaseInitialize()
        {
            this.Initialize();
        }

        /// <summary>
        /// Terminates the service.
        /// </summary>
        internal void BaseTerminate()
        {
            this.Terminate();
        }

        /// <summary>
        /// Allows to perform custom code when this instance is initialized.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Allows to perform custom code when this instance is terminated.
        /// </summary>
        protected virtual void Terminate()
        {
        }
    }
}
