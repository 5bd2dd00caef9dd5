using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Services
{
    /// <summary>
    /// A group of scenes that the <see cref="ScreenContextManager"/> shows together. Scenes are
    /// updated and drawn in the order they were given, so the last scene is drawn on top.
    /// </summary>
    public class ScreenContext : IDisposable
    {
        /// <summary>
        /// The scenes of this context.
        /// </summary>
        private List<Scene> scenes;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenContext"/> class.
        /// </summary>
        /// <param name="scenes">The scenes, in update and draw order.</param>
        public ScreenContext(params Scene[] scenes)
        {
            this.scenes = new List<Scene>(scenes);
            this.Scenes = this.scenes.AsReadOnly();
            this.Behavior = ScreenContextBehaviors.None;
        }

        /// <summary>
        /// Gets or sets the name of the context.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets what the context does while another context is on top of it.
        /// </summary>
        public ScreenContextBehaviors Behavior { get; set; }

        /// <summary>
        /// Gets the scenes of this context.
        /// </summary>
        public ReadOnlyCollection<Scene> Scenes { get; private set; }

        /// <summary>
        /// Gets the number of scenes.
        /// </summary>
        public int Count
        {
            get { return this.scenes.Count; }
        }

        /// <summary>
        /// Gets the scene at an index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The scene.</returns>
        public Scene this[int index]
        {
            get { return this.scenes[index]; }
        }

        /// <summary>
        /// Finds the first scene of a type.
        /// </summary>
        /// <typeparam name="T">The scene type.</typeparam>
        /// <param name="isExactType">If true, only a scene of exactly that type; otherwise also a scene derived from it.</param>
        /// <returns>The scene, or null.</returns>
        public T FindScene<T>(bool isExactType = true)
            where T : Scene
        {
            Type type = typeof(T);

            for (int i = 0; i < this.scenes.Count; i++)
            {
                Scene scene = this.scenes[i];

                if (isExactType ? scene.GetType() == type : scene is T)
                {
                    return (T)scene;
                }
            }

            return null;
        }

        /// <summary>
        /// Draws the scenes of this context into a render target.
        /// </summary>
        /// <param name="renderTarget">The render target.</param>
        /// <param name="gameTime">The game time.</param>
        public void TakeSnapshot(RenderTarget renderTarget, TimeSpan gameTime)
        {
            for (int i = 0; i < this.scenes.Count; i++)
            {
                Scene scene = this.scenes[i];
                var cameras = new List<Camera>(scene.RenderManager.CameraList);
                var targets = new RenderTarget[cameras.Count];

                for (int j = 0; j < cameras.Count; j++)
                {
                    targets[j] = cameras[j].RenderTarget;
                    cameras[j].RenderTarget = renderTarget;
                }

                try
                {
                    scene.Draw(gameTime);
                }
                finally
                {
                    for (int j = 0; j < cameras.Count; j++)
                    {
                        cameras[j].RenderTarget = targets[j];
                    }
                }
            }
        }

        /// <summary>
        /// Updates the scenes.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public void Update(TimeSpan gameTime)
        {
            for (int i = 0; i < this.scenes.Count; i++)
            {
                this.scenes[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the scenes.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public void Draw(TimeSpan gameTime)
        {
            for (int i = 0; i < this.scenes.Count; i++)
            {
                this.scenes[i].Draw(gameTime);
            }
        }

        /// <summary>
        /// Disposes the scenes of this context.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < this.scenes.Count; i++)
            {
                this.scenes[i].Dispose();
            }
        }

        /// <summary>
        /// Pauses the scenes.
        /// </summary>
        internal void PauseScenes()
        {
            for (int i = 0; i < this.scenes.Count; i++)
            {
                this.scenes[i].Pause();
            }
        }

        /// <summary>
        /// Resumes the scenes.
        /// </summary>
        internal void ResumeScenes()
        {
            for (int i = 0; i < this.scenes.Count; i++)
            {
                this.scenes[i].Resume();
            }
        }

        /// <summary>
        /// Gets the scenes of this context that another context does not hold.
        /// </summary>
        /// <param name="other">The other context, or null.</param>
        /// <returns>The scenes only this context holds.</returns>
        internal IEnumerable<Scene> Diff(ScreenContext other)
        {
            var result = new List<Scene>();

            for (int i = 0; i < this.scenes.Count; i++)
            {
                Scene scene = this.scenes[i];

                if (other == null || !other.scenes.Contains(scene))
                {
                    result.Add(scene);
                }
            }

            return result;
        }
    }
}
