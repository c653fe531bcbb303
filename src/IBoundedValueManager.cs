using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
	/// <summary>
	/// Use this to keep track of some value.
	/// </summary>
	public interface IBoundedValueManager
	{
		/// <summary>
		/// Makes a copy of this.  The copy will not point at the same object, but it's properties will be "deep" copied too.
		/// </summary>
		IBoundedValueManager copy();
		/// <summary>
		/// Updates with your elapsed time.
		/// </summary>
		void update(float elapsed_time);
		/// <summary>
		/// Two bounds with the value moving between them at a set speed over time.
		/// </summary>
		float get_value();
		void set_value(float value);
		float get_lower_bound();
		/// <summary>
		/// Setting a bound does not move the value back inside it; an update then clamps the value
		/// and collapses the bounds.
		/// </summary>
		void set_lower_bound(float lower_bound);
		float get_upper_bound();
		void set_upper_bound(float upper_bound);
		void set_speed(float speed);
		/// <summary>
		/// Only one value of the function may be used as the speed.
		/// </summary>
		void set_speed(IFunction speed);
	}
}
