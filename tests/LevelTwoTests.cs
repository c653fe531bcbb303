/*
 * Carries the game from level 1 into level 2 through a portal, then checks level 2's stones and
 * bosses. Each test enters level 1 from the menu, opens a portal beside the player with
 * mark_to_spawn, and lets frames run until the portal switches the root node to level 2.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Windows_Game_2010_01_23;
using Xunit;

namespace Windows_Game_2010_01_23.Tests
{
    [Collection("game")]
    public class LevelTwoTests
    {
        private readonly Game1 m_game;
        private readonly Entity m_player;

        /// <summary>
        /// The player is read after start_level_1, because entering a level gives a new character.
        /// </summary>
        public LevelTwoTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            Play.start_level_1(m_game);
            m_player = Game1.player_1_character;
        }

        private static List<T> on_map<T>(WrappedMap map)
        {
            return Play.get<System.Collections.IDictionary>(map, "mMapObjects").Keys.OfType<T>().ToList();
        }

        /// <summary>
        /// Opens a portal beside the player, as a key cyclop's death does.
        /// </summary>
        private Portal open_portal()
        {
            WrappedMap level_1 = (WrappedMap)Play.root(m_game);
            Portal portal = new Portal();
            // The portal is queued 100 units right of the player in the player's map and joins the
            // level on a later frame.
            level_1.mark_to_spawn(portal, level_1.get_singleton_wrapped_map_name(m_player),
                level_1.get_local_map_position(m_player) + new Vector2(100, 0));
            return portal;
        }

        private GameWrappedMap_Level_2 enter_portal()
        {
            open_portal();
            // Three seconds is more than the roughly 1.9 s the orbs need to pass 240.
            Play.seconds(m_game, 3);
            return (GameWrappedMap_Level_2)Play.root(m_game);
        }

        [Fact]
        public void walking_into_the_portal_after_its_orbs_spread_loads_level_2_and_resets_the_player()
        {
            WrappedMap level_1 = (WrappedMap)Play.root(m_game);
            // P turns on frost mode, so the reset checked at the end, back to 500 health and speed
            // 160, has something to undo.
            Play.press(m_game, Microsoft.Xna.Framework.Input.Keys.P);
            Portal portal = open_portal();

            // The orbs spread 120 units a second from 10 and reach the player 100 units away
            // first; the portal waits for them to pass 240.
            Play.seconds(m_game, 1.5f);
            // (240 − 10) / 120 ≈ 1.92 s, so at 1.5 s the portal is still in level 1 and partly
            // faded.
            Assert.Contains(portal, on_map<Portal>(level_1));
            Assert.Same(level_1, Play.root(m_game));
            Assert.True(portal.Alpha > 0 && portal.Alpha < 1);

            Play.seconds(m_game, 1);
            GameWrappedMap_Level_2 level_2 = Assert.IsType<GameWrappedMap_Level_2>(Play.root(m_game));
            Assert.Equal("Level2_Map1", level_2.get_singleton_wrapped_map_name(m_player));
            Assert.Equal(new Vector2(768, 512), level_2.get_local_map_position(m_player));
            Assert.Equal(500, m_player.get_attributes().get_health());
            Assert.Equal(160, m_player.get_attributes().get_speed());
        }

        [Fact]
        public void red_stones_wake_near_the_player_and_their_deaths_bring_ever_larger_bosses()
        {
            GameWrappedMap_Level_2 level = enter_portal();
            // Infinite health keeps the player alive through the fights below.
            m_player.get_attributes().set_health(float.PositiveInfinity);
            List<StoneRedCyclop> stones = on_map<StoneRedCyclop>(level);
            Assert.Equal(2, stones.Count);

            foreach (StoneRedCyclop stone in stones)
            {
                // Standing 250 units below each stone wakes it within three seconds.
                m_player.set_planar_position(stone.get_planar_position() + new Vector2(0, 250));
                Play.seconds(m_game, 3);
                Assert.Contains(stone.get_spawned_red_cyclop(), on_map<RedCyclop>(level));
            }
            Assert.Null(Play.get<Cyclop>(level, "mBoss"));
            Assert.All(on_map<Cyclop>(level).Where(cyclop => !(cyclop is RedCyclop)),
                cyclop => Assert.True(cyclop.GetType() == typeof(Cyclop) || cyclop is ShootingCyclop));

            foreach (StoneRedCyclop stone in stones)
            {
                stone.get_spawned_red_cyclop().handle_damage(100000);
            }
            // Once both red cyclops are dead, a first boss at scale 1.5 must be the only living
            // cyclop. Killing it brings a larger one, at scale 1.95 to 2.5.
            Play.seconds(m_game, 1);
            Cyclop boss = Play.get<Cyclop>(level, "mBoss");
            Assert.Equal(1.5f, boss.get_scale());
            Assert.Contains(boss, on_map<Cyclop>(level));
            Assert.Equal(new[] { boss }, on_map<Cyclop>(level).Where(cyclop => !cyclop.has_died()));

            boss.handle_damage(100000);
            Play.seconds(m_game, 1.5f);
            Assert.NotSame(boss, Play.get<Cyclop>(level, "mBoss"));
            Assert.InRange(Play.get<Cyclop>(level, "mBoss").get_scale(), 1.95f, 2.5f);
        }
    }
}
