namespace WaveEngine.Framework.Services
{
	using System;
	using System.Collections.Generic;
	using WaveEngine.Common;
	using WaveEngine.Common.Graphics;
	using WaveEngine.Framework.Graphics;
	using WaveEngine.Framework.Services.ScreenContextCommands;

	/// <summary>
	/// Represents a service for management screen contexts.
	/// </summary>
	public sealed class ScreenContextManager : Service, IDisposable
	{
		/// <summary>
		/// The graphics device is kept so scenes can be initialized later and the diagnostics
		/// sprite batch can be created on demand.
		/// </summary>
		private GraphicsDevice graphicsDevice;
		/// <summary>
		/// Acts as the screen stack: the last item is the current context and index 0 is the
		/// bottom.
		/// </summary>
		private List<ScreenContext> historyContext;
		private ScreenTransition currentTransition;
		/// <summary>
		/// Contexts that have left the stack, each with its dispose flag; their scenes are ended
		/// only when the running transition finishes.
		/// </summary>
		private List<Tuple<bool, ScreenContext>> screenContextToRemove;
		/// <summary>
		/// Requests are queued here and carried out one per Update, so a call made in the middle of
		/// a frame never changes the stack while it is being iterated.
		/// </summary>
		private List<ScreenContextManagerCommand> pendingCommands;
		/// <summary>
		/// Counts down from the transition's Duration; Draw ends the transition once this reaches
		/// zero or below.
		/// </summary>
		private TimeSpan elapseTime;

		/// <summary>
		/// Occurs when activating scene.
		/// </summary>
		public event SceneChanged OnActivatingScene;

		/// <summary>
		/// Occurs when desactivating scene.
		/// </summary>
		public event SceneChanged OnDesactivatingScene;

		/// <summary>
		/// Represents the related delegate with the event SceneChanged.
		/// </summary>
		/// <param name="scene">Changing scene</param>
		public delegate void SceneChanged(Scene scene);

		/// <summary>
		/// Gets the current sceneContext
		/// </summary>
		public ScreenContext CurrentContext => (this.historyContext.Count == 0) ? null : this.historyContext[this.historyContext.Count - 1];

		bool showDiagnostics;
		private Diagnostics diagnosticsManager;
		private SpriteBatch spriteBatch;

		private bool disposed = false;

		private ScreenTransition CurrentTransition
		{
			get
			{
				return this.currentTransition;
			}

			set
			{
				this.currentTransition = value;

				if (this.currentTransition != null)
				{
					// The countdown is reset whenever a transition is assigned, and BaseInitialize
					// pauses touch input until the transition ends.
					this.elapseTime = value.Duration;
					this.currentTransition.BaseInitialize();
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenContextManager"/> class.
		/// </summary>
		/// <param name="graphicsDevice">The graphics device.</param>
		/// <exception cref="System.ArgumentNullException">graphics device</exception>
		internal ScreenContextManager(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphics device");
			}

			this.graphicsDevice = graphicsDevice;
			this.historyContext = new List<ScreenContext>();
			this.screenContextToRemove = new List<Tuple<bool, ScreenContext>>();
			this.pendingCommands = new List<ScreenContextCommands.ScreenContextManagerCommand>();
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="ScreenContextManager"/> class.
		/// </summary>
		~ScreenContextManager()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Initializes this background service.
		/// </summary>
		protected override void Initialize()
		{
		}

		/// <summary>
		/// Terminate this background service.
		/// </summary>
		protected override void Terminate()
		{
		}

		/// <summary>
		/// Tranfer to next context
		/// </summary>
		/// <param name="nextContext">Next sceneContext</param>
		/// <param name="doDispose">Dispose data and this instance at end of transition if exist</param>
		public void To(ScreenContext nextContext, bool doDispose = true)
		{
			// A null transition becomes a SingleTransition when the command runs, which makes the
			// switch effectively immediate.
			this.To(nextContext, null, doDispose);
		}

		/// <summary>
		/// Tranfer to next context with a transition
		/// </summary>
		/// <param name="nextContext">Next sceneContext</param>
		/// <param name="transition">The sceneContext transition</param>
		/// <param name="doDispose">Dispose data and this instance at end of transition if exist</param>
		public void To(ScreenContext nextContext, ScreenTransition transition, bool doDispose = true)
		{
			// The command is only queued here; the history changes on a later Update, not during
			// this call.
			ToContextCommand command = new ScreenContextCommands.ToContextCommand(nextContext, transition, this, doDispose);
			this.pendingCommands.Add(command);
		}

		/// <summary>
		/// Push to next context
		/// </summary>
		/// <param name="nextContext">Next sceneContext</param>
		public void Push(ScreenContext nextContext)
		{
			this.Push(nextContext, null);
		}

		/// <summary>
		/// Push to next context with a transition
		/// </summary>
		/// <param name="nextContext">Next sceneContext</param>
		/// <param name="transition">The sceneContext transition</param>
		public void Push(ScreenContext nextContext, ScreenTransition transition)
		{
			PushContextCommand command = new ScreenContextCommands.PushContextCommand(nextContext, transition, this);
			this.pendingCommands.Add(command);
		}

		/// <summary>
		/// Pops this instance
		/// </summary>
		/// <param name="doDispose">Dispose data and this instance at end of transition if exist</param>
		public void Pop(bool doDispose = true)
		{
			this.Pop(null, doDispose);
		}

		/// <summary>
		/// Pops with animation the specified transition.
		/// </summary>
		/// <param name="transition">The sceneContext transition</param>
		/// <param name="doDispose">Dispose data and this instance at end of transition if exist</param>
		public void Pop(ScreenTransition transition, bool doDispose = true)
		{
			PopContextCommand command = new ScreenContextCommands.PopContextCommand(transition, this, doDispose);
			this.pendingCommands.Add(command);
		}

		/// <summary>
		/// Find a context by the name
		/// </summary>
		/// <param name="name">Context name</param>
		/// <returns>ScreenContext finded</returns>
		public ScreenContext FindContextByName(string name)
		{
			// Returns the first match from the bottom of the stack, or null when nothing matches.
			ScreenContext result = null;

			for (int i = 0; i < this.historyContext.Count; i++)
			{
				var item = this.historyContext[i];
				if (item.Name == name)
				{
					result = item;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Set the diagnostics view State
		/// </summary>
		public void SetDiagnosticsActive(bool value)
		{
			// The sprite batch and diagnostics are created once, on the first activation; turning
			// diagnostics off later keeps them alive.
			if (value && this.spriteBatch == null)
			{
				this.spriteBatch = new SpriteBatch(this.graphicsDevice);
				this.diagnosticsManager = new Diagnostics();
				this.diagnosticsManager.BaseInitialize();
			}

			this.showDiagnostics = value;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal void ToExecute(ScreenContext nextContext, ScreenTransition transition, bool doDispose)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("ScreenContextManager has been disposed.");
			}

			if (nextContext == null)
			{
				throw new NullReferenceException("ScreenContext can not be null.");
			}

			// A request that arrives while a transition is running is dropped silently, because
			// its command has already been removed from the queue.
			if (this.CurrentTransition != null)
			{
				return;
			}

			if (transition == null)
			{
				this.CurrentTransition = new SingleTransition();
			}
			else
			{
				this.CurrentTransition = transition;
			}

			if (this.historyContext.Count > 0)
			{
				// Every context on the stack becomes a transition source. With an empty stack the
				// sources stay null, and SingleTransition checks for that.
				this.CurrentTransition.SetSources(this.historyContext, 0, this.historyContext.Count);
			}

			this.CurrentTransition.Target = nextContext;

			// Every old context is queued for removal; its scenes are ended later in Draw, except
			// scenes shared with the new context.
			foreach (ScreenContext context in this.historyContext)
			{
				this.screenContextToRemove.Add(new Tuple<bool, ScreenContext>(doDispose, context));
			}

			this.historyContext.Clear();
			this.historyContext.Add(nextContext);

			// The new context's scenes are started now, so they can update during the transition.
			this.InitializeScreenContext(this.CurrentContext);
		}

		internal void PopExecute(ScreenTransition transition, bool doDispose)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("ScreenContextManager has been disposed.");
			}

			// At least one context must stay under the popped one, so popping the last context
			// throws.
			if (this.historyContext.Count <= 1)
			{
				throw new InvalidOperationException("You can not pop when only exists one sceneContext");
			}

			if (this.CurrentTransition != null)
			{
				return;
			}

			if (transition == null)
			{
				this.CurrentTransition = new SingleTransition();
			}
			else
			{
				this.CurrentTransition = transition;
			}

			this.CurrentTransition.IsReverse = true;

			// The sources exclude the top context, and the target is the top context that is about
			// to be removed; with IsReverse set, the animation runs backward and reveals the
			// context underneath.
			this.CurrentTransition.SetSources(this.historyContext, 0, this.historyContext.Count - 1);
			this.CurrentTransition.Target = this.historyContext[this.historyContext.Count - 1];

			this.screenContextToRemove.Add(new Tuple<bool, ScreenContext>(doDispose, this.CurrentContext));
			this.historyContext.RemoveAt(this.historyContext.Count - 1);

			// After the pop, CurrentContext is the context that was underneath, and its scenes are
			// resumed.
			this.CurrentContext.ResumeScenes();
		}

		internal void PushExecute(ScreenContext nextContext, ScreenTransition transition)
		{
			if (disposed)
			{
				throw new ObjectDisposedException("ScreenContextManager has been disposed.");
			}

			if (nextContext == null)
			{
				throw new NullReferenceException("ScreenContext can not be null.");
			}

			if (this.CurrentTransition != null)
			{
				return;
			}

			if (transition == null)
			{
				this.CurrentTransition = new SingleTransition();
			}
			else
			{
				this.CurrentTransition = transition;
			}

			this.CurrentTransition.IsReverse = false;

			if (this.historyContext.Count > 0)
			{
				this.CurrentTransition.SetSources(this.historyContext, 0, this.historyContext.Count);
			}

			this.CurrentTransition.Target = nextContext;
			// Contexts below the new one stay on the stack; the one directly below is paused only
			// when the transition ends in Draw.
			this.historyContext.Add(nextContext);

			this.InitializeScreenContext(this.CurrentContext);
		}

		internal void Update(TimeSpan gameTime)
		{
			// Perform commands
			if (this.pendingCommands.Count > 0)
			{
				// Only one command runs per frame, so for example three queued pushes take three
				// frames. A command that arrives during a transition is dropped, not retried.
				var command = this.pendingCommands[0];
				command.Execute();
				this.pendingCommands.RemoveAt(0);
			}

			if (historyContext.Count == 0)
			{
				return;
			}

			if (showDiagnostics)
			{
				diagnosticsManager.Update(gameTime);
			}

			// Without a transition, every context on the stack is updated, background contexts
			// included. During a transition, the transition decides what gets updated.
			if (this.currentTransition == null)
			{
				for (int i = 0; i < this.historyContext.Count; i++)
				{
					this.historyContext[i].Update(gameTime);
				}
			}
			else
			{
				this.currentTransition.BaseUpdate(gameTime);

				// SingleTransition has a zero duration, so after one update the countdown is at or
				// below zero and Draw ends the transition in the same frame.
				this.elapseTime -= gameTime;
			}
		}

		internal void Draw(TimeSpan gameTime)
		{
			if (this.historyContext.Count == 0)
			{
				return;
			}

			if (this.currentTransition == null)
			{
				// The top context is left out here and drawn last, so it appears above any
				// background contexts that are drawn.
				for (int i = 0; i < this.historyContext.Count - 1; i++)
				{
					ScreenContext context = this.historyContext[i];
					if ((context.Behavior & ScreenContextBehaviors.DrawInBackground) != 0)
					{
						context.Draw(gameTime);
					}
				}

				this.CurrentContext.Draw(gameTime);
			}
			else
			{
				// draw transition
				this.currentTransition.Draw(gameTime);

				// do Pause & End
				if (this.elapseTime <= TimeSpan.Zero)
				{
					this.currentTransition.BaseEndTransition();

					// The context directly under the new top is paused; this also runs after a
					// pop, when it pauses the context below the one that was resumed.
					if (this.historyContext.Count > 1)
					{
						this.historyContext[this.historyContext.Count - 2].PauseScenes();
					}

					foreach (Tuple<bool, ScreenContext> item in this.screenContextToRemove)
					{
						bool doDisposeItem = item.Item1;
						ScreenContext contextToDispose = item.Item2;

						// Only scenes that are not also in the new current context are ended and,
						// if requested, disposed, so a scene shared between the two contexts keeps
						// running.
						foreach (Scene scene in contextToDispose.Diff(this.CurrentContext))
						{
							scene.BaseEnd();

							if (this.OnDesactivatingScene != null)
							{
								this.OnDesactivatingScene(scene);
							}

							if (doDisposeItem)
							{
								scene.Dispose();
							}
						}
					}

					this.screenContextToRemove.Clear();

					// The transition is disposed here, so a transition instance passed in by the
					// caller must not be reused.
					this.currentTransition.Dispose();
					this.currentTransition = null;
				}
			}

			if (showDiagnostics)
			{
				this.diagnosticsManager.Draw(this.spriteBatch, gameTime);
				this.spriteBatch.Render();
				this.diagnosticsManager.Reset();
			}
		}

		private void InitializeScreenContext(ScreenContext context)
		{
			foreach (Scene scene in context.Scenes)
			{
				this.InitializeASingleScene(scene);
			}
		}

		internal void InitializeASingleScene(Scene scene)
		{
			// Checks the initialized and started flags separately, so a scene that already belongs
			// to an earlier context is neither re-initialized nor activated a second time.
			if (!scene.IsInitialized)
			{
				scene.Initialize(this.graphicsDevice);
			}

			if (!scene.IsStarted)
			{
				scene.BaseStart();

				if (this.OnActivatingScene != null)
				{
					this.OnActivatingScene(scene);
				}
			}
		}

		private bool Contains(Scene scene)
		{
			bool result = false;

			foreach (var item in historyContext.ToArray())
			{
				if (item.Scenes.Contains(scene))
				{
					result = true;
					break;
				}
			}

			return result;
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (this.diagnosticsManager != null)
					{
						this.diagnosticsManager.Dispose();
					}

					// Only contexts still on the stack are disposed; contexts waiting in the
					// removal list are not.
					for (int i = 0; i < this.historyContext.Count; i++)
					{
						this.historyContext[i].Dispose();
					}

					this.historyContext.Clear();
				}

				disposed = true;
			}
		}
	}
}
