/*
 * Runs an XNA game whose screen is whatever scene-graph Node sits in m_root_node: first a menu
 * built from GraphicalElement images, then the level 1 map. Each Update checks for exit and for
 * player death, sends a menu click to the root, applies any pending node from set_root_node, polls
 * player controls, and then advances the scene, the static Action timers and the audio engine, in
 * that order. Draw renders the root node and, once a character exists, an HP line. The Start
 * button nulls the menu control and calls load_map, which builds the player's character, binds its
 * inputs to actions, loads five tiled maps and returns the level as the new root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Windows_Game_2010_01_23.SceneGraph;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Number of test AI characters added to the map.
        /// </summary>
        private const int NUM_TEST_AI_CHARACTERS = 0;

        /// <summary>
        /// The node of the game application.
        /// </summary>
        private Node m_root_node;

        /// <summary>
        /// Audio variables.
        /// </summary>
        private AudioEngine m_audio_engine;
        private WaveBank m_waves;
        /// <summary>
        /// Replaced on every launch_game_menu call, and the new bank is handed to AudioCue.
        /// load_map plays its music straight from whichever bank is current.
        /// </summary>
        private SoundBank m_sounds;

        /// <summary>
        /// The sprite font
        /// </summary>
        private SpriteFont m_sprite_font;

        /// <summary>
        /// Represents a control statically activated for the main menu.
        /// </summary>
        private Control m_mouse_menu_control;

        /// <summary>
        /// Static, so code outside this class can reach the player's body. load_map sets it to the
        /// same Character it gives player_1, and Draw reads it for the HP text. The death check in
        /// Update recreates player_1 but does not change this field.
        /// </summary>
        public static Entity player_1_character;
        /// <summary>
        /// Holds every input-to-action binding made in load_map. Created in Initialize and created
        /// again when the character's health reaches zero, which drops all earlier bindings.
        /// </summary>
        private Player player_1;

        /// <summary>
        /// Enemy model set up in load_map with a collision cylinder and animations. This class only
        /// stores it.
        /// </summary>
        private Entity test_character;

        /// <summary>
        /// The Sprite Batch for rendering 2D images.
        /// </summary>
        private SpriteBatch sprite_batch;

        /// <summary>
        /// Static entry point for changing scenes from any code. The node is parked in
        /// m_transition_node, and Update swaps it in at a fixed point in the frame, before the
        /// root's Update. If this is called twice before that frame, only the last node is applied.
        /// </summary>
        public static void set_root_node(Node root_node)
        {
            m_transition_node = root_node;
        }

        /// <summary>
        /// The GraphicsDeviceManager is created here because XNA needs it before Initialize runs.
        /// Global receives it together with the content manager.
        /// </summary>
        public Game1()
        {
            // Set before any Content.Load, so asset names such as "Menu\GameStartMenu" resolve
            // under this folder.
            Content.RootDirectory = "Content";
            Global.initialize(new GraphicsDeviceManager(this), Content);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            IsMouseVisible = true;
            Window.Title = "Mystic Jinni";
            // Created before base.Initialize, which in XNA goes on to call LoadContent, so
            // player_1 exists before the first Update reads it.
            player_1 = new Player();

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            sprite_batch = new SpriteBatch(GraphicsDevice);

            // Show the frame rate in the bottom-right corner.
            FPS fps = new FPS(this);
            // The FPS component draws with the same SpriteBatch as the scene. Added to Components
            // so base.Update and base.Draw drive it.
            fps.LoadSpriteBatch(sprite_batch);
            Components.Add(fps);

            // Initialize audio.
            string audio_directory = @"Content\Audio\";
            // The XACT engine is built from its settings file first, because both banks below need
            // it.
            m_audio_engine = new AudioEngine(audio_directory + "Audio.xgs");
            m_waves = new WaveBank(m_audio_engine, audio_directory + "Wave Bank.xwb");
            m_sounds = new SoundBank(m_audio_engine, audio_directory + "Sound Bank.xsb");
            // AudioCue plays through this static bank. launch_game_menu, called a few lines below,
            // replaces it again.
            AudioCue.set_sound_bank(m_sounds);

            // Initialize the sprite font.
            m_sprite_font = Content.Load<SpriteFont>("SpriteFont1");

            // Static texture used by HitEffect, set once before any map exists.
            HitEffect.set_hit_effect_texture(Content.Load<Texture2D>(@"ring"));

            // Initialize the root node.
            m_root_node = launch_game_menu();

            m_sprite_font = Content.Load<SpriteFont>("SpriteFont1");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="game_time">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime game_time)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                // Exit only requests shutdown. The rest of this Update still runs, because nothing
                // returns here.
                this.Exit();
            }

            // Launch the main menu if the game is lost.
            if (player_1.get_character() != null && player_1.get_character().get_attributes() != null
                && player_1.get_character().get_attributes().get_health() <= 0)
            {
                // Recreate player 1.
                player_1 = new Player();

                // Launch the main menu.
                m_root_node = launch_game_menu();
            }

            // Runs before the pending transition and before the root's Update. A menu click
            // handler sets m_root_node directly, so the node it loads is updated in this same
            // frame.
            update_game_menu_screen();

            // Change nodes.
            if (m_transition_node != null)
            {
                // A node queued through set_root_node takes priority over any node a menu click
                // set earlier in this frame.
                m_root_node = m_transition_node;
                // Cleared so the queued node is applied only once.
                m_transition_node = null;
            }

            // Player input is read before the scene and Action.Update advance, so bindings
            // triggered now are handled in this frame's pass.
            player_1.update_controls();

            m_root_node.Update(game_time);
            // Static update shared by all actions, whatever node is the root.
            Action.Update(game_time);

            // Update the audio.
            m_audio_engine.Update();

            // Drives the registered components, such as the FPS counter.
            base.Update(game_time);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="game_time">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime game_time)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // Begin uses the default settings. Everything drawn before End goes into this one
            // batch.
            sprite_batch.Begin();

            // The whole scene draws through its root, so the first thing drawn, and the one
            // underneath, is the menu background or the map.
            m_root_node.Draw(sprite_batch);

            // player_1_character stays null until load_map runs, so the menus show no HP line.
            if (player_1_character != null && !player_1_character.has_died())
            {
                // Drawn after the root node, so the text at the top-left corner sits on top of the
                // scene.
                sprite_batch.DrawString(m_sprite_font, "HP: " + player_1_character.get_attributes().get_health(), Vector2.Zero, Color.LightGreen);
            }

            sprite_batch.End();

            // Components such as FPS draw after the scene's batch has ended.
            base.Draw(game_time);
        }

        /// <summary>
        /// Loads the main menu for the game.
        /// </summary>
        /// <returns>The main menu node</returns>
        public Node launch_game_menu()
        {
            // Reinitialize the sound bank for new audio cues to be added.
            if (m_sounds != null)
            {
                // On the first call, from LoadContent, this disposes the bank that LoadContent had
                // just loaded.
                m_sounds.Dispose();
            }

            string audio_directory = @"Content\Audio\";
            // Rebuilt from the same file, using the engine that LoadContent created. This method
            // must therefore not run before m_audio_engine is set.
            m_sounds = new SoundBank(m_audio_engine, audio_directory + "Sound Bank.xsb");
            // AudioCue must get the new bank, because the old one was disposed above.
            AudioCue.set_sound_bank(m_sounds);

            // Play the audio for the game.
            AudioCue cue = new AudioCue("signature-20");
            // The menu music starts here. The Back button returns through load_game_menu and does
            // not replay it.
            cue.play();
            // Called after the audio setup, so the bank is ready before any menu cue plays.
            return load_game_menu();
        }

        /// <summary>
        /// Load the main game menu.
        /// </summary>
        /// <returns>The loaded menu's root node</returns>
        public Node load_game_menu()
        {
            // Load the background user interface element.
            Texture2D background_texture = Content.Load<Texture2D>(@"Menu\GameStartMenu");
            // The background is placed at the origin and becomes the root, so the buttons below
            // are its children.
            GraphicalElement background_element = new GraphicalElement(background_texture, Vector2.Zero);

            // Load the start button user interface element.
            background_texture = Content.Load<Texture2D>(@"Menu\GameStartButton");
            // The button image is placed at (422, 485.08), in the same units as the background's
            // Vector2.Zero.
            GraphicalElement start_button_element = new GraphicalElement(background_texture,
                new Vector2(422.0f, 485.08f));
            // Fires when update_game_menu_screen passes a click to the root's ActivateClickEvent.
            start_button_element.OnClick += game_start_menu_start_button_click_handler;
            // Added as a child so a click reaching the root can reach this button.
            background_element.Add(start_button_element);

            // Load the credits button user interface element.
            background_texture = Content.Load<Texture2D>(@"Menu\GameCreditsButton");
            GraphicalElement credits_button_element = new GraphicalElement(background_texture,
                new Vector2(482.96f, 563.6f));
            credits_button_element.OnClick += game_start_menu_credits_button_click_handler;
            background_element.Add(credits_button_element);

            // Initialize a static control for handling mouse click inputs on the main menu.
            Control.CombinationInputs mouse_menu_combination_inputs = new Control.CombinationInputs();
            // Only the left mouse button is used for menu clicks.
            mouse_menu_combination_inputs.add(
                Control.CombinationInputs.MouseButtons.LEFT_BUTTON);
            // Only the NEW call state is added here. The movement bindings in load_map also add
            // REPEAT and RELEASE.
            mouse_menu_combination_inputs.add_call_state(Control.CallState.NEW);

            // Replaces any earlier menu control. update_game_menu_screen polls this field every
            // frame while it is not null.
            m_mouse_menu_control = new Control();
            m_mouse_menu_control.add_combination_inputs(mouse_menu_combination_inputs);
            
            // Returning a GraphicalElement is required, because update_game_menu_screen casts
            // m_root_node to that type while the menu control is active.
            return background_element;
        }

        /// <summary>
        /// Load the game's credits menu.
        /// </summary>
        /// <returns>The loaded menu's root node</returns>
        public Node load_credits_menu()
        {
            // Load the background user interface element.
            Texture2D background_texture = Content.Load<Texture2D>(@"Menu\GameCreditsMenu");
            // This background becomes the credits root, and the Back button is its child.
            GraphicalElement background_element = new GraphicalElement(background_texture, Vector2.Zero);

            // Load the back button user interface element.
            background_texture = Content.Load<Texture2D>(@"Menu\GameCreditsBackButton");
            // The Back button image is placed at (84.47, 634.12).
            GraphicalElement back_button_element = new GraphicalElement(background_texture,
                new Vector2(84.47f, 634.12f));
            // Clicking Back rebuilds the main menu with load_game_menu.
            back_button_element.OnClick += game_credits_menu_back_button_click_handler;
            background_element.Add(back_button_element);

            // Initialize a static control for handling mouse click inputs on the credits menu.
            Control.CombinationInputs mouse_menu_combination_inputs = new Control.CombinationInputs();
            mouse_menu_combination_inputs.add(
                Control.CombinationInputs.MouseButtons.LEFT_BUTTON);
            mouse_menu_combination_inputs.add_call_state(Control.CallState.NEW);

            // A new control replaces the main menu's, with the same left-button NEW setup, so
            // clicks keep being polled on this screen.
            m_mouse_menu_control = new Control();
            m_mouse_menu_control.add_combination_inputs(mouse_menu_combination_inputs);
            
            return background_element;
        }

        /// <summary>
        /// Turns a left-click activation into a click on the menu. When the control reports at
        /// least one activation, the cursor position goes to the root GraphicalElement. That
        /// element's button handlers then swap m_root_node. The cast assumes the root is a menu
        /// whenever m_mouse_menu_control is not null.
        /// </summary>
        private void update_game_menu_screen()
        {
            // The null check is what turns menu clicks off. The Start handler clears the control
            // before the map becomes the root.
            if (m_mouse_menu_control != null 
            && m_mouse_menu_control.get_next_activation_infos().Count > 0)
            {
                // Get mouse positions
                int mouse_x, mouse_y;

                // Simulate a mouse cursor click on the menu.
                MouseState mouse = Mouse.GetState();
                // The mouse position is read in the same frame as the activation, so the click
                // lands where the cursor is now.
                mouse_x = mouse.X;
                mouse_y = Mouse.GetState().Y;

                ((GraphicalElement)m_root_node).ActivateClickEvent(mouse_x, mouse_y);
            }
        }

        /// <summary>
        /// Click the "Start" button event thrown.
        /// </summary>
        /// <param name="x">mouse position x</param>
        /// <param name="y">mouse position y</param>
        private void game_start_menu_start_button_click_handler(int x, int y)
        {
            // Set the static control for the main menu to become disabled and
            // empty.
            m_mouse_menu_control = null;

            // The control was cleared on the line above, so update_game_menu_screen will not cast
            // the map's root node to GraphicalElement.
            m_root_node = load_map();
        }

        /// <summary>
        /// Click the "Credits" button event thrown.
        /// </summary>
        /// <param name="x">mouse position x</param>
        /// <param name="y">mouse position y</param>
        private void game_start_menu_credits_button_click_handler(int x, int y)
        {
            // load_credits_menu also replaces m_mouse_menu_control, so clicks keep being routed on
            // the credits screen.
            m_root_node = load_credits_menu();
        }

        /// <summary>
        /// Click on the "Back" button event thrown.
        /// </summary>
        /// <param name="x">mouse position x</param>
        /// <param name="y">mouse position y</param>
        private void game_credits_menu_back_button_click_handler(int x, int y)
        {
            // Rebuilds the main menu without launch_game_menu, so the sound bank is not reloaded
            // and the menu music is not started again.
            m_root_node = load_game_menu();
        }

        /// <summary>
        /// Creates a test map.
        /// </summary>
        public Node load_map()
        {
            // Stays null unless every map file exists; without them this method throws rather
            // than return a null root node.
            WrappedMap wrapped_map = null;

            // The character is built first, because the bindings below are made on player_1 and
            // the level below is given player_1_character.
            Character ameerah_character = create_ameerah(this.Content);
            player_1.set_character(ameerah_character);
            // The same Character object is shared with player_1. From now on Draw shows its HP.
            Game1.player_1_character = ameerah_character;
            
            // Create sample actions
            Action.Series action_series = new Action.Series();
            
            ParallelCylinder parallel_cylinder = new ParallelCylinder(65.0f, 0.0f, 
                Vector3.Zero);
                
            // Each Info gets the routine to run (Action.attack), the action state it puts the
            // character in, and the animation to play.
            Action.Info action_info = new Action.Info(
                Action.attack,
                Action.State.DashStriking, Animation.State.Attack1);
            action_info.add_audio(new AudioCue("Baseball Bat Swing"));
            action_info.set_speed_ratio_modifier(1.5f);
            action_info.set_distance(40.0f);
            action_info.set_face_direction_handler(Direction.position_to_mouse_cursor_direction);
            action_info.set_collision_planar_distance_offset(80.0f);
            action_info.set_ending_delay(0.15f);
            action_info.add_action_state_executable_from(Action.State.Running);
            action_info.add_cancelable_action_state(Action.State.Dashing);
            
            action_info.set_combo_index(0);
            action_series.add(action_info);
            // The window is 0.5 s. The first and second series set it, and the third does not.
            action_series.set_follow_up_combo_duration(0.5f);

            Control.CombinationInputs action_1_combination_inputs = 
                new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Control.CombinationInputs.MouseButtons.LEFT_BUTTON);

            player_1.bind_control_action(action_1_combination_inputs, action_series);

            // Second series: a dash with combo index 1, then an attack that plays Attack2.
            action_series = new Action.Series();
            
            action_info = new Action.Info(
                Action.dash,
                Action.State.Delaying, Animation.State.Dashing);
            action_info.set_speed_ratio_modifier(2.5f);
            action_info.set_distance(30.0f);
            action_info.set_face_direction_handler(Direction.position_to_mouse_cursor_direction);
            // The dash can start from DashStriking, which is the state the first series' attack
            // runs in.
            action_info.add_action_state_executable_from(Action.State.DashStriking);
            action_info.set_combo_index(1);
            action_series.add(action_info);
            
            action_info = new Action.Info(
                Action.attack,
                Action.State.DashStriking, 
                Animation.State.Attack2);
            action_info.add_audio(new AudioCue("Baseball Bat Swing"));
            action_info.set_speed_ratio_modifier(1.5f);
            action_info.set_distance(40.0f);
            parallel_cylinder = new ParallelCylinder(65.0f, 0.0f, Vector3.Zero);
            action_info.set_ending_delay(0.15f);
            // Attack2 runs at a 1.5 speed ratio over distance 40, with a 0.15 s ending delay, like
            // the first attack.
            action_series.add(action_info);
            action_series.set_follow_up_combo_duration(0.5f);
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Control.CombinationInputs.MouseButtons.LEFT_BUTTON);

            player_1.bind_control_action(action_1_combination_inputs, action_series);

            // Third series: a longer dash (distance 120, 0.15 s beginning delay, combo index 2),
            // then an attack that plays Countering, then a short closing dash.
            action_series = new Action.Series();
            action_info = new Action.Info(
                Action.dash,
                Action.State.Delaying, Animation.State.Dashing);
            action_info.set_face_direction_handler(Direction.position_to_mouse_cursor_direction);
            action_info.set_speed_ratio_modifier(2.5f);
            action_info.set_distance(120.0f);
            action_info.set_beginning_delay(0.15f);
            action_info.add_action_state_executable_from(Action.State.DashStriking);
            action_info.set_combo_index(2);
            action_series.add(action_info);
            
            action_info = new Action.Info(
                Action.attack,
                Action.State.DashStriking, 
                Animation.State.Countering);
            action_info.add_audio(new AudioCue("Baseball Bat Swing"));
            action_info.set_speed_ratio_modifier(1.2f);
            action_info.set_distance(40.0f);
            parallel_cylinder = new ParallelCylinder(90.0f, 0.0f, Vector3.Zero);
            action_series.add(action_info);

            action_info = new Action.Info(
                Action.dash,
                Action.State.Delaying, Animation.State.Dashing);
            // The closing dash uses Direction.current_direction, while the earlier steps face the
            // mouse cursor.
            action_info.set_face_direction_handler(Direction.current_direction);
            action_info.set_speed_ratio_modifier(0.4f);
            action_info.set_distance(100.0f);
            action_info.set_duration(0.15f);
            action_series.add(action_info);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Control.CombinationInputs.MouseButtons.LEFT_BUTTON);

            player_1.bind_control_action(action_1_combination_inputs, action_series);

            // The Space bar series: a distanced move of 110 with a 2.5 argument in the Dashing
            // state, then a short dash of 100 lasting 0.15 s.
            action_series = new Action.Series();
            
            action_info = new Distanced_MoveActionInfo(
                2.5f, 
                110.0f,
                Action.State.Dashing, Animation.State.Dashing);
            
            IFunction3 path_function = new QuadraticFunction3(0.0f, 0.0f, 
                new Vector3(0.5f, 0.8f, 0.0f), -0.005f, 0.005f);
                
            action_info.set_face_direction_handler(Direction.current_direction);
            // Can start only from Running, with combo index 0.
            action_info.add_action_state_executable_from(Action.State.Running);
            action_info.set_combo_index(0);
            action_series.add(action_info);
            
            action_info = new Action.Info(
                Action.dash,
                Action.State.Dashing, Animation.State.Dashing);
            action_info.set_face_direction_handler(Direction.current_direction);
            action_info.set_speed_ratio_modifier(0.4f);
            action_info.set_distance(100.0f);
            action_info.set_duration(0.15f);
            action_series.add(action_info);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Keys.Space);

            // This is the only binding on the Space key.
            player_1.bind_control_action(action_1_combination_inputs, action_series);

            // Movement uses a single Info for each key rather than a series. Each can start from
            // Running or Jumping and uses combo index -1.
            action_info = new Action.Info(
                Action.move_up,
                Action.State.Running, Animation.State.Running);
            action_info.add_action_state_executable_from(Action.State.Running);
            action_info.add_action_state_executable_from(Action.State.Jumping);
            action_info.set_combo_index(-1);
            
            // NEW, REPEAT and RELEASE are all bound. Holding or letting go of the key therefore
            // also reaches the action, unlike the NEW-only bindings.
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add_call_state(Control.CallState.REPEAT);
            action_1_combination_inputs.add_call_state(Control.CallState.RELEASE);
            action_1_combination_inputs.add(
                Keys.W);

            // The same pattern follows for S, A and D, which call move_down, move_left and
            // move_right.
            player_1.bind_control_action(action_1_combination_inputs, action_info);

            action_info = new Action.Info(
                Action.move_down,
                Action.State.Running, Animation.State.Running);
            action_info.add_action_state_executable_from(Action.State.Running);
            action_info.add_action_state_executable_from(Action.State.Jumping);
            action_info.set_combo_index(-1);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add_call_state(Control.CallState.REPEAT);
            action_1_combination_inputs.add_call_state(Control.CallState.RELEASE);
            action_1_combination_inputs.add(
                Keys.S);

            player_1.bind_control_action(action_1_combination_inputs, action_info);

            action_info = new Action.Info(
                Action.move_left,
                Action.State.Running, Animation.State.Running);
            action_info.add_action_state_executable_from(Action.State.Running);
            action_info.add_action_state_executable_from(Action.State.Jumping);
            action_info.set_combo_index(-1);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add_call_state(Control.CallState.REPEAT);
            action_1_combination_inputs.add_call_state(Control.CallState.RELEASE);
            action_1_combination_inputs.add(
                Keys.A);

            player_1.bind_control_action(action_1_combination_inputs, action_info);

            action_info = new Action.Info(
                Action.move_right,
                Action.State.Running, Animation.State.Running);
            action_info.add_action_state_executable_from(Action.State.Running);
            action_info.add_action_state_executable_from(Action.State.Jumping);
            action_info.set_combo_index(-1);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add_call_state(Control.CallState.REPEAT);
            action_1_combination_inputs.add_call_state(Control.CallState.RELEASE);
            action_1_combination_inputs.add(
                Keys.D);

            player_1.bind_control_action(action_1_combination_inputs, action_info);

            // The Left Shift series: a 0.15 s delay that faces the mouse cursor, then an attack in
            // the Countering state that faces current_direction.
            action_series = new Action.Series();
                       
            action_info = new Action.Info(
                Action.delay,
                Action.State.Delaying, Animation.State.Delaying);
            action_info.set_duration(0.15f);
            action_info.set_face_direction_handler(Direction.position_to_mouse_cursor_direction);
            action_series.add(action_info);
            
            action_info = new Action.Info(
                Action.attack,
                Action.State.Countering, Animation.State.Countering);
            action_info.add_audio(new AudioCue("Baseball Bat Swing"));
            MovementPath movement_path = new MovementPath();
            // The movement path gets a direction offset of (-1, 0, 0). The attack moves distance
            // 15 at a 1.2 speed ratio, with 0.15 s delays before and after.
            movement_path.set_movement_direction_offset(new Vector3(-1.0f, 0.0f, 0.0f));
            action_info.set_movement_path(movement_path);
            action_info.set_speed_ratio_modifier(1.2f);
            action_info.set_distance(15.0f);
            action_info.set_face_direction_handler(Direction.current_direction);
            parallel_cylinder = new ParallelCylinder(90.0f, 0.0f, Vector3.Zero);
            action_info.set_beginning_delay(0.15f);
            action_info.set_ending_delay(0.15f);
            action_series.add(action_info);
    
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Keys.LeftShift);

            // Bound to Left Shift with the NEW call state only.
            player_1.bind_control_action(action_1_combination_inputs, 
                action_series);
            
            // The right mouse button series: five fireball projectiles that share one animation
            // and one pair of start and end offsets.
            action_series = new Action.Series();
            
            Texture2D fireball_image = Content.Load<Texture2D>(@"Fireball-Animated");
            // The animation uses frames 0 to 3 and loops. Each frame is 128 by 82 and lasts 0.005
            // s.
            Animation.Info animation_info = new Animation.Info(0, 3, true); 
            animation_info.set_sprite_texture(fireball_image);
            animation_info.set_frame_duration(0.005f);
            animation_info.set_frame_width(128);
            animation_info.set_frame_height(82);
            
            // Start and end offsets lie on the x axis, 300 units apart: -25 to 275.
            Vector3 origin_projectile_field_offset = new Vector3(-25.0f, 0.0f, 0.0f);
            Vector3 destination_projectile_field_offset = new Vector3(275.0f, 0.0f, 0.0f);
            float x_offset, y_offset;
            x_offset = 0.0f;
            y_offset = 0.0f;
            Vector3 symmetry_field_axis = new Vector3(0, 1, 0);
            float height_offset = 100.0f;
            // The quadratic path runs between the two offsets. The symmetry axis and the height
            // offset set how each shot's path bends.
            IFunction3 movement_path_function = new QuadraticFunction3(origin_projectile_field_offset,
                destination_projectile_field_offset, x_offset, y_offset, symmetry_field_axis, height_offset);
            // CreateProjectile takes the path as an IMovementPath, so the function is wrapped.
            IMovementPath projectile_movement_path = new DeprecatedMovementPath(movement_path_function);
            
            // The first shot bends along +y with height 100 and has no beginning delay.
            action_info = CreateProjectile(animation_info, 0, projectile_movement_path);
            action_info.set_beginning_delay(0.0f);
            action_series.add(action_info);
      
            symmetry_field_axis = new Vector3(0, 1, 0);
            height_offset = 200.0f;
            movement_path_function = new QuadraticFunction3(origin_projectile_field_offset,
                destination_projectile_field_offset, x_offset, y_offset, symmetry_field_axis, height_offset);
            projectile_movement_path = new DeprecatedMovementPath(movement_path_function);
            
            action_info = CreateProjectile(animation_info, 0, projectile_movement_path);
            // The second shot bends along +y with height 200 and a 0.18 s beginning delay.
            action_info.set_beginning_delay(0.18f);
            action_series.add(action_info);            
      
            symmetry_field_axis = new Vector3(0, -1, 0);
            height_offset = 100.0f;
            movement_path_function = new QuadraticFunction3(origin_projectile_field_offset,
                destination_projectile_field_offset, x_offset, y_offset, symmetry_field_axis, height_offset);
            projectile_movement_path = new DeprecatedMovementPath(movement_path_function);

            // The third shot has the same height as the first (100), but its axis is flipped to
            // (0, -1, 0).
            action_info = CreateProjectile(animation_info, 0, projectile_movement_path);
            action_info.set_beginning_delay(0.12f);
            action_series.add(action_info);            
            
            symmetry_field_axis = new Vector3(0, -1, 0);
            height_offset = 200.0f;
            movement_path_function = new QuadraticFunction3(origin_projectile_field_offset,
                destination_projectile_field_offset, x_offset, y_offset, symmetry_field_axis, height_offset);
            projectile_movement_path = new DeprecatedMovementPath(movement_path_function);
            
            action_info = CreateProjectile(animation_info, 0, projectile_movement_path);
            action_info.set_beginning_delay(0.25f);
            action_series.add(action_info);
      
            symmetry_field_axis = new Vector3(0, 1, 0);
            height_offset = 50.0f;
            movement_path_function = new QuadraticFunction3(origin_projectile_field_offset,
                destination_projectile_field_offset, x_offset, y_offset, symmetry_field_axis, height_offset);
            projectile_movement_path = new DeprecatedMovementPath(movement_path_function);
            
            action_info = CreateProjectile(animation_info, 0, projectile_movement_path);
            action_info.set_beginning_delay(0.08f);
            action_series.add(action_info);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Control.CombinationInputs.MouseButtons.RIGHT_BUTTON);

                
            // Bound to the right mouse button with the NEW call state only.
            player_1.bind_control_action(action_1_combination_inputs, 
                action_series);
                
            // Jump on the B key: a single Info with combo index -1 and 0.15 s delays before and
            // after.
            action_info = new Action.Info(
                Action.jump,
                Action.State.Jumping, Animation.State.Jumping);
            action_info.set_combo_index(-1);
            action_info.set_beginning_delay(0.15f);
            action_info.set_ending_delay(0.15f);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Keys.B);

            player_1.bind_control_action(action_1_combination_inputs, 
                action_info);
            
            // Create frost mode for the player.
            action_info = new Action.Info(
                Action.frost_mode,
                Action.State.Idle, Animation.State.Idle);
            // Frost mode on the P key runs with the Idle action and animation states.
            action_info.set_combo_index(-1);
            
            action_1_combination_inputs = new Control.CombinationInputs();
            action_1_combination_inputs.add_call_state(Control.CallState.NEW);
            action_1_combination_inputs.add(
                Keys.P);

            player_1.bind_control_action(action_1_combination_inputs, 
                action_info);

            Model3D game_model = new Model3D(Content.Load<Model>(
                @"3D Assets\Models\PracticeModel-Enemy"));
            // The entity is created with a null first argument and the enemy model. The model's
            // rotations and pivot are then set through get_model_3D.
            test_character = new Entity(null, game_model);
            test_character.get_model_3D().set_rotation_about_y_offset(MathHelper.PiOver2);
            test_character.get_model_3D().set_rotation_about_x(MathHelper.PiOver4);
            test_character.set_face_direction(Animation.Direction.Down);
            test_character.get_model_3D().set_pivot_offset(60, 115);
            test_character.set_frame_dimensions(120, 170);
            float vertical_scale = 0.8f;
            // 0.8 × (60, 135) gives a pivot offset of (48, 108). It is scaled by the same factor
            // that set_scale receives below.
            test_character.set_pivot_offset(
                vertical_scale * new Vector2(60, 135.0f));
            test_character.set_position(300.0f, 300.0f, 0.0f);
            test_character.set_scale(vertical_scale);
            
            // The cylinder has radius 38 and a height argument of 180 - 135 = 45.
            parallel_cylinder = new ParallelCylinder(38.0f, 180 - 135, 
                Vector3.Zero);
            // The same cylinder object serves as both the physics solid and the damagable solid.
            test_character.add_physics_solid(parallel_cylinder);
            test_character.add_damagable_solid(parallel_cylinder);
            
            Animation.Info animation_state_info;
            // Frames 6 to 11 loop at 0.1 s each. The same Info object is registered for Running
            // and Jumping.
            animation_state_info = new Animation.Info(6, 11, true);
            animation_state_info.set_frame_duration(0.1f);
            test_character.add_animation(Animation.State.Running,
                animation_state_info);
            test_character.add_animation(Animation.State.Jumping,
                animation_state_info);
            // A single non-looping frame 0, shared by Ducking and Idle.
            animation_state_info = new Animation.Info(0, 0, false);
            test_character.add_animation(Animation.State.Ducking,
                animation_state_info);
            test_character.add_animation(Animation.State.Idle,
                animation_state_info);
                
            // Create test map 
            string[] map_paths =
            {
                @"Content/Level1/Level1_Map1.xml",
                @"Content/Level1/Level1_Map2.xml",
                @"Content/Level1/Level1_Map3.xml",
                @"Content/Level1/Level1_Map4.xml",
                @"Content/Level1/Level1_Map5.xml",
            };
            
            // Load the map content.
            List<TiledMap> maps = new List<TiledMap>();
            // Missing map files are skipped here, and the count check below then decides whether
            // the level is built. The paths are taken from the program's folder, as the content's
            // are, whatever the working directory.
            foreach (string map_path in map_paths)
            {
                string map_file = System.IO.Path.Combine(AppContext.BaseDirectory, map_path);
                if (System.IO.File.Exists(map_file))
                {
                    maps.Add(
                        new TiledMap(map_file, Content));
                }
            }
            
            // Create level 1 if all of its maps have been loaded.
            if (maps.Count == map_paths.Count())
            {
                // The level gets the maps in the order of map_paths, together with the player's
                // character.
                wrapped_map = new GameWrappedMap_Level_1(maps, player_1_character);
            }
            else
            {
                // The message lists all five expected paths, not just the missing one.
                throw new System.IO.FileNotFoundException("A level 1 map is missing: " + string.Join(", ", map_paths));
            }
            
            // With NUM_TEST_AI_CHARACTERS at 0 this loop never runs.
            for (int ai_character_count = 0; ai_character_count < NUM_TEST_AI_CHARACTERS; 
                ai_character_count++)
            {
                // Each AI character comes from CreateAICharacter and is added to the level before
                // it is returned.
                wrapped_map.add_entity(CreateAICharacter(Content));
            }
     
            // The level music is played straight from the current sound bank, not through
            // AudioCue.
            m_sounds.GetCue("Snake Hips").Play();
                
            // Returned as a Node. The Start handler stores it as m_root_node.
            return wrapped_map;
        }

        /// <summary>
        /// Builds the player's Character from the model and gives it attributes: speed 160, health
        /// 500, strength 1, defense 0. The health is what Update checks against zero. Then it
        /// registers the animations. Attack1, Attack2 and Countering each carry an attachment that
        /// rotates and holds an orb sprite with its own damaging volume, while the other states are
        /// plain frame ranges.
        /// </summary>
        private Character create_ameerah(
            Microsoft.Xna.Framework.Content.ContentManager Content)
        {
            Model3D game_model = new Model3D(
                Content.Load<Model>(
                @"3D Assets\Ameerah\Ameerah-GameModel-NoBones"));
            Character character = new Character(null, game_model);
            character.get_model_3D().set_rotation_about_y_offset(MathHelper.PiOver2);
            float speed = 160.0f, health = 500.0f,
                strength =  1.0f, defense = 0.0f;
            Attributes attributes = new Attributes(speed, health, 
                strength, defense);
            character.set_attributes(attributes);
            // The character starts at (125, 245, 0).
            character.set_position(125.0f, 245.0f, 0.0f);
            character.set_frame_dimensions(800, 900);
            float vertical_scale = 0.175f;
            // The pivot is (0.175 × 400, 0.175 × 816) = (70, 142.8).
            character.set_pivot_offset(
                vertical_scale * 400, (vertical_scale * 816.0f));
            // 0.5 / 0.175 ≈ 2.857. This is the relative scale given to the orb sprites, so they
            // are drawn at 0.5 after the 0.175 body scale.
            float display_scale = 0.5f / vertical_scale;
            character.get_model_3D().set_pivot_offset(0, -180);
            character.set_scale(vertical_scale);
            character.get_model_3D().set_rotation_about_x(MathHelper.PiOver4);
            
            // The cylinder has radius 100 and height 325, and is shared by physics and damage, as
            // for the enemy.
            ParallelCylinder parallel_cylinder = new ParallelCylinder(100.0f, 325.0f, 
                Vector3.Zero);
            character.add_physics_solid(parallel_cylinder);
            character.add_damagable_solid(parallel_cylinder);

            Animation.Info animation_state_info;

            // Frames 0 to 9 loop at 0.1 s each, shared by Running and Jumping.
            animation_state_info = new Animation.Info(0, 9, true);
            animation_state_info.set_frame_duration(0.10f);
            character.add_animation(Animation.State.Running,
                animation_state_info);
            character.add_animation(Animation.State.Jumping,
                animation_state_info);
            animation_state_info = new Animation.Info(0, 0, false);
            animation_state_info.set_frame_duration(0.10f);
            character.add_animation(Animation.State.Ducking, animation_state_info);
            character.add_animation(Animation.State.Idle, animation_state_info);
            
            animation_state_info = new Animation.Info(0, 0, false);
            animation_state_info.set_frame_duration(0.5f);
            
            Texture2D animation_attached_animation = 
                Content.Load<Texture2D>(@"AttackOrb-Animated");
            float attack_orb_animation_width = 127;
            // The orb frame width is fixed at 127, while the height is the whole texture height.
            // The half sizes (63.5 wide) are used for the sprite pivots below.
            float attack_orb_animation_height = animation_attached_animation.Height;
            float attack_orb_animation_half_width = attack_orb_animation_width / 2.0f;
            float attack_orb_animation_half_height = attack_orb_animation_height / 2.0f;
            Console.WriteLine(attack_orb_animation_half_width);
            
            RotationAnimation.Info rotation_animation_info = new RotationAnimation.Info(
                MathHelper.PiOver2 / 4.0f, MathHelper.PiOver2 / 4.0f);
            rotation_animation_info.set_duration(1.0f);
            RotationAnimation.Info rotation_animation_info_2 = new RotationAnimation.Info(
                -MathHelper.PiOver4, MathHelper.PiOver2 * 3.5f);
            rotation_animation_info_2.set_duration(1.0f);
            AnimationAttachment.Info animation_attachment_info_animation;
            // The attachment with a null texture carries the rotations. Its child
            // TangibleAttachment carries the orb sprite, and in the attack states also the damage
            // volume. The same two-level nesting is repeated for each attack.
            animation_attachment_info_animation = new AnimationAttachment.Info(null, 0, 0,
                 false, rotation_animation_info,
                rotation_animation_info_2);
            animation_attachment_info_animation.set_position_relative_to_parent(
                0, 0, 55);
            animation_attachment_info_animation.set_scale_relative_to_parent(1f);
            animation_attachment_info_animation.set_pivot_offset(Vector3.Zero);
            animation_state_info.add_attachment(animation_attachment_info_animation);
            TangibleAttachment.Info tangible_attachment_info = 
                new TangibleAttachment.Info(
                    animation_attached_animation,
                0, 1,
                true, null, null);
            // The frame size is cast to uint, and 127 stays 127.
            tangible_attachment_info.set_frame_duration(0.0005f);
            tangible_attachment_info.set_frame_width((uint)attack_orb_animation_width);
            tangible_attachment_info.set_frame_height((uint)attack_orb_animation_height);
            tangible_attachment_info.set_position_relative_to_parent(
                0f, 0, 0);
            tangible_attachment_info.set_scale_relative_to_parent(display_scale);
            tangible_attachment_info.set_pivot_offset(new Vector3(attack_orb_animation_half_width, attack_orb_animation_half_height, 0f));
            animation_attachment_info_animation.add_attachment(tangible_attachment_info);
            
            // The Attack1 swing turns from -0.75π (about -2.356 rad) to π/4 over 0.15 s. There is
            // no second rotation.
            rotation_animation_info = new RotationAnimation.Info(
                -MathHelper.PiOver2 * 1.5f, MathHelper.PiOver2 / 2.0f);
            rotation_animation_info.set_duration(0.15f);
            rotation_animation_info_2 = null;
            // A TangibleAttachment.Info is stored in an AnimationAttachment.Info variable, which
            // compiles because the first type derives from the second.
            animation_attachment_info_animation = new TangibleAttachment.Info(
                null,
                0, 0,
                false, rotation_animation_info, rotation_animation_info_2);
            // The swing's pivot is 110 units out along x and 15 along z from the character.
            animation_attachment_info_animation.set_position_relative_to_parent(
                110f, 0f, 15);
            animation_attachment_info_animation.set_scale_relative_to_parent(1f);
            animation_attachment_info_animation.set_pivot_offset(Vector3.Zero);
            // The Attack1 animation uses frames 10 to 12, does not loop, and lasts 0.05 s per
            // frame. The swing attachment is added to it.
            animation_state_info = new Animation.Info(10, 12, false);
            animation_state_info.set_frame_duration(0.05f);
            animation_state_info.add_attachment(animation_attachment_info_animation);
            
            animation_attached_animation = 
                Content.Load<Texture2D>(@"AttackOrb-Animated");
            tangible_attachment_info = 
                new TangibleAttachment.Info(
                    animation_attached_animation,
                0, 1,
                true, null, null);
            tangible_attachment_info.set_frame_duration(0.0005f);
            tangible_attachment_info.set_frame_width((uint)attack_orb_animation_width);
            tangible_attachment_info.set_frame_height((uint)attack_orb_animation_height);
            tangible_attachment_info.set_position_relative_to_parent(
                0f, 0, 0);
            // Turned π/2 relative to the swing. Its pivot is shifted by (27, 25) from the frame
            // centre, that is (90.5, half height + 25).
            tangible_attachment_info.set_rotation_relative_to_parent(MathHelper.PiOver2);
            tangible_attachment_info.set_scale_relative_to_parent(display_scale);
            tangible_attachment_info.set_pivot_offset(new Vector3(
                attack_orb_animation_half_width + 27f,
                attack_orb_animation_half_height + 25f, 0f));
            // A hit from this orb deals 30 damage and knocks the target back 70 at speed 800. The
            // hit area is a cylinder of radius 70.
            CollisionVolume collision_volume = new CollisionVolume();
            collision_volume.add_audio(new AudioCue("Small Fireball"));
            collision_volume.set_damage(30.0f);
            collision_volume.set_knock_back_distance(70.0f);
            collision_volume.set_knock_back_speed(800.0f);
            parallel_cylinder = new ParallelCylinder(radius: 70.0f, 
                height: 0.0f, origin: Vector3.Zero);
            collision_volume.add(parallel_cylinder);
            tangible_attachment_info.set_damaging_volume(collision_volume);
            animation_attachment_info_animation.add_attachment(tangible_attachment_info);

            // Attack1 is registered only now, after the swing and its orb are fully attached.
            character.add_animation(Animation.State.Attack1, animation_state_info);
            // Delaying is frame 10 held for 1 s, without looping.
            animation_state_info = new Animation.Info(10, 10, false);
            animation_state_info.set_frame_duration(1f);
            character.add_animation(Animation.State.Delaying, animation_state_info);
            float reversed_min_angle, reversed_max_angle;
            reversed_min_angle = -MathHelper.PiOver4;
            reversed_max_angle = 3 * MathHelper.PiOver4;
            rotation_animation_info = new RotationAnimation.Info(reversed_min_angle,
                reversed_max_angle);
            rotation_animation_info.set_duration(0.17f);
            // The 0.17 s rotation spans -π/4 to 3π/4. reverse() is called, and then the angle is
            // set to 3π/4 (about 2.356 rad).
            rotation_animation_info.reverse();
            rotation_animation_info.set_angle(reversed_max_angle);
            rotation_animation_info_2 = null;
            animation_state_info = new Animation.Info(10, 12, false);
            animation_state_info.set_frame_duration(0.05f);
            // Attack2 uses the flipped orb texture, and its sprite is turned -π/2 instead of π/2.
            animation_attached_animation = 
                Content.Load<Texture2D>(@"AttackOrb-Animated-Flipped");
            animation_attachment_info_animation = new TangibleAttachment.Info(null,
                0, 0, false,
                rotation_animation_info, rotation_animation_info_2);
            // This pivot is 130 along x, further out than Attack1's 110.
            animation_attachment_info_animation.set_position_relative_to_parent(130f, 0f, 15);
            animation_attachment_info_animation.set_scale_relative_to_parent(1f);
            animation_attachment_info_animation.set_pivot_offset(Vector3.Zero);
                
            animation_state_info.add_attachment(animation_attachment_info_animation);
            tangible_attachment_info = 
                new TangibleAttachment.Info(
                    animation_attached_animation,
                0, 1,
                false, null, null);
            tangible_attachment_info.set_frame_duration(0.0005f);
            tangible_attachment_info.set_frame_width((uint)attack_orb_animation_width);
            tangible_attachment_info.set_frame_height((uint)attack_orb_animation_height);
            tangible_attachment_info.set_position_relative_to_parent(
                0f, 0, 0);
            tangible_attachment_info.set_rotation_relative_to_parent(-MathHelper.PiOver2);
            tangible_attachment_info.set_scale_relative_to_parent(display_scale);
            // The pivot y is half height - 55, where Attack1 used half height + 25. This matches
            // the flipped sprite.
            tangible_attachment_info.set_pivot_offset(new Vector3(
                attack_orb_animation_half_width + 27f,
                attack_orb_animation_half_height - 55f, 0f));
            // Attack2 deals 20 damage with a knock-back of 125 over a larger cylinder of radius
            // 100.
            collision_volume = new CollisionVolume();
            collision_volume.set_damage(20.0f);
            collision_volume.add_audio(new AudioCue("Small Fireball"));
            collision_volume.set_knock_back_distance(125.0f);
            collision_volume.set_knock_back_speed(800.0f);
            parallel_cylinder = new ParallelCylinder(radius: 100.0f, 
                height: 0.0f, origin: Vector3.Zero);
            collision_volume.add(parallel_cylinder);
            tangible_attachment_info.set_damaging_volume(collision_volume);
            animation_attachment_info_animation.add_attachment(tangible_attachment_info);
                
            character.add_animation(Animation.State.Attack2, animation_state_info);

            // The first rotation goes from -π/3 to 0.375π (about -1.047 to 1.178 rad) over 0.2 s.
            // The second goes from π/2 to 3π/2 over 0.15 s.
            float counterattack_min_angle, counterattack_max_angle;
            counterattack_min_angle = -MathHelper.Pi / 3.0f;
            counterattack_max_angle = MathHelper.PiOver2 * 0.75f;
            rotation_animation_info = new RotationAnimation.Info(counterattack_min_angle,
                counterattack_max_angle);
            rotation_animation_info.set_duration(0.20f);
            rotation_animation_info_2 = new RotationAnimation.Info(MathHelper.PiOver2,
                3 * MathHelper.PiOver2);
            rotation_animation_info_2.set_duration(0.15f);
            animation_state_info = new Animation.Info(10, 12, false);
            // Countering shows frames 10 to 12 at 0.02 s each, faster than the other two attacks.
            animation_state_info.set_frame_duration(0.02f);
            animation_attachment_info_animation = new TangibleAttachment.Info(null,
                0, 0, false,
                rotation_animation_info, rotation_animation_info_2);
            animation_attachment_info_animation.set_position_relative_to_parent(105f, 0f, 15);
            animation_attachment_info_animation.set_scale_relative_to_parent(1f);
            animation_attachment_info_animation.set_pivot_offset(new Vector3(0f, 0f, 0f));
                
            animation_state_info.add_attachment(animation_attachment_info_animation);
            animation_attached_animation = 
                Content.Load<Texture2D>(@"AttackOrb-Animated");
            tangible_attachment_info = 
                new TangibleAttachment.Info(
                    animation_attached_animation,
                0, 1,
                false, null, null);
            tangible_attachment_info.set_frame_duration(0.0005f);
            tangible_attachment_info.set_frame_width((uint)attack_orb_animation_width);
            tangible_attachment_info.set_frame_height((uint)attack_orb_animation_height);
            tangible_attachment_info.set_position_relative_to_parent(
                0f, 0, 0);
            tangible_attachment_info.set_rotation_relative_to_parent(MathHelper.PiOver2);
            // 1.6 × 2.857 ≈ 4.571, so this orb is drawn 1.6 times larger than the Attack1 and
            // Attack2 orbs.
            tangible_attachment_info.set_scale_relative_to_parent(1.6f * display_scale);
            tangible_attachment_info.set_pivot_offset(new Vector3(
                attack_orb_animation_half_width + 27f,
                attack_orb_animation_half_height + 25f, 0f));
            // Countering hits hardest: 40 damage, knock-back 250, over a cylinder of radius 80.
            collision_volume = new CollisionVolume();
            collision_volume.set_damage(40.0f);
            collision_volume.add_audio(new AudioCue("Small Fireball"));
            collision_volume.set_knock_back_distance(250.0f);
            collision_volume.set_knock_back_speed(800.0f);
            parallel_cylinder = new ParallelCylinder(radius: 80.0f, 
                height: 0.0f, origin: Vector3.Zero);
            collision_volume.add(parallel_cylinder);
            tangible_attachment_info.set_damaging_volume(collision_volume);
            animation_attachment_info_animation.add_attachment(tangible_attachment_info);
            
            character.add_animation(Animation.State.Countering, animation_state_info);
            
            // Dashing shows frames 15 to 16 at 0.1 s each, without looping.
            animation_state_info = new Animation.Info(15, 16, false);
            animation_state_info.set_frame_duration(0.1f);
            character.add_animation(Animation.State.Dashing,
                animation_state_info);
            
            return character;
        }

        private AIEntity CreateAICharacter(
            Microsoft.Xna.Framework.Content.ContentManager Content)
        {
            // Every AI character is placed at (300, 300, 0), the same spot as test_character.
            Vector3 location = new Vector3(300, 300, 0);
            // Create a stone cyclop
            return new StoneCyclop(Content, location);
        }
        
        /// <summary>
        /// Builds one shoot_projectile step. The action state is Shooting while the animation is
        /// Ducking. The shot faces the mouse cursor, flies along movementPath at scale 0.8 for 1.5
        /// s, and damages through a cylinder of radius 37 with the given height. Combo index -1
        /// keeps it out of combo chains.
        /// </summary>
        private Action.Info CreateProjectile(Animation.Info animation_info,
                float collisionSolidHeight, IMovementPath movementPath)
        {
            Action.Info action_info = new Action.Info(
                Action.shoot_projectile,
                Action.State.Shooting, Animation.State.Ducking);
            action_info.add_audio(new AudioCue("Baseball Bat Swing"));
            action_info.set_face_direction_handler(Direction.position_to_mouse_cursor_direction);
            float projectile_scale = 0.8f;
            action_info.set_projectile_movement_path(movementPath);
            action_info.set_projectile_scale(projectile_scale);
            action_info.set_projectile_height_offset(0.0f);
            action_info.set_projectile_planar_distance_offset(50.0f);
            action_info.set_projectile_speed(320.0f);
            action_info.set_projectile_speed(new LinearFunction(1200.0f, 50.0f));
            action_info.set_projectile_animation_info(animation_info);
            // With the 128 × 82 fireball frames, the pivot is (64 + 27, 41) = (91, 41).
            action_info.set_projectile_pivot_offset(new Vector3(
                animation_info.get_frame_width() / 2.0f + 27.0f,
                animation_info.get_frame_height() / 2.0f, 0.0f));
            action_info.set_projectile_distance(Single.PositiveInfinity);
            action_info.set_projectile_distance(450.0f);
            action_info.set_projectile_duration(1.5f);
            ParallelCylinder parallel_cylinder = new ParallelCylinder(37.0f,
                collisionSolidHeight, 
                Vector3.Zero);
            action_info.add_collision_solid(parallel_cylinder);
            // The damage settings are applied to the volume returned by get_collision_volume,
            // after the cylinder above has been added.
            CollisionVolume damage_volume = action_info.get_collision_volume();
            damage_volume.set_damage(15.0f);
            damage_volume.add_audio(new AudioCue("Small Fireball"));
            // Each fireball deals 15 damage with knock-back 150 at speed 800.
            damage_volume.set_knock_back_distance(150.0f);
            damage_volume.set_knock_back_speed(800.0f);
            action_info.set_combo_index(-1);
                
            return action_info;
        }
	
	    /// <summary>
	    /// Gets a sprite font from the active content manager.
	    /// </summary>
	    /// <param name="content">file path to the content</param>
	    /// <returns>The loaded sprite font</returns>
	    public SpriteFont LoadSpriteFont(string content)
	    {
	        // The asset name is resolved under Content.RootDirectory, which the constructor sets
	        // to "Content".
	        return Content.Load<SpriteFont>(content);
	    }

        /// <summary>
        /// Holds the node queued by set_root_node. Null means no change is pending. Update applies
        /// it once and then clears it.
        /// </summary>
        private static Node m_transition_node = null;
    }
}
