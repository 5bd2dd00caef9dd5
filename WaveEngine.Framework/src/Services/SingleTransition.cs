namespace WaveEngine.Framework.Services
{
	using System;
	using WaveEngine.Common;
	using WaveEngine.Common.Graphics;

	/// <summary>
	/// Represents an immediate transition without animation.
	/// </summary>
	public class SingleTransition : ScreenTransition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SingleTransition"/> class.
		/// </summary>
		public SingleTransition() : base(TimeSpan.Zero)
		{
		}

		/// <summary>
		/// Initializes this sceneContext transition class
		/// </summary>
		protected internal override void Initialize()
		{
		}

		/// <inheritdoc/>
		protected internal override void Update(TimeSpan gameTime)
		{
			// Sources are updated only when their behavior flags allow updating in the background;
			// the target is always updated.
			if (this.Sources != null)
			{
				for (int i = 0; i < this.Sources.Length; i++)
				{
					ScreenContext item = this.Sources[i];
					if ((item.Behavior & ScreenContextBehaviors.UpdateInBackground) != 0)
					{
						item.Update(gameTime);
					}
				}
			}

			if (this.Target != null)
			{
				this.Target.Update(gameTime);
			}
		}

		/// <inheritdoc/>
		protected internal override void Draw(TimeSpan gameTime)
		{
			// Sources are drawn only when their behavior flags allow drawing in the background,
			// and the target is drawn last, on top.
			if (this.Sources != null)
			{
				for (int i = 0; i < this.Sources.Length; i++)
				{
					ScreenContext item = this.Sources[i];
					if ((item.Behavior & ScreenContextBehaviors.DrawInBackground) != 0)
					{
						item.Draw(gameTime);
					}
				}
			}

			if (this.Target != null)
			{
				this.Target.Draw(gameTime);
			}
		}

		/// <inheritdoc/>
		protected internal override void Dispose(bool disposing)
		{
		}
	}
}
