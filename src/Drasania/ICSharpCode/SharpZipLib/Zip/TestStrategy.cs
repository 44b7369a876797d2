namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// How far testing an archive goes once an error is met.
	/// </summary>
	public enum TestStrategy
	{
		/// <summary>
		/// Stop at the first error.
		/// </summary>
		FindFirstError = 0,

		/// <summary>
		/// Report every error found.
		/// </summary>
		FindAllErrors = 1
	}
}
