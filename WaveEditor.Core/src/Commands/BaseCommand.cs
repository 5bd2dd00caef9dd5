/*
 * Abstract undo/redo command holding one untyped parameter; subclasses cast it back in Redo and
 * Undo, and Dispose clears it.
 */
namespace WaveEditor.Core.Commands
{
    public abstract class BaseCommand
    {
        protected object param;

        public abstract void Redo();

        public abstract void Undo();

        public BaseCommand()
            : this(null)
        {
        }

        public BaseCommand(object param)
        {
            this.param = param;
        }

        public virtual void Dispose()
        {
            param = null;
        }
    }
}
