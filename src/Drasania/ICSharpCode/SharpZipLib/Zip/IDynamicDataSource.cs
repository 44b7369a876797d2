using System.IO;

namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// DataSource based on a System.IO.Stream.
	/// </summary>
	public interface IDynamicDataSource
	{
		/// <summary>
		/// Return a <see cref="Stream"></see> suitable for reading when requested.
		/// </summary>
		/// <param name="entry">The <see cref="ZipEntry"/> to query.</param>
		/// <param name="name">The name.</param>
		/// <returns>Returns a <see cref="Stream"></see> for use when required or null/Nothing if none available.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}
}
