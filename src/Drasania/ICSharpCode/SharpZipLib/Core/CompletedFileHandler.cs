namespace Drasania.ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Event delegate for FileSystemScanner complete file processing, <see cref="FileSystemScanner"></see>.
	/// </summary>
	public delegate void CompletedFileHandler(object sender, ScanEventArgs e);
}
