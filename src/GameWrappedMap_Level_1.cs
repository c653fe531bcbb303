/*
 * Level map that reads stone key cyclop positions from each tiled map's "KeyPositionLayer" object
 * group and spawns a stone at each one. Update runs in two modes. Until a stone has died it
 * watches for that death, then stops cyclop spawning and switches modes. From then on it watches
 * each stone's spawned key cyclop, and when one of them is dead it kills the spawned cyclops and
 * stops spawning again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Windows_Game_2010_01_23
{
    public class GameWrappedMap_Level_1 : GameWrappedMap
    {
        private const string sKeyPosObjectGroupName = "KeyPositionLayer";
        private List<StoneKeyCyclop> mStoneKeyCyclops;
        /// <summary>
        /// Starts false and is never reset, so the first mode runs only until the first stone
        /// death.
        /// </summary>
        private bool mStoneKeyCyclopIsDead;

        public GameWrappedMap_Level_1(List<TiledMap> tiledMaps, Sprite pivotSprite) 
            : base(tiledMaps, pivotSprite)
        {
            mStoneKeyCyclops = PositionKeyCyclops(tiledMaps);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(!mStoneKeyCyclopIsDead)
            {
                foreach (StoneKeyCyclop stone in mStoneKeyCyclops)
                {
                    if (stone.has_died())
                    {
                        // The loop does not break, so this runs once for each stone found dead in
                        // that frame.
                        StopSpawningCyclops();
                        mStoneKeyCyclopIsDead = true;
                    }
                }
            }
            else
            {
                foreach(StoneKeyCyclop stone in mStoneKeyCyclops)
                {
                    // A stone may not have spawned its key cyclop yet, so null is checked first;
                    // this check repeats every frame, so while a dead key cyclop stays referenced
                    // the two calls below run on each Update.
                    if(stone.get_spawned_key_cyclop() != null && 
                        stone.get_spawned_key_cyclop().has_died())
                    {
                        KillSpawnedCyclops();
                        StopSpawningCyclops();
                    }
                }
            }
        }
        
        private List<StoneKeyCyclop> PositionKeyCyclops(List<TiledMap> tiledMaps)
        {
            List<StoneKeyCyclop> keyCyclops = new List<StoneKeyCyclop>();
            foreach(TiledMap tiledMap in tiledMaps)
            {
                TiledMap.TiledObjectGroup objGroup = null;
                if(tiledMap.objectGroups.TryGetValue(sKeyPosObjectGroupName, out objGroup))
                {
                    foreach(TiledMap.TiledObject obj in objGroup.objects)
                    {
                        // The coordinate is local to this tiled map; the map's sName property
                        // names the wrapped map to spawn in, and objects on a map without that
                        // property are skipped.
                        Vector2 position = obj.coord;   // Local Map Position
                        string wrappedMapName = null;
                        if(tiledMap.properties.TryGetValue(sName, out wrappedMapName))
                        {
                            StoneKeyCyclop stone = new StoneKeyCyclop(Global.get_content_manager());
                            mark_to_spawn(stone, wrappedMapName, position);
                            keyCyclops.Add(stone);
                        }
                    }
                }
            }
            return keyCyclops;
        }
    }
}
