/*
 * Connects input to one character. Each binding adds an input combination to the control and an
 * action to the character. update_controls turns the control's activated entries into character
 * actions by index and call state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    class Player
    {
        /// <summary>
        /// The character is built with null arguments until set_character replaces it, and actions
        /// bound before then are added to this first instance.
        /// </summary>
        private Character m_character = new Character(null, null);

        private Control m_control = new Control();

        public Player()
        {
        }

        public void LoadContent(ContentManager content_manager)
        {
        }

        public Entity get_character()
        {
            return m_character;
        }

        public void set_character(Character character)
        {
            m_character = character;
        }

        public void update_controls()
        {
            Control.ActivationInfo.Collection final_controls = m_control.get_next_activation_infos();
            // Each activation's index and call state are passed to the character unchanged.
            foreach (Control.ActivationInfo final_control in final_controls)
            {
                m_character.execute_action(final_control.get_index(), final_control.get_call_state());
            }
        }

        public void bind_control_action(Control.CombinationInputs ck, Action.Info action)
        {
            m_control.add_combination_inputs(ck);
            m_character.add_action(action);
        }

        public void bind_control_action(Control.CombinationInputs ck, Action.Series action)
        {
            m_control.add_combination_inputs(ck);
            m_character.add_action(action);
        }

    }
}
