/*
 * A red cyclop with its own attribute values that queues a portal at the spot where it dies. Each
 * constructor runs the base constructor and then overwrites the attributes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Windows_Game_2010_01_23
{
    public class KeyCyclop : RedCyclop
    {
        public KeyCyclop(ContentManager Content) : base(Content) { setup_attributes(); }
        public KeyCyclop(ContentManager Content, float scale) : base(Content, scale) { setup_attributes(); }
        public KeyCyclop(ContentManager Content, Vector3 position) : base(Content, position) { setup_attributes(); }
        public KeyCyclop(ContentManager Content, Vector3 position, float scale) : base(Content, position, scale) { setup_attributes(); }

        private void setup_attributes()
        {
            float speed = 160;
            float health = 1440;
            float strength = 1;
            float defense = 0; 

            set_attributes(new Attributes(speed, health, strength, defense));
        }

        public override void die()
        {
            // Pending tasks are dropped before the base death logic runs.
            clear_tasks();
            base.die();

            Portal portal = new Portal();
            if (get_map() is WrappedMap)
            {
                // On a wrapped map, the portal is placed using this cyclop's wrapped map name and
                // its local position in that map.
                WrappedMap wrapped_map = get_map() as WrappedMap;
                string wrapped_map_name = wrapped_map.get_singleton_wrapped_map_name(this);
                Vector2 local_position = wrapped_map.get_local_map_position(this);

                wrapped_map.mark_to_spawn(portal, wrapped_map_name, local_position);
            }
            else
            {
                // A plain map takes the sprite where it stands, so the portal is placed at the
                // cyclop's position first.
                portal.set_planar_position(get_planar_position());
                get_map().mark_to_spawn(portal, null, Vector2.Zero);
            }
        }
    }
}
