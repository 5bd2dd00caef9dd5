/*
 * Holds a render layer id in an integer property and keeps it pointing at a layer that exists in
 * the current project. Each assignment looks the id up in the project settings and falls back to
 * the opaque layer, with a warning, when no layer has that id. The view model also listens for
 * layer removal on the project's render layer settings and resets the property to the opaque layer
 * when its current layer is the one removed.
 */
using System;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Shared.Helpers;
using WaveEditor.Core.Shared.Services;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Helpers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Settings;
using WaveEngine.Framework.Models.Settings.Categories;

namespace WaveEditor.Core.ViewModels
{
    public class PropertyRenderLayerVM : PropertyVM
    {
        private RenderLayerDescription sourceLayer;
        private RenderLayerData layerData;

        public override object Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                base.Value = value;

                this.AddDependency();
            }
        }

        public PropertyRenderLayerVM(IValueMember model, IPropertyContainer container) : base(model, container)
        {
            // With no open project, or a category that is not RenderLayerData, layerData is null
            // and no removal handler is attached.
            this.layerData = WaveEditorServices.ProjectService.CurrentProject?.GameInfo.Settings.Categories["Render Layers"] as RenderLayerData;

            if (this.layerData != null)
            {
                // Removing first keeps this instance's handler attached at most once.
                this.layerData.RenderLayerRemoved -= this.OnRenderLayerRemoved;
                this.layerData.RenderLayerRemoved += this.OnRenderLayerRemoved;
            }

            this.AddDependency();
        }

        private void OnRenderLayerRemoved(object sender, RenderLayerDescription e)
        {
            this.DeleteLayer(e.Id);
        }

        public override void OnRemoved()
        {
        }

        public void DeleteLayer(int id)
        {
            if (!this.CanWrite)
            {
                return;
            }

            this.isRefreshing = true;

            if (this.Type == typeof(int))
            {
                // Only a property currently set to the removed id is changed; isRefreshing keeps
                // that assignment from running a layer lookup.
                if (id == (int)this.Value)
                {
                    this.Value = DefaultLayers.Opaque;
                    WaveEditorServices.MessengerService.Send(new RefreshPropertyInstanceMessage(this.Container.Instance));
                }
            }

            this.isRefreshing = false;
        }

        private void AddDependency()
        {
            if (this.isRefreshing)
            {
                return;
            }

            // Non-int properties and null values are not checked.
            if (this.Value != null && this.Type == typeof(int))
            {
                this.sourceLayer = this.GetLayer();
                if (this.sourceLayer == null)
                {
                    WaveEditorServices.LogService.WriteWarning("Property", string.Format("Could not load entity '{0}' on the property '{1}'", this.Value, this.Name));
                    // The opaque layer is written without a second lookup: with no project open it
                    // is not found either, and the setter would run again without end.
                    this.isRefreshing = true;
                    this.Value = DefaultLayers.Opaque;
                    this.isRefreshing = false;
                }
            }
        }

        private RenderLayerDescription GetLayer()
        {
            RenderLayerDescription layer = null;
            // Returns null when the property is not an int, when no project is open, or when no
            // layer has this id.
            if (this.Type == typeof(int))
            {
                var currentProject = WaveEditorServices.ProjectService.CurrentProject;
                if (currentProject != null)
                {
                    layer = currentProject.GameInfo.Settings.FindLayerById((int)this.Value);
                }
            }

            return layer;
        }
    }
}
