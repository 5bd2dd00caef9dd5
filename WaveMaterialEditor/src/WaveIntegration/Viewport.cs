using System;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Adapter;
using WaveMaterialEditor.Viewport;

namespace WaveMaterialEditor.WaveIntegration
{
    /// <summary>
    /// Shows the material editor's game, its <see cref="GameApp"/>, through the host widget of the
    /// editor's programs. The game starts on the first frame at the widget's size, after the window
    /// has subscribed to <see cref="Initialized"/>.
    /// </summary>
    public class Viewport : FormApplicationWidget
    {
        /// <summary>
        /// Occurs when the game has been initialized.
        /// </summary>
        public event EventHandler<Game> Initialized;

        protected override FormApplication CreateApplication(int width, int height)
        {
            var gameApp = new GameApp(width, height);
            gameApp.Initialized += (sender, game) => this.Initialized?.Invoke(this, game);
            return gameApp;
        }
    }
}
