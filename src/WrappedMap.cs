/*
 * Builds one continuous play area out of several tiled maps that wrap into each other. The
 * constructor stacks the maps in a shared global tile grid and links each map to up to eight named
 * neighbors. Where no neighbor is named, the map falls back to itself, so that edge wraps onto the
 * same map. Each sprite is tied to a map and a canonical tile through a wrapper. Update applies
 * queued removals and spawns, moves everything, snaps sprites back to canonical tiles, shifts the
 * camera by the pivot sprite's snap, then resolves collisions and deaths, while Draw renders tiles
 * and every equivalent copy of each sprite across the current map's 3x3 neighborhood.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Windows_Game_2010_01_23.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public partial class WrappedMap : DataNode<IMap>, IMap
    {
        /// <summary>
        /// Name of the layer whose row and column counts size each map; every tiled map passed to
        /// the constructor needs a layer under this key or the dictionary lookup throws.
        /// </summary>
        protected const string sGroundLayerName = "GroundLayer";
        /// <summary>
        /// Map property holding the name that keys mMaps and that the neighbor properties refer to.
        /// </summary>
        protected const string sName = "name";

        /// <summary>
        /// Map property keys naming the neighboring map in each of the eight directions; a missing
        /// key makes that side wrap back onto the map itself.
        /// </summary>
        protected const string sLeftNeighbor = "LeftNeighbor";
        protected const string sTopLeftNeighbor = "TopLeftNeighbor";
        protected const string sTopNeighbor = "TopNeighbor";
        protected const string sTopRightNeighbor = "TopRightNeighbor";
        protected const string sRightNeighbor = "RightNeighbor";
        protected const string sBottomRightNeighbor = "BottomRightNeighbor";
        protected const string sBottomNeighbor = "BottomNeighbor";
        protected const string sBottomLeftNeighbor = "BottomLeftNeighbor";

        /// <summary>
        /// Looks up a sprite's wrapper, which gives its current map and canonical tile; the public
        /// position queries and get_closest_target_position throw KeyNotFoundException for a sprite
        /// that was never added.
        /// </summary>
        protected Dictionary<Sprite, WrappedMapObject> mMapObjects;
        /// <summary>
        /// Every wrapper of every kind, scanned by Draw, remove_terminated and the remove methods.
        /// </summary>
        private IWrappedMapObjectCollection mSprites;
        private WrappedMapSprite.Collection mIntangibles;
        /// <summary>
        /// Holds tangibles and entities alike, since add_entity inserts entities here too;
        /// collisions and rectangles of interest iterate this list.
        /// </summary>
        private WrappedMapTangible.Collection mTangibles;
        /// <summary>
        /// Only entities, which additionally get UpdateAI each frame.
        /// </summary>
        private WrappedMapEntity.Collection mEntities;
        private Dictionary<string, SingletonWrappedMap> mMaps;
        /// <summary>
        /// The map the pivot sprite is on; Update reassigns it from the pivot's wrapper, and
        /// drawing, camera regions and default spawns all work relative to it.
        /// </summary>
        private SingletonWrappedMap mCurrMap;

        /// <summary>
        /// Spawns queued by mark_to_spawn, applied at the start of the next Update so the wrapper
        /// lists are not changed while they are being iterated.
        /// </summary>
        private List<SpawnObject> mSpawnList;

        protected Camera.Info mCamera;
        /// <summary>
        /// Sprite the camera follows; its jumps between equivalent tiles are added to the camera so
        /// the view moves with it.
        /// </summary>
        protected Sprite mPivotSprite;

        /// <summary>
        /// Sprites queued by mark_to_kill; handle_deaths calls die on each at the end of Update and
        /// then empties the collection.
        /// </summary>
        private UnorderedList<Sprite> m_kill_collection = new UnorderedList<Sprite>();

        /// <summary>
        /// Requires at least one tiled map, because LoadCamera at the end goes through mCurrMap.
        /// All maps must share one tile width and height, since positions are converted with the
        /// per-map tile size.
        /// </summary>
        public WrappedMap(List<TiledMap> tiledMaps, Sprite pivotSprite)
        {
            mPivotSprite = pivotSprite;
            
            mMapObjects = new Dictionary<Sprite, WrappedMapObject>();
            mSprites = new IWrappedMapObjectCollection();
            mIntangibles = new WrappedMapSprite.Collection();
            mTangibles = new WrappedMapTangible.Collection();
            mEntities = new WrappedMapEntity.Collection();
            mMaps = new Dictionary<string, SingletonWrappedMap>();
            mCurrMap = null;

            mSpawnList = new List<SpawnObject>();

            // intialize map constructs
            // TILE WIDTH AND HEIGHT MUST BE THE SAME ACROSS MAPS
            int currRowCoord = 0;
            // Maps are stacked downward in global tile rows, each starting where the previous one
            // ended; for row counts 10 and 20, the first sits at row 0, the second at row 10 and
            // the third at row 30, all in column 0.
            int currColCoord = 0;
            // Widest map in the current column strip, used to offset the next strip if row
            // coordinates run out.
            int currMaxRowWidth = -1;
            foreach (TiledMap tiledMap in tiledMaps)
            {
                TiledMap.TiledLayer groundLayer = tiledMap.layers[sGroundLayerName];

                List<TiledMap.TiledLayer> mapLayers = new List<TiledMap.TiledLayer>();
                foreach (KeyValuePair<string, TiledMap.TiledLayer> entry in tiledMap.layers)
                {  
                    mapLayers.Add(entry.Value);
                }

                if (currMaxRowWidth < groundLayer.numCols)
                {
                    currMaxRowWidth = groundLayer.numCols;
                }

                // Adding this map's rows would overflow int, so a new strip starts at row 0,
                // shifted right by the widest map seen; that width already includes the current
                // map because the width update runs first.
                if (currRowCoord > int.MaxValue - groundLayer.numRows)
                {
                    currRowCoord = 0;
                    currColCoord += currMaxRowWidth;
                    currMaxRowWidth = -1;
                }

                // Throws KeyNotFoundException if a map lacks the name property, and mMaps.Add
                // throws ArgumentException on a duplicate name.
                string mapName = tiledMap.properties[sName];
                SingletonWrappedMap map = new SingletonWrappedMap(mapName, groundLayer, mapLayers, currRowCoord,
                    currColCoord, tiledMap.tileWidth, tiledMap.tileHeight);
                mMaps.Add(mapName, map);
                currRowCoord += groundLayer.numRows;
            }

            // construct neighborhood for each singleton wrapped map
            foreach (TiledMap tiledMap in tiledMaps)
            {
                string mapName = tiledMap.properties[sName];
                SingletonWrappedMap currMap = mMaps[mapName];
                // Neighbors is a 3x3 grid indexed [row, col] with the map itself at [1,1], so
                // [1,0] is left, [0,0] is top-left and [2,2] is bottom-right.
                SingletonWrappedMap[,] neighbors = currMap.Neighbors;
                string neighborKey;

                if (tiledMap.properties.TryGetValue(sLeftNeighbor, out neighborKey))
                {
                    neighbors[1, 0] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[1, 0] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sTopLeftNeighbor, out neighborKey))
                {
                    neighbors[0, 0] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[0, 0] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sTopNeighbor, out neighborKey))
                {
                    neighbors[0, 1] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[0, 1] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sTopRightNeighbor, out neighborKey))
                {
                    neighbors[0, 2] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[0, 2] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sRightNeighbor, out neighborKey))
                {
                    neighbors[1, 2] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[1, 2] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sBottomRightNeighbor, out neighborKey))
                {
                    neighbors[2, 2] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[2, 2] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sBottomNeighbor, out neighborKey))
                {
                    neighbors[2, 1] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[2, 1] = currMap;
                }

                if (tiledMap.properties.TryGetValue(sBottomLeftNeighbor, out neighborKey))
                {
                    neighbors[2, 0] = mMaps[neighborKey];
                }
                else
                {
                    neighbors[2, 0] = currMap;
                }
            }

            // Starts on the first map the dictionary enumerates; entries added above are never
            // null, so the loop takes the first value.
            foreach (SingletonWrappedMap map in mMaps.Values)
            {
                if (map != null)
                {
                    mCurrMap = map;
                    break;
                }
            }

            
            // Needs mCurrMap to be set, because the rectangles of interest are gathered from the
            // current map's region.
            LoadCamera();
        }

        /// <summary>
        /// Builds the camera in two steps. A camera centered on the pivot sprite gives a viewable
        /// region, and the tangible rectangles found in that region are then passed to
        /// Camera.get_info to produce the working camera.
        /// </summary>
        protected void LoadCamera()
        {
            mCamera = Camera.get_centered_camera(mPivotSprite.get_rectangle_boundary(),
                mPivotSprite.get_screen_position());

            mCamera = Camera.get_info(mPivotSprite.get_rectangle_boundary(), mPivotSprite.get_screen_position(),
                                      get_rectangles_of_interest(mCamera));
        }

        public void LoadTiledMap(string xmlFilename, ContentManager content_manager)
        {
        }

        /// <summary>
        /// Each frame derives the next camera from the previous camera's rectangles of interest and
        /// publishes it through Global before any drawing, so sprites draw against the same camera
        /// the tiles use.
        /// </summary>
        public override void Draw(SpriteBatch sprite_batch)
        {
            // switch to next camera

            mCamera = Camera.get_next_camera(mCamera, mPivotSprite.get_rectangle_boundary(),
                mPivotSprite.get_screen_position(), get_rectangles_of_interest(mCamera));

            Global.set_camera_info(mCamera);
            Rectangle cameraRect = mCamera.get_viewable_region();

            // Draws tiles of the current map and, through its neighbors, of any map the viewable
            // region reaches past the borders.
            mCurrMap.Draw(cameraRect, mCamera, sprite_batch);

            // draw objects in neighboring maps
            List<SingletonWrappedMap.MapRegionInfo> mapInfos = mCurrMap.GetNeighborMapRegionInfos();
            SpriteAndPositionPairCollection sprite2DrawPairs = new SpriteAndPositionPairCollection();
            foreach (SingletonWrappedMap.MapRegionInfo mapInfo in mapInfos)
            {
                // Each object yields one pair per equivalent tile, positioned relative to the
                // region's origin, so one sprite can contribute several draw positions.
                foreach (IWrappedMapObject wrappedObj in mSprites)
                {
                    if (wrappedObj.Map == mapInfo.Map)
                    {
                        sprite2DrawPairs.AddRange(wrappedObj.Get_Sprite_And_EquivPosition_Pairs(mapInfo.RowColCoord));
                    }
                }
            }

            // Sorted by Y, then X, then hash code, so copies lower on screen draw later and
            // overlap those above, no matter which map they belong to.
            sprite2DrawPairs.sort_by_position();

            Vector2 tempVec1 = Vector2.Zero;

            // resolve issue of neighboring map objects appearing above current map objects when they should be below

            foreach (SpriteAndPositionPair pair in sprite2DrawPairs)
            {
                // The sprite is moved to the copy's position only for this draw and then put back,
                // so its real position and later updates are unaffected.
                tempVec1 = pair.Sprite.get_planar_position();
                pair.Sprite.set_planar_position(pair.Position);
                pair.Sprite.Draw(mCamera, sprite_batch);
                pair.Sprite.set_planar_position(tempVec1);
            }

            Action.Draw(mCamera, sprite_batch);

            base.Draw(sprite_batch);
        }

        /// <summary>
        /// Order matters here. Queued removals and spawns come first so the loops below iterate
        /// stable lists, AI runs before movement, collisions see positions after movement and
        /// snapping, and marked sprites die last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            remove_terminated();
            add_spawns();
            
            Vector2 camMovement = Vector2.Zero;
            Vector2 movement;
            foreach (WrappedMapEntity mapChar in mEntities)
            {
                mapChar.UpdateAI(gameTime, this);
            }

            // Entities are also in mTangibles, so this loop moves them too. The returned movement
            // is the jump UpdateInfo applied when snapping the sprite to an equivalent tile or
            // another map, and zero otherwise; it is not the sprite's own motion.
            foreach (WrappedMapTangible tangible in mTangibles)
            {
                movement = tangible.Update(gameTime);
                // Only the pivot's jump is applied to the camera, and the current map follows
                // whichever map the pivot now sits on.
                if (mPivotSprite == tangible.Sprite)
                {
                    camMovement += movement;
                    mCurrMap = tangible.Map;
                }
            }

            foreach (WrappedMapSprite sprite in mIntangibles)
            {
                // Intangibles are moved and snapped the same way, but their jumps do not affect
                // the camera.
                movement = sprite.Update(gameTime);
            }

            if (camMovement != Vector2.Zero)
            {
                // Shifting the camera by the same jump as the pivot keeps the view on identical
                // surroundings, so the wrap does not show on screen.
                mCamera.move(camMovement);
            }

            handle_collisions();
            handle_deaths();

            base.Update(gameTime);
        }

        /// <summary>
        /// All of these lookups throw KeyNotFoundException for a sprite that was never added or has
        /// been removed.
        /// </summary>
        public string get_singleton_wrapped_map_name(Sprite sprite)
        {
            return mMapObjects[sprite].Map.Name;
        }

        /// <summary>
        /// Position relative to the top-left of the sprite's own map, obtained by subtracting the
        /// map's pixel origin.
        /// </summary>
        public Vector2 get_local_map_position(Sprite sprite)
        {
            return mMapObjects[sprite].Map.GetLocalPosition(sprite.get_planar_position());
        }

        public Vector2 get_global_map_position(Sprite sprite)
        {
            return mMapObjects[sprite].Map.GetGlobalPosition(sprite.get_planar_position());
        }

        /// <summary>
        /// Converts a position local to the named map into the shared global pixel space; an
        /// unknown name throws KeyNotFoundException.
        /// </summary>
        public Vector2 get_global_map_position(string singletonWrappedMapName, Vector2 localPos)
        {
            SingletonWrappedMap map = mMaps[singletonWrappedMapName];
            return map.GetGlobalPosition(localPos);
        }
        
        /// <summary>
        /// Only queues the spawn; the sprite joins the map at the start of the next Update, and an
        /// unknown map name throws here rather than then.
        /// </summary>
        public void mark_to_spawn(Sprite sprite, string singletonWrappedMapName, Vector2 localPos)
        {
            SingletonWrappedMap map = mMaps[singletonWrappedMapName];
            mark_to_spawn(sprite, map, localPos);
        }

        /// <summary>
        /// Queues the sprite on the current map, treating its present planar position as local to
        /// that map.
        /// </summary>
        public void mark_to_spawn(Sprite sprite)
        {
            mark_to_spawn(sprite, mCurrMap, sprite.get_planar_position());
        }

        private void mark_to_spawn(Sprite sprite, SingletonWrappedMap singletonWrappedMap, Vector2 localPos)
        {
            mSpawnList.Add(new SpawnObject(sprite, singletonWrappedMap, localPos));
        }

        /// <summary>
        /// Entity is tested before Tangible because an entity is also a tangible; in the other
        /// order, entities would miss mEntities and never get UpdateAI.
        /// </summary>
        private void add_spawns()
        {
            foreach (SpawnObject spawn in mSpawnList)
            {
                if (spawn.Sprite is Entity)
                {
                    add_entity((Entity)spawn.Sprite, spawn.SingletonWrappedMap, spawn.LocalPos);
                }
                else if (spawn.Sprite is Tangible)
                {
                    add_tangible((Tangible)spawn.Sprite, spawn.SingletonWrappedMap, spawn.LocalPos);
                }
                else
                {
                    add_intangible(spawn.Sprite, spawn.SingletonWrappedMap, spawn.LocalPos);
                }
            }

            // Without this, every spawn would be added again next frame, and mMapObjects.Add would
            // throw on the duplicate sprite.
            mSpawnList.Clear(); // must clear list
        }

        /// <summary>
        /// Deferred like spawning; the sprite's die is called at the end of the current or next
        /// Update, after collisions.
        /// </summary>
        public void mark_to_kill(Sprite sprite)
        {
            m_kill_collection.Add(sprite);
        }

        /// <summary>
        /// Walks mSprites backward by index because each removal shrinks the list; going forward
        /// would skip the element after each removed one.
        /// </summary>
        private void remove_terminated()
        {
            for (int i = mSprites.Count - 1; i >= 0; --i)
            {
                IWrappedMapObject wrappedObj = mSprites[i];
                Sprite spriteObj = wrappedObj.Sprite;
                if (spriteObj.has_terminated())
                {
                    // Uses the same Entity-before-Tangible order as add_spawns, so every list
                    // holding the wrapper is cleared.
                    if (spriteObj is Entity)
                    {
                        remove_entity((Entity)spriteObj);
                    }
                    else if (spriteObj is Tangible)
                    {
                        remove_tangible((Tangible)spriteObj);
                    }
                    else
                    {
                        remove_intangible(spriteObj);
                    }
                }
            }
        }

        /// <summary>
        /// Collects, for every non-projectile tangible, its boundary at each equivalent position in
        /// every map copy near the camera, across map borders.
        /// </summary>
        public RectangleCollection get_rectangles_of_interest(Camera.Info camera)
        {
            RectangleCollection result = new RectangleCollection(mTangibles.Count);

            Rectangle viewableRegion = camera.get_viewable_region();
            // inflate view a bit so includes things on edge
            viewableRegion.Inflate(viewableRegion.Width, viewableRegion.Height);
            // Inflate grows each side by the full width and height, which triples both: an 800x600
            // view at (0,0) becomes (-800,-600) with size 2400x1800. The inflated region is then
            // split into placements of the current map and of any neighbors it reaches.
            List<SingletonWrappedMap.MapRegionInfo> mapInfos = mCurrMap.GetMapRegionInfos(viewableRegion);
            foreach (SingletonWrappedMap.MapRegionInfo mapInfo in mapInfos)
            {
                foreach (WrappedMapTangible tangible in mTangibles)
                {
                    // Projectiles are left out, and a tangible contributes only when its map is
                    // the map of this region copy, offset to that copy's origin.
                    if (!(tangible.SpriteObj is Projectile) && tangible.Map == mapInfo.Map) {
                        result.InsertRange(result.Count, tangible.GetRectangleBoundaries(mapInfo.RowColCoord));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks each unordered pair once: b always starts after a, and the outer loop stops at
        /// the last node because it has no partner left. A pair is tested once for every region of
        /// a's 3x3 neighborhood whose map is b's map, so a map wrapped onto itself tests the pair
        /// at several offsets.
        /// </summary>
        public void handle_collisions()
        {
            if (mTangibles.Count > 1)
            {
                LinkedListNode<WrappedMapTangible> a = mTangibles.First;
                LinkedListNode<WrappedMapTangible> b = null;
                Vector3Collection aEquivPositions;
                Vector3Collection bEquivPositions;
                Vector3Collection aPositionCollisions = new Vector3Collection();
                Vector3Collection bPositionCollisions = new Vector3Collection();

                // determine solid collisions
                while (a != mTangibles.Last)
                {
                    b = a.Next;
                    List<SingletonWrappedMap.MapRegionInfo> mapInfos = a.Value.Map.GetNeighborMapRegionInfos();

                    aEquivPositions = a.Value.GetEquivPositions();

                    while (b != null)
                    {
                        foreach (SingletonWrappedMap.MapRegionInfo mapInfo in mapInfos)
                        {
                            // check if other sprite in one of the current maps neighbor maps 
                            if (b.Value.Map == mapInfo.Map)
                            {
                                // get the a sprite position which is closest to the map region of b
                                if (a.Value.NumEquivPositions > b.Value.NumEquivPositions)
                                {
                                    // When a has more equivalent copies than b, a's copies are
                                    // tested against b's single representative position in this
                                    // region. Otherwise b's copies placed in this region are used,
                                    // with b passed first.
                                    bPositionCollisions.Clear();
                                    Vector3 bRepresentative = b.Value.GetRepresentativePosition(mapInfo.RowColCoord);
                                    bPositionCollisions.Add(bRepresentative);
                                                                        
                                    Collidable.handle_physics_collision(a.Value.SpriteObj, b.Value.SpriteObj,
                                        aEquivPositions, bPositionCollisions);
                                }
                                else
                                {
                                    // b's equivalent positions are computed relative to this
                                    // region's origin, so they sit next to a's map across the
                                    // shared border.
                                    bEquivPositions = b.Value.GetEquivPositions(mapInfo.RowColCoord);

                                    Collidable.handle_physics_collision(b.Value.SpriteObj, a.Value.SpriteObj,
                                        bEquivPositions);
                                }

                            }
                        }

                        b = b.Next;
                    }

                    a = a.Next;
                }

                // determine damaging collisions
                a = mTangibles.First;
                // Second pass over the same pairs, this time for damage. Both directions are
                // tried, a hitting b and b hitting a, with both trailing arguments set to 1.0f.
                while (a != mTangibles.Last)
                {
                    b = a.Next;
                    List<SingletonWrappedMap.MapRegionInfo> mapInfos = a.Value.Map.GetNeighborMapRegionInfos();

                    aEquivPositions = a.Value.GetEquivPositions();
                    aPositionCollisions.Clear();
                    // For damage, a is represented by its single actual position whenever b
                    // supplies the copies.
                    aPositionCollisions.Add(a.Value.Sprite.get_position());

                    while (b != null)
                    {
                        foreach (SingletonWrappedMap.MapRegionInfo mapInfo in mapInfos)
                        {
                            // check if other sprite in one of the current maps neighbor maps 
                            if (b.Value.Map == mapInfo.Map)
                            {
                                
                                bool aHitB = false, bHitA = false;

                                // get the a sprite position which is closest to the map region of b
                                if (a.Value.NumEquivPositions > b.Value.NumEquivPositions)
                                {
                                    bPositionCollisions.Clear();
                                    Vector3 bRepresentative = b.Value.GetRepresentativePosition(mapInfo.RowColCoord);
                                    bPositionCollisions.Add(bRepresentative);

                                    aHitB = Collidable.handle_damaging_collision(a.Value.SpriteObj, b.Value.SpriteObj,
                                        aEquivPositions, bPositionCollisions, 1.0f, 1.0f);

                                    bHitA = Collidable.handle_damaging_collision(b.Value.SpriteObj, a.Value.SpriteObj,
                                        bPositionCollisions, aEquivPositions, 1.0f, 1.0f);
                                }
                                else
                                {
                                    bEquivPositions = b.Value.GetEquivPositions(mapInfo.RowColCoord);

                                    aHitB = Collidable.handle_damaging_collision(a.Value.SpriteObj, b.Value.SpriteObj,
                                        aPositionCollisions, bEquivPositions, 1.0f, 1.0f);

                                    bHitA = Collidable.handle_damaging_collision(b.Value.SpriteObj, a.Value.SpriteObj,
                                        bEquivPositions, aPositionCollisions, 1.0f, 1.0f);
                                }

                                // After the first region where either side hits, the remaining
                                // regions are skipped for this pair, so one pair deals damage
                                // through at most one region per frame.
                                if (aHitB || bHitA)
                                {
                                    break;
                                }
                            }
                        }

                        b = b.Next;
                    }

                    a = a.Next;
                }
            }
        }

        /// <summary>
        /// Calls die on every queued sprite, then empties the queue so each queued death is applied
        /// once.
        /// </summary>
        private void handle_deaths()
        {
            foreach (Sprite sprite in m_kill_collection)
            {
                sprite.die();
            }
            m_kill_collection.Clear();
        }

        /// <summary>
        /// Registers the sprite on the current map, treating its planar position as local to that
        /// map.
        /// </summary>
        public void add_intangible(Sprite intangible)
        {
            add_intangible(intangible, mCurrMap, intangible.get_planar_position());
        }

        public void add_intangible(Sprite intangible, string singletonWrappedMapName, Vector2 localPos)
        {
            SingletonWrappedMap map = mMaps[singletonWrappedMapName];
            add_intangible(intangible, map, localPos);
        }

        /// <summary>
        /// The wrapper constructor snaps the sprite onto the canonical tile for localPos, possibly
        /// on a neighboring map. Registering a sprite that is already present makes mMapObjects.Add
        /// throw ArgumentException.
        /// </summary>
        private void add_intangible(Sprite intangible, SingletonWrappedMap singletonWrappedMap, Vector2 localPos)
        {
            WrappedMapSprite wrappedIntangible = new WrappedMapSprite(intangible, singletonWrappedMap, localPos);

            mSprites.Add(wrappedIntangible);
            mIntangibles.Add(wrappedIntangible);
            mMapObjects.Add(intangible, wrappedIntangible);
        }

        /// <summary>
        /// Finds the wrapper by a linear scan of mSprites and removes it from each collection that
        /// holds it.
        /// </summary>
        public void remove_intangible(Sprite intangible)
        {
            IWrappedMapObject wrappedCharacter = mSprites.Find(intangible);
            mSprites.Remove(wrappedCharacter);
            mIntangibles.Remove(wrappedCharacter as WrappedMapSprite);
            mMapObjects.Remove(intangible);
        }

        public void add_tangible(Tangible tangible)
        {
            add_tangible(tangible, mCurrMap, tangible.get_planar_position());
        }

        public void add_tangible(Tangible tangible, string singletonWrappedMapName, Vector2 localPos)
        {
            SingletonWrappedMap map = mMaps[singletonWrappedMapName];
            add_tangible(tangible, map, localPos);
        }

        /// <summary>
        /// Registers the tangible like an intangible, plus in mTangibles. The tangible is also
        /// given this map through set_map so it can reach the map itself.
        /// </summary>
        private void add_tangible(Tangible tangible, SingletonWrappedMap singletonWrappedMap, Vector2 localPos)
        {
            WrappedMapTangible wrappedTangible = new WrappedMapTangible(tangible, singletonWrappedMap, localPos);

            mSprites.Add(wrappedTangible);
            mTangibles.Add(wrappedTangible);
            mMapObjects.Add(tangible, wrappedTangible);
            tangible.set_map(this);
        }

        /// <summary>
        /// Clears the tangible's map link with set_map(null) after unregistering it.
        /// </summary>
        public void remove_tangible(Tangible tangible)
        {
            IWrappedMapObject wrappedCharacter = mSprites.Find(tangible);
            mSprites.Remove(wrappedCharacter);
            mTangibles.Remove(wrappedCharacter as WrappedMapTangible);
            mMapObjects.Remove(tangible);
            tangible.set_map(null);
        }

        public void add_entity(Entity character)
        {
            add_entity(character, mCurrMap, character.get_planar_position());
        }

        public void add_entity(Entity character, string singletonWrappedMapName, Vector2 localPos)
        {
            SingletonWrappedMap map = mMaps[singletonWrappedMapName];
            add_entity(character, map, localPos);
        }

        /// <summary>
        /// An entity is registered in mSprites, mTangibles and mEntities, so it moves and collides
        /// like a tangible and also runs AI.
        /// </summary>
        private void add_entity(Entity character, SingletonWrappedMap singletonWrappedMap, Vector2 localPos)
        {
            WrappedMapEntity wrappedCharacter = new WrappedMapEntity(character, singletonWrappedMap, localPos);

            mSprites.Add(wrappedCharacter);
            mTangibles.Add(wrappedCharacter);
            mEntities.Add(wrappedCharacter);
            mMapObjects.Add(character, wrappedCharacter);
            character.set_map(this);
        }

        /// <summary>
        /// Removes the wrapper from all three lists it was added to and clears the entity's map
        /// link.
        /// </summary>
        public void remove_entity(Entity character)
        {
            IWrappedMapObject wrappedCharacter = mSprites.Find(character);
            mSprites.Remove(wrappedCharacter);
            mTangibles.Remove(wrappedCharacter as WrappedMapTangible);
            mEntities.Remove(wrappedCharacter as WrappedMapEntity);
            mMapObjects.Remove(character);
            character.set_map(null);
        }

        // get the closest position of the target in the context of wrapped map positions from src
        public Vector3 get_closest_target_position(Sprite src, Sprite target)
        {
            // Tries the target's copies in every region of src's neighborhood that holds the
            // target's map, and keeps the nearest by squared distance. For example, if src's map
            // links to the target's map on both the left and the right, the copies across both
            // borders are compared. If no region holds the target's map, src's own position is
            // returned.
            WrappedMapObject srcObj = mMapObjects[src];
            WrappedMapObject targetObj = mMapObjects[target];

            List<SingletonWrappedMap.MapRegionInfo> virtualMapInfos = srcObj.Map.GetNeighborMapRegionInfos();

            // just need to determine one of the (0,0) rowCol coords
            Vector3Collection targetEquivPositions = targetObj.GetEquivPositions(new WrappedMap.RowCol(0, 0));

            // Positions taken from the (0,0) origin are local to the target's map, so adding a
            // region's pixel origin below moves them to that copy's place in global space.
            Vector3 result = src.get_position();
            float minDist = float.MaxValue;
            float dist;
            Vector3 position;
            Vector3 curr_target_pos;
            foreach (SingletonWrappedMap.MapRegionInfo mapinfo in virtualMapInfos)
            {
                // find mutiple points in cross product of all positions. minimize distance
                if (mapinfo.Map == targetObj.Map)
                {
                    foreach (Vector3 pos in targetEquivPositions)
                    {
                        curr_target_pos = pos + new Vector3(mapinfo.Map.RowColToPosition(mapinfo.RowColCoord), 0);
                        position = curr_target_pos - src.get_position();
                        // Squared distance via the dot product avoids a square root and orders the
                        // candidates the same way.
                        dist = Vector3.Dot(position, position);
                        // The strict comparison keeps the first of equally near copies.
                        if (dist < minDist)
                        {
                            minDist = dist;
                            result = curr_target_pos;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns this map as its own scene-graph node.
        /// </summary>
        public Node get_node()
        {
            return this;
        }

        /// <summary>
        /// A queued spawn, holding the sprite, the map it should join and the position local to
        /// that map.
        /// </summary>
        internal class SpawnObject
        {
            public Sprite Sprite { get; private set; }
            public SingletonWrappedMap SingletonWrappedMap { get; private set; }
            public Vector2 LocalPos { get; private set; }
            
            public SpawnObject(Sprite sprite, SingletonWrappedMap singletonWrappedMap, Vector2 localPos)
            {
                Sprite = sprite;
                SingletonWrappedMap = singletonWrappedMap;
                LocalPos = localPos;
            }
        }

        protected internal partial class SingletonWrappedMap
        {
            /// <summary>
            /// For each local tile, the tile whose contents and sprites it stands for.
            /// GetMapRegionTiles draws each tile with the layers at this coordinate, and UpdateInfo
            /// moves sprites onto it.
            /// </summary>
            private RowCol[,] mCanonicalTileCoords;
            /// <summary>
            /// Per local tile, whether it is canonical; IsCanonicalRowCol reads it to decide
            /// whether UpdateInfo must move a sprite.
            /// </summary>
            private bool[,] mValidMap;
            /// <summary>
            /// Indexed by a canonical tile, the list of local tiles equivalent to it. Each entry
            /// becomes a separate drawn copy, collision position and rectangle of a sprite on that
            /// tile.
            /// </summary>
            private List<RowCol>[,] mPseudoMapTileLists;
            
            public string Name { get; private set; }
            
            public int NumCols { get; private set; }
            public int NumRows { get; private set; }
            
            public int TileWidth { get; private set; }
            public int TileHeight { get; private set; }
            
            /// <summary>
            /// Global tile coordinates of this map's top-left tile, assigned by the WrappedMap
            /// constructor; multiplying them by the tile size gives the map's pixel origin.
            /// </summary>
            public int Row { get; private set; }
            public int Col { get; private set; }
            /// <summary>
            /// 3x3 grid of adjacent maps indexed [row, col] with this map at [1,1]; the other eight
            /// cells are filled in after all maps are built.
            /// </summary>
            public SingletonWrappedMap[,] Neighbors { get; set; }
            
            /// <summary>
            /// Layers drawn for each tile, in the order the tiled map's dictionary enumerated them.
            /// </summary>
            public List<TiledMap.TiledLayer> MapLayers { get; private set;}

            public SingletonWrappedMap(string name, TiledMap.TiledLayer groundLayer, List<TiledMap.TiledLayer> mapLayers,
                int rowCoordInTiles, int colCoordInTiles, int tileWidthInPixels, int tileHeightInPixels)
            {
                Name = name;
                MapLayers = mapLayers;
                NumCols = groundLayer.numCols;
                NumRows = groundLayer.numRows;
                TileWidth = tileWidthInPixels;
                TileHeight = tileHeightInPixels;
                Row = rowCoordInTiles;
                Col = colCoordInTiles;
                Neighbors = new SingletonWrappedMap[3,3];
                Neighbors[1,1] = this;

                // All three tables are sized from the ground layer, so local tile indices must
                // stay within 0..NumRows-1 and 0..NumCols-1 when indexing them.
                mCanonicalTileCoords = new RowCol[NumRows, NumCols];
                mValidMap = new bool[NumRows, NumCols];
                mPseudoMapTileLists = new List<RowCol>[NumRows, NumCols];

                // ConstructMapInfo runs last because it needs the dimensions and tables set above.
                ConstructMapInfo(groundLayer);
            }
            /// <summary>
            /// One placement of a map in global tile space: the map plus the tile coordinate of its
            /// top-left corner at that placement. The same map can appear in several infos at
            /// different coordinates when it wraps onto itself.
            /// </summary>
            public class MapRegionInfo
            {
                public SingletonWrappedMap Map { get; private set; }
                public RowCol RowColCoord { get; private set; }

                public MapRegionInfo(SingletonWrappedMap map, RowCol rowColCoord)
                {
                    Map = map;
                    RowColCoord = rowColCoord;
                }
            }

            /// <summary>
            /// Tiles of one map that fall inside a queried region, each with its global pixel
            /// position and the local tile whose layer contents are drawn there.
            /// </summary>
            public class MapRegionTileInfo
            {
                public SingletonWrappedMap Map { get; set; }
                
                public class CoordsAndTileIndex
                {
                    public Vector2 GlobalCoords { get; private set; }
                    public RowCol LocalRealRowCol { get; private set; }

                    public CoordsAndTileIndex(Vector2 coord, RowCol rowCol)
                    {
                        GlobalCoords = coord;
                        LocalRealRowCol = rowCol;
                    }
                }
                public List<CoordsAndTileIndex> TileInfoList { get; set; }

                public MapRegionTileInfo(SingletonWrappedMap map)
                {
                    Map = map;
                    TileInfoList = new List<CoordsAndTileIndex>();
                }

                public void AddCoordAndCanonicalRowCol(float x, float y, int row, int col)
                {
                    TileInfoList.Add(new CoordsAndTileIndex(new Vector2(x, y), new RowCol(row, col)));
                }

                

                /// <summary>
                /// Draws every layer at each listed tile, stacking the layers in MapLayers order at
                /// the same global pixel position.
                /// </summary>
                public void Draw(Camera.Info camera, SpriteBatch sprite_batch)
                {
                    foreach (CoordsAndTileIndex info in TileInfoList)
                    {
                        RowCol tileIndex = info.LocalRealRowCol;
                        Vector2 coords = info.GlobalCoords;
                        foreach (TiledMap.TiledLayer layer in Map.MapLayers)
                        {
                            TiledMap.TiledTile tile = layer.mapTiles[tileIndex.Row, tileIndex.Col];
                            camera.Draw(sprite_batch, tile.sourceTexture,
                                coords, tile.sourceRectangle, Color.White, 0f, Vector2.Zero,
                                1f, SpriteEffects.None, 0f);
                        }
                    }
                }

                /// <summary>
                /// Conditional("DEBUG") removes calls to this method from builds without DEBUG
                /// defined. The method converts position to a global tile, subtracts the map origin
                /// and, when the result equals rowCol, draws a circle inside that tile. With 32 px
                /// tiles the radius is 15 and the center sits 15 px right of and below position.
                /// </summary>
                [Conditional("DEBUG")]
                private void DrawCircleOnTile(Camera.Info camera, SpriteBatch sprite_batch, Vector2 position,
                    RowCol rowCol, SingletonWrappedMap Map)
                {
                    Vector2 tilePos = position
                        / new Vector2(Map.TileWidth, Map.TileHeight);

                    RowCol tileRowCol = new RowCol((int)(tilePos.Y), (int)(tilePos.X));

                    RowCol mapRowCol = new RowCol(Map.Row, Map.Col);

                    RowCol localRowCol = tileRowCol - mapRowCol;

                    if (localRowCol == rowCol)
                    {
                        Color c = Color.HotPink;
                        float rad = Map.TileHeight / 2f - 1;
                        Vector2 center = position + new Vector2(rad, rad);
                        Geometry2D.draw_circle(camera, sprite_batch, c, center, rad);
                    }
                }
            }

          

            /// <summary>
            /// Returns nine placements: this map first at its own origin, then left, top-left, top,
            /// top-right, right, bottom-right, bottom and bottom-left. Maps to the left or above
            /// are offset by their own width or height so their far edge meets this map, while maps
            /// to the right or below start at this map's far edge. Example: this map at (0,0) with
            /// 20 columns puts a 15-column left neighbor at (0,-15) and a right neighbor at (0,20).
            /// </summary>
            public List<MapRegionInfo> GetNeighborMapRegionInfos()
            {
                List<MapRegionInfo> regions = new List<MapRegionInfo>();
                
                RowCol rowCol = new RowCol(Row, Col);
                MapRegionInfo mapRegInfo = new MapRegionInfo(this, rowCol);
                regions.Add(mapRegInfo);

                // top map row columns
                SingletonWrappedMap map = Neighbors[1,0];
                rowCol = new RowCol(Row, Col - map.NumCols);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                map = Neighbors[0,0];
                rowCol = new RowCol(Row - map.NumRows, Col - map.NumCols);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                map = Neighbors[0,1];
                rowCol = new RowCol(Row - map.NumRows, Col);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                map = Neighbors[0,2];
                rowCol = new RowCol(Row - map.NumRows, Col + NumCols);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                // middle map row columns
                map = Neighbors[1,2];
                rowCol = new RowCol(Row, Col + NumCols);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                // bottom map row columns
                map = Neighbors[2, 2];
                rowCol = new RowCol(Row + NumRows, Col + NumCols);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                map = Neighbors[2,1];
                rowCol = new RowCol(Row + NumRows, Col);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);

                map = Neighbors[2,0];
                rowCol = new RowCol(Row + NumRows, Col - map.NumCols);
                mapRegInfo = new MapRegionInfo(map, rowCol);
                regions.Add(mapRegInfo);
                
                return regions;
            }

            /// <summary>
            /// Returns every map placement that the pixel rectangle touches, starting from this map
            /// at its own origin.
            /// </summary>
            public List<MapRegionInfo> GetMapRegionInfos(Rectangle region)
            {
                return GetMapRegionInfos(region.Left, region.Top, region.Right, region.Bottom);
            }

            public List<MapRegionInfo> GetMapRegionInfos(int minX, int minY, int maxX, int maxY)
            {
                return GetMapRegionInfos(minX, minY, maxX, maxY, Row, Col);
            }

            /// <summary>
            /// The Row and Col parameters shadow the properties, so the bounds tested are those of
            /// the placement passed in; this lets the same map be tested at a neighbor's offset.
            /// The part of the region beyond each side is clipped to exactly the shared border and
            /// handed to that side's neighbor. The neighbor recurses further only if the clipped
            /// part still reaches past its own far side.
            /// </summary>
            private List<MapRegionInfo> GetMapRegionInfos(int minX, int minY, int maxX, int maxY, int Row,
                int Col)
            {
                List<MapRegionInfo> result = new List<MapRegionInfo>();

                // condition of valid map - if collides with global map
                int minMapY = Row * TileHeight;
                int minMapX = Col * TileWidth;

                int maxMapY = minMapY + NumRows * TileHeight;
                int maxMapX = minMapX + NumCols * TileWidth;

                Rectangle rect1 = new Rectangle(minX, minY, maxX - minX, maxY - minY);
                Rectangle rect2 = new Rectangle(minMapX, minMapY, maxMapX - minMapX, maxMapY - minMapY);

                // Rectangle.Intersects needs real overlap, so a region that only touches this
                // map's edge adds no entry.
                if (rect2.Intersects(rect1))
                {
                    result.Add(new MapRegionInfo(this, new RowCol(Row, Col)));
                }

                // outside in clockwise form @ the moment (starting at top left map)
                bool topLeftYDimension = minX < minMapX && minY < minMapY;
                // The corner flags need the region to lie beyond both edges; the side flags need
                // it beyond one edge while overlapping the map's span on the other axis. Example:
                // for a map at pixel (0,0) of size 320x320 and the region (-50,100)-(100,200),
                // only the left flag holds, so x -50..0 and y 100..200 go to the left neighbor.
                bool leftYDimension = minX < minMapX && minY < maxMapY && maxY > minMapY;
                bool topXDimension = minY < minMapY && minX < maxMapX && maxX > minMapX;
                bool topRightYDimension = minY < minMapY && maxX > maxMapX;
                bool rightYDimension = maxX > maxMapX && minY < maxMapY && maxY > minMapY;
                bool bottomRightYDimension = maxY > maxMapY && maxX > maxMapX;
                bool bottomXDimension = maxY > maxMapY && minX < maxMapX && maxX > minMapX;
                bool bottomLeftYDimension = maxY > maxMapY && minX < minMapX;
                
                int overlapMinX;
                int overlapMinY;
                int overlapMaxX;
                int overlapMaxY;
                int rowCoord;
                int colCoord;
                SingletonWrappedMap map = null;

                // The clipped edge equals the neighbor's far edge, because the neighbor's origin
                // lies its own size back from this map. The neighbor's check for the opposite
                // direction therefore fails, and the recursion cannot bounce back.
                if (topLeftYDimension)
                {
                    overlapMinX = minX;
                    overlapMaxX = minMapX;
                    overlapMinY = minY;
                    overlapMaxY = minMapY;

                    map = Neighbors[0, 0];
                    rowCoord = Row - map.NumRows;
                    colCoord = Col - map.NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (leftYDimension)
                {
                    overlapMinX = minX;
                    overlapMaxX = minMapX;
                    overlapMinY = Math.Max(minMapY, minY);
                    overlapMaxY = Math.Min(maxMapY, maxY);

                    map = Neighbors[1, 0];
                    rowCoord = Row;
                    colCoord = Col - map.NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (topXDimension)
                {
                    overlapMinX = Math.Max(minMapX, minX);
                    overlapMaxX = Math.Min(maxMapX, maxX);
                    overlapMinY = minY;
                    overlapMaxY = minMapY;
                    
                    map = Neighbors[0, 1];
                    rowCoord = Row - map.NumRows;
                    colCoord = Col;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (topRightYDimension)
                {
                    overlapMinX = maxMapX;
                    overlapMaxX = maxX;
                    overlapMinY = minY;
                    overlapMaxY = minMapY;

                    map = Neighbors[0, 2];
                    rowCoord = Row - map.NumRows;
                    colCoord = Col + NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }
                
                if (rightYDimension)
                {
                    overlapMinX = maxMapX;
                    overlapMaxX = maxX;
                    overlapMinY = Math.Max(minMapY, minY);
                    overlapMaxY = Math.Min(maxMapY, maxY);

                    map = Neighbors[1, 2];
                    rowCoord = Row;
                    colCoord = Col + NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (bottomRightYDimension)
                {
                    overlapMinX = maxMapX;
                    overlapMaxX = maxX;
                    overlapMinY = maxMapY;
                    overlapMaxY = maxY;

                    map = Neighbors[2, 2];
                    rowCoord = Row + NumRows;
                    colCoord = Col + NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (bottomXDimension)
                {
                    overlapMinX = Math.Max(minMapX, minX);
                    overlapMaxX = Math.Min(maxMapX, maxX);
                    overlapMinY = maxMapY;
                    overlapMaxY = maxY;

                    map = Neighbors[2, 1];
                    rowCoord = Row + NumRows;
                    colCoord = Col;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (bottomLeftYDimension)
                {
                    overlapMinX = minX;
                    overlapMaxX = minMapX;
                    overlapMinY = maxMapY;
                    overlapMaxY = maxY;

                    map = Neighbors[2, 0];
                    rowCoord = Row + NumRows;
                    colCoord = Col - map.NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionInfos(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                return result;
            }
            
            /// <summary>
            /// Lists the tiles to draw for a pixel region, across map borders, grouped per map
            /// placement.
            /// </summary>
            public List<MapRegionTileInfo> GetMapRegionTiles(int minX, int minY, int maxX, int maxY)
            {
                return GetMapRegionTiles(minX, minY, maxX, maxY, Row, Col);
            }

            /// <summary>
            /// Follows the same recursive scheme as GetMapRegionInfos but works on tile indices;
            /// here too the Row and Col parameters shadow the properties.
            /// </summary>
            private List<MapRegionTileInfo> GetMapRegionTiles(int minX, int minY, int maxX, int maxY, int Row,
                int Col)
            {
                List<MapRegionTileInfo> result = new List<MapRegionTileInfo>();

                // find closest min and max tile indices for interested region
                // Note: that the equation -> row * tilewidth [=] globalPosition for tile
                //       and that extremes means min and max orientation
                int minTileIndexY = (int)Math.Floor((double)(minY) / TileHeight);
                int minTileIndexX = (int)Math.Floor((double)(minX) / TileWidth);

                // Flooring the minimum and taking the ceiling of the maximum widens the range to
                // whole tiles; with 32 px tiles, pixels 40..70 give tile indices 1..3.
                int maxTileIndexY = (int)Math.Ceiling((double)(maxY) / TileHeight);
                int maxTileIndexX = (int)Math.Ceiling((double)(maxX) / TileWidth);

                // represent interested region in local tile coordinates of a singleton wrapped map
                int minTileCoordY = minTileIndexY - Row;
                int maxTileCoordY = maxTileIndexY - Row;

                int minTileCoordX = minTileIndexX - Col;
                int maxTileCoordX = maxTileIndexX - Col;

                // clamp the tile coordinates to create a sub region if interested region 
                // sometimes overlaps local singleton map bounds
                int tileMinRow = System.Math.Max(minTileCoordY, 0);
                int tileMinCol = System.Math.Max(minTileCoordX, 0);
                // Clamping keeps only this map's part. When the region lies entirely outside, the
                // range is empty and no entry is added for this map.
                int tileMaxRow = System.Math.Min(maxTileCoordY, NumRows - 1);
                int tileMaxCol = System.Math.Min(maxTileCoordX, NumCols - 1);

                MapRegionTileInfo overlapMap = new MapRegionTileInfo(this);

                {
                    // construct referenced wrapped map sprites that overlap the current local map
                    int x;
                    int y;
                    RowCol info;

                    for (int currRow = tileMinRow; currRow <= tileMaxRow; currRow++)
                    {
                        for (int currCol = tileMinCol; currCol <= tileMaxCol; currCol++)
                        {
                            // The texture comes from the canonical tile while the screen position
                            // stays this tile's own, so a non-canonical tile shows the contents of
                            // the tile it stands for.
                            info = mCanonicalTileCoords[currRow, currCol];
                            x = (Col + currCol) * TileWidth;
                            y = (Row + currRow) * TileHeight;
                            overlapMap.AddCoordAndCanonicalRowCol(x, y, info.Row, info.Col);
                        }
                    }

                    if (overlapMap.TileInfoList.Count > 0)
                    {
                        result.Add(overlapMap);
                    }
                }

                // outside in clockwise form @ the moment (starting at top left map)
                bool topLeftYDimension = minTileCoordY < 0 && minTileCoordX < 0;
                // Uses the same eight directions as GetMapRegionInfos, tested in local tile
                // coordinates. A negative minimum means the region starts left of or above this
                // map, and a maximum of NumCols or NumRows or more means it reaches past the right
                // or the bottom.
                bool leftYDimension = minTileCoordX < 0 && minTileCoordY < NumRows
                    && !(maxTileCoordY < 0);
                bool topXDimension = minTileCoordY < 0 && minTileCoordX < NumCols
                    && !(maxTileCoordX < 0);
                bool topRightYDimension = minTileCoordY < 0 && !(maxTileCoordX < NumCols);
                bool rightYDimension = maxTileCoordX >= NumCols && minTileCoordY < NumRows
                    && !(maxTileCoordY < 0);
                bool bottomRightYDimension = maxTileCoordY >= NumRows && !(maxTileCoordX < NumCols);
                bool bottomXDimension = maxTileCoordY >= NumRows && minTileCoordX < NumCols
                    && !(maxTileCoordX < 0);
                bool bottomLeftYDimension = maxTileCoordY >= NumRows && minTileCoordX < 0;

                int overlapMinX;
                int overlapMinY;
                int overlapMaxX;
                int overlapMaxY;
                int rowCoord;
                int colCoord;
                SingletonWrappedMap map = null;

                if (topLeftYDimension)
                {
                    overlapMinX = minX;
                    // On the left and top, the clip stops one tile short of the border. With 32 px
                    // tiles and this map at column 10, the left clip ends at pixel 288, whose
                    // ceiling is column 9, the neighbor's last column, so the neighbor does not
                    // see the region reaching back to the right. On the right and bottom, the clip
                    // starts at the border pixel, whose floor is already the neighbor's first
                    // column.
                    overlapMaxX = System.Math.Min(Col * TileWidth - TileWidth, maxX);
                    overlapMinY = minY;
                    overlapMaxY = System.Math.Min(Row * TileHeight - TileHeight, maxY);

                    map = Neighbors[0, 0];
                    rowCoord = Row - map.NumRows;
                    colCoord = Col - map.NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (leftYDimension)
                {
                    overlapMinX = minX;
                    overlapMaxX = System.Math.Min(Col * TileWidth - TileWidth, maxX);
                    overlapMinY = System.Math.Max(Row * TileHeight, minY);
                    // The span on the other axis is kept within this map's tiles, so the side
                    // neighbor receives only rows this map covers; the corner cases handle the
                    // rest.
                    overlapMaxY = System.Math.Min((Row + NumRows - 1) * TileHeight, maxY);

                    map = Neighbors[1, 0];
                    rowCoord = Row;
                    colCoord = Col - map.NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (topXDimension)
                {
                    overlapMinX = System.Math.Max(Col * TileWidth, minX);
                    overlapMaxX = System.Math.Min((Col + NumCols - 1) * TileWidth, maxX);
                    overlapMinY = minY;
                    overlapMaxY = System.Math.Min(Row * TileHeight - TileHeight, maxY);

                    map = Neighbors[0, 1];
                    rowCoord = Row - map.NumRows;
                    colCoord = Col;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (topRightYDimension)
                {
                    overlapMinX = System.Math.Max((Col + NumCols) * TileWidth, minX);
                    overlapMaxX = maxX;
                    overlapMinY = minY;
                    overlapMaxY = System.Math.Min(Row * TileHeight - TileHeight, maxY);

                    map = Neighbors[0, 2];
                    rowCoord = Row - map.NumRows;
                    colCoord = Col + NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (rightYDimension)
                {
                    overlapMinX = System.Math.Max((Col + NumCols) * TileWidth, minX);
                    overlapMaxX = maxX;
                    overlapMinY = System.Math.Max(Row * TileHeight, minY);
                    overlapMaxY = System.Math.Min((Row + NumRows - 1) * TileHeight, maxY);

                    map = Neighbors[1, 2];
                    rowCoord = Row;
                    colCoord = Col + NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (bottomRightYDimension)
                {
                    overlapMinX = System.Math.Max((Col + NumCols) * TileWidth, minX);
                    overlapMaxX = maxX;
                    overlapMinY = System.Math.Max((Row + NumRows) * TileHeight, minY);
                    overlapMaxY = maxY;

                    map = Neighbors[2, 2];
                    rowCoord = Row + NumRows;
                    colCoord = Col + NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (bottomXDimension)
                {
                    overlapMinX = System.Math.Max(Col * TileWidth, minX);
                    overlapMaxX = System.Math.Min((Col + NumCols - 1) * TileWidth, maxX);
                    overlapMinY = System.Math.Max((Row + NumRows) * TileHeight, minY);
                    overlapMaxY = maxY;

                    map = Neighbors[2, 1];
                    rowCoord = Row + NumRows;
                    colCoord = Col;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                if (bottomLeftYDimension)
                {
                    overlapMinX = minX;
                    overlapMaxX = System.Math.Min(Col * TileWidth - TileWidth, maxX);
                    overlapMinY = System.Math.Max((Row + NumRows) * TileHeight, minY);
                    overlapMaxY = maxY;

                    map = Neighbors[2, 0];
                    rowCoord = Row + NumRows;
                    colCoord = Col - map.NumCols;

                    result.InsertRange(result.Count, map.GetMapRegionTiles(overlapMinX, overlapMinY,
                        overlapMaxX, overlapMaxY, rowCoord, colCoord));
                }

                return result;
            }
            
            /// <summary>
            /// Finds the tile that a position local to this map falls on, even beyond the border.
            /// It converts the position to a global tile, queries a one-point region at that tile's
            /// top-left corner and takes the first result. That result is this map's own tile when
            /// the point lies inside, and otherwise the neighbor tile the recursion reached.
            /// </summary>
            public MapRegionTileInfo GetRegionTile(Vector2 localPos)
            {
                RowCol canonicalLocalRowCol = PositionToRowCol(localPos) + new RowCol(Row, Col);
                Vector2 tempResult = RowColToPosition(canonicalLocalRowCol);

                List<MapRegionTileInfo> tileInfos = GetMapRegionTiles((int)tempResult.X, (int)tempResult.Y,
                    (int)tempResult.X, (int)tempResult.Y);
                // checked for validated - singleton wrapped map has at least 1 tile

                return tileInfos[0];
            }

            /// <summary>
            /// Draws the tiles for the given global pixel region, which WrappedMap.Draw passes in
            /// as the camera's viewable region.
            /// </summary>
            public void Draw(Rectangle globalRegion, Camera.Info camera, SpriteBatch sprite_batch)
            {
                List<MapRegionTileInfo> overlapMaps = GetMapRegionTiles(globalRegion.Left, globalRegion.Top, 
                    globalRegion.Right, globalRegion.Bottom);

                foreach (MapRegionTileInfo overlapMap in overlapMaps)
                {
                    overlapMap.Draw(camera, sprite_batch);
                }
            }

            /// <summary>
            /// Converts the region's edges to local tile coordinates, flooring at the top-left and
            /// taking the ceiling at the bottom-right. It reports overlap when, on each axis, at
            /// least one end falls inside the map's range.
            /// </summary>
            public bool IsInMap(Rectangle globalRegion)
            {
                int minTileCoordY = (int)Math.Floor((double)(globalRegion.Top) / TileHeight) - Row;
                int minTileCoordX = (int)Math.Floor((double)(globalRegion.Left) / TileWidth) - Col;

                int maxTileCoordY = (int)Math.Ceiling((double)(globalRegion.Bottom) / TileHeight) - Row;
                int maxTileCoordX = (int)Math.Ceiling((double)(globalRegion.Right) / TileWidth) - Col;

                // An inverted rectangle, whose end comes before its start after rounding, never
                // counts as in the map.
                if (minTileCoordY > maxTileCoordY || minTileCoordX > maxTileCoordX)
                {
                    return false;
                }

                return ((minTileCoordY >= 0 && minTileCoordY < NumRows) || (maxTileCoordY >= 0 && maxTileCoordY < NumRows))
                    && ((minTileCoordX >= 0 && minTileCoordX < NumCols) || (maxTileCoordX >= 0 && maxTileCoordX < NumCols));
            }

            /// <summary>
            /// Works on fractional tile coordinates, so the map's right and bottom edges are
            /// excluded. With 32 px tiles, Col 10 and 20 columns, X from 320 up to but not
            /// including 960 counts as inside.
            /// </summary>
            public bool IsInMap(Vector2 globalPos)
            {
                float tileCoordY = globalPos.Y / TileHeight - Row;
                float tileCoordX = globalPos.X / TileWidth - Col;

                return tileCoordY >= 0 && tileCoordY < NumRows && tileCoordX >= 0 && tileCoordX < NumCols;
            }

            /// <summary>
            /// The row and column must lie inside the map, which UpdateInfo ensures by calling
            /// IsInMap first.
            /// </summary>
            public bool IsCanonicalRowCol(RowCol rowCol)
            {
                return mValidMap[rowCol.Row, rowCol.Col];
            }

            /// <summary>
            /// Top-left pixel of a tile, without adding any map origin: row 2, column 3 with 32x16
            /// tiles gives (96, 32).
            /// </summary>
            public Vector2 RowColToPosition(RowCol rowCol)
            {
                return new Vector2(rowCol.Col * TileWidth, rowCol.Row * TileHeight);
            }

            public Vector2 GetLocalPosition(Vector2 globalPos)
            {
                // Subtracting this map's pixel origin turns a global position into one relative to
                // the map's top-left corner; GetGlobalPosition below is its inverse.
                return globalPos - RowColToPosition(new RowCol(Row, Col));
            }

            public Vector2 GetGlobalPosition(Vector2 localPos)
            {
                return RowColToPosition(new RowCol(Row, Col)) + localPos;
            }

            /// <summary>
            /// RowCol is a struct passed by value, so adding the origin here leaves the caller's
            /// value unchanged.
            /// </summary>
            public Vector2 GetGlobalPosition(RowCol rowCol)
            {
                rowCol.Row += Row;
                rowCol.Col += Col;
                return RowColToPosition(rowCol);
            }

            // NOTE: this function expects that the position passed in will stay within a reasonable
            // tolerance so that it remains in the map
            public Vector2 GetLocalTilePosition(Vector2 globalPos)
            {
                // Snaps a global position to the top-left of its tile, but returns it in local
                // pixels because the tile coordinate has the map origin removed.
                return RowColToPosition(GetLocalTileRowCol(globalPos));
            }

            public RowCol GetLocalTileRowCol(Vector2 globalPos)
            {
                // Floored, so a position just left of or above the map lies in tile -1.
                int tempCol = (int)Math.Floor(globalPos.X / TileWidth);
                int tempRow = (int)Math.Floor(globalPos.Y / TileHeight);

                // With 32 px tiles and the map at column 10, X = 330 gives global column 10 and
                // local column 0, while X = 310 gives local column -1.
                return new RowCol(tempRow - Row, tempCol - Col);
            }

            /// <summary>
            /// Unlike GetLocalTileRowCol, this removes no origin, so the result is local only when
            /// the position already is.
            /// </summary>
            public RowCol PositionToRowCol(Vector2 position)
            {
                int tempCol = (int)Math.Floor(position.X / TileWidth);
                int tempRow = (int)Math.Floor(position.Y / TileHeight);

                return new RowCol(tempRow, tempCol);
            }

            public RowCol GetCanonicalTileCoord(RowCol localRowCol)
            {
                // Indexes the table directly, so the coordinate must lie inside the map.
                return mCanonicalTileCoords[localRowCol.Row, localRowCol.Col];
            }

            // used in Singleton Wrapped Map code
            public List<RowCol> GetEquivTileCoords(RowCol localRowCol)
            {
                // Returns the stored list itself, so callers must not modify it.
                RowCol realTileCoord = GetCanonicalTileCoord(localRowCol);
                return mPseudoMapTileLists[realTileCoord.Row, realTileCoord.Col];
            }

            // given a local position, and an out of bounds equiv tile coord
            // determine the closest equivalent tile coord.
            public RowCol GetClosestEquivTileCoord(RowCol localPos, RowCol localRealCoord)
            {
                // Starts from localRealCoord itself and switches to a candidate only when it is
                // strictly nearer by squared tile distance. From localPos (0,12) with
                // localRealCoord (0,2), the starting distance is 100, so a candidate (0,11) at
                // distance 1 wins.
                List<RowCol> realCoords = mPseudoMapTileLists[localRealCoord.Row, localRealCoord.Col];

                RowCol lengthVec = localPos - localRealCoord;
                int minLength = lengthVec * lengthVec;
                int currLength = minLength;
                RowCol result = localRealCoord;
                foreach (RowCol rowCol in realCoords)
                {
                    lengthVec = localPos - rowCol;
                    currLength = lengthVec * lengthVec;
                    if (currLength < minLength)
                    {
                        minLength = currLength;
                        result = rowCol;
                    }
                }

                return result;
            }


            /// <summary>
            /// Creates the list on first use through the ref parameter, so the caller's variable
            /// receives the new list.
            /// </summary>
            private void AddToList<T>(ref List<T> list, T item)
            {
                if (list == null)
                {
                    list = new List<T>();
                }
                list.Add(item);
            }
        }
        
        /// <summary>
        /// Tile coordinate pair, used for both local and global tiles.
        /// </summary>
        public struct RowCol
        {
            public int Row { get; set; }
            public int Col { get; set; }

            /// <summary>
            /// Chaining to this() zero-initializes the struct, which older C# requires before
            /// auto-property setters can be called in a struct constructor.
            /// </summary>
            public RowCol(int row, int col) : this()
            {
                Row = row;
                Col = col;
            }

            public static RowCol operator +(RowCol a, RowCol b)
            {
                return new RowCol(a.Row + b.Row, a.Col + b.Col);
            }

            public static RowCol operator -(RowCol a, RowCol b)
            {
                return new RowCol(a.Row - b.Row, a.Col - b.Col);
            }

            // dot product - 2D
            public static int operator *(RowCol a, RowCol b)
            {
                // GetClosestEquivTileCoord uses this as a squared length: (3,4) times itself gives
                // 25.
                return a.Row * b.Row + a.Col * b.Col;
            }

            public static bool operator ==(RowCol a, RowCol b)
            {
                return (a.Row == b.Row) && (a.Col == b.Col);
            }

            public static bool operator !=(RowCol a, RowCol b)
            {
                return (a.Row != b.Row) || !(a.Col == b.Col);
            }
            /// <summary>
            /// Boxed RowCol values compare by row and column through the == operator.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RowCol))
                {
                    return false;
                }
                return (RowCol)obj == this;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// List of wrappers with a lookup by sprite and a sort in draw order.
        /// </summary>
        protected class IWrappedMapObjectCollection : OrderedList<IWrappedMapObject>
        {
            /// <summary>
            /// Linear scan that returns the first wrapper whose sprite is the same reference, or
            /// null.
            /// </summary>
            public IWrappedMapObject Find(Sprite sprite)
            {
                foreach (IWrappedMapObject mapObj in this)
                {
                    if (mapObj.Sprite == sprite)
                    {
                        return mapObj;
                    }
                }

                return null;
            }

            public void sort_by_position()
            {
                Sort(compare_sprite_position_order);
            }

            /// <summary>
            /// Orders by Y, then Z, then X, then the sprites' hash codes, returning only -1, 0 or
            /// 1; two wrappers compare equal only when all four match.
            /// </summary>
            private int compare_sprite_position_order(IWrappedMapObject a, IWrappedMapObject b)
            {
                float ydiff = a.Sprite.get_position_y() - b.Sprite.get_position_y();

                if (ydiff < 0)
                {
                    return -1;
                }
                else if (ydiff > 0)
                {
                    return 1;
                }

                float zdiff = a.Sprite.get_position_z() - b.Sprite.get_position_z();
                if (zdiff < 0)
                {
                    return -1;
                }
                else if (zdiff > 0)
                {
                    return 1;
                }

                float xdiff = a.Sprite.get_position_x() - b.Sprite.get_position_x();
                if (xdiff < 0)
                {
                    return -1;
                }
                else if (xdiff > 0)
                {
                    return 1;
                }

                int hashdiff = a.Sprite.GetHashCode() - b.Sprite.GetHashCode();
                if (hashdiff < 0)
                {
                    return -1;
                }
                else if (hashdiff > 0)
                {
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Common view of a sprite wrapper: the map and canonical local tile it occupies, plus ways
        /// to draw or list its copies at a given map placement.
        /// </summary>
        protected interface IWrappedMapObject
        {
            SingletonWrappedMap Map { get; set; }
            RowCol LocalRowCol { get; set; }
            Sprite Sprite { get; }
            void Draw(Camera.Info camera, SpriteBatch spriteBatch, RowCol mapRowColCoord);

            SpriteAndPositionPairCollection Get_Sprite_And_EquivPosition_Pairs(RowCol mapRowColCoord);
        }

        /// <summary>
        /// Base class for wrappers. It keeps Map and LocalRowCol in step with the sprite's
        /// position, and places each copy at that copy's tile origin plus the sprite's offset
        /// within its own tile.
        /// </summary>
        protected abstract class WrappedMapObject : IWrappedMapObject
        {

            public abstract Sprite Sprite { get; }

            public SingletonWrappedMap Map { get; set; }
            public RowCol LocalRowCol { get; set; }

            public void Draw(Camera.Info camera, SpriteBatch spriteBatch, RowCol mapRowColCoord)
            {
                // The offset inside the tile is the planar position minus the global position of
                // the sprite's tile. Each copy is drawn at an equivalent tile placed at
                // mapRowColCoord plus that offset, and the real position is restored afterwards.
                Vector2 tempVec1 = Sprite.get_planar_position();
                Vector2 tempVec2 = tempVec1 - Map.RowColToPosition(LocalRowCol + new RowCol(Map.Row, Map.Col));
                List<RowCol> ilocalRowCols = Map.GetEquivTileCoords(LocalRowCol);

                foreach (RowCol localRowCol in ilocalRowCols)
                {
                    Sprite.set_planar_position(Map.RowColToPosition(localRowCol + mapRowColCoord) + tempVec2);
                    Sprite.Draw(camera, spriteBatch);
                }

                Sprite.set_planar_position(tempVec1);
            }

            /// <summary>
            /// Computes the same positions as Draw but returns them instead of drawing, so
            /// WrappedMap.Draw can sort copies from several maps together.
            /// </summary>
            public SpriteAndPositionPairCollection Get_Sprite_And_EquivPosition_Pairs(RowCol mapRowColCoord)
            {
                SpriteAndPositionPairCollection result = new SpriteAndPositionPairCollection();

                Vector2 tempVec1 = Sprite.get_planar_position();
                Vector2 tempVec2 = tempVec1 - Map.RowColToPosition(LocalRowCol + new RowCol(Map.Row, Map.Col));
                List<RowCol> ilocalRowCols = Map.GetEquivTileCoords(LocalRowCol);

                Vector2 position = Vector2.Zero; 
                foreach (RowCol localRowCol in ilocalRowCols)
                {
                    position = Map.RowColToPosition(localRowCol + mapRowColCoord) + tempVec2;
                    result.Add(new SpriteAndPositionPair(Sprite, position));
                }

                return result;
            }

            protected WrappedMapObject()
            {
            }

            public Vector2 GetLocalPosition()
            {
                return Map.GetLocalPosition(Sprite.get_planar_position());
            }

            /// <summary>
            /// Gives one copy only: the sprite's local position placed at the given map origin,
            /// keeping its Z.
            /// </summary>
            public Vector3 GetRepresentativePosition(RowCol mapRowColCoord)
            {
                Vector2 v = GetLocalPosition();
                return new Vector3((Map.RowColToPosition(mapRowColCoord) + v), Sprite.get_position_z());
            }

            /// <summary>
            /// Returns copies within the sprite's own map placement. Because the tile origin has Z
            /// zero, the difference carries the sprite's Z into every copy: a sprite at (70, 40, 5)
            /// on tile origin (64, 32) gives each copy its tile origin plus (6, 8, 5).
            /// </summary>
            public Vector3Collection GetEquivPositions()
            {
                RowCol mapRowColCoord = new RowCol(Map.Row, Map.Col);

                Vector3 diff = Sprite.get_position() - new Vector3(Map.RowColToPosition(LocalRowCol + mapRowColCoord), 0);
                List<RowCol> ilocalRowCols = Map.GetEquivTileCoords(LocalRowCol);

                Vector3Collection result = new Vector3Collection(ilocalRowCols.Count);
                Vector3 temp;
                foreach (RowCol localRowCol in ilocalRowCols)
                {
                    temp = new Vector3(Map.RowColToPosition(localRowCol + mapRowColCoord), 0);
                    result.Add(temp + diff);
                }

                return result;
            }

            /// <summary>
            /// Works like the overload above, but places the copies at the given map origin rather
            /// than at the map's own.
            /// </summary>
            public Vector3Collection GetEquivPositions(RowCol mapRowColCoord)
            {
                Vector3 diff = Sprite.get_position() - new Vector3(Map.
                    RowColToPosition(LocalRowCol + new RowCol(Map.Row, Map.Col)), 0);
                List<RowCol> ilocalRowCols = Map.GetEquivTileCoords(LocalRowCol);

                Vector3Collection result = new Vector3Collection(ilocalRowCols.Count);
                Vector3 temp;
                foreach (RowCol localRowCol in ilocalRowCols)
                {
                    temp = new Vector3(Map.RowColToPosition(localRowCol + mapRowColCoord), 0);
                    result.Add(temp + diff);
                }

                return result;
            }

            /// <summary>
            /// Number of copies the sprite has, which handle_collisions compares to choose which
            /// side supplies copies.
            /// </summary>
            public int NumEquivPositions
            {
                get { return Map.GetEquivTileCoords(LocalRowCol).Count; }
            }

            /// <summary>
            /// Splits localPos into a tile and an offset within it, then finds that tile through
            /// GetRegionTile, which can land on a neighboring map. The sprite is moved to the
            /// global position of that tile plus the offset. Example: with 32 px tiles, localPos
            /// (70, 40) gives tile (1, 2), origin (64, 32) and offset (6, 8).
            /// </summary>
            protected void UpdateMapInfo(SingletonWrappedMap map, Vector2 localPos)
            {
                RowCol rowCol = map.PositionToRowCol(localPos);
                Vector2 positionOfRowCol = map.RowColToPosition(rowCol);
                Vector2 tempVec = localPos - positionOfRowCol;

                SingletonWrappedMap.MapRegionTileInfo tile = map.GetRegionTile(localPos);
                Map = tile.Map;
                // The chosen tile is recorded as canonical, since GetMapRegionTiles fills
                // LocalRealRowCol from the canonical table.
                LocalRowCol = tile.TileInfoList[0].LocalRealRowCol;

                Sprite.set_planar_position(Map.GetGlobalPosition(LocalRowCol) + tempVec);
            }

            /// <summary>
            /// Called after the sprite moves. Inside its map, it records the new tile and moves the
            /// sprite only when that tile is not canonical; outside, UpdateMapInfo places it on the
            /// map its position now falls on. It returns the jump applied, zero when nothing moved,
            /// which Update adds to the camera for the pivot.
            /// </summary>
            protected Vector2 UpdateInfo()
            {
                Vector2 position = Sprite.get_planar_position();
                if (Map.IsInMap(position))
                {
                    LocalRowCol = Map.GetLocalTileRowCol(position);
                    if (!Map.IsCanonicalRowCol(LocalRowCol))
                    {
                        // Keeps the offset within the tile while moving the sprite from the
                        // non-canonical tile to the canonical one.
                        Vector2 tempVec1 = position - Map.GetGlobalPosition(LocalRowCol);
                        LocalRowCol = Map.GetCanonicalTileCoord(LocalRowCol);
                        Vector2 tempVec2 = Map.GetGlobalPosition(LocalRowCol);

                        Sprite.set_planar_position(tempVec2 + tempVec1);
                    }
                }
                else
                {
                    Vector2 localPos = Map.GetLocalPosition(position);
                    UpdateMapInfo(Map, localPos);
                }

                Vector2 movement = Sprite.get_planar_position() - position;

                return movement;
            }
        }

        protected interface IWrappedMapSpriteObject<T> where T : Sprite
        {
            T SpriteObj { get; }
        }

        /// <summary>
        /// Wrapper for any sprite, and the base of the tangible and entity wrappers.
        /// </summary>
        protected class WrappedMapSprite : WrappedMapObject, IWrappedMapSpriteObject<Sprite>
        {
            public Sprite SpriteObj { get; private set; }

            protected WrappedMapSprite()
            {
            }

            /// <summary>
            /// SpriteObj is set before UpdateMapInfo because the Sprite property reads it during
            /// that call.
            /// </summary>
            public WrappedMapSprite(Sprite sprite, SingletonWrappedMap map, Vector2 localPos)
            {
                SpriteObj = sprite;
                UpdateMapInfo(map, localPos);
            }

            public override Sprite Sprite
            {
                get { return SpriteObj; }
            }

            /// <summary>
            /// Runs the sprite's own update, then snaps it, returning the jump for the camera
            /// logic.
            /// </summary>
            public virtual Vector2 Update(GameTime gameTime)
            {
                SpriteObj.Update(gameTime);
                Vector2 movement = UpdateInfo();
                return movement;
            }

            /// <summary>
            /// Typed list so Update can iterate intangibles without casting.
            /// </summary>
            public class Collection : UnorderedList<WrappedMapSprite>
            {

            }
        }

        /// <summary>
        /// Wrapper for tangibles. Its SpriteObj hides the base one with the same object. The base
        /// constructor's UpdateMapInfo works before this SpriteObj is set, because Sprite still
        /// returns the base property.
        /// </summary>
        protected class WrappedMapTangible: WrappedMapSprite, IWrappedMapSpriteObject<Tangible>
        {
            public new Tangible SpriteObj { get; private set; }

            protected WrappedMapTangible()
            {
            }

            public WrappedMapTangible(Tangible tangible, SingletonWrappedMap map, Vector2 localPos) : 
                base(tangible, map, localPos)
            {
                SpriteObj = tangible;
            }

            /// <summary>
            /// Calls Update through a Tangible reference, then snaps the sprite like the base does.
            /// </summary>
            public override Vector2 Update(GameTime gameTime)
            {
                (Sprite as Tangible).Update(gameTime);
                Vector2 movement = UpdateInfo();
                return movement;
            }

            /// <summary>
            /// Moves the sprite to each copy placed at mapRowColCoord, reads its boundary there,
            /// and restores its position afterwards.
            /// </summary>
            public RectangleCollection GetRectangleBoundaries(RowCol mapRowColCoord)
            {
                Vector2 tempvec1 = SpriteObj.get_planar_position();
                Vector2 tempvec2 = SpriteObj.get_planar_position() - Map.RowColToPosition(LocalRowCol + new RowCol(Map.Row, Map.Col));
                List<RowCol> ilocalRowCols = Map.GetEquivTileCoords(LocalRowCol);

                RectangleCollection rectangles = new RectangleCollection(ilocalRowCols.Count);
                foreach (RowCol localRowCol in ilocalRowCols)
                {
                    SpriteObj.set_planar_position(Map.RowColToPosition(localRowCol + mapRowColCoord) + tempvec2);
                    rectangles.Add(SpriteObj.get_rectangle_boundary());
                }

                SpriteObj.set_planar_position(tempvec1);

                return rectangles;
            }

            public new class Collection : UnorderedList<WrappedMapTangible>
            {

            }
        }

        /// <summary>
        /// Wrapper for entities, adding AI on top of tangible movement.
        /// </summary>
        protected sealed class WrappedMapEntity : WrappedMapTangible, IWrappedMapSpriteObject<Entity>
        {
            public new Entity SpriteObj { get; private set; }

            public WrappedMapEntity(Entity character, SingletonWrappedMap map, Vector2 localPos) :
                base(character, map, localPos)
            {
                SpriteObj = character;
            }

            /// <summary>
            /// Passes this map as IMap so the entity's AI can query it.
            /// </summary>
            public void UpdateAI(GameTime gameTime, IMap map)
            {
                SpriteObj.update_AI(gameTime, map);
            }

            /// <summary>
            /// Runs the entity's actions, then snaps it the same way Update does.
            /// </summary>
            public Vector2 UpdateActions(GameTime gameTime)
            {
                SpriteObj.update_actions(gameTime);
                Vector2 movement = UpdateInfo();
                return movement;
            }

            public new class Collection : UnorderedList<WrappedMapEntity>
            {

            }
        }

        /// <summary>
        /// A sprite paired with one place where a copy of it is drawn.
        /// </summary>
        protected class SpriteAndPositionPair
        {
            public Sprite Sprite { get; private set; }
            public Vector2 Position { get; private set; }

            public SpriteAndPositionPair(Sprite sprite, Vector2 position)
            {
                Sprite = sprite;
                Position = position;
            }
        }

        protected class SpriteAndPositionPairCollection : OrderedList<SpriteAndPositionPair>
        {
            public void sort_by_position()
            {
                Sort(compare_sprite_position_order);
            }

            /// <summary>
            /// Orders by Y, then X, then hash code; unlike the wrapper comparison, Z is not used
            /// here.
            /// </summary>
            private int compare_sprite_position_order(SpriteAndPositionPair a, SpriteAndPositionPair b)
            {
                float ydiff = a.Position.Y - b.Position.Y;

                if (ydiff < 0)
                {
                    return -1;
                }
                else if (ydiff > 0)
                {
                    return 1;
                }

                float xdiff = a.Position.X - b.Position.X;

                if (xdiff < 0)
                {
                    return -1;
                }
                else if (xdiff > 0)
                {
                    return 1;
                }

                int hashdiff = a.Sprite.GetHashCode() - b.Sprite.GetHashCode();
                if (hashdiff < 0)
                {
                    return -1;
                }
                else if (hashdiff > 0)
                {
                    return 1;
                }

                return 0;
            }
        }
    }
}
