using System;
using System.Reflection;
using WaveEngine.Adapter;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;

namespace WaveEngine.Tests.Adapter
{
    /// <summary>
    /// Runs a static method of a test in an application domain of its own. A game keeps its
    /// services in statics (<see cref="WaveServices"/>, <see cref="Game.Current"/>), so each game
    /// of these tests starts in a fresh domain and the services other tests registered stay as
    /// they were. The method returns plain data; the test asserts on it here.
    /// </summary>
    internal static class AdapterDomain
    {
        public static T Run<T>(Func<T> body)
        {
            // The domain stays loaded: OpenTK's SDL2 back end keeps calling into the domain that
            // first started it.
            var domain = AppDomain.CreateDomain(body.Method.Name, null, AppDomain.CurrentDomain.SetupInformation);
            var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            return (T)runner.Run(body.Method.DeclaringType.AssemblyQualifiedName, body.Method.Name);
        }

        private sealed class Runner : MarshalByRefObject
        {
            public object Run(string typeName, string methodName)
            {
                try
                {
                    return Type.GetType(typeName).GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    throw new InvalidOperationException(e.InnerException.ToString());
                }
            }
        }
    }

    /// <summary>
    /// A hosted game as the editor's programs host one: a <see cref="FormApplication"/> whose
    /// game shows the adapter example's scene.
    /// </summary>
    internal class ExampleHost : FormApplication
    {
        public ExampleHost(int width, int height)
            : base(width, height)
        {
        }

        public Game Game { get; private set; }

        public override void Initialize()
        {
            this.Game = new Game();
            this.Game.Initialize(this);
            WaveServices.ScreenContextManager.To(new ScreenContext(new AdapterExample.ExampleScene()));
        }

        public override void Update(TimeSpan elapsedTime)
        {
            this.Game.UpdateFrame(elapsedTime);
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            this.Game.DrawFrame(elapsedTime);
        }
    }
}
