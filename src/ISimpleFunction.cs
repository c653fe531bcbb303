/*
 * A float value that depends on a time argument.
 */
namespace Windows_Game_2010_01_23
{
	public interface ISimpleFunction
	{
		float GetValue(float time);
	}
}
