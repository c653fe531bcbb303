/*
 * Keeps its own time, advanced by Update, instead of taking one.
 */
namespace Windows_Game_2010_01_23
{
	public interface IStateFunction
	{
		void Update(float elapsed_time);
		float GetValue();
		float GetTangent();
		float GetIntegral();
	}
}
