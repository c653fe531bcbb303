/*
 * A wrapped map that places its mist sprites and the player character from the Tiled maps' object
 * groups, then calls LoadCamera; after that, each Update runs a countdown that spawns cyclops
 * around player 1. Three cyclop slots are kept, and a slot counts as free when its Cyclop is not a
 * key of mMapObjects. Each spawn fills every free slot at a random point near the player, on the
 * player's own sub-map. The countdown restarts at 60 seconds after each spawn, and is cut short at
 * random when only one or two cyclops remain. Subclasses can stop spawning or kill the spawned
 * cyclops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public class GameWrappedMap : WrappedMap
    {
        private const string sStartPosObjectGroupName = "StartPositionLayer";
        private const float DEFAULT_CYCLOP_SPAWN_PERIOD = 60.0f; // seconds
        private const int MAX_CYCLOPS = 3;

        protected WrappedMapObject mPlayerCharacter;

        /// <summary>
        /// The constructor fills each slot with a Cyclop that it never marks to spawn, so every
        /// slot is non-null but counts as free until SpawnCyclops replaces it.
        /// </summary>
        protected Cyclop[] mCyclops = new Cyclop[MAX_CYCLOPS];
        private float mRemainingCyclopSpawnTime;
        private bool stop_spawning_cyclops = false;

        public GameWrappedMap(List<TiledMap> tiledMaps, Sprite pivotSprite):base(tiledMaps, pivotSprite)
        {
            mPlayerCharacter = null;

            for (int i = 0; i < mCyclops.Length; i++)
            {
                mCyclops[i] = new Cyclop(Global.get_content_manager(), Vector3.Zero);
            }


            ResetData();
            // Replaces the 60-second period that ResetData just set, so the first wave comes soon
            // after the map starts.
            mRemainingCyclopSpawnTime = 5.0f; // 5 seconds

            PositionMists(tiledMaps);
            PositionPlayerCharacter(tiledMaps, pivotSprite);
            LoadCamera();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            UpdateCyclopsSpawning(gameTime);
            
        }

        protected virtual void UpdateCyclopsSpawning(GameTime gameTime)
        {
            if (!stop_spawning_cyclops)
            {
                // Refreshed on every tick from mMapObjects. SpawnCyclops reads this character's
                // Map and local position, so this refresh has to happen before any spawn.
                mPlayerCharacter = mMapObjects[Game1.player_1_character];

                float elapsed_time = (float)gameTime.ElapsedGameTime.TotalSeconds;
                mRemainingCyclopSpawnTime -= elapsed_time;

                int num_cyclops = GetNumCyclopsAlive(); 

                // When the countdown reaches zero, every free slot is filled and the timer goes
                // back to 60 s. Any negative leftover is dropped.
                if (mRemainingCyclopSpawnTime <= 0) // spawn!
                {
                    SpawnCyclops();
                    ResetData();
                }
                else if (num_cyclops == 2 && mRemainingCyclopSpawnTime > 0.75 * DEFAULT_CYCLOP_SPAWN_PERIOD)
                {
                    // With two cyclops alive and more than 45 s left, the wait is cut to a random
                    // whole number of seconds from round(0.5833333·60)=35 up to (int)(0.75·60)=45.
                    // The new value is at most 45, so this branch does not fire again on the next
                    // tick.
                    int rand_spawn_time = Randomizer.NumGen.Next((int)Math.Round(0.5833333 * DEFAULT_CYCLOP_SPAWN_PERIOD),
                                                              (int)(0.75 * DEFAULT_CYCLOP_SPAWN_PERIOD));
                    mRemainingCyclopSpawnTime = rand_spawn_time;
                }
                else if (num_cyclops == 1 && mRemainingCyclopSpawnTime > 0.5 * DEFAULT_CYCLOP_SPAWN_PERIOD)
                {
                    // With one cyclop alive and more than 30 s left, the wait drops to a value
                    // from round(0.3333·60)=20 up to 30. With zero or three alive, neither branch
                    // applies and the countdown runs unchanged.
                    int rand_spawn_time = Randomizer.NumGen.Next((int)Math.Round(0.3333 * DEFAULT_CYCLOP_SPAWN_PERIOD),
                                                              (int)(0.5 * DEFAULT_CYCLOP_SPAWN_PERIOD));

                    mRemainingCyclopSpawnTime = rand_spawn_time;
                }
            }
        }

        /// <summary>
        /// Once set, UpdateCyclopsSpawning neither counts down nor spawns. Nothing here clears the
        /// flag.
        /// </summary>
        protected void StopSpawningCyclops()
        {
            stop_spawning_cyclops = true;
        }

        protected void KillSpawnedCyclops()
        {
            for (int i = 0; i < mCyclops.Length; i++)
            {
                // Skips null slots and cyclops that has_died already reports as dead.
                if (mCyclops[i] != null && !mCyclops[i].has_died())
                {
                    mCyclops[i].die();
                }
            }
        }

        protected virtual void SpawnCyclops()
        {

            for (int i = 0; i < mCyclops.Length; i++) // check to see if there is a "free slot" to spawn
            {

                // A slot is free when its cyclop is absent from mMapObjects, whether it was never
                // spawned or has since been removed. A new Cyclop object replaces the old one.
                if (!mMapObjects.ContainsKey(mCyclops[i]))
                {
                    Cyclop new_cyclop = new Cyclop(Global.get_content_manager(), Vector3.Zero);
                    mCyclops[i] = new_cyclop;

                    // randomize spawn position
                    float rand_x = (float)(Randomizer.NumGen.NextDouble() - 0.5);
                    float rand_y = (float)(Randomizer.NumGen.NextDouble() - 0.5);
                    Vector2 direction = new Vector2(rand_x, rand_y);
                    // Each component lies in [-0.5, 0.5), and normalizing turns the pair into a
                    // unit vector, so offset alone sets the distance. For example (0.3, -0.4)
                    // becomes (0.6, -0.8), and an offset of 500 puts the cyclop at the player plus
                    // (300, -400).
                    direction.Normalize();
                    float offset = Randomizer.NumGen.Next(400, 850);

                    // The spawn point is built from the player's local position and is marked on
                    // the player's sub-map, so both use the same local coordinates.
                    SingletonWrappedMap map_containing_player = mPlayerCharacter.Map;

                    Vector2 player_position = mPlayerCharacter.GetLocalPosition();
                    Vector2 spawn_position = player_position + direction * offset;

                    mark_to_spawn(new_cyclop, map_containing_player.Name , spawn_position);
                    
                }
            }

           


        }

        private int GetNumCyclopsAlive()
        {

            // Counts the slots whose cyclop is currently a key of mMapObjects, giving a result
            // from 0 to MAX_CYCLOPS.
            int num_cyclops = 0;
            for (int i = 0; i < mCyclops.Length; i++)
            {
                
                if(mMapObjects.ContainsKey( mCyclops[i] ))
                {
                    num_cyclops++;
                }
            }

            return num_cyclops;
        }


        private void ResetData()
        {
            mRemainingCyclopSpawnTime = DEFAULT_CYCLOP_SPAWN_PERIOD;
        }

        /// <summary>
        /// For each object group of each map, this looks for a texture "Mist\" plus the group name.
        /// Groups without such content throw ContentLoadException and are skipped, so only groups
        /// named after a mist texture produce sprites, one per object in the group.
        /// </summary>
        private void PositionMists(List<TiledMap> tiledMaps)
        {
            foreach (TiledMap tiledMap in tiledMaps)
            {
                foreach (TiledMap.TiledObjectGroup tiledObjectGroup in tiledMap.objectGroups.Values)
                {

                    try
                    {
                        ContentManager content_manager = Global.get_content_manager();
                        // This first load is a probe: for a group with no mist texture it fails
                        // before any sprite is built.
                        content_manager.Load<Texture2D>("Mist\\" + tiledObjectGroup.name);

                        foreach (TiledMap.TiledObject tiledObj in tiledObjectGroup.objects)
                        {

                            Texture2D texture = content_manager.Load<Texture2D>("Mist\\" + tiledObjectGroup.name);

                            Sprite sprite = new Sprite(texture);
                            sprite.set_position_z(0);
                            sprite.Alpha = 0.3f;

                            // Scale accordingly
                            float scale_x = tiledObj.width / sprite.get_frame_width();
                            float scale_y = tiledObj.height / sprite.get_frame_height();
                            // Taking the larger ratio makes the mist cover the object's rectangle
                            // in both directions. For example, a 200x100 object over a 100x100
                            // frame gives ratios 2 and 1, so the scale is 2 and the mist overflows
                            // in height.
                            float scale = System.Math.Max(scale_x, scale_y);

                            sprite.set_scale(scale);

                            // Set pivot-point from the frame size of this sprite
                            float width = sprite.get_frame_width();
                            float height = sprite.get_frame_height();
                            Vector2 pivot_offset = new Vector2(width, height);

                            sprite.set_pivot_offset(pivot_offset);

                            // Adds the frame size times the scale to the object's coordinate. With
                            // a 100x100 frame and scale 2, the spawn point is coord + (200, 200).
                            Vector2 mist_special_position = tiledObj.coord + pivot_offset * scale;

                            string map_name = null;
                            // Maps without a name property get no mist sprites.
                            if (tiledMap.properties.TryGetValue(WrappedMap.sName, out map_name))
                            {
                                mark_to_spawn(sprite, map_name, mist_special_position);
                            }

                        }


                    }
                    catch (ContentLoadException)
                    {
                        // Texture not found. Do nothing
                    }


                }
            }


        }


        /// <summary>
        /// Uses the first map that has the start-position group and takes the coordinate of that
        /// group's first object. The player is marked to spawn there, and its planar position is
        /// set to the matching global map position.
        /// </summary>
        private void PositionPlayerCharacter(List<TiledMap> tiledMaps, Sprite playerCharacter)
        {
            foreach (TiledMap tiledMap in tiledMaps)
            {
                TiledMap.TiledObjectGroup start_position_group = null;
                if (tiledMap.objectGroups.TryGetValue(sStartPosObjectGroupName, out start_position_group))
                {

                    Vector2 player_spawn_position = start_position_group.objects[0].coord;

                    string map_name = null;
                    if( tiledMap.properties.TryGetValue(WrappedMap.sName, out map_name))
                    {
                        mark_to_spawn(playerCharacter, map_name, player_spawn_position);

                        Vector2 global_map_position = this.get_global_map_position(map_name, player_spawn_position);
                        playerCharacter.set_planar_position(global_map_position);

                    
                    }
                    // Stops after the first map with the group, even when that map has no name
                    // property and the player was therefore not spawned.
                    return;
                }
            }

            // Reached, and the constructor fails, when no map has the start-position layer.
            throw new Exception("No Tiled maps contain the start position layer");
        }





        
    }
}
