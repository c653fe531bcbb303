/*
 * Level map with two phases. First it spawns stone red cyclops at the objects of each tiled map's
 * "RedCyclopPositionLayer" group. Each Update counts the stones that have died and whose spawned
 * red cyclop has also died. When all of them have, it kills the spawned cyclops, stops spawning
 * and enters the boss phase. In that phase one boss exists at a time and is replaced by a larger
 * one on death. SpawnCyclops is overridden to refill empty cyclop slots with random plain or
 * shooting cyclops on a ring around the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Windows_Game_2010_01_23
{
    public class GameWrappedMap_Level_2 : GameWrappedMap
    {
        private const string sRedCyclopPosObjectGroupName = "RedCyclopPositionLayer";
        private List<StoneRedCyclop> mRedCyclops;
        /// <summary>
        /// Set once when every stone and its red cyclop are dead; after that, Update only drives
        /// the boss.
        /// </summary>
        private bool mRedCyclopsAreDead;
        /// <summary>
        /// Null until the boss phase starts; then it holds the current boss, replaced on each
        /// death.
        /// </summary>
        private Cyclop mBoss;

        public GameWrappedMap_Level_2(List<TiledMap> tiledMaps, Sprite pivotSprite)
            : base(tiledMaps, pivotSprite)
        {
            mRedCyclops = PositionRedCyclops(tiledMaps);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(!mRedCyclopsAreDead)
            {
                // A stone counts only when it and the red cyclop it spawned are both dead; a stone
                // that never spawned one is not counted.
                int deadCount = 0;
                foreach(StoneRedCyclop stone in mRedCyclops)
                {
                    if(stone.has_died() && stone.get_spawned_red_cyclop() != null && 
                        stone.get_spawned_red_cyclop().has_died())
                    {
                        deadCount++;
                    }
                }
                // With no stones (no matching object group), 0 == 0 on the first Update, so the
                // boss phase starts at once.
                if(deadCount == mRedCyclops.Count)
                {
                    KillSpawnedCyclops();
                    StopSpawningCyclops();
                    mRedCyclopsAreDead = true;
                }
            }
            else
            {
                if(mBoss == null)
                {
                    mBoss = SpawnBossCyclop(1.5f);
                }
                else if(mBoss.has_died())
                {
                    // Each boss is 1.3 times the last, capped at 2.5, so no boss grows past it.
                    if(mBoss.get_scale() >= 2.5f)
                    {
                        mBoss = SpawnBossCyclop(2.5f);
                    }
                    else
                    {
                        // Traced from the first boss: 1.5 * 1.3 = 1.95, then 1.95 * 1.3 = 2.535,
                        // cut to 2.5, and every later boss stays at 2.5.
                        mBoss = SpawnBossCyclop(Math.Min(mBoss.get_scale() * 1.3f, 2.5f));
                    }
                }
            }
        }

        /// <summary>
        /// Builds one boss of a random kind, sets its stats and queues it near the player; the
        /// caller keeps the returned reference to watch for its death.
        /// </summary>
        private Cyclop SpawnBossCyclop(float scale)
        {
            double rand = Randomizer.NumGen.NextDouble();
            Cyclop cyclop = null;
            // The thresholds 0.33 and 0.67 split the draw roughly into thirds: plain, shooting or
            // red cyclop.
            if(rand < 0.33)
            {
                cyclop = new Cyclop(Global.get_content_manager(), Vector3.Zero, scale);
            }
            else if(rand < 0.67)
            {
                cyclop = new ShootingCyclop(Global.get_content_manager(), Vector3.Zero, scale);
            }
            else
            {
                cyclop = new RedCyclop(Global.get_content_manager(), scale);
            }
            Attributes attributes = cyclop.get_attributes();
            // Health is the same 1440 for every boss, while strength grows with scale, so a 2.5
            // boss hits 2.5 times harder than its base.
            attributes.set_health(1200 + 240);
            attributes.set_strength(attributes.get_strength() * scale);
            // Each component is in [-0.5, 0.5) and the pair is normalized to a unit direction.
            float x = (float)(Randomizer.NumGen.NextDouble() - .5);
            float y = (float)(Randomizer.NumGen.NextDouble() - .5);
            Vector2 posOffset = new Vector2(x, y);
            posOffset.Normalize();
            // Next's upper bound is exclusive, so the distance is a whole number from 700 to 999.
            float offset = Randomizer.NumGen.Next(700, 1000);
            // The boss goes into whichever wrapped map the player is in now, offset from the
            // player's local position there.
            WrappedMap.SingletonWrappedMap wrappedMap = mPlayerCharacter.Map;
            Vector2 position = mPlayerCharacter.GetLocalPosition();
            position += posOffset * offset;
            mark_to_spawn(cyclop, wrappedMap.Name, position);
            return cyclop;
        }

        /// <summary>
        /// Refills each cyclop slot whose current occupant is not a key of mMapObjects, so only
        /// empty slots get a new cyclop.
        /// </summary>
        protected override void SpawnCyclops()
        {
            for(int i = 0; i < mCyclops.Length; i++)
            {
                if(!mMapObjects.ContainsKey(mCyclops[i]))
                {
                    double rand = Randomizer.NumGen.NextDouble();
                    Cyclop cyclop = null;
                    // An even chance of a plain or a shooting cyclop, both at their default scale.
                    if(rand < .5)
                    {
                        cyclop = new Cyclop(Global.get_content_manager(), Vector3.Zero);
                    }
                    else
                    {
                        cyclop = new ShootingCyclop(Global.get_content_manager(), Vector3.Zero);
                    }
                    mCyclops[i] = cyclop;
                    float x = (float)(Randomizer.NumGen.NextDouble() - .5);
                    float y = (float)(Randomizer.NumGen.NextDouble() - .5);
                    Vector2 posOffset = new Vector2(x, y);
                    posOffset.Normalize();
                    // Regular cyclops spawn closer than the boss: 400 to 849 units from the
                    // player.
                    float offset = Randomizer.NumGen.Next(400, 850);
                    WrappedMap.SingletonWrappedMap wrappedMap = mPlayerCharacter.Map;
                    Vector2 position = mPlayerCharacter.GetLocalPosition();
                    position += posOffset * offset;
                    mark_to_spawn(cyclop, wrappedMap.Name, position);
                }
            }
        }

        /// <summary>
        /// Same placement as the key cyclop stones of level 1, reading a different object group.
        /// </summary>
        private List<StoneRedCyclop> PositionRedCyclops(List<TiledMap> tiledMaps)
        {
            List<StoneRedCyclop> redCyclops = new List<StoneRedCyclop>();
            foreach(TiledMap tiledMap in tiledMaps)
            {
                TiledMap.TiledObjectGroup objGroup = null;
                if(tiledMap.objectGroups.TryGetValue(sRedCyclopPosObjectGroupName, out objGroup))
                {
                    foreach(TiledMap.TiledObject obj in objGroup.objects)
                    {
                        Vector2 position = obj.coord;  // Local Map Position
                        string wrappedMapName = null;
                        // Objects on a tiled map without the sName property are skipped.
                        if(tiledMap.properties.TryGetValue(sName, out wrappedMapName))
                        {
                            StoneRedCyclop stone = new StoneRedCyclop(Global.get_content_manager());
                            mark_to_spawn(stone, wrappedMapName, position);
                            redCyclops.Add(stone);
                        }
                    }
                }
            }
            return redCyclops;
        }
    }
}
