/*
 * Builds a 3D preview of a model asset: the first exported output is loaded as an InternalModel,
 * its hierarchy is placed under a "Model" entity, a floor grid is added, and a camera with two
 * directional lights hangs under a pivot that carries BoundingBoxBehavior and RotatingBehavior.
 * Once Start runs, Play, Update, Stop and Frame commands and AnimationMessage arrive through the
 * editor messenger and are routed to the Animation3D found in the model hierarchy. The fields
 * isPlaying, min and max remember the last played range, so a repeated Play with the same range
 * resumes instead of restarting. End unregisters the five handlers that Start registers.
 */
namespace WaveAssetViewer.Viewport.Scenes
{
    using System.Linq;
    using WaveAssetViewer.Viewport.Commands;
    using WaveAssetViewer.Viewport.Components;
    using WaveAssetViewer.Viewport.Shared.Components;
    using WaveEditor.Core;
    using WaveEditor.Core.Helpers;
    using WaveEditor.GTKUtils.Messages;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Animation;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Components.Graphics3D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models;
    using WaveEngine.Framework.Models.Assets;
    using WaveEngine.Framework.Models.Profiles;
    using WaveEngine.Framework.Services;
    using WaveEngine.Materials;
    using WaveMaterialEditor.Viewport.Behaviors;

    /// <summary>
    /// Represents a model scene.
    /// </summary>
    public class ModelScene : AAssetScene
    {
        private Entity modelEntity;
        private ModelProfileModel profile;
        private Animation3D animation;
        private bool isAnimated;
        private bool isPlaying;
        private float min;
        private float max;
        private BoundingBox boundingBox;
        private InternalModel internalModel;
        private Entity grid;


        /// <inheritdoc />
        protected override bool HasThumbnail
        {
            get { return true; }
        }

        /// <inheritdoc />
        protected override void CreateScene()
        {
            base.CreateScene();

            // This ±0.3 box, running from (-0.3,-0.3,-0.3) to (0.3,0.3,0.3), is replaced by the
            // model's own bounding box once the model has loaded.
            float scale = 0.3f;
            this.boundingBox = new BoundingBox(-Vector3.One * scale, Vector3.One * scale);

            var modelAsset = this.ExportInfo.AssetInfo.Asset as ModelAssetModel;
            // The asset is expected to be a ModelAssetModel with at least one profile, because
            // only Profiles[0] is read.
            this.profile = modelAsset.Profiles[0] as ModelProfileModel;

            var defaultMaterial = new StandardMaterial(Color.White, DefaultLayers.Opaque);
            defaultMaterial.AmbientColor = new Color(0.2f, 0.2f, 0.2f);

            var mainLightRotation = new Vector3(1, -2.3f, 0f);
            var fillLightRotation = new Vector3(1, 1, 0f);

            // The container has no rotation of its own and is later parented to the camera, so
            // both lights keep the same angle relative to the view as the camera moves.
            Entity lightsContainer = new Entity().AddComponent(new Transform3D());
            Entity mainLight = new Entity("light1")
                .AddComponent(new Transform3D { Rotation = mainLightRotation })
                .AddComponent(new DirectionalLightProperties { Color = Color.White, Intensity = 2f });
            Entity fillLight = new Entity("light2")
                .AddComponent(new Transform3D { Rotation = fillLightRotation })
                .AddComponent(new DirectionalLightProperties { Color = Color.White, Intensity = 0.5f });

            lightsContainer.AddChild(mainLight);
            lightsContainer.AddChild(fillLight);

            // The flag comes from the asset metadata, not from whether an Animation3D is found
            // below, and Play, Pause and GoToFrame check only this flag.
            this.isAnimated = modelAsset.HasAnimations;
            this.isPlaying = false;

            this.modelEntity = new Entity("Model")
                .AddComponent(new Transform3D());

            this.internalModel = this.Assets.LoadAsset<InternalModel>(this.ExportInfo.Outputs.First().Path);

            this.boundingBox = this.internalModel.BoundingBox;

            var modelEntityTmp = this.internalModel.InstantiateModelHierarchy();
            // This is null when the instantiated hierarchy has no Animation3D;
            // AnimationCommandExecute and UpdateCommandExecute test for that case.
            this.animation = modelEntityTmp.FindComponent<Animation3D>();

            if (this.animation != null)
            {
                // Automatic playback is turned off, so the animation only starts when a
                // PlayCommand reaches Play.
                this.animation.PlayAutomatically = false;
            }

            this.modelEntity.AddChild(modelEntityTmp);

            this.EntityManager.Add(this.modelEntity);

            // Draw a floor
            this.grid = new Entity()
            .AddComponent(new Grid3DDrawable());
            this.EntityManager.Add(this.grid);

            // The hierarchy is pivot > centerBoundingBox > camera > lights, with the camera 10
            // units along local Z. Turning the pivot therefore moves the camera and its lights
            // around the pivot's origin.
            var rotatablePivot = new Entity()
                .AddComponent(new Transform3D())
                .AddComponent(new BoundingBoxBehavior())
                .AddComponent(new RotatingBehavior());
            var centerBoundingBox = new Entity()
                .AddComponent(new Transform3D());
            rotatablePivot.AddChild(centerBoundingBox);

            var camera = new Entity("camera")
                .AddComponent(new Transform3D { LocalPosition = new Vector3(0, 0, 10) })
                .AddComponent(new Camera3D { NearPlane = 0.01f, ClearFlags = ClearFlags.All, BackgroundColor = Color.Gray, FieldOfView = 0.65f });
            camera.AddChild(lightsContainer);

            centerBoundingBox.AddChild(camera);

            // Only the pivot is added; its children, including the camera and the lights, enter
            // the scene along with it.
            this.EntityManager.Add(rotatablePivot);
         
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
            //Messages
            WaveEditorServices.MessengerService.Register<PlayCommand>(this, this.PlayCommandExecute, true);
            WaveEditorServices.MessengerService.Register<UpdateCommand>(this, this.UpdateCommandExecute, true);
            WaveEditorServices.MessengerService.Register<StopCommand>(this, this.StopCommandExecute, true);
            WaveEditorServices.MessengerService.Register<FrameCommand>(this, this.FrameCommandExecute, true);
            WaveEditorServices.MessengerService.Register<AnimationMessage>(this, this.AnimationCommandExecute, true);

            // Animation Message Navigation Panel Timeline
            WaveEditorServices.MessengerService.Send(new AnimationCommand(this.animation));
        }

        /// <inheritdoc />
        protected override void End()
        {
            base.End();

            WaveEditorServices.MessengerService.Unregister<PlayCommand>(this);
            WaveEditorServices.MessengerService.Unregister<UpdateCommand>(this);
            WaveEditorServices.MessengerService.Unregister<StopCommand>(this);
            WaveEditorServices.MessengerService.Unregister<FrameCommand>(this);
            WaveEditorServices.MessengerService.Unregister<AnimationMessage>(this);
        }

        /// <summary>
        /// The request is ignored while playing. Otherwise the named track becomes current and is
        /// stopped at once, so it is selected without running.
        /// </summary>
        private void AnimationCommandExecute(AnimationMessage command)
        {
            if (!this.isPlaying && this.animation != null)
            {
                this.animation.CurrentAnimation = command.Animation.Name;
                this.animation.StopAnimation();
            }
        }

        /// <summary>
        /// Example: Play("Take", 0, 30) called twice in a row finds isPlaying true and equal bounds
        /// on the second call and resumes. Play("Take", 0, 40) restarts through PlayAnimation
        /// instead. After Pause, isPlaying is false, so even the same range restarts. The bounds
        /// are compared with exact float equality.
        /// </summary>
        private void Play(string trackName, float minimum, float maximum)
        {
            if (this.isAnimated)
            {
                // Looping is turned back on here because GoToFrame switches it off.
                this.animation.Loop = true;

                if (this.isPlaying && this.min == minimum && this.max == maximum)
                {
                    this.animation.ResumeAnimation();
                }
                else
                {
                    this.animation.PlayAnimation(trackName, true, 0, 1f, minimum, maximum);
                }

                this.isPlaying = true;
                this.min = minimum;
                this.max = maximum;
            }
        }

        private void Pause()
        {
            if (this.isAnimated)
            {
                this.animation.StopAnimation();
                this.isPlaying = false;
            }
        }

        private void GoToFrame(int frame)
        {
            if (this.isAnimated)
            {
                // Looping is switched off while a single frame is shown; the next Play turns it
                // back on.
                this.animation.Loop = false;
                this.animation.Frame = frame;
            }
        }

        private void StopCommandExecute(StopCommand command)
        {
            this.Pause();
        }

        private void PlayCommandExecute(PlayCommand command)
        {
            this.Play(command.TrackName, command.Minimum, command.Maximum);
        }

        /// <summary>
        /// The range is changed only when the current clip is an AnimationTrackClip. The animation
        /// is stopped in every case, while isPlaying, min and max stay as they were.
        /// </summary>
        private void UpdateCommandExecute(UpdateCommand command)
        {
            if (this.animation?.Clip is AnimationTrackClip track)
            {
                track.UpdateAnimationRange(command.Minimum, command.Maximum);
            }

            this.animation?.StopAnimation();
        }

        private void FrameCommandExecute(FrameCommand command)
        {
            this.GoToFrame(command.Frame);
        }

        /// <summary>
        /// Orbits the first RotatingBehavior in the scene by (0.5, -0.2) for an angled view, and
        /// hides the grid so that only the model is drawn.
        /// </summary>
        protected override void PrepareThumbnailRender()
        {
            base.PrepareThumbnailRender();

            this.EntityManager.FindFirstComponentOfType<RotatingBehavior>().Orbit(new Vector2(0.5f, -0.2f), true);
            this.grid.IsVisible = false;
        }

        /// <summary>
        /// Draws a short axis gizmo at each entity's world transform, starting from RootNode and
        /// recursing into its children, plus a yellow line from each child's position to its
        /// parent's. Every entity in the tree must have a Transform3D.
        /// </summary>
        private class DebugBehavior : SceneBehavior
        {
            public Entity RootNode;

            public BoundingBox BoundingBox;

            protected override void ResolveDependencies()
            {
            }

            protected override void Update(System.TimeSpan gameTime)
            {
                this.DebugEntity(this.RootNode);
            }

            private void DebugEntity(Entity node)
            {
                var transform = node.FindComponent<Transform3D>();
                this.Scene.RenderManager.LineBatch3D.DrawAxis(transform.WorldTransform, 0.15f);

                foreach (var child in node.ChildEntities)
                {
                    var childTransform = child.FindComponent<Transform3D>();
                    this.Scene.RenderManager.LineBatch3D.DrawLine(childTransform.Position, transform.Position, Color.Yellow);

                    this.DebugEntity(child);
                }
            }
        }

    }


}
