namespace WaveEngine.Framework.Models.Settings.Categories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Serialization;

    /// <summary>
    /// Services Data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "ServicesData")]
    public class ServicesData : ISettingCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServicesData"/> class.
        /// </summary>
        public ServicesData()
        {
            this.ServiceItems = new List<Service>();
        }

        /// <summary>
        /// Gets or sets the services.
        /// </summary>
        [RenderPropertyAsList(true, true, false, false, ItemsToSelect = "GetAvailableServices")]
        [DataMember]
        public List<Service> ServiceItems { get; set; }

        /// <summary>
        /// Fix potentials errors.
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            // A null list is replaced with an empty one and reported as a change.
            if (this.ServiceItems == null)
            {
                this.ServiceItems = new List<Service>();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the available services types.
        /// </summary>
        /// <returns>The available services types.</returns>
        public List<Type> GetAvailableServices()
        {
            var availables = new List<Type>();
            // Only Service types usable from both framework and editor are offered.
            var serviceTypes = SerializationUtils.GetFilteredTypes(typeof(Service), WaveEngine.Common.Attributes.WaveAssemblyUsage.Framework | WaveEngine.Common.Attributes.WaveAssemblyUsage.Editor);
            foreach (var type in serviceTypes)
            {
                // A service type already added is left out, so each type appears at most once
                // through this list.
                if (!this.ContainsService(type))
                {
                    availables.Add(type);
                }
            }

            return availables;
        }

        private bool ContainsService(Type serviceType)
        {
            // Matches the exact runtime type; a subclass of an added service still counts as
            // available.
            return this.ServiceItems.Where(s => s.GetType() == serviceType).Count() > 0;
        }
    }

    /// <summary>
    /// Viewport data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "ViewportCategory")]
    public class ViewportCategory : ISettingCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewportCategory"/> class.
        /// </summary>
        public ViewportCategory()
        {
            // Defaults to a 1280 by 720 virtual screen stretched with UniformToFill.
            this.Enabled = true;
            this.VirtualWidth = 1280;
            this.VirtualHeight = 720;
            this.Mode = Managers.StretchMode.UniformToFill;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ViewportCategory"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the width of the virtual.
        /// </summary>
        [DataMember]
        public float VirtualWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the virtual.
        /// </summary>
        [DataMember]
        public float VirtualHeight { get; set; }

        /// <summary>
        /// Gets or sets the expand.
        /// </summary>
        [DataMember]
        public float Expand { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        [DataMember]
        public Managers.StretchMode Mode { get; set; }

        /// <summary>
        /// Clone Object.
        /// </summary>
        /// <returns>Object copy.</returns>
        public object Clone()
        {
            // Expand is not copied and stays at its default in the clone.
            return new ViewportCategory
            {
                Enabled = this.Enabled,
                VirtualWidth = this.VirtualWidth,
                VirtualHeight = this.VirtualHeight,
                Mode = this.Mode
            };
        }

        /// <summary>
        /// Fix potentials errors.
        /// This calss is not mandatory and values are restored by using serialization defaults
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            return false;
        }
    }
}
