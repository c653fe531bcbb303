/*
 * Plays level 1 through the real game loop, frame by frame, and checks loading, walking across map
 * edges, the mouse and key actions, enemy waves, deaths and the damage rules. Every test begins in
 * the constructor, which sends the shared Game1 through the menu into a fresh level. It then
 * drives input with Play.hold, press, click and aim, advances 60 Hz frames with Play.frames and
 * seconds, and reads private level state by reflection. Time is given in seconds and turned into
 * frames by rounding up, so 0.5 s is 30 frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Windows_Game_2010_01_23;
using Xunit;
using MouseButtons = Windows_Game_2010_01_23.Control.CombinationInputs.MouseButtons;

namespace Windows_Game_2010_01_23.Tests
{
    [Collection("game")]
    public class LevelOneTests
    {
        private readonly Game1 m_game;
        private readonly GameWrappedMap m_level;
        private readonly Entity m_player;

        /// <summary>
        /// xUnit builds a new instance for each test. start_level_1 kills any current player and
        /// re-enters the level from the menu, so m_player is read only afterwards and names the new
        /// character.
        /// </summary>
        public LevelOneTests(GameFixture fixture)
        {
            m_game = fixture.Game;
            m_level = Play.start_level_1(m_game);
            m_player = Game1.player_1_character;
        }

        private IEnumerable<T> on_map<T>()
        {
            // The keys of the private mMapObjects dictionary are the objects in the level. ToList
            // takes a snapshot, so later frames do not change a list already returned.
            return Play.get<System.Collections.IDictionary>(m_level, "mMapObjects").Keys.OfType<T>().ToList();
        }

        private string map_of(Sprite sprite)
        {
            return m_level.get_singleton_wrapped_map_name(sprite);
        }

        /// <summary>
        /// Places a cyclop at an offset from the player, in the player's map.
        /// </summary>
        private Cyclop cyclop_at(Vector2 offset)
        {
            Cyclop cyclop = new Cyclop(Global.get_content_manager(), Vector3.Zero);
            // The offset is added to the player's local position and the map is the player's, so
            // the cyclop lands beside the player.
            m_level.add_entity(cyclop, map_of(m_player), m_level.get_local_map_position(m_player) + offset);
            return cyclop;
        }

        private static float distance(Sprite a, Sprite b)
        {
            return Vector2.Distance(a.get_planar_position(), b.get_planar_position());
        }

        [Fact]
        public void start_loads_five_linked_maps_with_the_player_at_the_start_position()
        {
            // Neighbors [1,0] and [1,2] are the maps the walking test reaches off the left and
            // right edges, and [0,1] is map 1 itself.
            Dictionary<string, WrappedMap.SingletonWrappedMap> maps =
                Play.get<Dictionary<string, WrappedMap.SingletonWrappedMap>>(m_level, "mMaps");
            Assert.IsType<GameWrappedMap_Level_1>(m_level);
            Assert.Equal(5, maps.Count);
            Assert.Equal("Level1_Map5", maps["Level1_Map1"].Neighbors[1, 0].Name);
            Assert.Equal("Level1_Map2", maps["Level1_Map1"].Neighbors[1, 2].Name);
            Assert.Same(maps["Level1_Map1"], maps["Level1_Map1"].Neighbors[0, 1]);

            Assert.Equal("Level1_Map1", map_of(m_player));
            Assert.Equal(new Vector2(768, 512), m_level.get_local_map_position(m_player));
            Assert.Equal(500, m_player.get_attributes().get_health());
            List<Cue> playing = Play.get<List<Cue>>(Play.get<AudioEngine>(m_game, "m_audio_engine"), "ActiveCues");
            Assert.Contains(playing, cue => cue.Name == "Snake Hips");

            // Sprites without a texture are filtered out before the texture name is read; the mist
            // is the only one whose name ends in Fog.
            Sprite mist = on_map<Sprite>().Single(sprite =>
                Play.get<Texture2D>(sprite, "m_texture") != null && Play.get<Texture2D>(sprite, "m_texture").Name.EndsWith("Fog"));
            Assert.Equal("Level1_Map3", map_of(mist));
            Assert.Equal(2, mist.get_scale());
            Assert.Equal(0.3f, mist.Alpha);
        }

        [Fact]
        public void walking_moves_the_player_and_crosses_into_the_neighbour_map()
        {
            // 0.5 s is 30 frames. At the 160 units a second that the frost test restores as normal
            // speed, that comes to 80 units, inside the 70 to 90 range.
            Vector2 start = m_player.get_planar_position();
            Play.hold(Keys.D, true);
            Play.seconds(m_game, 0.5f);
            Play.hold(Keys.D, false);
            Play.frames(m_game, 2);
            Assert.InRange(m_player.get_planar_position().X - start.X, 70, 90);
            Assert.Equal(start.Y, m_player.get_planar_position().Y);

            // Right off the right edge of map 1 is map 2, left off its left edge is map 5.
            m_player.set_planar_position(m_level.get_global_map_position("Level1_Map1", new Vector2(24 * 64 - 10, 512)));
            Play.hold(Keys.D, true);
            Play.seconds(m_game, 0.3f);
            Play.hold(Keys.D, false);
            Play.frames(m_game, 2);
            Assert.Equal("Level1_Map2", map_of(m_player));
            Assert.InRange(m_level.get_local_map_position(m_player).X, 0, 60);

            // 0.8 s is 48 frames, about 128 units to the left, which is enough to pass back over
            // the edge into map 1.
            Play.hold(Keys.A, true);
            Play.seconds(m_game, 0.8f);
            Play.hold(Keys.A, false);
            Play.frames(m_game, 2);
            Assert.Equal("Level1_Map1", map_of(m_player));
        }

        [Fact]
        public void the_melee_combo_strikes_dashes_and_counters_and_hurts_a_cyclop()
        {
            Cyclop cyclop = cyclop_at(new Vector2(90, 0));
            Play.frames(m_game, 1);
            Play.aim(cyclop.get_planar_position());

            Play.click(m_game, MouseButtons.LEFT_BUTTON);
            Play.frames(m_game, 2);
            Assert.Equal(Animation.State.Attack1, m_player.get_animation_state());
            bool knocked_back = false, ring = false;
            // The knock-back and the hit ring may last only a few frames, so each of 18 frames is
            // checked. The knock-back shows up as a task whose m_distance is 70.
            for (int i = 0; i < 18; ++i)
            {
                Play.frames(m_game, 1);
                knocked_back |= cyclop.get_tasks().Any(task => Play.get<float>(task, "m_distance") == 70);
                ring |= m_level.get_children().Any(node => node is HitEffect);
            }
            // The cyclop starts at 240 health, and the loss is checked to two decimal places.
            Assert.Equal(240 - 30.03f, cyclop.get_attributes().get_health(), 2);
            Assert.True(knocked_back);
            Assert.True(ring);

            // A second click inside the follow-up window moves the combo on: a dash that becomes
            // Attack2 within 0.2 s (12 frames).
            Play.click(m_game, MouseButtons.LEFT_BUTTON);
            Play.frames(m_game, 2);
            Assert.Equal(Animation.State.Dashing, m_player.get_animation_state());
            Play.seconds(m_game, 0.2f);
            Assert.Equal(Animation.State.Attack2, m_player.get_animation_state());
            Play.seconds(m_game, 0.2f);

            // The third click is watched for 60 frames, one second, because the counter may start
            // late and end before the loop does.
            Play.click(m_game, MouseButtons.LEFT_BUTTON);
            bool countered = false;
            for (int i = 0; i < 60; ++i)
            {
                Play.frames(m_game, 1);
                countered |= m_player.get_animation_state() == Animation.State.Countering;
            }
            Assert.True(countered);
        }

        [Fact]
        public void a_click_after_the_follow_up_window_starts_the_combo_again()
        {
            Play.aim(m_player.get_planar_position() + new Vector2(200, 0));
            Play.click(m_game, MouseButtons.LEFT_BUTTON);
            // 1.2 s is 72 frames, long enough for the follow-up window to close, so the next click
            // starts again at Attack1 rather than dashing.
            Play.seconds(m_game, 1.2f);

            Play.click(m_game, MouseButtons.LEFT_BUTTON);
            Play.frames(m_game, 2);
            Assert.Equal(Animation.State.Attack1, m_player.get_animation_state());
        }

        /// <summary>
        /// Turns the player to face right with a two-frame step.
        /// </summary>
        private void face_right()
        {
            Play.hold(Keys.D, true);
            Play.frames(m_game, 2);
            Play.hold(Keys.D, false);
            Play.frames(m_game, 2);
        }

        [Fact]
        public void space_dashes_in_the_facing_direction()
        {
            face_right();
            Vector2 start = m_player.get_planar_position();

            // press itself runs two frames, one with Space held and one with it released, before
            // the 15 frames of the quarter second.
            Play.press(m_game, Keys.Space);
            Play.seconds(m_game, 0.25f);

            // Walking covers 40 units in a quarter second; the dash covers 110.
            Assert.True(m_player.get_planar_position().X - start.X > 100);
            Assert.Equal(start.Y, m_player.get_planar_position().Y, 1);
        }

        [Fact]
        public void a_player_slowed_to_half_speed_dashes_half_as_far()
        {
            face_right();
            // 0.5 s covers the whole dash. Half of the 115 units at full speed is 57.5, inside the
            // 50 to 75 range.
            m_player.set_base_speed_modifier(0.5f, 0.5f, 1);
            Vector2 start = m_player.get_planar_position();

            Play.press(m_game, Keys.Space);
            Play.seconds(m_game, 0.5f);

            // At full speed the same dash covers 115.
            Assert.InRange(m_player.get_planar_position().X - start.X, 50, 75);
        }

        [Fact]
        public void left_shift_delays_then_counters_stepping_back()
        {
            Play.aim(m_player.get_planar_position() + new Vector2(300, 0));
            Vector2 start = m_player.get_planar_position();

            Play.press(m_game, Keys.LeftShift);
            // press has already run two frames, and by then the player must be Delaying.
            Assert.Equal(Animation.State.Delaying, m_player.get_animation_state());
            Play.seconds(m_game, 0.3f);
            Assert.Equal(Animation.State.Countering, m_player.get_animation_state());
            Play.seconds(m_game, 0.4f);

            // The cursor is 300 units to the right, and the counter must carry the player more
            // than 10 units left, away from it.
            Assert.True(m_player.get_planar_position().X < start.X - 10);
        }

        [Fact]
        public void right_click_fires_five_fireballs_that_expire()
        {
            Play.aim(m_player.get_planar_position() + new Vector2(300, 0));
            Play.click(m_game, MouseButtons.RIGHT_BUTTON);

            HashSet<Projectile> fired = new HashSet<Projectile>();
            // Collecting into a set over 60 frames counts each fireball once, however many frames
            // it stays on the map.
            for (int i = 0; i < 60; ++i)
            {
                Play.frames(m_game, 1);
                fired.UnionWith(on_map<Projectile>());
            }
            Assert.Equal(5, fired.Count);
            Assert.All(fired, fireball => Assert.Equal(15, fireball.get_damaging_volume().get_damage()));
            // Aimed 300 units right, every fireball must lie right of a point 30 units behind the
            // player.
            Assert.All(fired, fireball => Assert.True(fireball.get_planar_position().X > m_player.get_planar_position().X - 30));

            Play.seconds(m_game, 1.6f);
            Assert.Empty(on_map<Projectile>());
        }

        [Fact]
        public void b_jumps_and_lands()
        {
            Play.press(m_game, Keys.B);
            float highest = 0;
            // 150 frames is 2.5 s. The peak must pass 20, and the player must end at exactly
            // height 0.
            for (int i = 0; i < 150; ++i)
            {
                Play.frames(m_game, 1);
                highest = Math.Max(highest, m_player.get_position_z());
            }
            Assert.True(highest > 20);
            Assert.Equal(0, m_player.get_position_z());
        }

        [Fact]
        public void a_knock_back_in_the_air_brings_the_player_down()
        {
            Play.press(m_game, Keys.B);
            Play.seconds(m_game, 0.3f);
            Assert.True(m_player.get_position_z() > 0);

            // cancel_actions cuts the jump off mid-air at 0.3 s, and a second later the player
            // must still be back at height 0.
            m_player.cancel_actions();
            Play.seconds(m_game, 1);

            Assert.Equal(0, m_player.get_position_z());
        }

        [Fact]
        public void p_toggles_frost_mode()
        {
            Play.press(m_game, Keys.P);
            Assert.Equal(float.PositiveInfinity, m_player.get_attributes().get_health());
            Assert.Equal(5, m_player.get_attributes().get_strength());
            Assert.Equal(500, m_player.get_attributes().get_speed());

            Play.press(m_game, Keys.P);
            Assert.Equal(500, m_player.get_attributes().get_health());
            Assert.Equal(1, m_player.get_attributes().get_strength());
            Assert.Equal(160, m_player.get_attributes().get_speed());
        }

        [Fact]
        public void three_cyclops_come_five_seconds_after_the_start_and_hurt_the_player()
        {
            // 4.8 s is 288 frames. Before the wave, the only cyclops allowed are key stones, which
            // are Cyclops too.
            Play.seconds(m_game, 4.8f);
            Assert.DoesNotContain(on_map<Cyclop>(), cyclop => !(cyclop is StoneKeyCyclop));

            // A wave is queued at the end of a frame and joins the map on the next one.
            List<WrappedMap.SpawnObject> spawns = Play.get<List<WrappedMap.SpawnObject>>(m_level, "mSpawnList");
            // At most 30 more frames, half a second, are run until a Cyclop shows up in the
            // private queue mSpawnList.
            for (int i = 0; i < 30 && !spawns.Any(spawn => spawn.Sprite is Cyclop); ++i)
            {
                Play.frames(m_game, 1);
            }
            WrappedMap.SpawnObject[] wave = spawns.Where(spawn => spawn.Sprite is Cyclop).ToArray();
            Assert.Equal(3, wave.Length);
            Assert.All(wave, spawn => Assert.Equal(map_of(m_player), spawn.SingletonWrappedMap.Name));
            Assert.All(wave, spawn => Assert.InRange(
                Vector2.Distance(spawn.LocalPos, m_level.get_local_map_position(m_player)), 400, 850));

            Play.frames(m_game, 1);
            Assert.All(wave, spawn => Assert.Contains(spawn.Sprite, on_map<Cyclop>()));

            // Twelve seconds let the wave reach the player. Any hit drops health below the
            // starting 500.
            Play.seconds(m_game, 12);
            Assert.True(m_player.get_attributes().get_health() < 500);
        }

        [Fact]
        public void a_cyclop_without_health_dies_and_leaves_the_map()
        {
            Cyclop cyclop = cyclop_at(new Vector2(300, 0));
            Play.frames(m_game, 1);

            // 240 is all of a fresh cyclop's health. Two frames later it must be Dying, and one
            // second after that it must be gone from mMapObjects.
            cyclop.handle_damage(240);
            Play.frames(m_game, 2);
            Assert.Equal(Action.State.Dying, cyclop.get_action_state());
            Play.seconds(m_game, 1);

            Assert.DoesNotContain(cyclop, on_map<Cyclop>());
        }

        [Fact]
        public void a_key_stone_near_the_player_wakes_as_a_key_cyclop_whose_death_opens_a_portal()
        {
            StoneKeyCyclop stone = on_map<StoneKeyCyclop>().Single();
            // Placed 200 units left of the stone, the player is near enough to wake it. Three
            // seconds later the stone must be dead, its key cyclop on the map, and cyclop waves
            // stopped.
            m_player.set_planar_position(stone.get_planar_position() + new Vector2(-200, 0));
            Play.seconds(m_game, 3);

            KeyCyclop key_cyclop = stone.get_spawned_key_cyclop();
            Assert.True(stone.has_died());
            Assert.Contains(key_cyclop, on_map<KeyCyclop>());
            Assert.True(Play.get<bool>(m_level, "stop_spawning_cyclops"));

            key_cyclop.handle_damage(10000);
            Play.frames(m_game, 1);
            // The place is read one frame after the fatal hit. The single portal that appears
            // within a second must sit within 1 unit of it.
            Vector2 place = m_level.get_local_map_position(key_cyclop);
            Play.seconds(m_game, 1);
            Portal portal = on_map<Portal>().Single();
            Assert.True(Vector2.Distance(place, m_level.get_local_map_position(portal)) < 1);
        }

        [Fact]
        public void the_player_at_zero_health_returns_the_game_to_the_menu()
        {
            Player player = Play.get<Player>(m_game, "player_1");
            m_player.get_attributes().set_health(0);
            Play.frames(m_game, 1);

            // One frame after health reaches zero, the root must be the menu and Game1 must hold a
            // new Player object.
            Assert.IsType<GraphicalElement>(Play.root(m_game));
            Assert.NotSame(player, Play.get<Player>(m_game, "player_1"));
        }

        [Fact]
        public void a_hit_takes_health_and_pushes_the_target_the_knock_back_distance_along_the_attackers_facing()
        {
            // The attacker and target are built without content and placed 40 units apart, so the
            // damaging collision can be called directly.
            Entity attacker = new Entity(null, null);
            attacker.set_attributes(new Attributes(0, 0, 2, 0));
            attacker.set_face_direction(new Vector2(0, 1));
            CollisionVolume strike = new CollisionVolume();
            strike.add(new ParallelCylinder(50, 0, Vector3.Zero));
            strike.set_damage(10);
            strike.set_knock_back_distance(70);
            strike.set_knock_back_speed(800);
            attacker.set_damaging_volume(strike);
            Entity target = new Entity(null, null);
            target.set_attributes(new Attributes(0, 100, 1, 1));
            target.add_damagable_solid(new ParallelCylinder(30, 0, Vector3.Zero));
            m_level.add_entity(attacker, map_of(m_player), new Vector2(300, 300));
            m_level.add_entity(target, map_of(m_player), new Vector2(340, 300));

            Assert.True(Collidable.handle_damaging_collision(attacker, target));
            // At speed 800, a 70-unit push takes under 0.09 s, so 0.5 s lets it finish. Facing
            // (0,1) puts the whole push along +Y.
            Play.seconds(m_game, 0.5f);

            Assert.Equal(100 - 10.01f, target.get_attributes().get_health(), 3);
            Vector2 pushed = m_level.get_local_map_position(target) - new Vector2(340, 300);
            Assert.Equal(0, pushed.X, 1);
            Assert.Equal(70, pushed.Y, 1);
            // The volume ignores the target it has hit.
            Assert.False(Collidable.handle_damaging_collision(attacker, target));
        }

        [Fact]
        public void damage_is_strength_over_defense_times_the_base_or_capped_at_ten()
        {
            // Each case changes one input: the attacker's third Attributes value, the base amount,
            // or the defender's fourth value.
            Assert.Equal(20.01f, Attributes.compute_damage(new Attributes(0, 0, 3, 0), 10, new Attributes(0, 0, 0, 1)), 3);
            Assert.Equal(10, Attributes.compute_damage(new Attributes(0, 0, 1, 0), 20, new Attributes(0, 0, 0, 1)));
            Assert.Equal(4, Attributes.compute_damage(new Attributes(0, 0, 1, 0), 4, new Attributes(0, 0, 0, 2)));
        }
    }
}
