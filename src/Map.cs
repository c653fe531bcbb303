/*
 * Scene-graph node that holds one level: an optional tiled map, a camera that follows a pivot
 * sprite, and sprite collections. Every object is in m_sprites and also in either the intangibles
 * or the tangibles, with entities as a subset of the tangibles. Update removes terminated sprites,
 * runs entity AI, updates sprites, resolves collisions and deaths, then updates child nodes. Draw
 * advances the camera, publishes it to Global, then draws the tiled map, the sprites in position
 * order, Action and the child nodes. mark_to_spawn adds a sprite at once and does not use the name
 * or position passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Windows_Game_2010_01_23.SceneGraph;

namespace Windows_Game_2010_01_23
{
    public class Map : DataNode<IMap>, IMap
    {
        protected TiledMap m_tiledMap = null;
        /// <summary>
        /// Null only until the constructor's LoadCamera call sets it.
        /// </summary>
        protected Camera.Info m_camera;
        protected Sprite m_camera_pivot;

        protected Sprite.Collection m_sprites = new Sprite.Collection();
        protected Sprite.Collection m_intangibles = new Sprite.Collection();
        protected Tangible.Collection m_tangibles = new Tangible.Collection();
        protected Tangible.Collection m_entities = new Tangible.Collection();

        protected UnorderedList<Sprite> m_kill_collection = new UnorderedList<Sprite>();

        public Map(Sprite camera_pivot)
        {
            m_camera_pivot = camera_pivot;
            LoadCamera();
        }

        /// <summary>
        /// Does nothing once a camera exists. The centered camera built first serves only as the
        /// argument to get_rectangles_of_interest, which ignores it. During construction there are
        /// no tangibles, so that collection is empty.
        /// </summary>
        public void LoadCamera()
        {
            if (m_camera == null)
            {
                m_camera = Camera.get_centered_camera(
                    m_camera_pivot.get_rectangle_boundary(),
                    m_camera_pivot.get_screen_position());
                m_camera = Camera.get_info(
                    m_camera_pivot.get_rectangle_boundary(),
                    m_camera_pivot.get_screen_position(),
                    get_rectangles_of_interest(m_camera));
            }
        }

        public void LoadTiledMap(string xmlFilename, ContentManager content_manager)
        {
            m_tiledMap = new TiledMap(xmlFilename, content_manager);
        }

        public override void Draw(SpriteBatch sprite_batch)
        {
            // Each frame's camera is derived from the previous one and the pivot's current bounds.
            m_camera = Camera.get_next_camera(
                m_camera,
                m_camera_pivot.get_rectangle_boundary(),
                m_camera_pivot.get_screen_position(),
                get_rectangles_of_interest(m_camera));
            // Published before any drawing, so hit effects and mouse coordinates use this frame's
            // camera.
            Global.set_camera_info(m_camera);
            if (m_tiledMap != null)
            {
                m_tiledMap.Draw(m_camera, sprite_batch);
            }
            // Sorted each frame because updates move sprites and change their draw order.
            m_sprites.sort_by_position();
            foreach (Sprite sprite in m_sprites)
            {
                sprite.Draw(m_camera, sprite_batch);
            }
            // Base drawing comes last, so attached child nodes such as hit effects draw over the
            // sprites.
            Action.Draw(m_camera, sprite_batch);

            base.Draw(sprite_batch);
        }

        public override void Update(GameTime game_time)
        {
            // Runs first so terminated sprites get no AI, update or collision pass this frame.
            remove_terminated();

            // Update AI for each entity.
            foreach (Entity entity in m_entities)
            {
                entity.update_AI(game_time, this);
            }

            // Update each sprite.
            foreach (Sprite sprite in m_sprites)
            {
                sprite.Update(game_time);
            }

            handle_collisions();
            handle_deaths();
            base.Update(game_time);
        }

        private void remove_terminated()
        {
            // Each removal shifts later sprites down one index, so i-- revisits the same slot;
            // with [A, B, C] and B terminated at i = 1, C is checked next at i = 1.
            for (int i = 0; i < m_sprites.Count; i++)
            {
                Sprite sprite = m_sprites[i];
                if (sprite.has_terminated())
                {
                    // Entity is tested before Tangible because an entity is also a tangible and
                    // must leave m_entities too.
                    if (sprite is Entity)
                    {
                        remove_entity((Entity)sprite);
                    }
                    else if (sprite is Tangible)
                    {
                        remove_tangible((Tangible)sprite);
                    }
                    else if (m_intangibles.Contains(sprite))
                    {
                        remove_intangible(sprite);
                    }
                    else
                    {
                        remove_sprite(sprite);
                    }
                    i--;
                }
            }
        }

        public RectangleCollection get_rectangles_of_interest()
        {
            return get_rectangles_of_interest(null);
        }

        /// <summary>
        /// The camera argument is not read; the result holds one boundary rectangle per tangible.
        /// </summary>
        public RectangleCollection get_rectangles_of_interest(Camera.Info camera)
        {
            RectangleCollection rectangles = new RectangleCollection(m_tangibles.Count);
            foreach (Tangible item in m_tangibles)
            {
                rectangles.Add(item.get_rectangle_boundary());
            }
            return rectangles;
        }

        /// <summary>
        /// First handle physics collisions.
        /// Second handle all damaging collisions.
        /// </summary>
        public void handle_collisions()
        {
            // With zero or one tangible there is no pair to test. Otherwise each unordered pair is
            // tested once for physics, then each ordered pair for damage; 4 tangibles give 6
            // physics calls, then 12 damage calls.
            if (m_tangibles.Count > 1)
            {
                var index1 = m_tangibles.First;
                LinkedListNode<Tangible> index2 = null;
                while (index1 != m_tangibles.Last)
                {
                    index2 = index1.Next;
                    while (index2 != null)
                    {
                        Collidable.handle_physics_collision(index1.Value, index2.Value);
                        index2 = index2.Next;
                    }
                    index1 = index1.Next;
                }
                index1 = m_tangibles.First;
                while (index1 != m_tangibles.Last)
                {
                    index2 = index1.Next;
                    while (index2 != null)
                    {
                        Collidable.handle_damaging_collision(index1.Value, index2.Value);
                        // Both orders are needed because either member of a pair can be the
                        // attacker.
                        Collidable.handle_damaging_collision(index2.Value, index1.Value);
                        index2 = index2.Next;
                    }
                    index1 = index1.Next;
                }
            }
        }

        /// <summary>
        /// Deaths queued through mark_to_kill during this frame run here, after the update and
        /// collision passes; a sprite marked twice gets die twice.
        /// </summary>
        private void handle_deaths()
        {
            foreach (Sprite sprite in m_kill_collection)
            {
                sprite.die();
            }
            m_kill_collection.Clear();
        }

        private void add_sprite(Sprite sprite)
        {
            m_sprites.Add(sprite);
        }
        private void remove_sprite(Sprite sprite)
        {
            m_sprites.Remove(sprite);
        }
        public virtual void add_intangible(Sprite intangible)
        {
            add_sprite(intangible);
            m_intangibles.Add(intangible);
        }
        public virtual void remove_intangible(Sprite intangible)
        {
            remove_sprite(intangible);
            m_intangibles.Remove(intangible);
        }
        /// <summary>
        /// Setting the map lets the tangible reach this map later, as the collision responses do
        /// through get_map.
        /// </summary>
        public virtual void add_tangible(Tangible tangible)
        {
            add_sprite(tangible);
            m_tangibles.Add(tangible);
            tangible.set_map(this);
        }
        public virtual void remove_tangible(Tangible tangible)
        {
            remove_sprite(tangible);
            m_tangibles.Remove(tangible);
            tangible.set_map(null);
        }
        /// <summary>
        /// Going through add_tangible puts an entity in m_sprites, m_tangibles and m_entities.
        /// </summary>
        public virtual void add_entity(Entity entity)
        {
            add_tangible(entity);
            m_entities.Add(entity);
        }
        public virtual void remove_entity(Entity entity)
        {
            remove_tangible(entity);
            m_entities.Remove(entity);
        }

        public string get_singleton_wrapped_map_name(Sprite sprite)
        {
            // Always returns null.
            return null;
        }

        public Vector2 get_local_map_position(Sprite sprite)
        {
            return sprite.get_planar_position();
        }

        /// <summary>
        /// The sprite is added at once; the wrapped map name and local position are not used here,
        /// and Entity is tested before Tangible as in removal.
        /// </summary>
        public void mark_to_spawn(Sprite sprite, string singletonWrappedMapName, Vector2 localPos)
        {
            if (sprite is Entity)
            {
                add_entity((Entity)sprite);
            }
            else if (sprite is Tangible)
            {
                add_tangible((Tangible)sprite);
            }
            else
            {
                add_intangible(sprite);
            }
        }

        public void mark_to_kill(Sprite sprite)
        {
            m_kill_collection.Add(sprite);
        }

        public Node get_node()
        {
            return this;
        }
    }
}
