using System;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Input;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;

namespace WaveTestCoreExample
{
    /// <summary>
    /// A scene with one 2D camera whose background shows the keys the game sees: red while A is
    /// down, blue otherwise. Each frame with a key down is written to the console.
    /// </summary>
    public class ExampleScene : Scene
    {
        protected override void CreateScene()
        {
            this.RenderManager.RegisterLayer(new RenderLayer(DefaultLayers.OpaqueLayer));
            var camera = new Camera2D { BackgroundColor = Color.Blue };
            this.EntityManager.Add(new Entity("Camera")
                .AddComponent(new Transform2D())
                .AddComponent(camera)
                .AddComponent(new KeysBehavior(camera)));
        }

        private class KeysBehavior : Behavior
        {
            private readonly Camera2D camera;
            private int frame;

            public KeysBehavior(Camera2D camera)
                : base("Keys")
            {
                this.camera = camera;
            }

            protected override void Update(TimeSpan gameTime)
            {
                var keyboard = WaveServices.Input.KeyboardState;
                var down = Enum.GetValues(typeof(Keys)).Cast<Keys>().Where(k => keyboard.IsKeyPressed(k)).ToList();
                this.camera.BackgroundColor = keyboard.IsKeyPressed(Keys.A) ? Color.Red : Color.Blue;
                if (down.Count > 0)
                {
                    Console.WriteLine("frame {0}: {1}", this.frame, string.Join(" ", down));
                }

                this.frame++;
            }
        }
    }
}
