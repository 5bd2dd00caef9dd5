using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// LoadableModel
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class LoadableModel : BaseModel
    {
        private string modelPath;
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadableModel"/> class.
        /// </summary>
        protected LoadableModel()
            : this("LoadableModel" + BaseModel.instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadableModel"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected LoadableModel(string name)
            : base(name)
        {
            // Together with the base constructor, each instance advances the shared counter by
            // two.
            BaseModel.instances++;
        }

        /// <summary>
        /// Gets or sets the path of the model.
        /// </summary>
        /// <value>
        /// The path of the model.
        /// </value>        
        [DataMember]
        public virtual string ModelPath
        {
            get
            {
                return modelPath;
            }

            set
            {
                // Only a real change reloads. Before initialization only the path is stored, and
                // the loading is left to initialization.
                if (this.modelPath != value)
                {
                    if (this.isInitialized)
                    {
                        // The old model is unloaded while modelPath still holds the previous path,
                        // so UnloadModel can use it.
                        this.UnloadModel();
                    }

                    this.modelPath = value;

                    if (this.isInitialized)
                    {
                        this.LoadModel();
                    }
                }
            }
        }

        /// <summary>
        /// Unloads the model
        /// </summary>
        protected abstract void UnloadModel();

        /// <summary>
        /// Loads the model.
        /// </summary>
        protected abstract void LoadModel();
    }
}
