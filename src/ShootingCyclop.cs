using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
	public class ShootingCyclop : Cyclop
	{
		/// <summary>
		/// Both constructors set the same attributes after the base Cyclop setup has run.
		/// </summary>
		public ShootingCyclop(ContentManager Content, Vector3 position)
			: base(Content, position) { setup_attributes(); }
		public ShootingCyclop(ContentManager Content, Vector3 position, float scale)
			: base(Content, position, scale) { setup_attributes(); }
		private void setup_attributes()
		{
			float speed = 160;
			float health = 140;
			float strength = 1.0f;
			float defense = 0;
			set_attributes(new Attributes(speed, health, strength, defense));
		}
		protected override void update_AI(GameTime game_time, Entity target, IMap map)
		{
			// The scale is taken relative to 0.9.
			float scale = this.get_scale() / 0.9f;
			double elapsed_seconds = game_time.ElapsedGameTime.TotalSeconds;
			// Update timers.
			if (mActionCoolDownTimes[Action.State.Shooting] > 0) { mActionCoolDownTimes[Action.State.Shooting] -= elapsed_seconds; }
			// Try to shoot at enemies.
			Vector3 vector3_target_position = (map as WrappedMap).get_closest_target_position(this, target);
			Vector2 target_position = new Vector2(vector3_target_position.X, vector3_target_position.Y);
			Action.State current_action_state = get_action_state();
			switch (current_action_state)
			{
				// Only the standing state decides anything; every other state leaves the current
				// action running.
				case Action.State.Idle:
					{
						clear_damaging_volume();
						// Try to point toward the target.
						set_face_direction(target_position - get_planar_position());
						// If the action cooldown of shooting is off and is close, then try to shoot only once. The 60% chance is to give the player some time each attack.
						if (mActionCoolDownTimes[Action.State.Shooting] <= 0 && is_within_distance_range(0, 500, get_planar_position(), target_position))
						{
							double r = Randomizer.NumGen.NextDouble();
							// The cooldown is reset whether or not the shot happens, so a failed
							// roll still waits 1.5 seconds.
							mActionCoolDownTimes[Action.State.Shooting] = 1.5;
							if (r <= 0.6)
							{
								execute_action(mActions[Action.State.Shooting]);
								// After shooting, the movement checks below are skipped for this
								// update.
								break;
							}
						}
						// If too close to the target, then try to back away from it.
						if (is_within_distance_range(0, 300, get_planar_position(), target_position)) { set_face_direction(get_planar_position() - target_position); }
						// Between the distance of 300 and 400, there is a 60% chance of backing away from the target.
						else if (is_within_distance_range(300, 400, get_planar_position(), target_position))
						{
							double r = Randomizer.NumGen.NextDouble();
							if (r <= 0.6) { set_face_direction(get_planar_position() - target_position); }
							else { break; }
						}
						// Between the distance of 400 and 500, do nothing.
						else if (is_within_distance_range(400, 500, get_planar_position(), target_position)) { break; }
						// If too far from the target, then try to chase it.
						execute_action(mActions[Action.State.Running]);
						// The close and 300 to 400 cases also reach the run, but with the facing
						// reversed.
						break;
					}
			}
			return;
		}
	}
}
