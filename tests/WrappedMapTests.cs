/*
 * Tests for WrappedMap's tile wrapping, using a 4x4 Tiled map written to a temp file with a filled
 * 2x2 centre and an empty border. A SingletonWrappedMap built on the ground layer answers which
 * tiles are canonical, maps border tiles onto filled ones and lists the tiles that share one
 * canonical tile. A full WrappedMap moves an object that walks onto a border tile back to the
 * matching filled position on Update.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Windows_Game_2010_01_23;
using Xunit;
using RowCol = Windows_Game_2010_01_23.WrappedMap.RowCol;

namespace Windows_Game_2010_01_23.Tests
{
    [Collection("game")]
    public class WrappedMapTests
    {
        /// <summary>
        /// A 4x4 ground layer whose border is empty: the valid tiles are (1,1) to (2,2).
        /// </summary>
        private static TiledMap bordered_map()
        {
            string path = Path.Combine(Path.GetTempPath(), "bordered_map.xml");
            string tiles = "";
            for (int row = 0; row < 4; ++row)
            {
                for (int col = 0; col < 4; ++col)
                {
                    bool inside = row > 0 && row < 3 && col > 0 && col < 3;
                    // gid 0 leaves a cell empty; gid 1 is the first tile of the Ground tileset,
                    // whose firstgid is 1.
                    tiles += "<tile gid=\"" + (inside ? 1 : 0) + "\"/>";
                }
            }
            // Every call rewrites the same temp file before TiledMap reads it.
            File.WriteAllText(path,
                "<?xml version=\"1.0\"?><map version=\"1.0\" orientation=\"orthogonal\" width=\"4\" height=\"4\" tilewidth=\"64\" tileheight=\"64\">"
                + "<properties><property name=\"name\" value=\"bordered\"/></properties>"
                + "<tileset firstgid=\"1\" name=\"Ground\" tilewidth=\"64\" tileheight=\"64\"><image source=\"Tiles/Ground.png\"/></tileset>"
                + "<layer name=\"GroundLayer\" width=\"4\" height=\"4\"><data>" + tiles + "</data></layer></map>");
            return new TiledMap(path, Global.get_content_manager());
        }

        private static WrappedMap.SingletonWrappedMap singleton(TiledMap map)
        {
            return new WrappedMap.SingletonWrappedMap("bordered", map.layers["GroundLayer"],
                new List<TiledMap.TiledLayer>(map.layers.Values), 0, 0, 64, 64);
        }

        [Fact]
        public void filled_tiles_are_canonical_and_border_tiles_wrap_into_them()
        {
            WrappedMap.SingletonWrappedMap map = singleton(bordered_map());

            Assert.True(map.IsCanonicalRowCol(new RowCol(1, 1)));
            Assert.True(map.IsCanonicalRowCol(new RowCol(2, 2)));
            Assert.False(map.IsCanonicalRowCol(new RowCol(0, 0)));
            Assert.False(map.IsCanonicalRowCol(new RowCol(3, 1)));

            // Border tiles wrap by the 2-tile size of the filled block: (0,0) becomes (2,2), (3,0)
            // becomes (1,2) and (2,3) becomes (2,1).
            Assert.Equal(new RowCol(2, 2), map.GetCanonicalTileCoord(new RowCol(0, 0)));
            Assert.Equal(new RowCol(1, 2), map.GetCanonicalTileCoord(new RowCol(3, 0)));
            Assert.Equal(new RowCol(2, 1), map.GetCanonicalTileCoord(new RowCol(2, 3)));
        }

        [Fact]
        public void equivalent_tiles_list_the_canonical_tile_first_then_its_pseudo_tiles()
        {
            WrappedMap.SingletonWrappedMap map = singleton(bordered_map());

            // The other entries differ from (1,1) by 2 in row, column or both, covering every copy
            // inside the 4x4 grid.
            Assert.Equal(new List<RowCol> { new RowCol(1, 1), new RowCol(1, 3), new RowCol(3, 1), new RowCol(3, 3) },
                map.GetEquivTileCoords(new RowCol(1, 1)));
            // A pseudo tile answers with the list of the tile it stands for.
            Assert.Equal(map.GetEquivTileCoords(new RowCol(2, 2)), map.GetEquivTileCoords(new RowCol(0, 0)));
        }

        [Fact]
        public void an_object_walking_onto_a_border_tile_is_moved_to_its_canonical_tile()
        {
            Tangible walker = new Tangible(null, null);
            WrappedMap map = new WrappedMap(new List<TiledMap> { bordered_map() }, walker);
            map.add_tangible(walker, "bordered", new Vector2(100, 100));

            // Starting at (100, 100) in tile (1,1) with 64-pixel tiles, moving 128 pixels puts the
            // walker in border column 3; wrapping by two tiles takes it back to (100, 100).
            walker.set_planar_position(new Vector2(100 + 128, 100));
            map.Update(new GameTime());

            Assert.Equal(new Vector2(100, 100), walker.get_planar_position());
        }
    }
}
