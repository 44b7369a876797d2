/*
 * Two kinds of cached content, JSON and BLOB, numbered 0 and 1.
 */
namespace Drasania.Net {
	public enum FileCacheType
	{
		JSON,
		BLOB
	}
}
