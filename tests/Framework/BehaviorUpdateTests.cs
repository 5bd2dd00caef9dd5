/*
 * Builds a parent entity with two recording behaviors and a child with one, adds it to an
 * initialized scene, and steps the scene three times, comparing the shared log after each step.
 * The tests check three things. Updates run by Order, not by the order the behaviors were added.
 * Deactivating the parent silences the child as well. Removing the component type from the parent
 * leaves only the child's update.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Framework;
using Xunit;

namespace WaveEngine.Tests.Framework
{
    /// <summary>
    /// Behaviors are updated by the scene's behavior manager in ascending order, only while
    /// they and their entity tree are active.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class BehaviorUpdateTests
    {
        [Fact]
        public void BehaviorsUpdateInOrderWhileActive()
        {
            var log = new List<string>();
            var scene = FrameworkEnvironment.CreateInitializedScene();
            var parent = new Entity("Parent")
                .AddComponent(new RecordingBehavior("second", 2, log))
                .AddComponent(new RecordingBehavior("first", 1, log));
            var child = new Entity("Child").AddComponent(new RecordingBehavior("third", 3, log));
            parent.AddChild(child);
            scene.EntityManager.Add(parent);

            scene.NextStep(TimeSpan.FromMilliseconds(16));
            Assert.Equal(new[] { "first", "second", "third" }, log);

            log.Clear();
            parent.IsActive = false;
            scene.NextStep(TimeSpan.FromMilliseconds(16));
            // The child's own IsActive is never changed; it stops logging only because its parent
            // is inactive.
            Assert.Empty(log);

            parent.IsActive = true;
            // The following assert expects only "third", so this call must remove both of the
            // parent's RecordingBehaviors.
            parent.RemoveComponent<RecordingBehavior>();
            scene.NextStep(TimeSpan.FromMilliseconds(16));
            Assert.Equal(new[] { "third" }, log);
        }

        private class RecordingBehavior : Behavior
        {
            private readonly List<string> log;

            /// <summary>
            /// The name passed to the base becomes Name, which Update writes to the log.
            /// </summary>
            public RecordingBehavior(string name, float order, List<string> log)
                : base(name)
            {
                this.Order = order;
                this.log = log;
            }

            protected override void Update(TimeSpan gameTime)
            {
                this.log.Add(this.Name);
            }
        }
    }
}
