/*
 * Each test writes game content with the DataContract serializer through ProtoContent, converts it
 * with ContentConverter into a second folder, then installs the schema the converter saved and
 * reads the output back with the protobuf serializer. A proxy assembly is built once and shared.
 * Each test gets fresh content and output folders, and Dispose clears the serializer cache, the
 * schema entry and both folders. The error tests check messages for a missing prefab and an
 * unknown type. The last test compiles a small plugin to check how the proxy builder handles a
 * nested contract.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WaveEditor.ProtoExporter;
using WaveEngine.Common.Math;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Models.Settings;
using WaveEngine.Framework.Physics2D;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.ProtoExporter
{
    /// <summary>
    /// A game's data contract content converted to protobuf through proxy types built from the
    /// WaveEngine assemblies, and read back by the engine with the schema the converter saves.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class ContentConverterTests : IDisposable
    {
        /// <summary>
        /// Static and lazy, so the proxy types are built on first use and shared by every test.
        /// Build must run after AddAssemblyTypes and before Assembly is read.
        /// </summary>
        private static readonly Lazy<Assembly> ProxyAssembly = new Lazy<Assembly>(() =>
        {
            var provider = new ProxyTypesProvider();
            provider.AddAssemblyTypes(typeof(Entity).Assembly.Location);
            provider.AddAssemblyTypes(typeof(Vector3).Assembly.Location);
            provider.Build();
            return provider.Assembly;
        });

        /// <summary>
        /// Field initializers run for each test instance, so each test gets its own content and
        /// output folders.
        /// </summary>
        private readonly string content = ProtoContent.NewFolder();

        private readonly string output = ProtoContent.NewFolder();

        public void Dispose()
        {
            // Clearing the cache keeps a later test from reading with a schema loaded from this
            // test's output.
            SerializerProtobuf.CleanCache();
            FrameworkEnvironment.ContentFiles.Remove("Content/" + SerializerProtobuf.ProtoSchemaFileName);
            Directory.Delete(this.content, true);
            Directory.Delete(this.output, true);
        }

        [Fact]
        public void ConvertedContentReadsBackThroughTheSerializerFactoryAsTheSameEntityTree()
        {
            ProtoContent.WriteGame(this.content);

            new ContentConverter(ProxyAssembly.Value).Convert(this.content, this.output);

            // Must come before any Read, because the protobuf serializer reads its schema from the
            // game content.
            UseSchemaAsGameContent(this.output);
            SceneModel scene = Read<SceneModel>(this.output, ProtoContent.ScenePath);
            // Entities[0] is the hero EntityModel, which WriteGame adds before the prefab
            // instance.
            Entity hero = scene.Entities[0].Entity;
            Assert.Equal("hero", hero.Name);
            Assert.Equal(new Vector3(1, 2, 3), hero.FindComponent<Transform3D>().LocalPosition);
            // A child's EntityPath is its parent's path, a dot, then its own name.
            Assert.Equal("hero.arm", hero.FindChild("arm").EntityPath);

            Assert.True(Read<GameInfoModel>(this.output, ProtoContent.GamePath).GameSettings.OptimizeResources);
            Assert.Equal("box", Read<PrefabModel>(this.output, ProtoContent.PrefabPath).EntityModel.Name);
            Assert.Equal(ProtoContent.MaterialId, Read<MaterialModel>(this.output, ProtoContent.MaterialPath).Id);
        }

        [Fact]
        public void APrefabInstanceOverrideReplacesTheComponentItChanges()
        {
            ProtoContent.WriteGame(this.content);

            new ContentConverter(ProxyAssembly.Value).Convert(this.content, this.output);

            UseSchemaAsGameContent(this.output);
            // Entities[1] is the prefab instance that WriteGame adds second.
            var instance = Assert.IsType<PrefabInstanceModel>(Read<SceneModel>(this.output, ProtoContent.ScenePath).Entities[1]);
            // The LocalPosition override on Transform3D#0 comes back as that component removed and
            // one replacement Transform3D at (5, 5, 5).
            Assert.Equal(new[] { typeof(Transform3D).FullName + "#0" }, instance.RemovedComponents);
            Assert.Equal(new Vector3(5, 5, 5), Assert.IsType<Transform3D>(Assert.Single(instance.AdditionalComponents)).LocalPosition);
        }

        [Fact]
        public void AnOverrideOfTheSecondComponentOfATypeReplacesThatComponent()
        {
            ProtoContent.WriteGame(this.content);
            // Two colliders of the same type, so indexes #0 and #1 tell them apart.
            var prefab = new PrefabModel { EntityModel = new EntityModel(new Entity("box")
                .AddComponent(new CircleCollider2D { Radius = 1 })
                .AddComponent(new CircleCollider2D { Radius = 2 })) };
            // Overwrites the one-Transform3D prefab that WriteGame saved.
            ProtoContent.Save(prefab, this.content, ProtoContent.PrefabPath);
            var instance = PrefabInstanceModel.Factory(prefab, ProtoContent.PrefabPath);
            var overrides = (Dictionary<string, object>)typeof(PrefabInstanceModel)
                .GetField("modifiedProperties", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(instance);
            // Keys take the form type full name#component index#property, so this one changes the
            // second collider's Radius to 3.
            overrides[typeof(CircleCollider2D).FullName + "#1#Radius"] = 3f;
            var scene = new SceneModel();
            scene.Entities.Add(instance);
            // Replaces WriteGame's scene with one holding only this instance.
            ProtoContent.Save(scene, this.content, ProtoContent.ScenePath);

            new ContentConverter(ProxyAssembly.Value).Convert(this.content, this.output);

            UseSchemaAsGameContent(this.output);
            var converted = Assert.IsType<PrefabInstanceModel>(Assert.Single(Read<SceneModel>(this.output, ProtoContent.ScenePath).Entities));
            // Only the second collider is removed and replaced; the first, with Radius 1, comes
            // from the prefab unchanged.
            Assert.Equal(new[] { typeof(CircleCollider2D).FullName + "#1" }, converted.RemovedComponents);
            Assert.Equal(3f, Assert.IsType<CircleCollider2D>(Assert.Single(converted.AdditionalComponents)).Radius);
        }

        [Fact]
        public void AnInstanceOfAPrefabMissingFromTheContentStopsTheConversion()
        {
            ProtoContent.WriteGame(this.content);
            // The scene still holds an instance of the deleted prefab.
            File.Delete(Path.Combine(this.content, ProtoContent.PrefabPath));

            var error = Assert.Throws<InvalidOperationException>(() => new ContentConverter(ProxyAssembly.Value).Convert(this.content, this.output));
            // The message gives the prefab's path as the scene recorded it, relative to the
            // content folder.
            Assert.Equal("Prefab path invalid. " + ProtoContent.PrefabPath, error.Message);
        }

        [Fact]
        public void AContentTypeTheAssembliesDoNotHoldIsReportedWithTheFile()
        {
            ProtoContent.WriteGame(this.content);
            string scene = Path.Combine(this.content, ProtoContent.ScenePath);
            // Renames the i:type values that end in Transform3D to a type no scanned assembly
            // defines.
            File.WriteAllText(scene, File.ReadAllText(scene).Replace(":Transform3D\"", ":Missing3D\""));

            // Assert.Throws requires exactly Exception, not a derived type; the message names the
            // full path of the scene file.
            var error = Assert.Throws<Exception>(() => new ContentConverter(ProxyAssembly.Value).Convert(this.content, this.output));
            Assert.Equal($"Error processing the content file '{scene}'. The type 'Missing3D' cannot be found during serialization.", error.Message);
        }

        [Fact]
        public void TheMemberTypeOfANestedDataContractIsGeneratedWithIt()
        {
            // Compiled into the output folder, so Dispose deletes it.
            string plugin = Path.Combine(this.output, "Plugin.dll");
            // References the assembly that holds Vector3, which the source's WaveEngineAssembly
            // attribute needs, as the compile check below confirms.
            var parameters = new System.CodeDom.Compiler.CompilerParameters(new[] { "System.Runtime.Serialization.dll", typeof(Vector3).Assembly.Location }, plugin);
            var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "using System.Runtime.Serialization; [assembly: WaveEngine.Common.Attributes.WaveEngineAssembly] namespace Plugin { public enum Kind { A, B } "
                + "[DataContract] public class Outer { [DataContract] public class Inner { [DataMember] public Kind Kind; } } }");
            Assert.False(compiled.Errors.HasErrors);
            var provider = new ProxyTypesProvider();
            provider.AddAssemblyTypes(plugin);

            provider.Build();

            // Reflection names a nested type with '+'. The proxy field's type is Plugin.Kind, so
            // the enum was generated together with Inner.
            Assert.Equal("Plugin.Kind", provider.Assembly.GetType("Plugin.Outer+Inner").GetField("Kind").FieldType.FullName);
        }

        /// <summary>
        /// Gives the engine the converted folder's schema as its content, as a game's IOManager
        /// does. The serializer factory reaches it through the running game's application: the
        /// application of the test platform is set as the game's, since a whole
        /// <see cref="Game.Initialize"/> needs a platform adapter.
        /// </summary>
        private static void UseSchemaAsGameContent(string folder)
        {
            // Sets up a running game before its application field is read.
            FrameworkEnvironment.CreateInitializedScene();
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            // Copies the test platform's private application field into Game.Current's private
            // field of the same name.
            object application = typeof(Platform).GetField("application", Private).GetValue(WaveServices.Platform);
            typeof(Game).GetField("application", Private).SetValue(Game.Current, application);

            // Stored under "Content/" plus the schema file name, replacing any earlier entry.
            FrameworkEnvironment.ContentFiles["Content/" + SerializerProtobuf.ProtoSchemaFileName] = File.ReadAllBytes(Path.Combine(folder, SerializerProtobuf.ProtoSchemaFileName));
            // Drops any schema already loaded, so the next deserialization reads these bytes.
            SerializerProtobuf.CleanCache();
        }

        private static T Read<T>(string folder, string path)
        {
            using (var stream = File.OpenRead(Path.Combine(folder, path)))
            {
                // The serializer returns an object, which is cast to T; a wrong T throws
                // InvalidCastException.
                return (T)SerializerFactory.GetSerializer<T>(SerializationType.PROTOBUF).Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// A small game content folder written with WaveEngine.Framework's data contract serializer, as the editor
    /// saves it: a game info that asks for binary resources, a prefab, a scene with an entity tree
    /// and an instance of the prefab with one override, and a material.
    /// </summary>
    public static class ProtoContent
    {
        /// <summary>
        /// Paths are relative to the content folder; Save creates their subfolders.
        /// </summary>
        public const string GamePath = "Game.wgame";

        public const string ScenePath = "Scenes/Main.wscene";

        public const string PrefabPath = "Prefabs/Box.wpref";

        public const string MaterialPath = "Materials/Blank.wmat";

        public const string MaterialId = "blank-material";

        public static string NewFolder()
        {
            // The caller owns the folder and has to delete it; the tests do this in Dispose.
            string folder = Path.Combine(Path.GetTempPath(), "proto-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void WriteGame(string folder)
        {
            // GameSettings is set explicitly before the flag that the round-trip test reads back.
            var game = new GameInfoModel { GameSettings = new GameSettings() };
            game.GameSettings.OptimizeResources = true;
            Save(game, folder, GamePath);

            // A single Transform3D, so the instance override below addresses it as #0.
            var prefab = new PrefabModel { EntityModel = new EntityModel(new Entity("box").AddComponent(new Transform3D())) };
            Save(prefab, folder, PrefabPath);

            var scene = new SceneModel();
            scene.Entities.Add(new EntityModel(new Entity("hero")
                .AddComponent(new Transform3D { LocalPosition = new Vector3(1, 2, 3) })
                .AddChild(new Entity("arm").AddComponent(new Transform3D()))));

            // The editor records an instance's override when it saves the scene, against the
            // prefab loaded through the running game's assets.
            var instance = PrefabInstanceModel.Factory(prefab, PrefabPath);
            // modifiedProperties is a private field of PrefabInstanceModel, reached by reflection,
            // which holds the override values.
            var overrides = (Dictionary<string, object>)typeof(PrefabInstanceModel)
                .GetField("modifiedProperties", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(instance);
            overrides[typeof(Transform3D).FullName + "#0#LocalPosition"] = new Vector3(5, 5, 5);
            scene.Entities.Add(instance);
            Save(scene, folder, ScenePath);

            // The Id is what the round-trip test compares after conversion.
            Save(new MaterialModel { Id = MaterialId, Version = new Version(2, 5) }, folder, MaterialPath);
        }

        public static void Save<T>(T model, string folder, string path)
        {
            string file = Path.Combine(folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // File.Create truncates any existing file, which is how the tests overwrite
            // WriteGame's prefab and scene.
            using (var stream = File.Create(file))
            {
                SerializerFactory.GetSerializer<T>(SerializationType.DATACONTRACT).Serialize(stream, model);
            }
        }
    }
}
