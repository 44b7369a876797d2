/*
 * Contract for objects that are advanced by repeated calls to Poll.
 */
namespace Drasania.Net
{
	public interface Pollable
	{
		void Poll();
	}
}
