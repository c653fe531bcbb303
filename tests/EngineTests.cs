/*
 * Exercises engine pieces on their own, outside any level: animation tables, a sound cue, a
 * cylinder collision, movement paths and curves, scene-graph teardown and a delay task. Each test
 * builds its own objects, and only the audio test reads private state, through Play.get. Being in
 * the "game" collection, these tests share the single Game1 that GameFixture starts and never run
 * in parallel with the level tests.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Windows_Game_2010_01_23;
using Xunit;

namespace Windows_Game_2010_01_23.Tests
{
    /// <summary>
    /// The parts every job rests on: animation lookup, sound cues, collision contacts, movement
    /// frames and curves, the scene graph and timed tasks.
    /// </summary>
    [Collection("game")]
    public class EngineTests
    {
        [Fact]
        public void animations_keep_every_direction_of_a_state_and_read_unset_states_as_null()
        {
            // Only two directions of Running are filled, so the nulls below show that an unset
            // slot, whether a direction or a whole state, reads as null rather than failing.
            Animation.Collection animations = new Animation.Collection();
            Animation.Info left = new Animation.Info(0, 1, true);
            Animation.Info right = new Animation.Info(2, 3, true);
            animations.set(Animation.State.Running, Animation.Direction.Left, left);
            animations.set(Animation.State.Running, Animation.Direction.Right, right);

            Assert.Same(left, animations.get(Animation.State.Running, Animation.Direction.Left));
            Assert.Same(right, animations.get(Animation.State.Running, Animation.Direction.Right));
            Assert.Null(animations.get(Animation.State.Running, Animation.Direction.Down_Right));
            // Idle lies below Running and was never set.
            Assert.Null(animations.get(Animation.State.Idle));
            Assert.Null(animations.get(Animation.State.Idle, Animation.Direction.Left));
        }

        [Fact]
        public void an_audio_cue_pauses_and_stops_the_sound_it_played()
        {
            AudioCue audio = new AudioCue("thump");
            audio.play();
            // The played Cue comes from the private m_audio_cue field, so its own IsPlaying,
            // IsPaused and IsStopped flags can be checked after each AudioCue call.
            Cue playing = Play.get<Cue>(audio, "m_audio_cue");
            Assert.True(playing.IsPlaying);

            audio.pause();
            Assert.True(playing.IsPaused);
            audio.stop(AudioStopOptions.Immediate);
            Assert.True(playing.IsStopped);
        }

        [Fact]
        public void the_contact_with_a_target_below_lies_in_the_vertical_overlap()
        {
            // Both solids use the same cylinder with a zero offset; only the target is lowered, by
            // 4 along Z.
            Vector3 source = Vector3.Zero, target = new Vector3(5, 0, -4);
            CollisionInfo info;

            Assert.True(CollisionSolid.intersects(ref source, 1, new ParallelCylinder(10, 10, Vector3.Zero),
                ref target, 1, new ParallelCylinder(10, 10, Vector3.Zero), out info));

            // The target reaches from -4 to 6, so the overlap is 0 to 6 above the source.
            Assert.Equal(3, info.get_collision_point().Z);
            // The extent's Z has the overlap's height of 6, negative here where the target sits
            // below the source.
            Assert.Equal(-6, info.get_overlap_extent().Z);
        }

        [Fact]
        public void a_path_set_up_again_turns_from_its_offset_frame_alone()
        {
            Vector3 up = new Vector3(0, 0, 1);
            // The path runs along +X. The second setup call has to discard the +Y facing of the
            // first, or the step of length 2 would come out turned.
            DeprecatedMovementPath turned = new DeprecatedMovementPath(new LinearFunction3(Vector3.Zero, Vector3.UnitX));
            turned.set_movement_direction_offset(up);
            turned.setup_movement_path(Vector3.UnitY, up);
            turned.setup_movement_path(Vector3.UnitX, up);

            // Facing +X adds no turn, so the step follows the offset straight up.
            Assert.Equal(new Vector3(0, 0, 2), turned.get_next_move_vector(2));

            // A direction along Y with an up along Y still builds a frame that can be undone.
            DeprecatedMovementPath vertical = new DeprecatedMovementPath(new LinearFunction3(Vector3.Zero, Vector3.UnitX));
            // Direction and up are the same vector here. The test still expects a step of 2 along
            // +Y, and after a normal setup a step along +X again.
            vertical.setup_movement_path(Vector3.UnitY, Vector3.UnitY);
            Assert.Equal(new Vector3(0, 2, 0), vertical.get_next_move_vector(2));
            vertical.setup_movement_path(Vector3.UnitX, up);
            Assert.Equal(new Vector3(2, 0, 0), vertical.get_next_move_vector(2));
        }

        [Fact]
        public void an_offset_with_a_vertical_part_only_rotates_the_movement_axes()
        {
            MovementPath path = new MovementPath();
            // The offset (1,1,0) is about 1.41 long, yet both axes must keep length 1 to four
            // decimal places: it turns them and never scales them.
            path.set_movement_direction_offset(new Vector3(1, 1, 0));
            path.setup_movement_path(Vector3.UnitX, new Vector3(0, 0, 1));

            Assert.Equal(1, path.get_movement_x_axis().Length(), 4);
            Assert.Equal(1, path.get_movement_y_axis().Length(), 4);
        }

        [Fact]
        public void an_arc_that_ends_where_it_starts_stays_at_its_start()
        {
            Vector3 start = new Vector3(5, 5, 0);
            // Start and end are the same point, so any X along the arc, here 10, must give back
            // the start.
            QuadraticFunction3 arc = new QuadraticFunction3(start, start, 0, 0, Vector3.UnitY, 100);

            Assert.Equal(start, arc.GetPositionByX(10));
        }

        [Fact]
        public void destructing_a_node_destructs_every_child()
        {
            Sprite parent = new Sprite();
            List<Sprite> children = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
            Sprite grandchild = new Sprite();
            // Three children, plus a grandchild under the second, give two levels below the parent
            // to tear down.
            children.ForEach(child => parent.attach(child));
            children[1].attach(grandchild);

            parent.destruct();

            Assert.Empty(parent.get_children());
            Assert.All(children, child => Assert.Null(child.get_parent()));
            Assert.Null(grandchild.get_parent());
        }

        [Fact]
        public void a_delay_task_waits_out_its_duration()
        {
            Entity entity = new Entity(null, null);
            // Each Update advances 0.1 s. The task must still run after one update and be done
            // after six (0.6 s in all), which brackets the 0.5f given to Task.Info.
            Task.Info delay = new Task.Info(Task.delay, Vector3.UnitX, Vector3.UnitZ, new MovementPath(), 0.5f, 0, 0f);
            GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.1));

            delay.Update(frame, entity);
            Assert.False(delay.is_done_executing());
            for (int i = 0; i < 5; ++i)
            {
                delay.Update(frame, entity);
            }
            Assert.True(delay.is_done_executing());
        }
    }
}
