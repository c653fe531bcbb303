/*
 * Tests for the start menu, run on the shared game: before each test the root node is reset to the
 * launch menu and one frame runs. They check background texture names, button positions and the
 * menu's audio cue. They follow clicks between the start and credits screens, loading level 1 from
 * another working directory and the error when the map file is missing. A last test checks where
 * the frame rate is drawn. Private fields are read by name through Play.get.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Windows_Game_2010_01_23;
using Xunit;

namespace Windows_Game_2010_01_23.Tests
{
    [Collection("game")]
    public class MenuTests
    {
        private readonly Game1 m_game;

        public MenuTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            // xUnit makes a new instance for each test, so every test starts on a fresh launch
            // menu.
            Game1.set_root_node(m_game.launch_game_menu());
            Play.frames(m_game, 1);
        }

        private static string background(object node)
        {
            // The tests compare these names with EndsWith, so any path prefix on the texture name
            // is ignored.
            return Play.get<Texture2D>(node, "m_texture").Name;
        }

        [Fact]
        public void the_menu_has_start_and_credits_buttons_and_plays_its_cue()
        {
            GraphicalElement menu = (GraphicalElement)Play.root(m_game);
            List<GraphicalElement> buttons = Play.get<List<GraphicalElement>>(menu, "childs");

            Assert.EndsWith("GameStartMenu", background(menu));
            // The start button comes first in the children list and the credits button second.
            Assert.Equal(new[] { new Vector2(422.0f, 485.08f), new Vector2(482.96f, 563.6f) },
                buttons.Select(button => button.get_planar_position()));

            AudioEngine engine = Play.get<AudioEngine>(m_game, "m_audio_engine");
            Assert.NotNull(Play.get<WaveBank>(m_game, "m_waves"));
            List<Cue> playing = Play.get<List<Cue>>(engine, "ActiveCues");
            Assert.Contains(playing, cue => cue.Name == "signature-20");
        }

        [Fact]
        public void credits_opens_the_credits_screen_and_back_returns_to_the_menu()
        {
            ((GraphicalElement)Play.root(m_game)).ActivateClickEvent(490, 570);
            // The click at (490, 570) lies a few units past the second button's position (482.96,
            // 563.6).
            Assert.EndsWith("GameCreditsMenu", background(Play.root(m_game)));

            // Away from the Back button a click does nothing.
            ((GraphicalElement)Play.root(m_game)).ActivateClickEvent(600, 300);
            Assert.EndsWith("GameCreditsMenu", background(Play.root(m_game)));

            ((GraphicalElement)Play.root(m_game)).ActivateClickEvent(90, 640);
            Assert.EndsWith("GameStartMenu", background(Play.root(m_game)));
        }

        [Fact]
        public void start_opens_level_1_from_any_working_directory_and_fails_plainly_without_a_map()
        {
            string folder = Directory.GetCurrentDirectory();
            try
            {
                // Moving to the temp folder shows that level 1 content is found without relying on
                // the working directory; finally restores it for the rest of the collection.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                Assert.IsType<GameWrappedMap_Level_1>(Play.start_level_1(m_game));
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }

            // The map path is built from AppContext.BaseDirectory, and renaming the file makes
            // load_map throw FileNotFoundException; the file is moved back even if the assertion
            // fails.
            string map = Path.Combine(AppContext.BaseDirectory, "Content/Level1/Level1_Map3.xml");
            File.Move(map, map + ".away");
            try
            {
                Assert.Throws<FileNotFoundException>(() => m_game.load_map());
            }
            finally
            {
                File.Move(map + ".away", map);
            }
        }

        [Fact]
        public void the_frame_rate_is_drawn_in_the_bottom_right_corner()
        {
            FPS fps = m_game.Components.OfType<FPS>().Single();
            GraphicsDevice device = m_game.GraphicsDevice;
            RenderTarget2D target = new RenderTarget2D(device, 1280, 720);
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            fps.Draw(new GameTime(System.TimeSpan.FromSeconds(10), System.TimeSpan.FromSeconds(1 / 60.0)));
            device.SetRenderTarget(null);

            Color[] pixels = new Color[1280 * 720];
            target.GetData(pixels);
            int pink_right = 0, pink_left = 0;
            for (int i = 0; i < pixels.Length; ++i)
            {
                if (pixels[i] == Color.HotPink)
                {
                    // Index i is x = i % 1280, y = i / 1280; for example i = 700 * 1280 + 1000 is
                    // (1000, 700), inside the corner. Any HotPink pixel outside x > 900, y > 640
                    // counts against the test.
                    if (i % 1280 > 900 && i / 1280 > 640) pink_right++; else pink_left++;
                }
            }
            Assert.True(pink_right > 100);
            Assert.Equal(0, pink_left);
        }
    }
}
