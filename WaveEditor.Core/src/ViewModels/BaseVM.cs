/*
 * Holds the model a view model wraps; the constructor and the Model setter both replace it
 * directly.
 */
namespace WaveEditor.Core.ViewModels
{
    public abstract class BaseVM<T>
    {
        protected T model;

        public virtual T Model
        {
            get
            {
                return this.model;
            }

            set
            {
                this.model = value;
            }
        }

        public BaseVM(T model)
        {
            this.model = model;
        }
    }
}
