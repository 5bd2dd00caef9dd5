namespace WaveAssetViewer.WaveIntegration
{
    using System;
    using WaveAssetViewer.Viewport;
    using WaveEditor.GTKUtils.Widgets;
    using WaveEngine.Adapter;

    /// <summary>
    /// The viewer's engine view: its <see cref="GameApp"/> shown through the host widget of the
    /// editor's programs. The game starts on the first frame at the widget's size, after the
    /// window has subscribed to <see cref="Initialized"/>; the mouse over the widget is the
    /// engine's mouse (a model turns while dragged).
    /// </summary>
    public class GameWidget : FormApplicationWidget
    {
        /// <summary>
        /// Raised once the game has been created and initialized.
        /// </summary>
        public event EventHandler<Game> Initialized;

        /// <inheritdoc />
        protected override FormApplication CreateApplication(int width, int height)
        {
            var gameApp = new GameApp(width, height);
            gameApp.Initialized += (s, game) => this.Initialized?.Invoke(this, game);
            return gameApp;
        }
    }
}
