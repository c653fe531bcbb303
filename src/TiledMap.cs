using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Tile map read from the editor's XML file. Attributes are read by position, not by name, so
    /// the file must keep the editor's attribute order.
    /// </summary>
    public class TiledMap 
    {
		public readonly string orientation;
		public readonly int numRows;
		public readonly int numCols;
		public readonly int tileWidth;
		public readonly int tileHeight;

		public readonly Dictionary<string, string> properties;
		public readonly Dictionary<string, TiledTileSet> tileSets;
		public readonly Dictionary<int, TiledTile> tiles;
		public readonly Dictionary<string, TiledLayer> layers;
		public readonly Dictionary<string, TiledObjectGroup> objectGroups;

		public TiledMap(string xmlFilename, ContentManager contentManager)
		{
			properties = new Dictionary<string, string>();
			tileSets = new Dictionary<string, TiledTileSet>();
			tiles = new Dictionary<int, TiledTile>();
			layers = new Dictionary<string, TiledLayer>();
			objectGroups = new Dictionary<string, TiledObjectGroup>();

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(xmlFilename);

			// map node
			XmlNode xmlMap = xmlDoc.LastChild;
			XmlAttributeCollection xmlMapAttrs = xmlMap.Attributes;
			// Map attribute 0 is skipped; 1..5 are orientation, columns, rows, tile width and tile
			// height.
			orientation = xmlMapAttrs.Item(1).Value;
			numCols = int.Parse(xmlMapAttrs.Item(2).Value);
			numRows = int.Parse(xmlMapAttrs.Item(3).Value);
			tileWidth = int.Parse(xmlMapAttrs.Item(4).Value);
			tileHeight = int.Parse(xmlMapAttrs.Item(5).Value);

			// map's properties?
			if (xmlMap.FirstChild.Name == "properties")
			{
				XmlNodeList xmlProps = xmlMap.FirstChild.ChildNodes;
				foreach (XmlNode xmlProp in xmlProps)
				{
					string name = xmlProp.Attributes.Item(0).Value;
					string value = xmlProp.Attributes.Item(1).Value;
					properties.Add(name, value);
				}
			}

			// iterate over all tile sets
			XmlNodeList xmlTileSets = xmlDoc.GetElementsByTagName("tileset");
			// Tile sets are read before layers so that CreateTileObject can find a set for every
			// GID a layer uses.
			foreach (XmlNode xmlTileSet in xmlTileSets)
			{
				// tile set info: firstGID, name, tilewidth, tileheight, image path
				XmlAttributeCollection xmlTileSetAttrs = xmlTileSet.Attributes;
				int firstGID = int.Parse(xmlTileSetAttrs.Item(0).Value);
				string name = xmlTileSetAttrs.Item(1).Value;
				int tileWidth = int.Parse(xmlTileSetAttrs.Item(2).Value);
				int tileHeight = int.Parse(xmlTileSetAttrs.Item(3).Value);
				// [assumes that tile set has no properties]
				// determine max GID used in set: num tiles in image (assumes no spacing or margins)
				XmlNode xmlImage = xmlTileSet.FirstChild;
				string imagePath = xmlImage.Attributes.Item(0).Value;
				// Everything after the first '.' is dropped, so the path becomes a content asset
				// name without extension. A folder name with a dot would be cut there too.
				imagePath = imagePath.Split('.').First();
				// load texture
				Texture2D imageTexture = contentManager.Load<Texture2D>(imagePath);
				// The count assumes a grid with no spacing or margins. Example: firstGID 1 with a
				// 256x128 texture of 32x32 tiles gives 8*4 = 32 tiles, so maxGID = 32.
				int maxGID = (firstGID + (imageTexture.Width / tileWidth) * (imageTexture.Height / tileHeight)) - 1;
				// store tile set
				TiledTileSet tileSet = new TiledTileSet(firstGID, maxGID, name, tileWidth, tileHeight, imageTexture);
				// A duplicate set name makes Add throw, and so does a duplicate GID in the tiles
				// dictionary.
				tileSets.Add(name, tileSet);
				// collect all tiles listed in the tile set
				XmlNodeList xmlTiles = xmlTileSet.ChildNodes;
				// Index 0 is taken to be the image node, so the listed tiles start at 1. Their id
				// attribute is local to the set, so firstGID is added.
				for (int i = 1; i < xmlTiles.Count; ++i)
				{
					// tile info
					XmlNode xmlTile = xmlTiles.Item(i);
					int GID = int.Parse(xmlTile.Attributes.Item(0).Value) + firstGID;
					TiledTile tile = new TiledTile(GID, tileSet);
					tiles.Add(GID, tile);
				}
			}

			// iterate over all layers
			XmlNodeList xmlLayers = xmlDoc.GetElementsByTagName("layer");
			foreach (XmlNode xmlLayer in xmlLayers)
			{
				// layer attrs: name, width, height
				XmlAttributeCollection xmlLayerAttrs = xmlLayer.Attributes;
				string name = xmlLayerAttrs.Item(0).Value;
				int width = int.Parse(xmlLayerAttrs.Item(1).Value);
				int height = int.Parse(xmlLayerAttrs.Item(2).Value);
				// An optional properties node shifts the data node from index 0 to 1.
				int payloadIndex = (xmlLayer.FirstChild.Name == "properties" ? 1 : 0);
				// next child should be payload
				XmlNode xmlMapData = xmlLayer.ChildNodes.Item(payloadIndex);
				// get the map data
				XmlNode xmlDataNode = xmlMapData.FirstChild;
				// The array is indexed [row, col]. Data nodes are read in row-major order, one per
				// cell; too few nodes makes xmlDataNode null and throws.
				TiledTile[,] mapTiles = new TiledTile[height, width];
				for (int row = 0; row < height; ++row)
				{
					for (int col = 0; col < width; ++col)
					{
						int GID = int.Parse(xmlDataNode.Attributes.Item(0).Value);
						// GID of zero indicates no tile (skips the lookup)
						if (GID != 0)
						{
							// if tile does not exist, create it
							CreateTileObject(GID);
							// CreateTileObject has just ensured that this key exists.
							mapTiles[row, col] = tiles[GID];
						}
						// continue to next node...
						xmlDataNode = xmlDataNode.NextSibling;
					}
				}
				// create layer and store it...
				TiledLayer layer = new TiledLayer(name, width, height, mapTiles);
				layers.Add(name, layer);
			}

			// iterate over object groups
			XmlNodeList xmlObjectGroups = xmlDoc.GetElementsByTagName("objectgroup");
			foreach (XmlNode xmlObjectGroup in xmlObjectGroups)
			{
				// get group data
				XmlAttributeCollection xmlObjGroupAttrs = xmlObjectGroup.Attributes;
				string name = xmlObjGroupAttrs.Item(0).Value;
				int width = int.Parse(xmlObjGroupAttrs.Item(1).Value);
				int height = int.Parse(xmlObjGroupAttrs.Item(2).Value);
				// Every child after the optional properties node is taken as an object.
				int payloadIndex = (xmlObjectGroup.FirstChild.Name == "properties" ? 1 : 0);
				XmlNode xmlObject = xmlObjectGroup.ChildNodes.Item(payloadIndex);
				List<TiledObject> objects = new List<TiledObject>(xmlObjectGroup.ChildNodes.Count);
				while (xmlObject != null)
				{
					XmlAttributeCollection xmlObjectAttrs = xmlObject.Attributes;
					// retrieve x, y
					float x = float.Parse(xmlObjectAttrs.Item(1).Value);
					float y = float.Parse(xmlObjectAttrs.Item(2).Value);
					// retrieve region width and height
					TiledObject tiledObject;
					// Attribute 3 being null is taken to mean the object has only x and y, giving
					// a point object.
					if (xmlObjectAttrs.Item(3) == null)
					{
						// no width and height field => just a plain object
						tiledObject = new TiledObject(new Vector2(x, y));
					}
					else
					{
						// -1 marks a width or height that the file leaves out.
						int objWidth = -1, objHeight = -1;
						// set width?
						if (xmlObjectAttrs.Item(3).Name == "width")
						{
							objWidth = int.Parse(xmlObjectAttrs.Item(3).Value);
						}
						// set height?
						else if (xmlObjectAttrs.Item(3).Name == "height")
						{
							objHeight = int.Parse(xmlObjectAttrs.Item(3).Value);
						}
						// set width or height... (not sure which will come next, so check at the time)
						if (xmlObjectAttrs.Item(4) != null)
						{
							if (xmlObjectAttrs.Item(4).Name == "width")
							{
								objWidth = int.Parse(xmlObjectAttrs.Item(4).Value);
							}
							else if (xmlObjectAttrs.Item(4).Name == "height")
							{
								objHeight = int.Parse(xmlObjectAttrs.Item(4).Value);
							}
						}
						// finally, set the region based upon the specified height and width
						tiledObject = new TiledRegionObject(new Vector2(x, y), objWidth, objHeight);
					}
					// store object
					objects.Add(tiledObject);
					// move to next sibling node (next object info)
					xmlObject = xmlObject.NextSibling;
				}
				// store object group
				TiledObjectGroup objGroup = new TiledObjectGroup(name, width, height, objects);
				objectGroups.Add(name, objGroup);
			}
		}

		/// <summary>
		/// Floor rather than a cast, so negative pixels map to tile -1 and not 0. Example: x = -5
		/// with width 32 gives -1.
		/// </summary>
		public void Pixel2TileCoord(out int tileCol, out int tileRow, double x, double y)
		{
			tileCol = (int)Math.Floor(x / tileWidth);
			tileRow = (int)Math.Floor(y / tileHeight);
		}

		public void TileCoord2Pixel(out int x, out int y, int tileX, int tileY)
		{
			x = tileX * tileWidth;
			y = tileY * tileHeight;
		}

		public Vector2 TileCoord2Pixel(int tileCol, int tileRow)
		{
			return new Vector2(tileCol * tileWidth, tileRow * tileHeight);
		}

		/// <summary>
		/// Draws every layer, clipped to the tiles the camera can see. Layers are drawn in
		/// dictionary order, and every tile uses the same depth of 0.
		/// </summary>
		public void Draw(Camera.Info camera, SpriteBatch sprite_batch)
		{
			Rectangle viewable_region = camera.get_viewable_region();

			// find dims of viewable tiles
			int tileLeft, tileTop;
			Pixel2TileCoord(out tileLeft, out tileTop, viewable_region.Left, viewable_region.Top);

			int tileRight, tileBottom;
			Pixel2TileCoord(out tileRight, out tileBottom, viewable_region.Right, viewable_region.Bottom);

			// The clamps keep the loops inside the map when the view goes past its edges. A view
			// fully off the map leaves an empty range.
			tileTop = Math.Max(tileTop, 0);
			tileLeft = Math.Max(tileLeft, 0);

			// Clamping uses the map size, so every layer's array must be at least numRows by
			// numCols.
			tileRight = Math.Min(tileRight, numCols - 1);
			tileBottom = Math.Min(tileBottom, numRows - 1);

			// draw over all layers
			foreach (KeyValuePair<string, TiledLayer> layerPair in layers)
			{
				TiledLayer layer = layerPair.Value;
				TiledTile[,] mapTiles = layer.mapTiles;
				TiledTile tile = null;

				// draw viewable regions only
				Vector2 tileCoord = TileCoord2Pixel(tileLeft, tileTop);
				for (int row = tileTop; row <= tileBottom; ++row)
				{
					// Pixel positions are recomputed per row, so rounding errors do not carry from
					// one row to the next.
					tileCoord.Y = row * tileHeight;

					tileCoord.X = tileLeft * tileWidth;
					for (int col = tileLeft; col <= tileRight; ++col)
					{
						tile = mapTiles[row, col];

						// not an empty tile...
						if (tile != null)
						{
							Camera.Draw(camera, sprite_batch, tile.sourceTexture, tileCoord, tile.sourceRectangle, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0); 
						}

						// next x!
						tileCoord.X += tileWidth;
					}
				}
			}
		}

		/// <summary>
		/// Creates and caches a tile for a GID that no tile set lists explicitly.
		/// </summary>
		private void CreateTileObject(int GID)
		{
			TiledTile tile = null;
			if (!tiles.TryGetValue(GID, out tile))
			{
				// figure out who owns the given GID
				TiledTileSet tileSet = null;
				foreach (KeyValuePair<string, TiledTileSet> set in tileSets)
				{
					tileSet = set.Value;
					// If no set contains the GID, the loop ends with the last set it visited, and
					// the tile is built from that set.
					if (GID >= tileSet.firstGID && GID <= tileSet.maxGID)
						break;
				}
				// create tile object
				tile = new TiledTile(GID, tileSet);
				// store tile
				tiles.Add(GID, tile);
			}
		}

		#region Nested Classes
		public class TiledTileSet
		{
			/// <summary>
			/// The first global id in the tileset.
			/// </summary>
			public readonly int firstGID;
			/// <summary>
			/// The highest GID in this set.
			/// </summary>
			public readonly int maxGID;
			public readonly string name;
			public readonly int tileWidth;
			public readonly int tileHeight;
			public readonly Texture2D texture;

			public TiledTileSet(int firstGID, int maxGID, string name, int tileWidth, int tileHeight, Texture2D imageTexture)
			{
				this.firstGID = firstGID;
				this.maxGID = maxGID;
				this.name = name;
				this.tileWidth = tileWidth;
				this.tileHeight = tileHeight;
				this.texture = imageTexture;
			}
		}

		/// <summary>
		/// A tile works out its source rectangle once, at construction.
		/// </summary>
		public class TiledTile
		{
			/// <summary>
			/// Zero represents an empty tile.
			/// </summary>
			public readonly int GID;
			public readonly TiledTileSet tileSet;
			public readonly Rectangle sourceRectangle;

			public TiledTile(int GID, TiledTileSet tileSet)
			{
				this.GID = GID;
				this.tileSet = tileSet;
				this.sourceRectangle = ComputeSourceRectangle();
			}

			public int tileWidth { get { return tileSet.tileWidth; } }
			public int tileHeight { get { return tileSet.tileHeight; } }
			/// <summary>
			/// Gets the tile's source tileset texture.
			/// </summary>
			public Texture2D sourceTexture { get { return tileSet.texture; } }

			/// <summary>
			/// Example: local id 10 in a 128-pixel-wide sheet of 32-pixel tiles has 4 columns, so
			/// row 2, col 2, giving a rectangle at (64, 2*tileHeight).
			/// </summary>
			private Rectangle ComputeSourceRectangle()
			{
				// determine tile set column & row
				int tileSetLocalGID = GID - tileSet.firstGID;
				int tileSetCols = sourceTexture.Width / tileWidth;
				int tileSetRow = tileSetLocalGID / tileSetCols;
				int tileSetCol = tileSetLocalGID - (tileSetRow * tileSetCols);

				// get the actual pixel rectangle in the source texture
				return new Rectangle(tileSetCol * tileWidth, tileSetRow * tileHeight, tileWidth, tileHeight);
			}
		}

		public class TiledLayer
		{
			public readonly string name;
			public readonly int numCols;
			public readonly int numRows;
			public readonly TiledTile[,] mapTiles;

			public TiledLayer(string name, int width, int height, TiledTile[,] mapTiles)
			{
				this.name = name;
				this.numCols = width;
				this.numRows = height;
				this.mapTiles = mapTiles;
			}
		}

		public class TiledObjectGroup
		{
			public readonly string name;
			public readonly int numCols;
			public readonly int numRows;
			public readonly List<TiledObject> objects;

			public TiledObjectGroup(string name, int width, int height, List<TiledObject> objects)
			{
				this.name = name;
				this.numCols = width;
				this.numRows = height;
				this.objects = objects;
			}
		}

		public class TiledObject
		{
			public readonly Vector2 coord;

			public TiledObject(Vector2 coord)
			{
				this.coord = coord;
			}

			/// <summary>
			/// -1 means the object has no size. A region object reports -1 for any side the file
			/// omits.
			/// </summary>
			public virtual int width { get { return -1; } }
			public virtual int height { get { return -1; } }
		}

		public class TiledRegionObject : TiledObject
		{
			private int mWidth;
			private int mHeight;

			public TiledRegionObject(Vector2 coord, int width, int height)
				: base(coord)
			{
				mWidth = width;
				mHeight = height;
			}

			public override int width { get { return mWidth; } }
			public override int height { get { return mHeight; } }
		}
		#endregion
	}
}
