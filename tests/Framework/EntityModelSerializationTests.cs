/*
 * Turns an entity tree into an EntityModel and serializes it with the data-contract serializer for
 * the base model type. It reads the model back and rebuilds a separate entity from it, checking
 * the name, tag, visibility, activity, static flag, transform position and child path. A second
 * test checks how FindChildByRelativePath matches dotted paths, which must start with the root's
 * name.
 */
using System.IO;
using System.Linq;
using WaveEngine.Common.Math;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Entities;
using Xunit;

namespace WaveEngine.Tests.Framework
{
    /// <summary>
    /// An entity saved as an entity model through the serializer factory, as scenes and the
    /// editor's undo save it, and built again from the model that is read back.
    /// </summary>
    public class EntityModelSerializationTests
    {
        [Fact]
        public void AnEntityModelReadBackBuildsTheSameEntityTree()
        {
            var entity = new Entity("hero") { Tag = "player", IsVisible = false, IsStatic = true }
                .AddComponent(new Transform3D { LocalPosition = new Vector3(1, 2, 3) })
                .AddChild(new Entity("arm").AddComponent(new Transform3D()));
            // IsActive is set after construction, so the model must capture a value changed on a
            // live entity.
            entity.IsActive = false;

            var model = new EntityModel(entity);
            Assert.Equal(new[] { "arm" }, model.Children.Select(c => c.Name));

            // The serializer is requested for BaseEntityModel, so deserializing must still produce
            // the derived EntityModel, as the IsType check requires.
            ISerializer serializer = SerializerFactory.GetSerializer<BaseEntityModel>(SerializationType.DATACONTRACT);
            BaseEntityModel read;
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, model);
                // The stream is rewound, because Deserialize reads from the current position.
                stream.Position = 0;
                read = (BaseEntityModel)serializer.Deserialize(stream);
            }

            Assert.IsType<EntityModel>(read);
            // Entity builds a new instance from the model; NotSame confirms it is not the original
            // entity.
            Entity rebuilt = read.Entity;
            Assert.NotSame(entity, rebuilt);
            Assert.Equal("hero", rebuilt.Name);
            Assert.Equal("player", rebuilt.Tag);
            Assert.False(rebuilt.IsVisible);
            Assert.False(rebuilt.IsActive);
            Assert.True(rebuilt.IsStatic);
            Assert.Equal(new Vector3(1, 2, 3), rebuilt.FindComponent<Transform3D>().LocalPosition);
            // The child's path joins its parent's name and its own with a dot.
            Assert.Equal("hero.arm", rebuilt.FindChild("arm").EntityPath);
        }

        [Fact]
        public void ARelativePathFindsADescendantModelOnlyFromTheRootName()
        {
            var model = new EntityModel(new Entity("root").AddChild(new Entity("a").AddChild(new Entity("b"))));

            // The path starts with the root's own name. An empty path returns the model itself,
            // while a wrong root name or a missing middle segment returns null.
            Assert.Equal("b", model.FindChildByRelativePath("root.a.b").Name);
            Assert.Same(model, model.FindChildByRelativePath(string.Empty));
            Assert.Null(model.FindChildByRelativePath("other.a.b"));
            Assert.Null(model.FindChildByRelativePath("root.missing.b"));
        }
    }
}
