using System.Linq;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
	/// <summary>
	/// Movement steps are given in local space. The tangent and the setup use world space, so setup
	/// must be called again whenever the direction or up vector changes.
	/// </summary>
	public interface IMovementPath
	{
		IMovementPath copy();
		/// <summary>
		/// This defines a group of methods used to move around an entity in 3D space. The get_next_move_vector starts in local space and
		/// returns values back in local space.  The other methods, get_tangent and setup_movement_path belong to world space though.
		/// </summary>
		Vector3 get_next_move_vector(float distance);
		/// <summary>
		/// Returns the tangent, which is the direction in world space.
		/// </summary>
		Vector3 get_tangent();
		/// <summary>
		/// This is needed since that matrix and such will change, and we need to make sure that the direction and up vecotr
		/// will be turned from the local space to the world space (don't forget the tangent is in world space already since
		/// get_next_move_vector takes care of that).
		/// </summary>
		void setup_movement_path(Vector3 direction, Vector3 up_direction);
	}
}
