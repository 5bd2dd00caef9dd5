/*
 * Runs each scenario inside AdapterDomain and returns the results as strings, which the tests then
 * parse and assert on. One scenario creates every kind from the create messages, counting the
 * pixels each one changes, then hides it so the next kind is seen alone. It then plays the saved
 * scene and holds W to move the free camera. The other scenario builds a tileset image, two tiled
 * maps and a skeleton file, imports them, and drops them at the view's centre. It then reads pixel
 * colours, the skeleton's paths, the prompts and the scene's entity names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Viewport;
using WaveEngine.Common.Input;
using WaveEngine.Components.Cameras;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Spine;
using WaveEngine.Tests.Adapter;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The kinds that the entity hierarchy's + menu and an asset drop create, through the editor's
    /// messages on a new project in the viewport's game, each test in a domain of its own as in
    /// <see cref="ViewportTests"/>.
    /// </summary>
    public class CreateKindsTests
    {
        [Fact]
        public void EachMenuKindIsShownSavedAndPlayedAndTheFreeCameraFliesWithTheKeys()
        {
            // The result holds the changed pixels per kind, the saved scene's text, the entity
            // count while playing, and the free camera's z.
            string[] result = AdapterDomain.Run(CreateEachKindAndPlay);

            // Each kind changes the viewport when it is created.
            foreach (string shown in result[0].Split(','))
            {
                // Each entry has the form name:count, and a kind counts as shown when more than 30
                // pixels changed.
                Assert.True(int.Parse(shown.Split(':')[1]) > 30, shown + " pixels changed");
            }

            foreach (string type in new[] { "CapsuleMesh", "PyramidMesh", "TeapotMesh", "FreeCamera3DBehavior", "FreeCamera2DBehavior", "Line3D", "Line2D", ">Bezier<", ">Arc<" })
            {
                Assert.Contains(type, result[1]);
            }

            // Play loads all of them from the saved scene; W flies the free camera forward.
            Assert.Equal(22, int.Parse(result[2]));
            // Holding W for ten frames must bring the camera's z below 9.99.
            Assert.True(float.Parse(result[3]) < 9.99f, "the camera is at z " + result[3]);
        }

        [Fact]
        public void ADroppedTiledMapShowsItsTilesASkeletonMakesAnEntityAndAFailingDropShowsTheErrorPrompt()
        {
            // Returns the two pixel colours, the skeleton's paths, the joined prompts and the
            // entity names, in that order.
            string[] result = AdapterDomain.Run(DropAssets);

            // The CSV layer's red tile and, over it, the compressed layer's green one.
            Assert.Equal(new[] { "255,0,0", "0,255,0", "Content/hero.skel|Content/hero.atlas" }, result.Take(3));

            // A map whose tileset image is not in the project: the prompt tells why, no entity is
            // added, and the viewport goes on drawing.
            Assert.Equal("Error: The tileset image missing.png of broken.tmx is not an exported texture of the project.", result[3]);
            Assert.Equal("map,hero", result[4]);
        }

        private static string[] CreateEachKindAndPlay()
        {
            var app = Open();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            // Each entry pairs the entity name its message should create with the action that
            // sends it; names are the enum values in lower case, with 3D or 2D added for lines.
            var creates = new List<Tuple<string, Action>>
            {
                Tuple.Create<string, Action>("freeCamera3D", () => Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FreeCamera3D))),
            };

            foreach (CreatePrimitiveMessage.PrimitiveType primitive in Enum.GetValues(typeof(CreatePrimitiveMessage.PrimitiveType)))
            {
                creates.Add(Tuple.Create<string, Action>(primitive.ToString().ToLowerInvariant(), () => Send(app, new CreatePrimitiveMessage(primitive))));
            }

            foreach (CreateLineMessage.LineType line in Enum.GetValues(typeof(CreateLineMessage.LineType)))
            {
                creates.Add(Tuple.Create<string, Action>(line.ToString().ToLowerInvariant() + "3D", () => Send(app, new CreateLineMessage(line, true))));
            }

            // This entry switches mode and creates nothing, so Find returns null and the loop
            // records no count for it.
            creates.Add(Tuple.Create<string, Action>("2D", () => Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode2D))));
            creates.Add(Tuple.Create<string, Action>("freeCamera2D", () => Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FreeCamera2D))));
            foreach (CreateLineMessage.LineType line in Enum.GetValues(typeof(CreateLineMessage.LineType)))
            {
                creates.Add(Tuple.Create<string, Action>(line.ToString().ToLowerInvariant() + "2D", () => Send(app, new CreateLineMessage(line, false))));
            }

            // Each entity is hidden once seen, so the next one is seen alone.
            Send(app, new CreateLightMessage(CreateLightMessage.LightType.Directional));
            var shown = new List<string>();
            foreach (var create in creates)
            {
                // The before frame is copied, so it stays separate from the after frame it is
                // compared with.
                byte[] before = (byte[])Frames(app, 1).Clone();
                create.Item2();
                Entity entity = scene.EntityManager.Find(create.Item1);
                if (entity != null)
                {
                    shown.Add(create.Item1 + ":" + Changed(before, Frames(app, 1), 0, 0, Width, Height));
                    entity.IsVisible = false;
                }
            }

            foreach (var entity in creates.Select(c => scene.EntityManager.Find(c.Item1)).Where(e => e != null))
            {
                // Every created entity is shown again before the switch back to 3D and Play.
                entity.IsVisible = true;
            }

            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode3D));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Play));
            // Read after Play, whose saved scene the assertion on type names checks.
            string saved = File.ReadAllText(WaveEditorServices.ProjectService.CurrentScene.FullPath);
            var playing = WaveServices.ScreenContextManager.CurrentContext[0];

            // As the viewport panel passes a held key to the game.
            WaveServices.Input.IsEnabled = false;
            WaveServices.Input.KeyboardState.W = ButtonState.Pressed;
            Frames(app, 10);
            WaveServices.Input.KeyboardState.W = ButtonState.Release;
            var camera = playing.EntityManager.Find("freeCamera3D").FindComponent<Transform3D>();
            return new[] { string.Join(",", shown), saved, playing.EntityManager.AllEntities.Count().ToString(), camera.Position.Z.ToString() };
        }

        private static string[] DropAssets()
        {
            var app = Open();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            // A new GUID folder under the temp path keeps files from other runs out of the import.
            string source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N"))).FullName;
            using (var tiles = new Bitmap(32, 16))
            {
                for (int x = 0; x < 32; x++)
                {
                    for (int y = 0; y < 16; y++)
                    {
                        // The left 16 columns are red and the right 16 green, so tile id 1 is red
                        // and id 2 is green, each 16×16.
                        tiles.SetPixel(x, y, x < 16 ? Color.Red : Color.Lime);
                    }
                }

                tiles.Save(Path.Combine(source, "tiles.png"));
            }

            // Two layers of 2 by 2 tiles: red everywhere, and green over the top left one.
            File.WriteAllText(Path.Combine(source, "map.tmx"), Map("tiles.png", "<data encoding=\"csv\">1,1,\n1,1</data>", "<data encoding=\"base64\" compression=\"zlib\">" + Zlib(2, 0, 0, 0) + "</data>"));
            File.WriteAllText(Path.Combine(source, "broken.tmx"), Map("missing.png", "<data encoding=\"csv\">1,1,1,1</data>", string.Empty));
            File.WriteAllText(Path.Combine(source, "hero.skel"), "skeleton");
            var prompts = new List<string>();
            WaveEditorServices.MessengerService.Register<UserPromptMessage>(prompts, p => prompts.Add(p.Type + ": " + p.Message));

            // Imported as Import Asset does, and dropped in the middle of the 2D view.
            var assets = new[] { "tiles.png", "map.tmx", "hero.skel", "broken.tmx" }.Select(f => WaveEditorServices.ProjectService.AssetFolder.AddNewAsset(Path.Combine(source, f)).Result).ToList();
            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            var centre = new WaveEngine.Common.Math.Vector2(Width / 2, Height / 2);
            Send(app, new LoadAssetMessage(assets[1], centre));
            Send(app, new SelectEntityMessage(new List<string>()));
            byte[] frame = Frames(app, 2);
            // Reads the first three bytes of the pixel at offset (x, y) from the view's centre and
            // joins them with commas.
            Func<int, int, string> pixel = (x, y) => string.Join(",", frame.Skip((((Height / 2) + y) * Width * 4) + (((Width / 2) + x) * 4)).Take(3));
            // With the map dropped at the centre, (24, 24) falls in the bottom right tile, which
            // is red only, and (8, 8) falls in the top left tile, where green covers red.
            string colours = pixel(24, 24) + "|" + pixel(8, 8);
            Send(app, new LoadAssetMessage(assets[2], centre));
            var skeleton = scene.EntityManager.Find("hero").FindComponent<SkeletalAnimation>();
            // The broken map refers to an image that was never imported; the frames that follow
            // check that the drop does not stop drawing.
            Send(app, new LoadAssetMessage(assets[3], centre));
            Frames(app, 2);
            var names = WaveEditorServices.ProjectService.CurrentScene.EntitiesVM.Select(e => e.Name);
            return colours.Split('|').Concat(new[] { skeleton.SkeletonPath + "|" + skeleton.AtlasPath, string.Join("|", prompts), string.Join(",", names) }).ToArray();
        }

        private static string Map(string image, string firstLayer, string secondLayer)
        {
            // Builds a 2×2 orthogonal map of 16-pixel tiles over the 32×16 tileset, whose first
            // tile is gid 1; the second layer is left out when its text is empty.
            return "<map version=\"1.0\" orientation=\"orthogonal\" width=\"2\" height=\"2\" tilewidth=\"16\" tileheight=\"16\">"
                + "<tileset firstgid=\"1\" name=\"tiles\" tilewidth=\"16\" tileheight=\"16\"><image source=\"" + image + "\" width=\"32\" height=\"16\"/></tileset>"
                + "<layer name=\"ground\" width=\"2\" height=\"2\">" + firstLayer + "</layer>"
                + (secondLayer.Length > 0 ? "<layer name=\"top\" width=\"2\" height=\"2\">" + secondLayer + "</layer>" : string.Empty)
                + "</map>";
        }

        /// <summary>
        /// Gets tiles as TMX writes them zlib compressed: little-endian ids, a two-byte zlib header
        /// and the deflated bytes, in base64.
        /// </summary>
        internal static string Zlib(params uint[] tiles)
        {
            using (var result = new MemoryStream())
            {
                // The two header bytes that the summary names go before the deflate data, since
                // DeflateStream writes raw deflate without them.
                result.WriteByte(0x78);
                result.WriteByte(0x9C);
                // leaveOpen keeps result usable after the deflate stream is disposed, and that
                // disposal flushes the compressed bytes into it.
                using (var deflate = new DeflateStream(result, CompressionMode.Compress, true))
                {
                    foreach (uint tile in tiles)
                    {
                        // Each id becomes four bytes in the machine's byte order, which is
                        // little-endian on the common platforms.
                        deflate.Write(BitConverter.GetBytes(tile), 0, 4);
                    }
                }

                return Convert.ToBase64String(result.ToArray());
            }
        }
    }
}
