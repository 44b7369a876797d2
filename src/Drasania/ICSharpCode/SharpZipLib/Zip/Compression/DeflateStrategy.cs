namespace Drasania.ICSharpCode.SharpZipLib.Zip.Compression
{
	/// <summary>
	/// Strategy setting for compression.
	/// </summary>
	/// <remarks>
	/// The strategy parameter tunes the compression algorithm.   Use the value <see cref="Default"/>
	/// for normal data and <see cref="Filtered"/> for data produced by a filter (or predictor).
	/// Filtered data consists mostly of small values with a somewhat random distribution. In
	/// this case, the compression algorithm is tuned to compress them better.  The strategy
	/// <see cref="Filtered"/> is intended to form a middle ground between the default method
	/// and the strategy <see cref="HuffmanOnly"/> which is almost equivalent to no compression.
	/// This strategy is useful for data produced by a predictor or filter.
	/// </remarks>
	public enum DeflateStrategy
	{
		/// <summary>
		/// The default strategy
		/// </summary>
		Default = 0,

		/// <summary>
		/// This strategy will only allow longer string repetitions.  It is
		/// useful for random data with a small character set.
		/// </summary>
		Filtered = 1,

		/// <summary>
		/// This strategy will not look for string repetitions at all.  It
		/// only encodes with Huffman trees (which means, that more common
		/// characters get a smaller encoding.
		/// </summary>
		HuffmanOnly = 2
	}
}
