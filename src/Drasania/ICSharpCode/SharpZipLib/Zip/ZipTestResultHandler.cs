using System;

namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Delegate invoked during <see cref="ZipFile.TestArchive(bool, TestStrategy, ZipTestResultHandler)">testing entries in an archive</see>
	/// </summary>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
