/*
 * Holds a combatant's speed, health, strength and defense as plain floats with get/set pairs, and
 * supplies the two combat rules that use them: reducing health by damage, and working out the
 * damage one set of attributes deals to another. The copy constructor passes the source's four
 * values through the main constructor, so the two objects share no state afterwards.
 */
using System;


namespace Windows_Game_2010_01_23
{
    public class Attributes
    {
        // Constructors
        public Attributes()
        {}

        public Attributes(float speed, float health, float strength, float defense)
            : this()
        {
            m_speed = speed;
            m_health = health;
            m_strength = strength;
            m_defense = defense;
        }

        /// <summary>
        /// Reads the source's private fields directly, which is allowed because it is the same
        /// class.
        /// </summary>
        public Attributes(Attributes attributes)
            : this(attributes.m_speed, attributes.m_health, attributes.m_strength, attributes.m_defense)
        {}

        public float get_speed()
        {
            return m_speed;
        }

        public void set_speed(float speed)
        {
            m_speed = speed;
        }

        public float get_health()
        {
            return m_health;
        }

        public void set_health(float health)
        {
            m_health = health;
        }

        public float get_strength()
        {
            return m_strength;
        }

        public void set_strength(float strength)
        {
            m_strength = strength;
        }

        public float get_defense()
        {
            return m_defense;
        }

        public void set_defense(float defense)
        {
            m_defense = defense;
        }

        // Game mechanics
        public void apply_damage(float damage)
        {
            // Health is clamped at zero, so any overkill is discarded: 5 health taking 8 damage
            // ends at 0, not -3.
            m_health -= damage;
            if (m_health < 0.0f)
                m_health = 0.0f;
        }

        // base attack damage.. ignoring directionality
        public static float compute_damage(Attributes atkAttr, float baseAtkDmg, Attributes targetAttr)
        {
            // When strength beats defense, the margin plus 0.001 scales the base damage, e.g.
            // strength 5, defense 2, base 3 gives 3.001 * 3 = 9.003, with no cap. Otherwise
            // strength alone scales it, capped at 10, e.g. strength 1, base 4 gives min(10, 4) =
            // 4.
            if (atkAttr.get_strength() > targetAttr.get_defense())
                return ((atkAttr.get_strength() - targetAttr.get_defense()) + 0.001f) * baseAtkDmg;
            return Math.Min(10, atkAttr.get_strength() * baseAtkDmg);
        }

        float m_speed;
        float m_health;
        float m_strength;
        float m_defense;
    }
}
