/*
 * Keeps the project's ordered list of render layer descriptions and repairs it after loading. The
 * constructor seeds the six built-in layers. CheckConsistency restores those layers when any is
 * missing and renumbers duplicate ids. OnAddedLayer gives a new layer the next free id and raises
 * RenderLayerAdded. The list attribute on RenderLayers names GetAvailableLayers, CanDelete,
 * OnAddedLayer and OnRemovedLayer as strings, so renaming any of them means updating that
 * attribute too.
 */
namespace WaveEngine.Framework.Models.Settings.Categories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Render layers data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "RenderLayersData")]
    public class RenderLayerData : ISettingCategory
    {
        /// <summary>
        /// Raised by OnRemovedLayer with the layer being removed.
        /// </summary>
        public event EventHandler<RenderLayerDescription> RenderLayerRemoved;

        /// <summary>
        /// Raised by OnAddedLayer once the new layer's id has been assigned.
        /// </summary>
        public event EventHandler<RenderLayerDescription> RenderLayerAdded;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderLayerData"/> class.
        /// </summary>
        public RenderLayerData()
        {
            // Built-in layers start with CanDelete false so they cannot be removed from the list.
            this.RenderLayers = this.GetDefaultLayers(false);
        }

        /// <summary>
        /// Gets or sets the render layers.
        /// </summary>
        /// <value>The render layers.</value>
        [RenderPropertyAsList(true, true, true, true, "The render layers are drawn following the Painter Algorithm (0 first, 1 second, 2 third and so on...).", "Create new layer from one of these templates", "GetAvailableLayers", "CanDelete", "OnAddedLayer", "OnRemovedLayer")]
        [DataMember]
        public List<RenderLayerDescription> RenderLayers { get; set; }

        /// <summary>
        /// Fix potentials errors.
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            // A new list on each call, so it can become RenderLayers without sharing that list
            // object with another caller.
            var defaultLayers = this.GetDefaultLayers(false);
            if (this.RenderLayers == null)
            {
                this.RenderLayers = defaultLayers;
                return true;
            }

            // A single missing built-in id discards the whole list, user layers included, in
            // favour of the defaults.
            foreach (var defaultLayer in defaultLayers)
            {
                var layerFound = this.RenderLayers.Where(l => l.Id == defaultLayer.Id).FirstOrDefault();
                if (layerFound == null)
                {
                    this.RenderLayers = defaultLayers;
                    return true;
                }
            }

            // Tracks the highest id over all layers; renumbered duplicates are placed above it so
            // they cannot clash with any existing id.
            int currentId = Int32.MinValue;
            var repeteadIds = new List<RenderLayerDescription>();
            foreach (var layer in this.RenderLayers)
            {
                if (layer.Id > currentId)
                {
                    currentId = layer.Id;
                }

                // Both members of a duplicate pair are collected, not just the second. Example:
                // ids 0,1,2,3,4,5,7,7 give currentId 7 and two entries.
                var repetedIdsCount = this.RenderLayers.Where(l => l != layer && layer.Id == l.Id).Count();
                if (repetedIdsCount > 0)
                {
                    repeteadIds.Add(layer);
                }
            }

            if (repeteadIds.Count > 0)
            {
                foreach (var repeatedLayer in repeteadIds)
                {
                    // Continuing the example, the two id-7 layers become 8 and 9, and the method
                    // reports a change.
                    currentId = currentId + 1;
                    repeatedLayer.Id = currentId;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Get a list with the available layers in settings to be used as values of the property <c>ItemsToSelect</c> .
        /// </summary>
        /// <returns>Available layers.</returns>
        public List<RenderLayerDescription> GetAvailableLayers()
        {
            // Same built-in layers but with CanDelete true, offered as templates for new layers.
            return this.GetDefaultLayers(true);
        }

        /// <summary>
        /// Gets a list with the default layers.
        /// </summary>
        /// <param name="canDelete">Check if the layer can be deleted.</param>
        /// <returns>Default layers.</returns>
        public List<RenderLayerDescription> GetDefaultLayers(bool canDelete = true)
        {
            var layers = new List<RenderLayerDescription>();

            var background = DefaultLayers.OpaqueLayer;

            var skyboxLayer = DefaultLayers.SkyboxLayer;

            var alphaLayer = DefaultLayers.AlphaLayer;

            var additiveLayer = DefaultLayers.AdditiveLayer;

            var guiLayer = DefaultLayers.GUILayer;

            var debugLayer = DefaultLayers.DebugLayer;

            layers.Add(background);
            layers.Add(skyboxLayer);
            layers.Add(alphaLayer);
            layers.Add(additiveLayer);
            layers.Add(guiLayer);
            layers.Add(debugLayer);
            layers.ForEach(l => l.CanDelete = canDelete);

            return layers;
        }

        /// <summary>
        /// Event fired on added a new layer.
        /// </summary>
        /// <param name="layer">Added layer.</param>
        public void OnAddedLayer(RenderLayerDescription layer)
        {
            // The new layer is left out so its own id does not count. The result is one above the
            // highest other id, and never below UserEditorLayer + 1. With ids 0 to 5 it is
            // Math.Max(5, UserEditorLayer) + 1. Max throws if the new layer is the only entry.
            layer.Id = Math.Max(RenderLayers.Where(l => l != layer).Select(l => l.Id).Max(), RenderLayerDescription.UserEditorLayer) + 1;
            this.RenderLayerAdded?.Invoke(this, layer);
        }

        public void OnRemovedLayer(RenderLayerDescription layer)
        {
            // Only forwards the layer to listeners; ids of the remaining layers are left
            // unchanged.
            this.RenderLayerRemoved?.Invoke(this, layer);
        }
    }
}
