/*
 * Checks the editor's dependency service in both directions: the component types one type needs,
 * followed recursively, and which components already present depend on one that is about to be
 * removed.
 */
using System;
using System.Collections.Generic;
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework.Graphics;
using Xunit;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// The components that the entity panel adds with a component, and deletes with one.
    /// </summary>
    public class DependencyTests
    {
        [Fact]
        public void AComponentBringsWhatItRequiresAndTakesWhatRequiresIt()
        {
            var service = WaveEditorServices.DependencyService;

            // The result is recursive, so it holds MeshRenderer's indirect requirements as well as
            // its direct ones.
            var needed = service.GetRecursiveDependencyTypes(typeof(MeshRenderer));
            Assert.Contains(typeof(Transform3D), needed);
            Assert.Contains(typeof(MeshComponent), needed);
            Assert.Contains(typeof(MaterialComponent), needed);

            var components = new List<ComponentVM>
            {
                new ComponentVM(typeof(Transform3D)),
                new ComponentVM(typeof(CubeMesh)),
                new ComponentVM(typeof(MaterialComponent)),
                new ComponentVM(typeof(MeshRenderer)),
            };

            // MeshRenderer takes any MeshComponent, so it needs the cube.
            Assert.Equal(new List<Type> { typeof(MeshRenderer) }, service.FindDependencies(typeof(CubeMesh), components));
            // Nothing in the list requires MeshRenderer, so it can be removed by itself.
            Assert.Empty(service.FindDependencies(typeof(MeshRenderer), components));
        }
    }
}
