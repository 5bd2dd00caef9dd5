/*
 * Edits the current scene of a new project the way the viewport and the entity panel do, then
 * checks the engine entities, the scene model and the saved or serialized result. The tests use
 * the static WaveEditorServices that EditorEnvironment prepares, and Dispose closes the project
 * after each test. Undo and redo of a property change reach the engine only through a
 * PropertyValueMessage handler, so the first test registers one for the duration of its edits.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Commands;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Entities;
using Xunit;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// The current scene edited through its view models as the viewport and the entity panel do,
    /// with undo and redo, and saved with the project.
    /// </summary>
    public class SceneEditingTests : IDisposable
    {
        public void Dispose()
        {
            EditorEnvironment.Close();
        }

        [Fact]
        public async Task AnEntityAndAPropertyChangeUndoneAndRedoneAreSavedInTheSceneFile()
        {
            await EditorEnvironment.NewProject("Edited");
            var scene = WaveEditorServices.ProjectService.CurrentScene;

            // The viewport creates the entity in the engine and hands its model to the scene.
            var entity = new Entity("Box").AddComponent(new Transform3D());
            // The scene keys the entity by its path, and the model wraps the same engine entity,
            // so writes through its view models land on that entity.
            scene.AddEntity(entity.EntityPath, new EntityModel(entity));
            var position = scene.FindEntity("Box").ComponentsVM.Single(c => c.Model is Transform3D).Properties["LocalPosition"];

            // The entity panel writes the value and pushes the command; undo and redo send the value back to it.
            WaveEditorServices.MessengerService.Register<PropertyValueMessage>(this, m => m.Property.Value = m.NewValue);
            try
            {
                var moved = new Vector3(1, 2, 3);
                var old = position.Value;
                // The value is written first and the command pushed afterwards, as the panel does;
                // the command keeps both values, so undo sends old (zero for a new Transform3D)
                // and redo sends moved.
                position.Value = moved;
                WaveEditorServices.UndoRedoService.Push(new PropertyValueCommand(position, old, moved));

                WaveEditorServices.UndoRedoService.Undo();
                Assert.Equal(Vector3.Zero, entity.FindComponent<Transform3D>().LocalPosition);

                WaveEditorServices.UndoRedoService.Redo();
                Assert.Equal(moved, entity.FindComponent<Transform3D>().LocalPosition);
            }
            finally
            {
                // The messenger is shared by all tests, so the handler must not outlive this one.
                WaveEditorServices.MessengerService.Unregister<PropertyValueMessage>(this);
            }

            // The pushed command marked the project as changed; SaveProject writes the scene file
            // and clears the flag.
            Assert.True(WaveEditorServices.ProjectService.MadeChanges);
            WaveEditorServices.ProjectService.SaveProject();
            Assert.False(WaveEditorServices.ProjectService.MadeChanges);

            // Reading the file back shows that the redone position (1, 2, 3) was saved, not the
            // initial zero.
            var saved = WaveEditorServices.SerializationService.Deserialize<SceneModel>(scene.FullPath);
            var box = saved.Entities.Single();
            Assert.Equal("Box", box.Name);
            Assert.Equal(new Vector3(1, 2, 3), box.Components.OfType<Transform3D>().Single().LocalPosition);
        }

        [Fact]
        public async Task AnAutoSavedSceneIsRecoveredWhenTheProjectIsOpenedAgainUnsaved()
        {
            string folder = await EditorEnvironment.NewProject("Recovered");
            var entity = new Entity("Box").AddComponent(new Transform3D());
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(entity.EntityPath, new EntityModel(entity));
            // The project itself is never saved; only the backup scene is written, and a true
            // result reports that it was.
            Assert.True(WaveEditorServices.AutoSaveService.WriteAutobackScene());

            await WaveEditorServices.ProjectService.LoadProject(Path.Combine(folder, "Recovered.weproj"), false);

            // Box exists only in the backup, so finding it after the reload shows the backup was
            // recovered.
            Assert.NotNull(WaveEditorServices.ProjectService.CurrentScene.FindEntity("Box"));
        }

        [Fact]
        public void AnEntityCopiedThroughItsJsonTextKeepsANameOutsideAscii()
        {
            EditorEnvironment.Start();
            var entity = new Entity("Señal Ω").AddComponent(new Transform3D());

            // The JSON text is what a copy of the entity passes around; the round trip has to keep
            // the ñ and Ω characters intact.
            string json = WaveEditorServices.SerializationService.SerializeEntity(new EntityModel(entity));

            Assert.Equal("Señal Ω", WaveEditorServices.SerializationService.DeserializeEntity(json).Name);
        }

        [Fact]
        public async Task RemovedAndReorderedRootEntitiesLeaveTheSceneModelInTheirOrder()
        {
            await EditorEnvironment.NewProject("Ordered");
            var scene = WaveEditorServices.ProjectService.CurrentScene;
            foreach (var name in new[] { "A", "B", "C", "D" })
            {
                var entity = new Entity(name);
                scene.AddEntity(name, new EntityModel(entity));
            }

            // Removing B leaves A, C, D; D then moves from index 2 to index 0, which gives D, A,
            // C.
            scene.RemoveEntity("B");
            scene.ReorderEntity(scene.FindEntity("D"), 0, 2);

            Assert.Equal(new[] { "D", "A", "C" }, scene.EntitiesVM.Select(e => e.Name));
            Assert.Equal(new[] { "D", "A", "C" }, scene.Model.Entities.Select(e => e.Name));
            // SerializationOrder is renumbered to match the list positions, so the saved order
            // follows what the view shows.
            Assert.Equal(new[] { 0, 1, 2 }, scene.EntitiesVM.Select(e => e.SerializationOrder));
            Assert.Null(scene.FindEntity("B"));
        }
    }
}
