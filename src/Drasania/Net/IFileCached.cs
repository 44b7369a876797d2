/*
 * A pollable cached file from which a FileCacheListener can be removed.
 */
namespace Drasania.Net {
	public interface IFileCached : Pollable
	{
		void RemoveListener(FileCacheListener listener);
	}
}
