/*
 * Tests for Map, PathFinder and MinHeap, run against the game instance shared by the "game"
 * collection fixture. The map tests put entities with cylinder bodies on a level map loaded from a
 * Tiled XML file. After an update they check movement, the push-apart on collision, drawing to an
 * off-screen render target and the removal of a terminated entity. The path tests build
 * blocked-cell grids from strings and check the length, steps and cells of each route FindPath
 * returns. The last test checks that MinHeap comes out in order after growing past its starting
 * capacity.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Windows_Game_2010_01_23;
using Xunit;

namespace Windows_Game_2010_01_23.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so these tests can share the single
    /// game and its graphics device.
    /// </summary>
    [Collection("game")]
    public class MapAndPathTests
    {
        private readonly Game1 m_game;

        public MapAndPathTests(GameFixture fixture)
        {
            m_game = fixture.Game;
        }

        /// <summary>
        /// Builds an entity with a practice model and fixed attributes, using one ParallelCylinder
        /// as both its physics solid and its damageable solid, at the given planar position.
        /// </summary>
        private static Entity box(Vector2 position)
        {
            Entity entity = new Entity(null, new Model3D(Global.get_content_manager().Load<Model>(@"3D Assets\Models\PracticeModel-Enemy")));
            entity.set_attributes(new Attributes(100, 100, 1, 0));
            ParallelCylinder body = new ParallelCylinder(40, 45, Vector3.Zero);
            entity.add_physics_solid(body);
            entity.add_damagable_solid(body);
            entity.set_planar_position(position);
            return entity;
        }

        [Fact]
        public void a_plain_map_holds_updates_collides_and_draws_its_entities()
        {
            Entity hero = box(new Vector2(400, 300));
            Entity other = box(new Vector2(430, 300));
            Map map = new Map(hero);
            map.LoadTiledMap("Content/Level2/Level2_Map1.xml", Global.get_content_manager());
            map.add_entity(hero);
            map.add_entity(other);
            hero.set_move_direction(1, 0, 0);

            // The update covers 0.1 s of elapsed time while the hero moves in direction (1, 0, 0).
            map.Update(new GameTime(System.TimeSpan.FromSeconds(1), System.TimeSpan.FromSeconds(0.1)));
            // The hero walks 10 units into the other body, and the two are pushed apart.
            Assert.Equal(420, (hero.get_planar_position().X + other.get_planar_position().X) / 2, 1);
            // The hero goes from 400 to 410 and the other stays at 430, so the midpoint is (410 +
            // 430) / 2 = 420; an equal push on both keeps that midpoint while separating them to
            // at least 79 units.
            Assert.True(Vector2.Distance(hero.get_planar_position(), other.get_planar_position()) >= 79);

            GraphicsDevice device = m_game.GraphicsDevice;
            // SurfaceFormat.Color matches the Color[] buffer that GetData fills below.
            RenderTarget2D target = new RenderTarget2D(device, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24);
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            SpriteBatch sprite_batch = new SpriteBatch(device);
            sprite_batch.Begin();
            map.Draw(sprite_batch);
            sprite_batch.End();
            // The target is unbound before GetData so its pixels can be read back.
            device.SetRenderTarget(null);
            Color[] pixels = new Color[1280 * 720];
            target.GetData(pixels);
            // The level map's tiles and the entity's green box are both on screen.
            Assert.Contains(pixels, pixel => pixel == new Color(0x6e, 0x4a, 0x3c));
            Assert.Contains(pixels, pixel => pixel.G > 150 && pixel.R < 120 && pixel.B < 120);

            // The checks come after an Update, so removing the terminated hero happens in the
            // map's update pass, and the other entity keeps its map.
            hero.terminate();
            map.Update(new GameTime());
            Assert.Null(hero.get_map());
            Assert.Same(map, other.get_map());
        }

        /// <summary>
        /// Starting level 1 sets Game1.player_1_character, which this separate Map is then built
        /// around, on the level 2 map file.
        /// </summary>
        private Map plain_map()
        {
            Play.start_level_1(m_game);
            Map map = new Map(Game1.player_1_character);
            map.LoadTiledMap("Content/Level2/Level2_Map1.xml", Global.get_content_manager());
            return map;
        }

        [Fact]
        public void on_a_plain_map_a_stone_wakes_near_the_player_and_a_key_cyclop_leaves_its_portal_where_it_died()
        {
            Map map = plain_map();
            StoneRedCyclop stone = new StoneRedCyclop(Global.get_content_manager());
            stone.set_planar_position(Game1.player_1_character.get_planar_position() + new Vector2(100, 0));
            map.add_entity(stone);
            // A single 1/60 s frame is enough for the stone, placed 100 units right of the player,
            // to be in the Ducking state.
            map.Update(new GameTime(System.TimeSpan.FromSeconds(1), System.TimeSpan.FromSeconds(1 / 60.0)));
            Assert.Equal(Action.State.Ducking, stone.get_action_state());

            KeyCyclop key_cyclop = new KeyCyclop(Global.get_content_manager(), new Vector3(500, 300, 0));
            map.add_entity(key_cyclop);
            key_cyclop.die();
            // The map's "m_entities" collection is read through Play.get; Single fails unless
            // exactly one Portal is there, and it must sit at the key cyclop's spawn point.
            Portal portal = Play.get<Tangible.Collection>(map, "m_entities").OfType<Portal>().Single();
            Assert.Equal(new Vector2(500, 300), portal.get_planar_position());
        }

        /// <summary>
        /// Packs the rows row-major, with '#' as blocked: with width 5, index 7 is row 7 / 5 = 1,
        /// column 7 % 5 = 2. Every row must be as long as the first.
        /// </summary>
        private static BitArray grid(params string[] rows)
        {
            BitArray blocked = new BitArray(rows.Length * rows[0].Length);
            for (int i = 0; i < blocked.Length; ++i)
            {
                blocked[i] = rows[i / rows[0].Length][i % rows[0].Length] == '#';
            }
            return blocked;
        }

        [Fact]
        public void the_path_goes_around_a_wall_on_free_cells_in_the_fewest_steps()
        {
            string[] rows = { ".....", "####.", ".....", ".####", "....." };
            PathFinder finder = new PathFinder(grid(rows), 5, 5);

            List<Vector2> path = finder.FindPath(new Vector2(0, 0), new Vector2(4, 4)).ToList();

            Assert.Equal(new Vector2(0, 0), path.First());
            Assert.Equal(new Vector2(4, 4), path.Last());
            // Round both walls: right along the top, left along the middle, right along the bottom.
            Assert.Equal(13, path.Count);
            // Steps may be diagonal, so 13 cells is reachable: (0,0) to (3,0), then (4,1), (3,2),
            // (2,2), (1,2), (0,3), and (1,4) to (4,4).
            for (int i = 1; i < path.Count; ++i)
            {
                Vector2 step = path[i] - path[i - 1];
                Assert.True(System.Math.Abs(step.X) <= 1 && System.Math.Abs(step.Y) <= 1);
                Assert.NotEqual('#', rows[(int)path[i].Y][(int)path[i].X]);
            }
        }

        [Fact]
        public void a_path_finder_loaded_with_a_larger_grid_searches_it()
        {
            PathFinder finder = new PathFinder(grid("..", ".."), 2, 2);
            // Load swaps in a 5 x 3 grid, so the search must use the new size instead of the 2 x 2
            // one.
            finder.Load(grid(".....", "####.", "....."), 5, 3);

            List<Vector2> path = finder.FindPath(new Vector2(0, 0), new Vector2(0, 2)).ToList();

            // Round the wall's open end: along the top, down through the gap and back.
            Assert.Equal(9, path.Count);
            // Straight along the top, index 4 would be (4,0); (4,1) there means a diagonal step
            // from (3,0), giving (0,0)…(3,0), (4,1), (3,2)…(0,2), nine cells.
            Assert.Equal(new Vector2(4, 1), path[4]);
        }

        [Fact]
        public void there_is_no_path_through_a_closed_wall()
        {
            PathFinder finder = new PathFinder(grid(
                "..#..",
                "..#..",
                "..#.."), 5, 3);

            // Column 2 is blocked in every row, so a search across it returns null rather than an
            // empty path.
            Assert.Null(finder.FindPath(new Vector2(0, 1), new Vector2(4, 1)));
            // The same finder still answers a reachable query after a failed one.
            Assert.NotNull(finder.FindPath(new Vector2(0, 1), new Vector2(1, 2)));
        }

        [Fact]
        public void the_min_heap_gives_back_its_items_smallest_first_and_grows()
        {
            // A capacity of 2 with nine inserts forces the heap to grow, and the duplicate 3
            // checks that equal items both come out.
            MinHeap<int> heap = new MinHeap<int>(2);
            int[] items = { 5, 3, 9, 1, 7, 3, 8, 0, 6 };
            foreach (int item in items)
            {
                heap.Insert(item);
            }

            List<int> removed = new List<int>();
            while (!heap.IsEmpty())
            {
                removed.Add(heap.Remove());
            }
            Assert.Equal(items.OrderBy(item => item), removed);
        }
    }
}
