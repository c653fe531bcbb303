/*
 * Turns raw keyboard and mouse polling into edge-aware input events. Each call to
 * get_next_activation_infos takes fresh snapshots and tests every registered CombinationInputs
 * against both the fresh and the stored previous snapshots. It classifies each combination as
 * newly pressed, still held or just released, and keeps only the states that combination was told
 * to respond to. The previous snapshots are then replaced, so each result describes the change
 * since the last call. Combinations are kept in registration order, and that position is reported
 * as the index in each ActivationInfo.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
    public class Control
    {
        /*** Constructor ***/
        
        public Control()
        {          
        }

        /*** Concrete Methods ***/

       /// <summary>
        /// Returns list of combination inputs (in order of prescribed priority) deemed activated by current input states.
        /// Also updates internally defined previous input states.
        /// </summary>
        public ActivationInfo.Collection get_next_activation_infos()
        {            
            // Entries are appended in combination order, so the result follows registration
            // priority and skips combinations that produced nothing.
            ActivationInfo.Collection activation_infos = new ActivationInfo.Collection();

            // Get current input states
            KeyboardState keyboard_state = Keyboard.GetState();
            MouseState mouse_state = Mouse.GetState();
            
            // Iterate over list of input combinations in prescribed number of priority, updating previous input states
            int combination_inputs_count = m_input_combinations.Count;
            // The loop counter doubles as the combination's identity, so the index reported to
            // callers is its position in the registration list.
            for (int i = 0; i < combination_inputs_count; ++i)
            {
                CombinationInputs combination_inputs = m_input_combinations[i];
                bool is_activated = combination_inputs.is_activated(keyboard_state, mouse_state);
                // On the first call the previous snapshots are default structs with nothing held,
                // so that call can only yield NEW entries.
                bool was_activated = combination_inputs.is_activated(m_previous_keyboard_state, m_previous_mouse_state);

                // A combination held in neither snapshot falls through all three branches and adds
                // no entry.
                if ((is_activated == true) && (was_activated == true))
                {
                    if (combination_inputs.responds_to(CallState.REPEAT) == true)
                    {
                        activation_infos.Add(new ActivationInfo(i, CallState.REPEAT, combination_inputs));
                    }
                }
                else if ((is_activated == true) && (was_activated == false))
                {
                    if (combination_inputs.responds_to(CallState.NEW) == true)
                    {
                        activation_infos.Add(new ActivationInfo(i, CallState.NEW, combination_inputs));
                    }
                }
                else if ((is_activated == false) && (was_activated == true))
                {
                    if (combination_inputs.responds_to(CallState.RELEASE) == true)
                    {
                        activation_infos.Add(new ActivationInfo(i, CallState.RELEASE, combination_inputs));
                    }
                }
            }

            // Update previous input states
            m_previous_keyboard_state = keyboard_state;
            // The snapshots are replaced only after the loop, so every combination is compared
            // against the same prior frame.
            m_previous_mouse_state = mouse_state;

            // Return all activation information
            return activation_infos;
        }

        /// <summary>
        /// Wraps one key as its own combination. It starts with no call states, so responds_to is
        /// false for all three states until add_call_state is used.
        /// </summary>
        public void add_combination_keys(Keys key)
        {
            CombinationInputs combination_inputs = new CombinationInputs();
            combination_inputs.add(key);
            add_combination_inputs(combination_inputs);
        }

        public void add_combination_mousebuttons(CombinationInputs.MouseButtons mouse_button)
        {
            CombinationInputs combination_inputs = new CombinationInputs();
            combination_inputs.add(mouse_button);
            add_combination_inputs(combination_inputs);
        }

        // Fundamental method: add_combination_inputs()
        public void add_combination_inputs(CombinationInputs combination_inputs)
        {
            // Appending sets priority: a combination added earlier gets a lower index and is
            // reported earlier.
            m_input_combinations.Add(combination_inputs);
        }

        /*** Member Variables ***/

        KeyboardState m_previous_keyboard_state;
        MouseState m_previous_mouse_state;
        OrderedList<CombinationInputs> m_input_combinations = new OrderedList<CombinationInputs>();

        /*** Concrete Classes ***/

        public class CombinationInputs
        {
            /*** Concrete Methods ***/
            
            public void add(Keys key)
            {
                // Duplicates are allowed. remove takes out only the first matching occurrence, as
                // List.Remove does.
                keys.Add(key);
            }

            public void add(MouseButtons button)
            {
                mouse_buttons.Add(button);
            }

            public void remove(Keys key)
            {
                keys.Remove(key); 
            }

            public void remove(MouseButtons button)
            {
                mouse_buttons.Remove(button);
            }

            public List<Keys> get_keys()
            {
                // Returns the live list, so a caller's edits change what this combination checks.
                return keys;
            }

            public List<MouseButtons> get_mouse_buttons()
            {
                return mouse_buttons;
            }

            public bool is_activated(KeyboardState keyboard_state, MouseState mouse_state)
            {
                // All listed keys and buttons must be down together; any one released fails the
                // check. A combination with no keys and no buttons always passes, so after its
                // first NEW it yields REPEAT on every call.
                foreach (Keys key in keys)
                {
                    if (keyboard_state.IsKeyUp(key) == true)
                        return false;
                }

                foreach (MouseButtons mouse_button in mouse_buttons)
                {
                    // Each enum value maps to the matching MouseState button, and each is tested
                    // the same way.
                    switch (mouse_button)
                    {
                        case MouseButtons.LEFT_BUTTON:
                            if (mouse_state.LeftButton == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.MIDDLE_BUTTON:
                            if (mouse_state.MiddleButton == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.RIGHT_BUTTON:
                            if (mouse_state.RightButton == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.XBUTTON1:
                            if (mouse_state.XButton1 == ButtonState.Released)
                                return false;
                            break;
                        case MouseButtons.XBUTTON2:
                            if (mouse_state.XButton2 == ButtonState.Released)
                                return false;
                            break;
                    }                   
                }

                return true;
            }

            public void add_call_state(CallState call_state)
            {
                // Adding a state twice is harmless, because responds_to only checks membership.
                m_call_states.Add(call_state);
            }

            public bool responds_to(CallState call_state)
            {
                // This filter is why a combination can be held or released without producing any
                // entry.
                return (m_call_states.Contains(call_state));
            }

            /*** Member Variables ***/
            
            List<Keys> keys = new List<Keys>();
            List<MouseButtons> mouse_buttons = new List<MouseButtons>();
            List<CallState> m_call_states = new List<CallState>();

            /*** Enumerations ***/
            
            public enum MouseButtons
            {
                LEFT_BUTTON,
                MIDDLE_BUTTON,
                RIGHT_BUTTON,
                XBUTTON1,
                XBUTTON2
            }
        }

        public class ActivationInfo
        {
            /*** Constructors ***/

            public ActivationInfo(int index, CallState call_state, CombinationInputs combination_inputs)
            {
                // Keeps the combination object itself as well as its index, so a handler can
                // inspect which keys and buttons matched.
                m_index = index;
                m_call_state = call_state;
                m_combination_inputs = combination_inputs;
            }

            /*** Concrete Methods ***/

            public int get_index()
            {
                return m_index;
            }

            public CallState get_call_state()
            {
                return m_call_state;
            }

            public CombinationInputs get_combination_inputs()
            {
                return m_combination_inputs;
            }

            /*** Member Variables ***/
            
            int m_index; // of combination inputs
            CallState m_call_state;
            CombinationInputs m_combination_inputs;

            /*** Concrete Classes ***/

            public class Collection : OrderedList<ActivationInfo>
            {
                // **Constructors** //

                public Collection()
                { }
            }
        }

        /*** Enumerations ***/

        public enum CallState
        {
            /// <summary>
            /// NEW means pressed now but not last call, REPEAT means held in both, and RELEASE
            /// means held last call but not now.
            /// </summary>
            NEW,
            REPEAT,
            RELEASE
        }
    }
}
