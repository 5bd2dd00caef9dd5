using System;
using System.IO;
using WaveEngine.Adapter.IO;
using Xunit;

namespace WaveEngine.Tests.Adapter
{
    /// <summary>
    /// Content paths resolve against the IO manager's location, as the editor sets it to a
    /// project's exported content and clears it when the project closes.
    /// </summary>
    public class IOManagerTests
    {
        [Fact]
        public void ContentResolvesAgainstLocationAndFallsBackToDefaultLocation()
        {
            string project = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(project, "Content"));
            File.WriteAllText(Path.Combine(project, "Content", "Scene.wpk"), "scene");

            using (var io = new IOManager(null))
            {
                io.Location = project;
                Assert.True(io.ExistsContentFile("Content/Scene.wpk"));
                using (var reader = new StreamReader(io.OpenContentFile("Content/Scene.wpk")))
                {
                    Assert.Equal("scene", reader.ReadToEnd());
                }

                io.Location = null;
                Assert.Equal(IOManager.DefaultLocation, io.Location);
                Assert.False(io.ExistsContentFile("Content/Scene.wpk"));
                Assert.ThrowsAny<IOException>(() => io.OpenContentFile("Content/Scene.wpk"));
            }

            Directory.Delete(project, true);
        }
    }
}
