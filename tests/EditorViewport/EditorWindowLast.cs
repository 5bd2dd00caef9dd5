using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("WaveEngine.Tests.EditorViewport.EditorWindowLast", "WaveEngine.Tests")]

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// Runs the collection of the editor's main window after all the others, in their order: the
    /// window's viewport starts the editor's game in the tests' domain (its services, the
    /// foreground task scheduler, the current game), which the tests after it would find in place
    /// of their own.
    /// </summary>
    public class EditorWindowLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "EditorWindow" ? 1 : 0);
        }
    }
}
