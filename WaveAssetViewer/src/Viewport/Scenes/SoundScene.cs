/*
 * Previews a sound asset by registering a new SoundBank with the global sound player, adding the
 * first exported output to it as a SoundInfo, and showing a sound icon sprite under a fixed 2D
 * camera in a 300×300 virtual screen. PlayCommand and StopCommand from the editor messenger drive
 * playback. Each Play stops the previous instance first and hands the new SoundInstance to a
 * SoundSceneBehavior that runs after update. OnStopped broadcasts a StopCommand, which this scene
 * also receives. End stops playback, disposes the bank and unregisters both handlers.
 */
namespace WaveAssetViewer.Viewport.Scenes
{
    using System.Linq;
    using WaveAssetViewer.Viewport.Commands;
    using WaveAssetViewer.Viewport.Components;
    using WaveAssetViewer.Viewport.Resources;
    using WaveEditor.Core;
    using WaveEditor.Exporter.Utils;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Common.Media;
  
    using WaveEngine.Components.Cameras;
    using WaveEngine.Components.Graphics2D;
    
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models;
    using WaveEngine.Framework.Models.Profiles;
    
    using WaveEngine.Framework.Services;
    using WaveEngine.Framework.Sound;



    /// <summary>
    /// Represents a sound scene.
    /// </summary>
    public class SoundScene : AAssetScene
    {
        private Entity textureEntity;
        private SoundInfo sound;
        private SoundInstance soundInstance;
        private SoundBank soundBank;
        public bool Loop;

        private SoundSceneBehavior sceneBehavior;
     

        /// <inheritdoc />
        protected override void CreateScene()
        {
            base.CreateScene();
            this.sceneBehavior = new SoundSceneBehavior();
            // The behavior runs in the PostUpdate stage and receives each new SoundInstance from
            // Play.
            this.AddSceneBehavior(this.sceneBehavior, SceneBehavior.Order.PostUpdate);

            this.soundBank = new SoundBank();
            // The bank stays registered for the life of the scene, and End disposes of it.
            WaveServices.SoundPlayer.RegisterSoundBank(this.soundBank);

            this.sound = new SoundInfo(this.ExportInfo.Outputs.First().Path);
            this.soundBank.Add(this.sound);

            var mcamera = new FixedCamera2D("camera", Vector2.Zero)
            {
                ClearFlags = ClearFlags.DepthAndStencil
            };
            this.EntityManager.Add(mcamera);

            // With an origin of 0.5 the icon is centered on its position rather than hanging from
            // its top-left corner.
            this.textureEntity = new Entity()
                .AddComponent(new Transform2D()
                {
                    Origin = Vector2.One * 0.5f
                })
                .AddComponent(new Sprite(ViewportResources.Sound))
                .AddComponent(new SpriteRenderer());

            this.EntityManager.Add(this.textureEntity);

            // A 300×300 virtual area with uniform stretch keeps the icon's proportions whatever
            // the viewport size.
            this.VirtualScreenManager.Activate(300, 300, WaveEngine.Framework.Managers.StretchMode.Uniform, false);

            // Messages
            WaveEditorServices.MessengerService.Register<PlayCommand>(this, this.PlayCommandExecute, true);
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.StopCommandExecute, true);
        }

        /// <inheritdoc />
        protected override void End()
        {
            base.End();

            // Playback is stopped before the bank holding the sound is disposed.
            this.Stop();
            this.soundBank.Dispose();

            WaveEditorServices.MessengerService.Unregister<PlayCommand>(this);
            WaveEditorServices.MessengerService.Unregister<StopCommand>(this);
        }

        private void PlayCommandExecute(PlayCommand command)
        {
            // Only the command's Loop flag is used, and playback always starts with a time of 0.
            this.Play(0, command.Loop);
        }

        private void StopCommandExecute(StopCommand command)
        {
            this.Stop();
           
        }

        public void Play(float time = 0f, bool loop = false)
        {
            
            // Stopping first means at most one instance started by this scene is playing at a
            // time.
            this.Stop();
            // Plays at volume 1, and the returned instance is kept so that Stop can halt it later.
            this.soundInstance = WaveServices.SoundPlayer.Play(this.sound, 1, loop);
            this.sceneBehavior.SoundInstance = this.soundInstance;
        }

        public void Stop()
        {
            // soundInstance is null until the first Play, so Stop does nothing before then.
            if(soundInstance != null)
            {
                this.soundInstance.Stop();
            }
           
        }

        internal void OnStopped()
        {
            // The StopCommand goes out through the messenger, which also reaches this scene's own
            // StopCommandExecute.
            WaveEditorServices.MessengerService.Send(new StopCommand());
        }
    }
}
