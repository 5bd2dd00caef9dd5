namespace WaveEngine.Framework.Services
{
    using System;
    using System.Collections.Generic;
    using WaveEngine.Common;
	using WaveEngine.Common.Graphics;
	using WaveEngine.Framework.Animation;
	using WaveEngine.Framework.Graphics;

	/// <summary>
	/// Abstract ScreenTransition base
	/// </summary>
	public abstract class ScreenTransition : IDisposable
    {
		protected GraphicsDevice graphicsDevice;
		protected Platform platform;
        protected bool disposed;		

		/// <summary>
		/// Source sceneContext
		/// </summary>
		public ScreenContext[] Sources;

		/// <summary>
		/// Destination sceneContext
		/// </summary>
		public ScreenContext Target;

		/// <summary>
		/// Gets or sets BackgroundColor
		/// </summary>
		public Color BackgroundColor;

		/// <summary>
		/// Time transition takes to complete
		/// </summary>
		internal TimeSpan Duration;

		/// <summary>
		/// Current time on the transition
		/// </summary>
		private TimeSpan currentTime;

		/// <summary>
		/// Linear interpolation value between source and current scene
		/// </summary>
		private float lerp;
		
		/// <summary>
		/// Gets or sets a value indicating whether this instance is a Pop
		/// </summary>
		internal bool IsReverse{ get; set; }

		/// <summary>
		/// Gets the current time elapsed on the transition
		/// </summary>		
		public TimeSpan CurrentTime
		{
			get { return this.currentTime; }
		}

		/// <summary>
		/// Gets the current lerp value
		/// </summary>		
		public float Lerp
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the EaseFunction.
		/// </summary>
		/// <value>The easing function.</value>
		public EasingFunctionBase EaseFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenTransition"/> class.
        /// </summary>
        /// <param name="duration">Time transition takes to complete</param>
		public ScreenTransition(TimeSpan duration)
		{
			this.Duration = duration;
			this.currentTime = TimeSpan.Zero;
			this.lerp = 0;
            this.BackgroundColor = Color.Black;
            // Services are captured when the transition is constructed, so the WaveServices
            // entries must already exist at that point.
            this.graphicsDevice = WaveServices.GraphicsDevice;
            this.platform = WaveServices.Platform;
        }		

		/// <summary>
		/// Initialize all internal stuffs. Base method to be used internally
		/// </summary>
		internal void BaseInitialize()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("ScreenTransition");
            }

            // Touch input stays paused from initialization until BaseEndTransition; a transition
            // that never ends leaves touch paused.
            WaveServices.TouchPanel.Pause();
            Initialize();
		}

		/// <summary>
		/// Initialize the transition stuffs. This method MUST be implemented by childs
		/// </summary>
		protected internal abstract void Initialize();

		/// <summary>
		/// Prepare the diferent render state for a transition
		/// </summary>
		protected virtual void SetRenderState()
		{
			this.graphicsDevice.RenderState.RasterizerState = RasterizerStates.None;
			this.graphicsDevice.RenderState.BlendState = BlendStates.AlphaBlend;
			this.graphicsDevice.RenderState.DepthStencilState = DepthStencilStates.None;
			this.graphicsDevice.ApplyRenderState();
		}

		/// <summary>
		/// Ends the transition.
		/// </summary>
		internal void BaseEndTransition()
		{
            if (this.disposed)
            {
                throw new ObjectDisposedException("ScreenTransition");
            }

            WaveServices.TouchPanel.Resume();
			EndTransition();
		}

		/// <summary>
		/// Ends the transition.
		/// </summary>
		protected internal virtual void EndTransition()
		{
		}

		/// <summary>
		/// Define the transition sceneContext
		/// </summary>
		/// <param name="screenContexts"> source sceneContext</param>
		/// <param name="startIndex">start position for the sceneContext</param>
		/// <param name="length">length of the source layer</param>
		internal void SetSources(List<ScreenContext> screenContexts, int startIndex, int length)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("ScreenTransition");
            }

            // If the requested range goes past the list, the request is ignored and Sources keeps
            // its earlier value, which may be null.
            if (startIndex + length <= screenContexts.Count)
			{
				this.Sources = new ScreenContext[length];
				Array.Copy(screenContexts.ToArray(), startIndex, this.Sources, 0, length);
			}
		}

		/// <summary>
		/// Internal method to update the inner transition mechanics. DO NOT override this method
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		internal void BaseUpdate(TimeSpan gameTime)
		{
            if (this.disposed)
            {
                throw new ObjectDisposedException("ScreenTransition");
            }

            this.currentTime += gameTime;

			// The time is clamped so that lerp never goes above 1. With a zero Duration, the first
			// update with a positive step clamps lerp to 1 and avoids the zero divide.
			if (this.currentTime > this.Duration)
			{
				this.currentTime = this.Duration;
				this.lerp = 1;
			}
			else
			{
				// Worked example: 0.25 s elapsed of a 1 s duration gives a lerp of 0.25 before
				// easing. A zero step with a zero duration gives 0/0, which is NaN.
				this.lerp = (float)(this.currentTime.TotalSeconds / this.Duration.TotalSeconds);				
			}

			if (this.EaseFunction != null)
			{
				Lerp = (float)this.EaseFunction.Ease(this.lerp);
			}
			else
			{
				this.Lerp = this.lerp;
			}

			// For a pop, the eased value is mirrored, so Lerp runs from 1 down to 0 while the same
			// subclass animation plays in reverse.
			if (this.IsReverse)
			{
				this.Lerp = 1 - this.Lerp;
			}

			Update(gameTime);
		}

		/// <summary>
		/// Update all scenes on the source sceneContext
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		protected void UpdateSources(TimeSpan gameTime)
		{
			if (this.Sources != null)
			{
				for (var layerIndex = 0; layerIndex < this.Sources.Length; layerIndex++)
				{
					this.Sources[layerIndex].Update(gameTime);
				}
			}
		}

		/// <summary>
		/// Update all scenes on the target sceneContext
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		protected void UpdateTarget(TimeSpan gameTime)
		{
			this.Target.Update(gameTime);
		}
		
		/// <summary>
		/// Draw all scene on source sceneContext
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		/// <param name="renderTarget">Render surface</param>		
		protected void DrawSources(TimeSpan gameTime, RenderTarget renderTarget)
		{
			if (this.Sources != null)
			{
				for (var layerIndex = 0; layerIndex < this.Sources.Length; layerIndex++)
				{
					// Sources are drawn in stack order into the same render target, so later
					// contexts are drawn over earlier ones.
					this.Sources[layerIndex].TakeSnapshot(renderTarget, gameTime);
				}
			}
		}

		/// <summary>
		/// Draw all scenes on target sceneContext
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		/// <param name="renderTarget">Render surface</param>
		protected void DrawTarget(TimeSpan gameTime, RenderTarget renderTarget)
		{
			this.Target.TakeSnapshot(renderTarget, gameTime);
		}

		/// <summary>
		/// Frees the memory used by this instance
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Internal methode to update all child logic. This methode MUST be override on child classes.
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		protected internal abstract void Update(TimeSpan gameTime);

		/// <summary>
		/// Internal methode to Draw all child transition.This methode MUST be override on child classes.
		/// </summary>
		/// <param name="gameTime">time elapsed since last call</param>
		protected internal abstract void Draw(TimeSpan gameTime);

		/// <summary>
		/// Free or dispose all resource used by this transition.This methode MUST be override on child classes.
		/// </summary>
		/// <param name="disposing">If true disposed the class</param>
		protected internal abstract void Dispose(bool disposing);
	}
}
