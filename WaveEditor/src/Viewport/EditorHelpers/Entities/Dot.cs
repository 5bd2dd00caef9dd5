/*
 * A selectable 2D point handle for the editor: an entity with a circle collider, a DotBehavior and
 * a sprite. The sprite shows one texture when the dot is unselected and another when it is
 * selected. Position can be read and written in local or world terms, and Contain hit-tests a
 * point through the collider.
 */
using WaveEngine.Common.Math;

using WaveEditor.Core.Helpers;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.Resources;

using WaveEngine.Framework.Graphics;
using WaveEngine.Framework;

using WaveEngine.Components.Graphics2D;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    public class Dot : BaseDecorator
    {
        /// <summary>
        /// Shared by every Dot and used only to build entity names. The post-increment gives the
        /// first Dot the name Dot0 and leaves the counter at 1.
        /// </summary>
        private static int instance = 0;
        private readonly Texture2D disableTexture = ViewportResources.PointDisable;
        private readonly Texture2D enableTexture = ViewportResources.PointEnable;
        private bool selected;
        private Sprite sprite;
        private Transform2D transform2D;
        private EditorCircleCollider2D collider2D;

        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                // Setting the same value again does nothing, so the texture is swapped only on a
                // real change.
                if (this.selected != value)
                {
                    this.selected = value;
                    if (this.sprite != null)
                    {
                        this.sprite.Texture = (value == true) ? this.enableTexture : this.disableTexture;
                    }
                }
            }
        }

        public Vector2 LocalPosition
        {
            get
            {
                return this.transform2D.LocalPosition;
            }

            set
            {
                this.transform2D.LocalPosition = value;
            }
        }

        public Vector2 Position
        {
            get
            {
                return this.transform2D.Position;
            }

            set
            {
                this.transform2D.Position = value;
            }
        }

        /// <summary>
        /// The given position becomes the local position, so it is relative to any parent the
        /// entity is added to. The sprite starts with the disabled texture, which matches selected
        /// being false.
        /// </summary>
        public Dot(Vector2 position)
        {
            this.entity = new Entity(string.Format("Dot{0}", instance ++))
            {
                Tag = EditorScene.InnerHelperTag
            }
                .AddComponent(new Transform2D()
                {
                    Origin = Vector2.Center,
                    LocalPosition = position,
                    LocalDrawOrder = -1
                })
                .AddComponent(new EditorCircleCollider2D())
                .AddComponent(new DotBehavior())
                .AddComponent(new Sprite(this.disableTexture))
                .AddComponent(new SpriteRenderer(DefaultEditorLayers.Helper2D));

            // Components are cached once, so the properties and Contain need no lookup per call.
            this.sprite = this.entity.FindComponent<Sprite>();
            this.transform2D = this.entity.FindComponent<Transform2D>();
            this.collider2D = entity.FindComponent<EditorCircleCollider2D>();
        }

        public bool Contain(Vector2 point)
        {
            return this.collider2D.Contain(point);
        }
    }
}
