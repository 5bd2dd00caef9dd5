/*
 * Adds two components to an entity and adds the entity to an initialized scene. The test checks
 * that the field marked as required is filled with the entity's own component, and that the
 * required component initializes before the one depending on it. It also checks that a replaced
 * component is picked up after RefreshDependencies. Adding a dependent component to an entity
 * already in a scene, without the required component present, throws at once.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Framework;
using Xunit;

namespace WaveEngine.Tests.Framework
{
    /// <summary>
    /// Required components are resolved when the entity joins an initialized scene, and
    /// initialized after the components they require.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class ComponentDependencyTests
    {
        [Fact]
        public void RequiredComponentsAreResolvedAndInitializedFirst()
        {
            var log = new List<string>();
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var dependent = new DependentComponent(log);
            var required = new RequiredComponentA(log);

            // The dependent component is added first and still initializes second.
            var entity = new Entity("E").AddComponent(dependent).AddComponent(required);
            scene.EntityManager.Add(entity);

            Assert.True(entity.IsInitialized);
            // Same rather than Equal: the field must hold the very instance that was added, not a
            // copy or a new instance.
            Assert.Same(required, dependent.Required);
            // "Dependent" rather than "Dependent without A" also shows the field was already
            // filled when Initialize ran.
            Assert.Equal(new[] { "A", "Dependent" }, log);

            // A replaced requirement is picked up when the entity refreshes its dependencies.
            var replacement = new RequiredComponentA(log);
            // RemoveComponent and AddComponent return the entity, so the calls chain; the field is
            // checked only after RefreshDependencies.
            entity.RemoveComponent(required).AddComponent(replacement).RefreshDependencies();
            Assert.Same(replacement, dependent.Required);
        }

        [Fact]
        public void MissingRequiredComponentFailsOnAttach()
        {
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var entity = new Entity("E");
            scene.EntityManager.Add(entity);

            // The entity is already in the scene, so attaching the component resolves its
            // requirement immediately; the message names the missing type.
            var ex = Assert.Throws<InvalidOperationException>(() => entity.AddComponent(new DependentComponent(new List<string>())));
            Assert.Contains("needs a RequiredComponentA component", ex.Message);
        }

        private class RequiredComponentA : Component
        {
            private readonly List<string> log;

            public RequiredComponentA(List<string> log)
            {
                this.log = log;
            }

            protected override void Initialize()
            {
                this.log.Add("A");
            }
        }

        private class DependentComponent : Component
        {
            private readonly List<string> log;

            /// <summary>
            /// Filled from a component of that type on the same entity; see the asserts above for
            /// when this happens.
            /// </summary>
            [RequiredComponent]
            public RequiredComponentA Required;

            public DependentComponent(List<string> log)
            {
                this.log = log;
            }

            protected override void Initialize()
            {
                // The log entry records whether the required field was set by the time Initialize
                // ran.
                this.log.Add(this.Required != null ? "Dependent" : "Dependent without A");
            }
        }
    }
}
