/*
 * Checks the built game content from inside the shared game: each test hands its work to
 * GameFixture.Run, which runs it on the game's own thread and rethrows any failure. The first test
 * reads the asset list, loads every entry as the type its kind names, then checks particular
 * models' bone names, counts and positions, two effects' techniques and parameters, and one font's
 * glyphs. The second test sets the global effect and camera and draws an asteroid and a sprite
 * into a small render target. It puts those globals back afterwards, and then checks chosen pixels
 * on the test thread.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using SpaceFighter4;
using SpaceFighter4.Entities.SpaceDebris;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The content the code loads, as the content builder writes it from src/Content: every asset
    /// loads under the name the code uses, carries what the code reads from it, and draws.
    /// </summary>
    [Collection("Game")]
    public class ContentTests
    {
        private readonly GameFixture mFixture;

        public ContentTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Walks up from the test binary's folder until one holds src/Content/assets.txt. If none
        /// does, GetDirectoryName reaches null at the root and Path.Combine throws. Blank lines,
        /// "#" lines and lines starting "bone" or "child" are dropped. The rest are split on '|'
        /// and trimmed, so "texture | Foo" gives {"texture", "Foo"}.
        /// </summary>
        private static string[][] AssetList()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Content", "assets.txt")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return File.ReadAllLines(Path.Combine(dir, "src", "Content", "assets.txt"))
                .Where(l => l.Length > 0 && !l.StartsWith("#") && !l.StartsWith("bone") && !l.StartsWith("child"))
                .Select(l => l.Split('|').Select(f => f.Trim()).ToArray())
                .ToArray();
        }

        /// <summary>
        /// Matches by prefix, so "loc_gun" counts loc_gun1, loc_gun2 and so on.
        /// </summary>
        private static int Count(Model model, string prefix)
        {
            return model.Bones.Count(b => b.Name.StartsWith(prefix));
        }

        [Fact]
        public void EveryListedAssetLoadsWithWhatTheCodeReads()
        {
            mFixture.Run(() =>
            {
                ContentManager content = mFixture.Game.Content;
                string[][] assets = AssetList();
                // The number of entries left after filtering, so adding or removing an asset line
                // means changing this count.
                Assert.Equal(152, assets.Length);
                foreach (string[] asset in assets)
                {
                    switch (asset[0])
                    {
                        case "texture": content.Load<Texture2D>(asset[1]); break;
                        case "font": content.Load<SpriteFont>(asset[1]); break;
                        case "sound": content.Load<SoundEffect>(asset[1]); break;
                        case "song": content.Load<Song>(asset[1]); break;
                        case "effect": content.Load<Effect>(asset[1]); break;
                        // Any kind not matched above, including a misspelt one, is loaded as a
                        // Model.
                        default:
                            // Ship.SetLocators and the others call Name.StartsWith on every bone, and
                            // read a locator's Transform as a model-space matrix.
                            Model model = content.Load<Model>(asset[1]);
                            // Skip(1) passes over the first bone. Every other bone must sit
                            // directly under the root unless its name ends "_child", so the only
                            // nesting allowed is such child bones.
                            Assert.All(model.Bones.Skip(1), b => Assert.True(b.Parent == model.Root || b.Name.EndsWith("_child"), b.Name));
                            break;
                    }
                }

                // The player: pod mounts of each kind (the pod capacities), guns at the nose (forward
                // is -Z), at most four engine trails, a cockpit.
                Model player = content.Load<Model>("Models\\fighter9");
                // Compared element by element, in this order: 3 engine, 4 shield, 6 weapon and 6
                // special mounts.
                Assert.Equal(new[] { 3, 4, 6, 6 }, new[] { "pod_eng", "pod_shld", "pod_wep", "pod_spec" }.Select(p => Count(player, p)));
                // Assert.All passes on an empty set, so a model with no loc_gun bones also passes
                // here. The gun count itself is not checked.
                Assert.All(player.Bones.Where(b => b.Name.StartsWith("loc_gun")), b => Assert.True(b.Transform.Translation.Z < 0));
                Assert.InRange(Count(player, "loc_eng"), 1, 4);
                Assert.Equal(1, Count(player, "loc_cam"));
                Assert.True(Count(content.Load<Model>("Models\\Ships\\bomber"), "loc_cannon") > 0);
                Assert.True(Count(content.Load<Model>("Models\\turret3"), "loc_gun") > 0);

                // Capital ships: hull spheres named BS<radius>_, turrets with a child bone, a weak point.
                foreach (string name in new[] { "Models\\mediumcapship2", "Models\\Ships\\capital2", "Models\\Ships\\capital3" })
                {
                    Model ship = content.Load<Model>(name);
                    Assert.All(ship.Bones.Where(b => b.Name.StartsWith("BS")),
                        b => Assert.True(Convert.ToSingle(b.Name.Substring(2, b.Name.IndexOf("_") - 2)) > 0));
                    Assert.Contains(ship.Bones, b => b.Name.StartsWith("loc_turret") && b.Children.Count > 0);
                    Assert.Equal(1, Count(ship, "loc_weakness"));
                    Assert.Equal(1, Count(ship, "hangar"));
                }
                Model capital3 = content.Load<Model>("Models\\Ships\\capital3");
                // The bones ending in 1 and the bones ending in 2 must come in equal numbers, as
                // pairs.
                Assert.Equal(capital3.Bones.Count(b => b.Name.StartsWith("loc_gun") && b.Name.EndsWith("1")),
                    capital3.Bones.Count(b => b.Name.StartsWith("loc_gun") && b.Name.EndsWith("2")));

                // The station: body boxes (five read by index), broad phase, weak points, turrets.
                foreach (string name in new[] { "SSOuterRingSection", "SSInnerRingSection1" })
                {
                    Model ring = content.Load<Model>("Models\\SpaceStation\\" + name);
                    Assert.Equal(5, Count(ring, "loc_b_box"));
                    Assert.Contains(ring.Bones, b => b.Name.StartsWith("loc_turret") && b.Children.Count > 0);
                }
                Model shaft = content.Load<Model>("Models\\SpaceStation\\SSCentralShaft");
                // The && stops Children[0] being read on any bone but the named one, so a
                // childless bone elsewhere does not throw.
                Assert.Contains(shaft.Bones, b => b.Name == "loc_turretUp1_bone" && b.Children[0].Name == "loc_turretUp1_child");
                Assert.Equal(1, Count(shaft, "loc_hangar"));
                Assert.Equal(1, Count(content.Load<Model>("Models\\SpaceStation\\SSExtension"), "loc_weakness"));
                // Exactly one bone starting "BS", meaning one hull sphere for the asteroid.
                Assert.Equal(1, Count(content.Load<Model>("Models\\Asteroids\\roid1"), "BS"));

                // The shield is scaled from a unit sphere; laser and skybox cast their effects to
                // BasicEffect, and the skybox carries its own texture.
                Assert.Equal(1f, content.Load<Model>("Models\\sphere").Meshes[0].BoundingSphere.Radius, 3);
                Assert.IsType<BasicEffect>(content.Load<Model>("Models\\laser").Meshes[0].Effects[0]);
                // This is a plain cast with no IsType check first, so another effect type fails
                // with InvalidCastException.
                BasicEffect sky = (BasicEffect)content.Load<Model>("Models\\SkyBox").Meshes[0].Effects[0];
                Assert.True(sky.TextureEnabled && sky.Texture != null);

                Effect unun = content.Load<Effect>("Effects\\UnunShader");
                // A lookup by an absent name gives null, so each NotNull checks that the named
                // technique or parameter exists.
                Assert.NotNull(unun.Techniques["NormalMappingTechnique"]);
                Assert.All(new[] { "World", "View", "Projection", "LightDirection", "ColorTexture", "NormalMap", "GlowTexture", "GlowValue" },
                    p => Assert.NotNull(unun.Parameters[p]));
                Effect shield = content.Load<Effect>("Effects\\ShieldShader");
                Assert.NotNull(shield.Techniques["ShieldShaderTechnique"]);
                Assert.All(new[] { "World", "View", "Projection", "Direction", "Color", "Pulse" }, p => Assert.NotNull(shield.Parameters[p]));

                // Printable ASCII; the controller labels are laid out for 18-pixel lines.
                SpriteFont controllerFont = content.Load<SpriteFont>("SpriteFonts\\ControllerFont");
                // Range(32, 95) yields codes 32 through 126, space to tilde, and the font's
                // characters must match in that order.
                Assert.Equal(Enumerable.Range(32, 95).Select(c => (char)c), controllerFont.Characters);
                Assert.Equal(18, controllerFont.LineSpacing);
            });
        }

        [Fact]
        public void ModelThroughUnunShaderAndSpriteDrawIntoARenderTarget()
        {
            // Run<T> hands back the lambda's pixel array, so the asserts below run after the game
            // thread is done.
            Color[] pixels = mFixture.Run(() =>
            {
                GraphicsDevice device = mFixture.Game.GraphicsDevice;
                // The game and Globals are shared with other tests, so the effect and camera are
                // saved here and restored in finally even if drawing throws.
                Effect oldEffect = Globals.mEffect;
                Matrix oldView = Globals.mView;
                Matrix oldProjection = Globals.mProjection;
                try
                {
                    // As GameMode.Initialize sets them; then Entity.Draw sets the shader's parameters.
                    Globals.mEffect = Globals.mContentManager.Load<Effect>("Effects\\UnunShader");
                    // Aspect ratio 1 matches the square 64x64 target, with near and far planes at
                    // 10 and 20000.
                    Globals.mProjection = Matrix.CreatePerspectiveFieldOfView(Globals.mFieldOfView, 1f, 10f, 20000f);
                    Globals.mView = Matrix.CreateLookAt(new Vector3(0, 0, 100), Vector3.Zero, Vector3.Up);
                    SpaceDebris rock = new SpaceDebris(1, "Models\\Asteroids\\roid1", "Textures\\Asteroids\\AsteroidColor", Vector3.Zero, 20f);

                    // The depth buffer is what the DepthStencilState.Default set below tests the
                    // model against.
                    using (RenderTarget2D target = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24))
                    using (SpriteBatch spriteBatch = new SpriteBatch(device))
                    {
                        device.SetRenderTarget(target);
                        device.Clear(Color.Black);
                        device.DepthStencilState = DepthStencilState.Default;
                        rock.Draw(spriteBatch);
                        spriteBatch.Begin();
                        // An 8x8 white square at the target's top-left, drawn over the rock.
                        spriteBatch.Draw(mFixture.Game.Content.Load<Texture2D>("Screens\\Slider"), new Rectangle(0, 0, 8, 8), Color.White);
                        spriteBatch.End();
                        // Unbinds the target before its pixels are read back.
                        device.SetRenderTarget(null);

                        // Pixels come back row by row, so (x, y) sits at index y * 64 + x.
                        Color[] data = new Color[64 * 64];
                        target.GetData(data);
                        return data;
                    }
                }
                finally
                {
                    Globals.mEffect = oldEffect;
                    Globals.mView = oldView;
                    Globals.mProjection = oldProjection;
                }
            });

            // The lit rock fills the middle (mid-grey, brighter on the side facing the light); the
            // white sprite sits in the top-left corner (not flipped by the render target).
            Color middle = pixels[32 * 64 + 32];
            Assert.NotEqual(Color.Black, middle);
            // Equal red and green with red above 40 means the centre pixel is lit grey, not dark.
            Assert.True(middle.R > 40 && middle.R == middle.G, middle.ToString());
            // (2, 2) lies inside the 8x8 sprite. The check below at (2, 62) is in the bottom-left
            // corner and must stay black, which shows the image is not flipped vertically.
            Assert.Equal(Color.White, pixels[2 * 64 + 2]);
            Assert.Equal(Color.Black, pixels[62 * 64 + 2]);
        }
    }
}
