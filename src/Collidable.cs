using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Windows_Game_2010_01_23.SceneGraph;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Holds the three collision volumes, the attributes and the owning map of a world object, and
    /// resolves push-apart and attack collisions between objects.
    /// </summary>
    public class Collidable : Sprite
    {
        /// <summary>
        /// A collection of <see cref="CollisionSolid"/>s that determine the collideable
        /// part of the <see cref="Tangible"/> that can impede the path of another
        /// <see cref="Tangible"/>.  This volume can be displaced by other volumes.
        /// </summary>
        private CollisionVolume m_physics_volume = new CollisionVolume();
        /// <summary>
        /// A collection of <see cref="CollisionSolid"/>s that determine the part of the
        /// <see cref="Tangible"/> that can be damaged.  This volume is immovable by other
        /// volumes.
        /// </summary>
        private CollisionVolume m_damagable_volume = new CollisionVolume();
        /// <summary>
        /// A collection of <see cref="CollisionSolid"/>s that determine the part of the
        /// <see cref="Tangible"/> that can do damage to another <see cref="Tangible"/>
        /// on physical collision.  This volume is immovable by other volumes.
        /// </summary>
        private CollisionVolume m_damaging_volume = new CollisionVolume();
        /// <summary>
        /// The <see cref="Attributes"/> of which this <see cref="Tangible"/> is capable.
        /// </summary>
        private Attributes m_attributes;
        /// <summary>
        /// The <see cref="IMap"/> that this <see cref="Collidable"/> is a part of.
        /// </summary>
        private IMap m_map;

        /// <summary>
        /// Add a <paramref name="solid"/> to the <see cref="m_physics_volume"/>.
        /// </summary>
        /// <param name="solid">
        /// The <see cref="CollisionSolid"/> to add to the <see cref="m_physics_volume"/>.
        /// </param>
        public void add_physics_solid(CollisionSolid solid) { m_physics_volume.add(solid); }
        /// <returns>
        /// The <see cref="m_physics_volume"/>.
        /// </returns>
        public CollisionVolume get_physics_volume() { return m_physics_volume; }
        /// <summary>
        /// Add a <paramref name="solid"/> to the <see cref="m_damagable_volume"/>.
        /// </summary>
        /// <param name="solid">
        /// The <see cref="CollisionSolid"/> to add to the <see cref="m_damagable_volume"/>.
        /// </param>
        public void add_damagable_solid(CollisionSolid solid) { m_damagable_volume.add(solid); }
        /// <returns>
        /// The <see cref="m_damagable_volume"/>.
        /// </returns>
        public CollisionVolume get_damagable_volume() { return m_damagable_volume; }
        /// <summary>
        /// Add a <paramref name="solid"/> to the <see cref="m_damaging_volume"/>.
        /// </summary>
        /// <param name="solid">
        /// The <see cref="CollisionSolid"/> to add to the <see cref="m_damaging_volume"/>.
        /// </param>
        public void add_damaging_solid(CollisionSolid solid) { m_damaging_volume.add(solid); }
        /// <summary>
        /// Set the <see cref="m_damaging_volume"/> of this <see cref="Collidable"/> to the
        /// <paramref name="damaging_volume"/>.
        /// </summary>
        /// <param name="damaging_volume">
        /// The <see cref="CollisionVolume"/> to which the
        /// <see cref="m_damaging_volume"/> shall be set.
        /// </param>
        public void set_damaging_volume(CollisionVolume damaging_volume) { m_damaging_volume = damaging_volume; }
        /// <returns>
        /// The <see cref="m_damaging_volume"/>.
        /// </returns>
        public CollisionVolume get_damaging_volume() { return m_damaging_volume; }
        /// <summary>
        /// Clears the damaging volume.
        /// </summary>
        public void clear_damaging_volume() { m_damaging_volume = new CollisionVolume(); }
        /// <returns>
        /// The <see cref="Attributes"/> of this <see cref="Collidable"/>.
        /// </returns>
        public Attributes get_attributes() { return m_attributes; }
        /// <summary>
        /// Sets the <see cref="Attributes"/> of this <see cref="Collidable"/> to the
        /// <paramref name="attributes"/>.
        /// </summary>
        /// <param name="attributes">
        /// The <see cref="Attributes"/> to which the <see cref="m_attributes"/> of this
        /// <see cref="Collidable"/> shall be set.
        /// </param>
        public void set_attributes(Attributes attributes) { m_attributes = attributes; }

        /// <summary>
        /// Inherits everything of the <paramref name="parent"/>.
        /// </summary>
        /// <param name="parent">
        /// The <see cref="Sprite"/> from which this <see cref="Sprite"/> shall inherit.
        /// </param>
        /// <remarks>
        /// The <paramref name="parent"/>'s position and scale is not inherited.
        /// </remarks>
        public override void inherit(Sprite parent)
        {
            if (parent is Collidable)
            {
                // The attributes are copied into a new instance, so later damage to this object
                // leaves the parent's attributes unchanged; the map reference is shared.
                this.set_attributes(new Attributes(((Collidable)parent).get_attributes()));
                this.set_map(((Collidable)parent).get_map());
            }
            base.inherit(parent);
        }

        /// <summary>
        /// Damage is applied to the attributes first, and only a health of exactly 0 afterwards
        /// marks this object for removal from its map.
        /// </summary>
        public void handle_damage(float damage)
        {
            // Requires attributes and a map to be set; either being null throws here.
            this.m_attributes.apply_damage(damage);
            if (this.m_attributes.get_health() == 0)
            {
                get_map().mark_to_kill(this);
            }
        }
        /// <summary>
        /// Sets the <see cref="IMap"/> to which this <see cref="Collidable"/> belongs to the
        /// <paramref name="map"/>.
        /// </summary>
        /// <param name="map">
        /// The <see cref="IMap"/> to which this <see cref="Collidable"/> shall be set to
        /// belong.
        /// </param>
        public void set_map(IMap map) { m_map = map; }
        /// <returns>
        /// The <see cref="IMap"/> to which this <see cref="Collidable"/> belongs.
        /// </returns>
        public IMap get_map() { return m_map; }

        /// <summary>
        /// Checks the two objects at their own positions only.
        /// </summary>
        public static void handle_physics_collision(Collidable a_collidable, Collidable b_collidable)
        {
            Vector3Collection a_positions = new Vector3Collection();
            a_positions.Add(a_collidable.get_position());
            Collidable.handle_physics_collision(a_collidable, b_collidable, a_positions);
        }
        /// <summary>
        /// The target is checked at its own position only, while the given positions are tried for
        /// the first object.
        /// </summary>
        public static void handle_physics_collision(Collidable a_collidable,
            Collidable b_collidable, Vector3Collection a_positions)
        {
            Vector3Collection b_positions = new Vector3Collection();
            b_positions.Add(b_collidable.get_position());
            Collidable.handle_physics_collision(a_collidable, b_collidable, a_positions, b_positions);
        }
        /// <summary>
        /// Pushes two overlapping objects apart along the line between their planar positions, each
        /// by half the overlap; only the first overlapping pair of positions is resolved per call.
        /// </summary>
        public static void handle_physics_collision(Collidable a_collidable,
            Collidable b_collidable, Vector3Collection a_positions, Vector3Collection b_positions)
        {
            // collide the solids
            foreach (Vector3 a_position in a_positions)
            {
                foreach (Vector3 b_position in b_positions)
                {
                    // Only X and Y count for the push direction, so objects stacked on Z push
                    // apart in the plane.
                    Vector2 direction = new Vector2(b_position.X - a_position.X,
                        b_position.Y - a_position.Y);
                    Vector3 a_position_result = a_position;
                    Vector3 b_position_result = b_position;
                    // Identical planar positions give no direction to push along, so the objects
                    // are first nudged 0.01 apart in opposite directions.
                    if (direction == Vector2.Zero)
                    {
                        // A new Random is created on every call, so calls made in quick succession
                        // can produce the same nudge direction.
                        Random random = new Random();
                        // Adding 1 keeps both components above zero, so the normalised vector is
                        // never zero, though it always points into the positive quadrant.
                        Vector2 random_direction = new Vector2(random.Next() + 1f, random.Next() + 1f);
                        random_direction = MathExt.get_normal(random_direction);
                        Vector3 extra_offset = 0.01f * new Vector3(random_direction, 0.0f);
                        a_collidable.move(extra_offset);
                        b_collidable.move(-extra_offset);
                        a_position_result += extra_offset;
                        b_position_result -= extra_offset;
                        // After the nudge a sits at +offset and b at -offset, so b - a is -0.02
                        // times the random direction; this keeps the push consistent with the
                        // nudge.
                        direction = -0.02f * random_direction;
                    }
                    // Half the overlap goes to each object; for example an overlap of 0.4 moves
                    // each one 0.2.
                    float move_overlap_extent = CollisionVolume.get_overlap_extent(
                        a_position_result, a_collidable.get_scale(),
                        a_collidable.m_physics_volume,
                        b_position_result, b_collidable.get_scale(),
                        b_collidable.m_physics_volume) / 2.0f;
                    if (move_overlap_extent > 0)
                    {
                        direction = MathExt.get_normal(direction);
                        // The tiny extra distance leaves the bodies just apart instead of exactly
                        // touching, so the next check does not report the same contact again.
                        Vector2 move = direction * (move_overlap_extent + 0.000001f);
                        a_collidable.move(-move);
                        b_collidable.move(move);
                        // Stops after the first resolved pair, because the objects have moved and
                        // the remaining positions no longer match them.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the attacker and the target at their own positions with a parent scale of 1.
        /// </summary>
        public static bool handle_damaging_collision(Tangible attacker, Tangible target)
        {
            Vector3Collection attacker_positions = new Vector3Collection(1);
            attacker_positions.Add(attacker.get_position());
            return Collidable.handle_damaging_collision(attacker, target, attacker_positions);
        }
        public static bool handle_damaging_collision(Tangible attacker, Tangible target,
            Vector3Collection attacker_positions)
        {
            Vector3Collection target_positions = new Vector3Collection(1);
            target_positions.Add(target.get_position());
            return Collidable.handle_damaging_collision(attacker, target,
                attacker_positions, target_positions, 1.0f, 1.0f);
        }
        /// <summary>
        /// Checks this attacker's damaging volume against this target's damagable volume at every
        /// position pair, then descends into the attacker's children and after that into the
        /// target's children; the first hit ends the search.
        /// </summary>
        public static bool handle_damaging_collision(Tangible attacker, Tangible target,
            Vector3Collection attacker_positions, Vector3Collection target_positions,
            float attacker_parent_scale, float target_parent_scale)
        {
            // Scales accumulate down the tree; for example a child of scale 0.5 under a parent of
            // scale 2 is tested at scale 1.
            float attacker_scale = attacker.get_scale() * attacker_parent_scale;
            float target_scale = target.get_scale() * target_parent_scale;
            // check if the damaging hitboxes are intersected by the damagable hurtboxes.
            CollisionInfo info = null;
            foreach (Vector3 attacker_position in attacker_positions)
            {
                foreach (Vector3 target_position in target_positions)
                {
                    if (CollisionVolume.intersects(
                        attacker_position, attacker_scale, attacker.get_damaging_volume(),
                        target_position, target_scale, target.get_damagable_volume(), out info))
                    {
                        if (attacker.get_damaging_volume().get_collision_handler() != null)
                        {
                            // A custom handler on the damaging volume replaces the default
                            // knock-back entirely.
                            attacker.get_damaging_volume().get_collision_handler()(attacker, target, info);
                        }
                        else
                        {
                            CollisionHandler.knock_back_and_ignore_anymore_collision(attacker, target, info);
                        }
                        // Damage is only computed when both sides have attributes; knock-back and
                        // sounds still happen without them.
                        if (attacker.get_attributes() != null && target.get_attributes() != null)
                        {
                            float damage
                                = Attributes.compute_damage(attacker.get_attributes(),
                                    attacker.get_damaging_volume().get_damage(), target.get_attributes());
                            target.handle_damage(damage);
                        }
                        attacker.get_damaging_volume().play_audio_cues();
                        target.get_damagable_volume().play_audio_cues();
                        // Returning at the first hit means an attack deals damage at most once per
                        // call, even when several solids or children overlap.
                        return true;
                    }
                }
            }
            // The cast makes the call pick the overload that walks the attacker's children instead
            // of recursing into this method again.
            if (handle_damaging_collision((DataNode<Sprite>)attacker, target, attacker_positions,
                target_positions, attacker_parent_scale, target_parent_scale))
            {
                return true;
            }
            if (handle_damaging_collision(attacker, (DataNode<Sprite>)target, attacker_positions,
                target_positions, attacker_parent_scale, target_parent_scale))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Walks the attacker's children, each child's positions being the parent's positions
        /// offset by the child's own position; children that are not Tangible are only descended
        /// into, never tested.
        /// </summary>
        private static bool handle_damaging_collision(DataNode<Sprite> attacker, Tangible target,
            Vector3Collection attacker_positions, Vector3Collection target_positions,
            float attacker_parent_scale, float target_parent_scale)
        {
            if (attacker.get_children() != null)
            {
                // The scale handed down includes this node's own scale, so each child is tested at
                // the product of all its ancestors' scales.
                float attacker_scale = ((Sprite)attacker).get_scale() * attacker_parent_scale;
                foreach (Sprite attacker_child in attacker.get_children())
                {
                    Vector3Collection local_attacker_positions = new Vector3Collection();
                    foreach (Vector3 attacker_position in attacker_positions)
                    {
                        local_attacker_positions.Add(attacker_position + attacker_child.get_position());
                    }
                    if (attacker_child is Tangible)
                    {
                        if (handle_damaging_collision((Tangible)attacker_child, target,
                            local_attacker_positions, target_positions,
                            attacker_scale, target_parent_scale))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (handle_damaging_collision((DataNode<Sprite>)attacker_child, target,
                            local_attacker_positions, target_positions,
                            attacker_scale, target_parent_scale))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Walks the target's children in the same way as the attacker walk, keeping the attacker's
        /// positions and scale fixed.
        /// </summary>
        private static bool handle_damaging_collision(Tangible attacker, DataNode<Sprite> target,
            Vector3Collection attacker_positions, Vector3Collection target_positions,
            float attacker_parent_scale, float target_parent_scale)
        {
            if (target.get_children() != null)
            {
                float target_scale = ((Sprite)target).get_scale() * target_parent_scale;
                foreach (Sprite target_child in target.get_children())
                {
                    Vector3Collection local_target_positions = new Vector3Collection();
                    foreach (Vector3 target_position in target_positions)
                    {
                        local_target_positions.Add(target_position + target_child.get_position());
                    }
                    if (target_child is Tangible)
                    {
                        if (handle_damaging_collision(attacker, (Tangible)target_child,
                            attacker_positions, local_target_positions,
                            attacker_parent_scale, target_scale))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (handle_damaging_collision(attacker, (DataNode<Sprite>)target_child,
                            attacker_positions, local_target_positions,
                            attacker_parent_scale, target_scale))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
