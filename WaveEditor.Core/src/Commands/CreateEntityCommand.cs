/*
 * Undo and redo for creating an entity, keyed by its path in the scene and its JSON form. Redo
 * asks, through the messenger, for the entity to be rebuilt from that JSON at that path. Undo
 * looks the path up in the current scene and, when the entity exists, sends a request to remove
 * it. If the entity is not found, or Redo gets no CreateInfo, the command only writes a debug log
 * line.
 */
using System.Collections.Generic;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework;

namespace WaveEditor.Core.Commands
{
    public class CreateEntityCommand : BaseCommand
    {
        public struct CreateInfo
        {
            public string EntityPath;
            public string JsonEntity;
        }

        public CreateEntityCommand(CreateInfo param)
            : base(param)
        {
        }

        public override void Redo()
        {
            // CreateInfo is a struct stored boxed in param, so after Dispose sets param to null
            // this test fails and Redo logs instead of sending.
            if (param is CreateInfo)
            {
                var createInfo = (CreateInfo)param;
                WaveEditorServices.MessengerService.Send<RecreateEntityMessage>(new RecreateEntityMessage(createInfo.EntityPath, createInfo.JsonEntity));
            }
            else
            {
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "Cannot Redo command complete because Entity is null");
            }
        }

        public override void Undo()
        {
            if (param is CreateInfo)
            {
                var createInfo = (CreateInfo)param;

                //// Search entity
                if (WaveEditorServices.ProjectService.CurrentScene.FindEntity(createInfo.EntityPath) != null)
                {
                    // RemoveEntityMessage takes a list of paths, so the single path is wrapped in
                    // a one-item list.
                    List<string> entityPathsToRemove = new List<string>() { createInfo.EntityPath };
                    WaveEditorServices.MessengerService.Send<RemoveEntityMessage>(new RemoveEntityMessage(entityPathsToRemove));
                }
                else
                {
                    WaveEditorServices.LogService.WriteDebug(this.GetType().Name, "Cannot Undo command complete because Entity is null");
                }
            }
        }
    }
}
