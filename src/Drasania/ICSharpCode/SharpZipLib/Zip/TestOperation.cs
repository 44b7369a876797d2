namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The stage reached while testing an archive.
	/// </summary>
	public enum TestOperation
	{
		/// <summary>
		/// Setting up the test.
		/// </summary>
		Initialising = 0,

		/// <summary>
		/// Checking an entry header.
		/// </summary>
		EntryHeader = 1,

		/// <summary>
		/// Checking entry data.
		/// </summary>
		EntryData = 2,

		/// <summary>
		/// An entry has been checked.
		/// </summary>
		EntryComplete = 3,

		/// <summary>
		/// Running further checks on the archive.
		/// </summary>
		MiscellaneousTests = 4,

		/// <summary>
		/// The test has finished.
		/// </summary>
		Complete = 5
	}
}
