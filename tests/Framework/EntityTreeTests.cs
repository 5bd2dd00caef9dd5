/*
 * Builds a small entity tree under an EntityManager and checks several behaviours. It covers
 * lookup by dotted path, relative paths with [parent], Detach and Remove, and name uniqueness
 * among siblings and among root entities. Detach takes an entity out and keeps it alive. Remove
 * disposes the entity and all its descendants, and returns false once the path no longer exists.
 */
using System;
using WaveEngine.Framework;
using WaveEngine.Framework.Managers;
using Xunit;

namespace WaveEngine.Tests.Framework
{
    /// <summary>
    /// The entity tree of a scene: children, paths and removal through the entity manager.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class EntityTreeTests
    {
        [Fact]
        public void EntityManagerFindsRemovesAndDetachesByPath()
        {
            var manager = new EntityManager(new TestScene());
            var root = new Entity("Root");
            var child = new Entity("Child");
            var grandChild = new Entity("GrandChild");
            var sibling = new Entity("Sibling");
            child.AddChild(grandChild);
            root.AddChild(child).AddChild(sibling);
            manager.Add(root);

            Assert.Same(grandChild, manager.Find("Root.Child.GrandChild"));
            Assert.Equal("Root.Child.GrandChild", grandChild.EntityPath);
            // Each [parent] steps up one level, so from GrandChild two steps reach Root, whose
            // child is Sibling.
            Assert.Same(sibling, grandChild.Find("[parent].[parent].Sibling"));
            // From an entity, a leading dot and no dot both resolve the path below that entity.
            Assert.Same(grandChild, root.Find(".Child.GrandChild"));
            Assert.Same(grandChild, root.Find("Child.GrandChild"));
            Assert.Null(manager.Find("Root.Missing.GrandChild"));

            // Detach returns the entity and clears its Parent but does not dispose it, unlike
            // Remove below.
            Assert.Same(sibling, manager.Detach("Root.Sibling"));
            Assert.Null(sibling.Parent);
            Assert.False(sibling.IsDisposed);

            Assert.True(manager.Remove("Root.Child"));
            // Remove disposes the whole subtree, grandchild included.
            Assert.True(child.IsDisposed && grandChild.IsDisposed);
            Assert.Null(root.FindChild("Child"));
            Assert.Null(manager.Find("Root.Child.GrandChild"));
            // A second Remove of the same path returns false instead of throwing.
            Assert.False(manager.Remove("Root.Child"));
        }

        [Fact]
        public void NamesStayUniqueAmongSiblingsAndRoots()
        {
            var manager = new EntityManager(new TestScene());
            var root = new Entity("Root");
            var a = new Entity("A");
            var b = new Entity("B");
            root.AddChild(a).AddChild(b);
            manager.Add(root);
            manager.Add(new Entity("Other"));

            // A duplicate sibling name throws whether it comes from adding a child or renaming
            // one. Renaming a root entity to another root's name throws as well.
            Assert.Throws<InvalidOperationException>(() => root.AddChild(new Entity("A")));
            Assert.Throws<InvalidOperationException>(() => b.Name = "A");
            Assert.Throws<InvalidOperationException>(() => root.Name = "Other");

            // Renaming updates lookup: the new path resolves and the old root name no longer does.
            root.Name = "Renamed";
            b.Name = "C";
            Assert.Same(b, manager.Find("Renamed.C"));
            Assert.Null(manager.Find("Root"));
        }
    }
}
