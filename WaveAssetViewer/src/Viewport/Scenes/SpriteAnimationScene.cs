/*
 * Previews a sprite sheet by loading the first exported output as a SpriteSheet and drawing it
 * through a SpriteAtlas set to the first key of its sprite dictionary. When the sheet defines
 * animations, an Animation2D is attached and driven by PlayCommand, StopCommand and FrameCommand.
 * The scene starts hidden and becomes visible only when one of those commands acts on an animated
 * sheet; a SpriteSelectedMessage or a thumbnail render hides it again. UpdateSize fits the virtual
 * screen to the largest sprite rectangle. When the sheet has no texture, no sprite entity or
 * camera is created, but the message handlers are still registered.
 */
namespace WaveAssetViewer.Viewport.Scenes
{
    using System.Linq;
    using WaveAssetViewer.Viewport.Commands;
    using WaveEditor.Core;
    using WaveEditor.Core.Helpers;
    using WaveEditor.Core.Messages.AssetViewer;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Animation;
    using WaveEngine.Components.Cameras;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Components.Graphics3D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Models;
    using WaveEngine.Framework.Models.Assets;
    using WaveEngine.Framework.Models.Profiles;
    using WaveEngine.Framework.Resources;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Represents a sprite animation scene.
    /// </summary>
    public class SpriteAnimationScene : AAssetScene
    {
        private SpriteSheet spriteSheet;
        private Entity spriteEntity;
        private bool isAnimated;
        private Camera2D camera;
        private Animation2D animation2D;
        private bool isPlaying;
        private int min;
        private int max;
        private int fps;
        private Vector2 size;

        /// <inheritdoc />
        protected override bool HasThumbnail
        {
            get { return false; }
        }

        /// <summary>
        /// This requires the camera, which exists only when the sprite sheet has a texture.
        /// </summary>
        public RenderTarget Target
        {
            get { return this.camera.RenderTarget; }
        }

        /// <inheritdoc />
        protected override void CreateScene()
        {
            base.CreateScene();

            // The scene stays hidden until Play, Pause or GoToFrame calls ShowScene.
            this.IsVisible = false;

            // The editor sprite layer is registered to render after the GUI layer.
            this.RenderManager.RegisterLayerAfter(new RenderLayer(DefaultEditorLayers.SpriteLayer), DefaultLayers.GUI);
            this.spriteSheet = this.Assets.LoadAsset<SpriteSheet>(this.ExportInfo.Outputs.First().Path);
            // Any sprite animation in the sheet counts as animated, and every playback method
            // checks this flag.
            this.isAnimated = this.spriteSheet.SpriteAnimations.Count > 0;

            var texture = this.spriteSheet.Texture;

            this.isPlaying = false;

            if (texture != null)
            {
                this.spriteEntity = new Entity()
                    .AddComponent(new Transform2D()
                    {
                        DrawOrder = 0.3f,
                        Origin = Vector2.Center,
                    })
                    .AddComponent(new SpriteAtlas(this.ExportInfo.Outputs.First().Path, this.spriteSheet.SpriteDictionary.Keys.First()))
                    .AddComponent(new SpriteAtlasRenderer(DefaultLayers.Alpha));

                if (this.isAnimated)
                {
                    this.animation2D = new Animation2D();
                    this.spriteEntity.AddComponent(this.animation2D);
                }

                this.EntityManager.Add(this.spriteEntity);

                // Our camera
                var cam2d = new FixedCamera2D("camera")
                {
                    BackgroundColor = Color.Gray
                };

                // Get the internal Camera2D
                this.camera = cam2d.Entity.FindComponent<Camera2D>(true);

                this.EntityManager.Add(cam2d);

                // UpdateSize uses both the camera and spriteEntity, so it can only run inside this
                // branch.
                this.UpdateSize();
            }

            // Handlers are registered even without a texture; their effects only happen when the
            // sheet is animated.
            this.RegisterMessages();
        }

        /// <inheritdoc />
        protected override void End()
        {
            base.End();
            this.UnRegisterMessages();
        }

        private void RegisterMessages()
        {
            WaveEditorServices.MessengerService.Register<PlayCommand>(this, this.PlayCommandExecute, true);
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.StopCommandExecute, true);
            WaveEditorServices.MessengerService.Register<FrameCommand>(this, this.FrameCommandExecute, true);
            WaveEditorServices.MessengerService.Register<SpriteSelectedMessage>(this, this.SpriteSeletedExecute, true);
        }

        private void SpriteSeletedExecute(SpriteSelectedMessage obj)
        {
            this.HideScene();
        }

        private void UnRegisterMessages()
        {
            WaveEditorServices.MessengerService.Unregister<PlayCommand>(this);
            WaveEditorServices.MessengerService.Unregister<StopCommand>(this);
            WaveEditorServices.MessengerService.Unregister<FrameCommand>(this);
            WaveEditorServices.MessengerService.Unregister<SpriteSelectedMessage>(this);
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();

            // The timeline receives the Animation2D only for animated sheets; otherwise
            // animation2D is null and nothing is sent.
            if (this.isAnimated)
            {
                // We send the message. The timeline will capture the message.
                WaveEditorServices.MessengerService.Send(new Animation2DCommand(this.animation2D));
            }
        }

        private void StopCommandExecute(StopCommand command)
        {
            this.Pause();
        }

        private void PlayCommandExecute(PlayCommand command)
        {
            // The float bounds are truncated toward zero, so 2.7 becomes frame 2.
            this.Play((int)command.Minimum, (int)command.Maximum, command.FramesPerSecond);
        }

        private void FrameCommandExecute(FrameCommand command)
        {
            this.GoToFrame(command.Frame);
        }

        private void ShowScene()
        {
            this.IsVisible = true;
        }

        internal void HideScene()
        {
            this.IsVisible = false;
        }

        /// <summary>
        /// Plays the fixed track "Viewer" in a loop. Example: Play(0, 10, 12) while already playing
        /// with those same values resumes; changing any one of them, for example to fps 24,
        /// restarts through PlayAnimation. After Pause, isPlaying is false, so the same values
        /// restart as well.
        /// </summary>
        private void Play(int minimum, int maximum, int fps)
        {
            if (this.isAnimated)
            {
                if (this.isPlaying && this.min == minimum && this.max == maximum && this.fps == fps)
                {
                    this.animation2D.ResumeAnimation();
                }
                else
                {
                    this.animation2D.PlayAnimation("Viewer", minimum, maximum, true, 1f, fps);
                }

                this.isPlaying = true;
                this.min = minimum;
                this.max = maximum;
                this.fps = fps;

                // Playback makes the scene visible, which undoes the hidden state set by
                // CreateScene or by HideScene.
                this.ShowScene();
            }
        }

        private void Pause()
        {
            if (this.isAnimated)
            {
                this.animation2D.StopAnimation();
                this.isPlaying = false;

                this.ShowScene();
            }
        }

        private void GoToFrame(int frame)
        {
            if (this.isAnimated)
            {
                this.animation2D.Frame = frame;
                this.ShowScene();
            }
        }

        private void UpdateSize()
        {
            // Starting from (1,1) keeps the virtual size at least one unit per axis, even for an
            // empty sheet or zero-size sprites. Example: sprites of 32×64 and 48×16 give (48,64),
            // the largest width and the largest height, which may come from different sprites.
            var size = Vector2.One;

            foreach (var resource in this.spriteSheet.Sprites)
            {
                if (resource.Rectangle.Width > size.X)
                {
                    size.X = resource.Rectangle.Width;
                }

                if (resource.Rectangle.Height > size.Y)
                {
                    size.Y = resource.Rectangle.Height;
                }
            }

            this.size = size;

            var vm = this.VirtualScreenManager;
            // Uniform stretch without expand keeps the virtual area at exactly the sprite bounds
            // while preserving the aspect ratio.
            vm.Enabled = true;
            vm.VirtualWidth = size.X;
            vm.VirtualHeight = size.Y;
            vm.Expand = false;
            vm.Stretch = WaveEngine.Framework.Managers.StretchMode.Uniform;
            this.camera.CenterScreen();

            // Because the transform's origin is centered, placing the sprite at half the virtual
            // size puts it in the middle of the area. For (48,64) that is (24,32).
            this.spriteEntity.FindComponent<Transform2D>().LocalPosition = this.size * 0.5f;
        }

        protected override void PrepareThumbnailRender()
        {
            base.PrepareThumbnailRender();

            // No thumbnail is produced for this scene (HasThumbnail is false), and it is hidden
            // for thumbnail renders.
            this.HideScene();
          }
    }
}
