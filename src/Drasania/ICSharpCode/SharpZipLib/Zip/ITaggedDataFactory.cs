/*
 * Internal factory that builds an ITaggedData from a tag and byte range.
 */
namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	internal interface ITaggedDataFactory {
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
}
