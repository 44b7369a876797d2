namespace Drasania.ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Event delegate for FileSystemScanner file processing, <see cref="FileSystemScanner"></see>.
	/// </summary>
	public delegate void ProcessFileHandler(object sender, ScanEventArgs e);
}
