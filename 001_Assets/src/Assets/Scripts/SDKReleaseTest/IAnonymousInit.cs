/*
 * Contract for one parameterless initialization callback that implementers receive.
 */
namespace DrabeTo
{
	public interface IAnonymousInit
	{
		void OnAnonymousInit();
	}
}
