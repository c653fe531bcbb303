using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Windows_Game_2010_01_23;
using Windows_Game_2010_01_23.SceneGraph;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Windows_Game_2010_01_23.Tests
{
    /// <summary>
    /// One Game1 for every test, started the way Program.Main starts it, with its first frame run.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public Game1 Game { get; private set; }

        public GameFixture()
        {
            // load_map and Portal open their maps relative to the working directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Game1();
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Reads private state and drives frames and keys the way the game loop does.
    /// </summary>
    public static class Play
    {
        private const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static FieldInfo find_field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, ALL | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        public static T get<T>(object owner, string name)
        {
            return (T)find_field(owner.GetType(), name).GetValue(owner);
        }

        public static void set(object owner, string name, object value)
        {
            find_field(owner.GetType(), name).SetValue(owner, value);
        }

        public static Node root(Game1 game)
        {
            return get<Node>(game, "m_root_node");
        }

        /// <summary>
        /// Runs Game1.Update and Draw for the given number of 60 Hz frames.
        /// </summary>
        public static void frames(Game1 game, int count)
        {
            MethodInfo update = typeof(Game1).GetMethod("Update", ALL);
            MethodInfo draw = typeof(Game1).GetMethod("Draw", ALL);
            for (int i = 0; i < count; ++i)
            {
                s_total += TimeSpan.FromSeconds(1 / 60.0);
                object[] game_time = { new GameTime(s_total, TimeSpan.FromSeconds(1 / 60.0)) };
                update.Invoke(game, game_time);
                draw.Invoke(game, game_time);
                // Presenting now and then keeps the driver from piling up the frames' drawing.
                if (i % 10 == 9)
                {
                    game.GraphicsDevice.Present();
                }
            }
        }

        public static void seconds(Game1 game, float seconds)
        {
            frames(game, (int)Math.Ceiling(seconds * 60));
        }

        /// <summary>
        /// Holds or releases a key in the keyboard state that Keyboard.GetState reports.
        /// </summary>
        public static void hold(Keys key, bool down)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", ALL).GetValue(null);
            if (keys == null)
            {
                keys = new List<Keys>();
                typeof(Keyboard).GetMethod("SetKeys", ALL).Invoke(null, new object[] { keys });
            }
            keys.Remove(key);
            if (down)
            {
                keys.Add(key);
            }
        }

        public static void press(Game1 game, Keys key)
        {
            hold(key, true);
            frames(game, 1);
            hold(key, false);
            frames(game, 1);
        }

        /// <summary>
        /// Does what Player.update_controls does for a new press of a mouse button: every action
        /// bound to it is asked to start, and their combo indices decide which one runs.
        /// </summary>
        public static void click(Game1 game, Control.CombinationInputs.MouseButtons button)
        {
            Player player = get<Player>(game, "player_1");
            OrderedList<Control.CombinationInputs> inputs =
                get<OrderedList<Control.CombinationInputs>>(get<Control>(player, "m_control"), "m_input_combinations");
            for (int i = 0; i < inputs.Count; ++i)
            {
                if (inputs[i].get_mouse_buttons().Contains(button))
                {
                    player.get_character().execute_action(i, Control.CallState.NEW);
                }
            }
        }

        /// <summary>
        /// Puts the mouse cursor over a world position, as seen through the current camera.
        /// </summary>
        public static void aim(Vector2 world_position)
        {
            Vector2 screen = Global.get_camera_info().get_transformed_position(world_position);
            Mouse.SetPosition((int)screen.X, (int)screen.Y);
        }

        /// <summary>
        /// Leaves the menu through its Start button, as a left click on it does.
        /// </summary>
        public static GameWrappedMap start_level_1(Game1 game)
        {
            // A level is left only through the player's death, which brings a new player and the
            // menu.
            if (get<Player>(game, "player_1").get_character().get_attributes() != null)
            {
                Game1.player_1_character.get_attributes().set_health(0);
            }
            Game1.set_root_node(game.launch_game_menu());
            frames(game, 1);
            ((GraphicalElement)root(game)).ActivateClickEvent(430, 490);
            frames(game, 1);
            return (GameWrappedMap)root(game);
        }

        private static TimeSpan s_total = TimeSpan.Zero;
    }
}
