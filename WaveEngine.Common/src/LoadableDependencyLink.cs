using System;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Dependencies;

namespace WaveEngine.Common
{
    /// <summary>
    /// LoadableDependencyLink to manage the dependencies.
    /// </summary>
    /// <typeparam name="T">Type of the dependency. All dependencies can be ILoadable and IDependencyObject.</typeparam>
    public class LoadableDependencyLink<T> : IDependencyLink where T : class, ILoadable, IDependencyObject
    {
        /// <summary>
        /// The source object to link.
        /// </summary>
        private readonly IDependencyObject Source;

        /// <summary>
        /// The method to call when a loadable is suscribed to a object.
        /// </summary>
        private readonly MethodInfo MethodInfo;

        /// <summary>
        /// The additional parameters passed to the update method.
        /// </summary>
        private readonly object[] Parameters;

        /// <summary>
        /// The object dependency.
        /// </summary>
        private T target;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadableDependencyLink{T}"/> class.
        /// </summary>
        /// <param name="source">Source object for the dependency link.</param>
        /// <param name="target">Target to suscribe the event.</param>
        /// <param name="methodInfo">Method to call when the invalidated event is called.</param>
        /// <param name="parameters">Additional parameters of the method.</param>
        public LoadableDependencyLink(IDependencyObject source, T target, MethodInfo methodInfo, object[] parameters)
        {
            this.Source = source;
            this.target = target;
            this.MethodInfo = methodInfo;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Gets the DependencyLinkType.
        /// </summary>
        /// <value>DependencyLinkType value.</value>
        public DependencyLinkTypes Type
        {
            get
            {
                return DependencyLinkTypes.Loadable;
            }
        }

        /// <summary>
        /// Gets or sets the dependency object.
        /// </summary>
        /// <value>The dependency object.</value>
        public T Value
        {
            get
            {
                return this.target;
            }

            set
            {
                this.SetTarget(value);
            }
        }

        /// <summary>
        /// Adds this link to the source's dependency list and subscribes to the current target's
        /// Invalidated event.
        /// </summary>
        public void Register()
        {
            var dependencies = this.Source.Dependencies.Value;
            dependencies.Add(this);
            // Setting the same target again first unhooks it; this is safe only while the target
            // is not yet hooked.
            this.SetTarget(this.target);
        }

        /// <summary>
        /// When the target is invalidated, the source's update method runs with the new loadable
        /// first, and only then is the link moved over to it.
        /// </summary>
        private void TargetInvalidated(object sender, ILoadable e)
        {
            // If e is not a T, the cast yields null, so the update method receives null and the
            // link is detached from any target.
            this.CallUpdateMethod(e as T);
            this.SetTarget(e as T);
        }

        /// <summary>
        /// Keeps exactly one subscription. The old target is unhooked from both its event and its
        /// dependency list before the new one is hooked.
        /// </summary>
        public void SetTarget(T target)
        {
            if (this.target != null)
            {
                this.target.Invalidated -= this.TargetInvalidated;
                this.target.Dependencies.Value.Remove(this);
            }

            this.target = target;
            if (this.target != null)
            {
                this.target.Invalidated += this.TargetInvalidated;
                this.target.Dependencies.Value.Add(this);
            }
        }

        /// <summary>
        /// The target is cleared before the update method runs, so the source never sees a
        /// half-detached link; caller is not used.
        /// </summary>
        public void Unregister(IDependencyObject caller)
        {
            this.SetTarget(default(T));
            var dependencies = this.Source.Dependencies.Value;
            dependencies.Remove(this);
            this.CallUpdateMethod(null);
        }

        /// <summary>
        /// The update method's first argument is the target and the stored Parameters follow. With
        /// Parameters [a, b], the call becomes (target, a, b).
        /// </summary>
        private void CallUpdateMethod(IDependencyObject target)
        {
            object[] parameters = new object[this.Parameters.Length + 1];
            parameters[0] = target;
            for (int i = 0; i < this.Parameters.Length; i++)
            {
                parameters[i+1] = this.Parameters[i];
            }

            this.MethodInfo.Invoke(this.Source, parameters);
        }

        /// <summary>
        /// Parameters are compared element by element, so a new array with the same values still
        /// counts as the same link; a null parameters argument throws.
        /// </summary>
        public bool IsTheSameLink(IDependencyObject source, MethodInfo methodInfo, object[] parameters)
        {
            return this.Source == source && this.MethodInfo == methodInfo && this.Parameters.SequenceEqual(parameters);
        }
    }
}
