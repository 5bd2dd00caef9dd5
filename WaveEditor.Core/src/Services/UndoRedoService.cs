namespace WaveEditor.Core.Services
{
    using System;
    using System.Collections.Generic;
    using Commands;
    using Helpers;

    /// <summary>
    /// Undo/Redo service
    /// </summary>
    public class UndoRedoService
    {
        /// <summary>
        /// Stack for the undo operations
        /// </summary>
        private CustomStack<BaseCommand> undoStack = new CustomStack<BaseCommand>();

        /// <summary>
        /// Stack for the redo operations
        /// </summary>
        private CustomStack<BaseCommand> redoStack = new CustomStack<BaseCommand>();

        /// <summary>
        /// The stacks capacity
        /// </summary>
        private int limit = 10;

        /// <summary>
        /// Gets or sets the stacks capacity
        /// </summary>
        public int Limit
        {
            get
            {
                return this.limit;
            }

            // Changing the capacity discards both histories rather than trimming them to the new
            // size.
            set
            {
                this.limit = value;
                this.ClearStack();
            }
        }

        /// <summary>
        /// Gets the number of undo commands avaiable
        /// </summary>
        public int UndoCount
        {
            get
            {
                return this.undoStack.Count;
            }
        }

        /// <summary>
        /// Gets the number of redo commands avaiable
        /// </summary>
        public int RedoCount
        {
            get
            {
                return this.redoStack.Count;
            }
        }

        public UndoRedoService()
        {
            var configService = WaveEditorServices.ConfigurationService;
            if (configService != null)
            {
                var capacity = configService.GetPreferenceProperty("UndoRedoCapacity");
                if (capacity != null)
                {
                    // The preference is unboxed directly, so a stored value that is not a boxed
                    // int throws here; zero or negative values keep the default of 10.
                    var limitCapacity = (int)capacity;
                    if (limitCapacity > 0)
                    {
                        this.limit = limitCapacity;
                    }
                }
            }

            var project = WaveEditorServices.ProjectService;
            if (project != null)
            {
                // History is dropped whenever the project or scene changes, since stored commands
                // refer to the previous scene's objects.
                project.OnProjectLoading += (object o, EventArgs e) => this.ClearStack();
                project.OnProjectClosed += (object o, EventArgs e) => this.ClearStack();
                project.OnSceneChanged += (object o, EventArgs e) => this.ClearStack();
            }
        }

        /// <summary>
        /// Saves a command on the undo stack. Clears the redo stack.
        /// </summary>
        /// <param name="command">The command to push</param>
        public void Push(BaseCommand command)
        {
            // At capacity the oldest command is evicted and disposed, so the undo history keeps at
            // most Limit entries.
            if (this.undoStack.Count == this.Limit)
            {
                BaseCommand oldestCommand = this.undoStack.RemoveOldest();
                if (oldestCommand != null)
                {
                    oldestCommand.Dispose();
                }
            }

            this.undoStack.Push(command);
            // A new action invalidates every redoable command, so the redo history is emptied
            // without disposing those commands.
            this.redoStack.Clear();

            // Push, Undo and Redo all assume ProjectService and LogService are set; a missing
            // service throws NullReferenceException.
            WaveEditorServices.ProjectService.MadeChanges = true;

            WaveEditorServices.LogService.WriteDebug("SERV", string.Format("{0} {1} {2} - Stacks: {3}", "PUSH", "called for type", command.GetType().Name, this.ToString()));
        }

        /// <summary>
        /// Executes the command on the undo stack and adds it to the redo stack
        /// </summary>
        public void Undo()
        {
            // Does nothing on an empty history. If command.Undo throws, the command has already
            // been popped and is lost from both stacks.
            if (this.undoStack.Count > 0)
            {
                BaseCommand command = this.undoStack.Pop();
                command.Undo();
                this.redoStack.Push(command);

                WaveEditorServices.ProjectService.MadeChanges = true;
                WaveEditorServices.LogService.WriteDebug("SERV", string.Format("{0} {1} {2} - Stacks: {3}", "UNDO", "called for type", command.GetType().Name, this.ToString()));
            }
        }

        /// <summary>
        /// Executes the command on the redo stack and adds it to the undo stack
        /// </summary>
        public void Redo()
        {
            if (this.redoStack.Count > 0)
            {
                BaseCommand command = this.redoStack.Pop();
                command.Redo();
                // No capacity check is made here, so redoing does not evict from the undo history.
                this.undoStack.Push(command);

                WaveEditorServices.ProjectService.MadeChanges = true;
                WaveEditorServices.LogService.WriteDebug("SERV", string.Format("{0} {1} {2} - Stacks: {3}", "REDO", "called for type", command.GetType().Name, this.ToString()));
            }
        }

        /// <summary>
        /// Clears the undo/redo history, if applicable
        /// </summary>
        public void ClearStack()
        {
            this.Reset();
        }

        /// <summary>
        /// Cleared commands are not disposed, unlike those evicted in Push.
        /// </summary>
        private void Reset()
        {
            this.undoStack.Clear();
            this.redoStack.Clear();
        }

        public override string ToString()
        {
            return string.Format("UndoCount={0}, RedoCount={1}", this.UndoCount, this.RedoCount);
        }
    }
}
