namespace WaveEngine.Framework.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WaveEngine.Common;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Deferred rendering inside the Camera
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// The G buffer RT0
        /// </summary>
        public RenderTarget GBufferRT0;

        /// <summary>
        /// The G buffer RT1
        /// </summary>
        public RenderTarget GBufferRT1;

        /// <summary>
        /// The G buffer depth buffer
        /// </summary>
        public DepthTexture GBufferDepthBuffer;

        /// <summary>
        /// The lighting RT
        /// </summary>
        public RenderTarget LightingRT;

        /// <summary>
        /// The light pre pass down sample factor
        /// </summary>
        private float lppDownsampleFactor;

        /// <summary>
        /// Gets or sets the deferred down sample factor.
        /// </summary>
        /// <value>
        /// The deferred down sample factor.
        /// </value>
        [DontRenderProperty]
        public float LPPDownsampleFactor
        {
            get
            {
                return lppDownsampleFactor;
            }

            set
            {
                // The factor is clamped to the range [0.1, 1]. For example, 2 is stored as 1 and
                // 0.05 as 0.1. G-buffer and lighting targets are sized as the screen viewport
                // times this factor.
                if (value > 1)
                {
                    lppDownsampleFactor = 1;
                }
                else if (value < 0.1f)
                {
                    lppDownsampleFactor = 0.1f;
                }
                else
                {
                    this.lppDownsampleFactor = value;
                }
            }
        }

        /// <summary>
        /// Bases the render.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        internal void BaseRender(TimeSpan gameTime)
        {
            // The per-layer mask is rebuilt only when the manager's layer list changed, when no
            // mask exists yet, or when the LayerMask dictionary reports a change. Setting IsActive
            // from false to true nulls LayerBoolMask, so reactivating a camera always forces a
            // rebuild here.
            if (this.RenderManager.LayerListChanged || this.LayerBoolMask == null || ((CheckDictionary<int, bool>)this.LayerMask).Changed)
            {
                this.RefreshLayerMask();
            }

            // The order of these steps matters. PreRender binds the active target and viewport
            // first. RenderLayers then fills the layers and sets doLightPrePass, which the
            // G-buffer and lighting passes read. ExecuteRenderCommands must run after those passes
            // so forward drawing can use LightingRT.
            this.PreRender();
            this.Render(gameTime);

            this.RenderLayers();

            // The visible lights are gathered every frame, even when no pre-pass runs, so
            // visibleLights always reflects this frame's frustum.
            this.CalculateVisibleLights();

            if (this.doLightPrePass)
            {
                this.GbufferPass();
                this.LightingPrePass();
            }

            // ClearState rebinds the camera's own target after the pre-pass changed it, then
            // clears with this camera's flags.
            this.ClearState();
            this.ExecuteRenderCommands();

            this.PostRender(gameTime);

            //// Light PrePass: release temporal RTs
            if (this.doLightPrePass)
            {
                if (this.LightingRT != null)
                {
                    this.RenderManager.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(this.LightingRT);
                    this.LightingRT = null;
                }

                if (this.GBufferRT0 != null)
                {
                    this.RenderManager.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(this.GBufferRT0);
                    this.GBufferRT0 = null;
                }

                if (this.GBufferRT1 != null)
                {
                    this.RenderManager.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(this.GBufferRT1);
                    this.GBufferRT1 = null;
                }
            }
        }

        /// <summary>
        /// Determines the lights that will be rendered by this camera
        /// </summary>
        private void CalculateVisibleLights()
        {
            // The list is reused across frames. Clearing it first keeps lights from a previous
            // frame out of this frame's list.
            this.visibleLights.Clear();
            foreach (LightProperties light in this.RenderManager.Lights)
            {
                // A light counts only if it is enabled and intersects this camera's frustum.
                if (light.IsLightEnabled && light.CameraFrustumIntersection(this))
                {
                    this.visibleLights.Add(light);
                }
            }
        }

        /// <summary>
        /// Execute the renderer GBuffer pass: render all the normals, distances and depths in the corresponding textures
        /// </summary>
        private void GbufferPass()
        {
            // create depth buffer for GBuffer passes
            this.RefreshDepthTextures();
            // RefreshDepthTextures sizes its texture from screenViewport, and it runs before the
            // G-buffer targets are requested so the depth buffer and the colour targets share one
            // size.
            this.RenderManager.GraphicsDevice.Viewport = this.screenViewport;

            // setup rendertargets and textures
            this.GBufferRT0 = this.RenderManager.GraphicsDevice.RenderTargets.GetTemporalRenderTarget((int)(this.screenViewport.Width * lppDownsampleFactor), (int)(this.screenViewport.Height * lppDownsampleFactor), PixelFormat.RGBA32);
            // A second G-buffer target is bound as an MRT only when depth cannot be sampled as a
            // texture but multiple render targets are supported. In every other case a single
            // target is bound with the depth texture.
            if (!this.RenderManager.GraphicsDevice.RenderTargets.IsDepthAsTextureSupported && this.RenderManager.GraphicsDevice.RenderTargets.IsMRTsupported)
            {
                // Multiple render targets support
                this.GBufferRT1 = this.RenderManager.GraphicsDevice.RenderTargets.GetTemporalRenderTarget(this.GBufferRT0.Width, this.GBufferRT0.Height, PixelFormat.RGBA32);
                this.RenderManager.GraphicsDevice.RenderTargets.SetRenderTargetAndDepth(this.GBufferDepthBuffer, new RenderTarget[] { this.GBufferRT0, this.GBufferRT1 });
            }
            else
            {
                this.RenderManager.GraphicsDevice.RenderTargets.SetRenderTargetAndDepth(this.GBufferDepthBuffer, new RenderTarget[] { this.GBufferRT0 });
            }

            // The viewport is reset to the downsampled target size. Otherwise drawing would use
            // the full screen viewport and overrun the smaller target.
            this.RenderManager.GraphicsDevice.Viewport = new Viewport(0F, 0F, this.GBufferRT0.Width, this.GBufferRT0.Height);
            Color clearColor = new Color(0F, 0F, 1F, 1F); // We put a 1 in the alpha value of the normals to diferenciate from the empty value (0,0,0)
            this.RenderManager.GraphicsDevice.Clear(ref clearColor, ClearFlags.DepthAndTarget, 1F, 0);

            // configure states
            this.RenderManager.GraphicsDevice.RenderState.DepthStencilState = DepthStencilStates.Write;
            // Back faces are culled during the G-buffer pass. ClearState later restores back-face
            // culling for the forward pass.
            this.RenderManager.GraphicsDevice.RenderState.RasterizerState = RasterizerStates.CullBack;
            this.RenderManager.GraphicsDevice.RenderState.BlendState = BlendStates.Opaque;

            // render GBuffer information for deferred renderlayers
            this.PreExecuteRenderCommands(DeferredLightingPass.GBufferPass);
        }

        /// <summary>
        /// Lighting pre pass: draw all the light contributions in the lighting render target
        /// </summary>
        private void LightingPrePass()
        {
            this.RenderManager.GraphicsDevice.Viewport = this.screenViewport;

            // Get & set LightingRT and depth
            this.LightingRT = this.RenderManager.GraphicsDevice.RenderTargets.GetTemporalRenderTarget(this.GBufferRT0.Width, this.GBufferRT0.Height, PixelFormat.RGBA32);
            // No depth buffer is bound here, and depth testing is turned off below. Lights
            // accumulate through additive blending on a transparent clear.
            this.RenderManager.GraphicsDevice.RenderTargets.SetRenderTargetAndDepth(null, new RenderTarget[] { this.LightingRT });
            this.RenderManager.GraphicsDevice.Viewport = new Viewport(0F, 0F, this.GBufferRT0.Width, this.GBufferRT0.Height);

            // Configure states
            this.RenderManager.GraphicsDevice.RenderState.DepthStencilState = DepthStencilStates.None;
            this.RenderManager.GraphicsDevice.RenderState.BlendState = BlendStates.Additive;
            Color clearColor = Color.Transparent;
            this.RenderManager.GraphicsDevice.Clear(ref clearColor, ClearFlags.Target, 1F, 0);

            // Draw lights
            foreach (LightProperties light in this.visibleLights)
            {
                light.Draw();
            }
        }

        /// <summary>
        /// Prepares all before rendering
        /// </summary>
        private void PreRender()
        {
            // The event is raised before any target is bound, so handlers see the graphics state
            // left by the previous step.
            if (this.OnPreRender != null)
            {
                this.OnPreRender(this, new RenderEventArgs(this.RenderManager));
            }

            Viewport viewport = this.screenViewport;
            // When lenses exist, the scene is drawn into a temporary target that feeds the first
            // lens instead of the camera's own target. A second temporary target is taken only
            // when there are two or more lenses, so that lenses can ping-pong between the pair.
            if (this.Lenses.Count > 0)
            {
                if (this.tempRenderTargets == null)
                {
                    this.tempRenderTargets = new List<RenderTarget>(2);
                }

                this.tempRenderTargets.Add(this.RenderManager.GraphicsDevice.RenderTargets.GetTemporalRenderTarget((int)viewport.Width, (int)viewport.Height, PixelFormat.RGBA32));
                if (this.Lenses.Count > 1)
                {
                    this.tempRenderTargets.Add(this.RenderManager.GraphicsDevice.RenderTargets.GetTemporalRenderTarget((int)viewport.Width, (int)viewport.Height, PixelFormat.RGBA32));
                }

                // TempRTIndex alternates 0, 1, 0, ... on each read. The counter is reset to 0 in
                // PostRender, so the first lens always starts on target 0.
                int renderTargetIndex = this.TempRTIndex;

                this.Lenses[0].Source = this.tempRenderTargets[renderTargetIndex];
                this.RenderManager.ActiveRenderTarget = this.Lenses[0].Source;
                // A temporary target is screen-sized, so drawing into it starts at the origin
                // instead of at the screen viewport's offset.
                viewport = new Viewport(0F, 0F, viewport.Width, viewport.Height);
            }
            else
            {
                this.RenderManager.ActiveRenderTarget = this.renderTarget;
            }

            this.RenderManager.GraphicsDevice.Viewport = viewport;
            this.RenderManager.GraphicsDevice.DepthRange = this.DepthRange;
            this.RenderManager.GraphicsDevice.RenderTargets.SetRenderTarget(new RenderTarget[] { this.RenderManager.ActiveRenderTarget });
        }

        /// <summary>
        /// Executes all the image effects
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        private void PostRender(TimeSpan gameTime)
        {
            if (this.OnPreImageEffects != null)
            {
                this.OnPreImageEffects(this, new RenderEventArgs(this.RenderManager));
            }

            if (this.Lenses.Count > 0)
            {
                for (int i = 0; i < this.Lenses.Count; i++)
                {
                    Lens lens = this.Lenses[i];

                    if (i < this.Lenses.Count - 1)
                    {
                        // Each lens except the last writes into the next temporary target, which
                        // becomes the next lens's source. For example, with three lenses: lens 0
                        // goes from target 0 to target 1, lens 1 goes from target 1 to target 0,
                        // and lens 2 writes to the camera's target.
                        lens.Destination = this.Lenses[i + 1].Source = this.tempRenderTargets[this.TempRTIndex];
                    }
                    else // Last one
                    {
                        // Only the last lens writes to the final target, so it is the only one
                        // that gets the screen viewport back.
                        this.RenderManager.GraphicsDevice.Viewport = this.screenViewport;
                        lens.Destination = this.renderTarget;
                    }

                    lens.Render(gameTime);
                }

                if (this.tempRenderTargets != null)
                {
                    // The counter is reset and the temporary targets are returned every frame, so
                    // the list never grows past two entries between frames.
                    this.tempRTindex = 0;
                    foreach (RenderTarget rt in this.tempRenderTargets)
                    {
                        this.RenderManager.GraphicsDevice.RenderTargets.ReleaseTemporalRenderTarget(rt);
                    }

                    this.tempRenderTargets.Clear();
                }
            }

            if (this.OnPostRender != null)
            {
                this.OnPostRender(this, new RenderEventArgs(this.RenderManager));
            }
        }

        /// <summary>
        /// Sets the light pre pass default values.
        /// </summary>
        private void LightPrePassDefaultValues()
        {
            Platform platform = WaveServices.Platform;
            if (platform != null)
            {
                // Non-mobile platforms keep the lighting pre-pass at full resolution, while mobile
                // platforms use half. If no platform service exists yet, the field keeps its
                // default.
                if (platform.PlatformFamily != PlatformFamily.Mobile)
                {
                    this.lppDownsampleFactor = 1;
                }
                else
                {
                    this.lppDownsampleFactor = 0.5f;
                }
            }
        }

        /// <summary>
        /// Refreshes the GBuffer depth texture.
        /// </summary>
        private void RefreshDepthTextures()
        {
            int screenRTWidth = (int)(this.screenViewport.Width * lppDownsampleFactor);
            int screenRTHeight = (int)(this.screenViewport.Height * lppDownsampleFactor);
            // The depth texture is recreated only when the downsampled size changes. Otherwise it
            // persists across frames, unlike the temporary colour targets.
            if (this.GBufferDepthBuffer != null && (this.GBufferDepthBuffer.Width != screenRTWidth || this.GBufferDepthBuffer.Height != screenRTHeight))
            {
                this.RenderManager.GraphicsDevice.RenderTargets.DestroyDepthTexture(this.GBufferDepthBuffer);
                this.GBufferDepthBuffer = null;
            }

            if (this.GBufferDepthBuffer == null)
            {
                // Create GBuffer depth buffer: stored with all opaque
                this.GBufferDepthBuffer = this.RenderManager.GraphicsDevice.RenderTargets.CreateDepthTexture(screenRTWidth, screenRTHeight);
            }
        }

        /// <summary>
        /// Clears the internal state of the graphics before rendering.
        /// </summary>
        private void ClearState()
        {
            if (this.doLightPrePass)
            {   // Restore prev. viewport & render target
                this.RenderManager.GraphicsDevice.Viewport = this.screenViewport;
                this.RenderManager.GraphicsDevice.RenderTargets.SetRenderTarget(new RenderTarget[] { this.RenderManager.ActiveRenderTarget });
            }

            // The forward pass reads and writes depth.
            this.RenderManager.GraphicsDevice.RenderState.DepthStencilState = DepthStencilStates.Write;
            this.RenderManager.GraphicsDevice.RenderState.RasterizerState = RasterizerStates.CullBack;
            this.RenderManager.GraphicsDevice.RenderState.BlendState = BlendStates.Opaque;

            Color clearColor = this.backgroundColor;
            ClearFlags clearFlags = this.clearFlags;

            this.RenderManager.GraphicsDevice.Clear(ref clearColor, clearFlags, this.clearDepth, this.clearStencil);
        }

        /// <summary>
        /// Renders all the registered <see cref="RenderLayer" />
        /// </summary>
        protected virtual void RenderLayers()
        {
            // The flag is recomputed every frame. It becomes true if any drawn, non-GUI layer
            // queued deferred commands.
            this.doLightPrePass = false;
            for (int i = 0; i < this.RenderManager.LayerList.Count; i++)
            {
                RenderLayer layer = this.RenderManager.LayerList[i];
                // GUI layers are skipped here even when enabled in the mask.
                if (this.LayerBoolMask[i] && !layer.IsGUILayer)
                {
                    layer.Render();
                    this.doLightPrePass |= layer.DeferredRenderCommandCount > 0;
                }
            }
        }

        /// <summary>
        /// Executes the all the RenderLayers
        /// </summary>
        private void ExecuteRenderCommands()
        {
            for (int i = 0; i < this.RenderManager.LayerList.Count; i++)
            {
                RenderLayer layer = this.RenderManager.LayerList[i];

                // execute only the layers rendered by this camera
                if (this.LayerBoolMask[i])
                {
                    layer.ExecuteRenderCommands();
                }

                // Every layer is cleared after this camera, including layers it did not execute,
                // so queued commands do not carry over to the next camera or frame.
                layer.Clear();
            }
        }

        /// <summary>
        /// Executes all the deferred Renderlayers
        /// </summary>
        /// <param name="deferredPass">The deferred pass to render</param>
        private void PreExecuteRenderCommands(DeferredLightingPass deferredPass = DeferredLightingPass.ForwardPass)
        {
            for (int i = 0; i < this.RenderManager.LayerList.Count; i++)
            {
                if (this.LayerBoolMask[i])
                {
                    RenderLayer layer = this.RenderManager.LayerList[i];
                    if (this.AllowLayer(deferredPass, layer) && layer.DeferredRenderCommandCount > 0)
                    {
                        layer.ExecuteDeferredRenderCommands(deferredPass);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the layer and the pass are compatible
        /// </summary>
        /// <param name="deferredPass">The current deferred pass.</param>
        /// <param name="layer">The layer.</param>
        /// <returns>Conform the deferred layer</returns>
        protected virtual bool AllowLayer(DeferredLightingPass deferredPass, RenderLayer layer)
        {
            // Every G-buffer pass accepts all layers. Only the forward pass is limited to opaque
            // layers.
            if (deferredPass != DeferredLightingPass.ForwardPass)
            {
                return true;
            }

            return layer.RenderState.BlendState == BlendStates.Opaque;
        }
    }
}
