using System.IO;

namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of <see cref="Stream">data</see> that can be evaluated multiple times.
	/// </summary>
	public interface IStaticDataSource
	{
		/// <summary>
		/// Get a <see cref="Stream">data source</see>.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> to use for compression input.</returns>
		/// <remarks>Every call to this method must provide a new <see cref="Stream">stream</see> that can be read
		/// independently of other streams.</remarks>
		Stream GetSource();
	}
}
