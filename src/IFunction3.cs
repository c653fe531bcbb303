/*
 * A 3D curve with a start position and an orientation, sampled by x distance or by arc length.
 */
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23
{
	public interface IFunction3
	{
		Vector3 StartPosition { get; set; }
		void SetDirection(Vector3 direction, Vector3 upVector);
		Vector3 GetTangent(float distance);
		Vector3 GetPositionByX(float distance);
		Vector3 GetPositionByArcLength(float distance);
	}
}
