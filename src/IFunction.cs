/*
 * Adds an integral and a tangent at a given time to a value function.
 */
namespace Windows_Game_2010_01_23
{
	public interface IFunction : ISimpleFunction
	{
		float GetIntegral(float time);
		float GetTangent(float time);
	}
}
