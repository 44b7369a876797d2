namespace Drasania.ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Event delegate for FileSystemScanners <see cref="FileSystemScanner"></see>.
	/// </summary>
	public delegate void ProgressHandler(object sender, ProgressEventArgs e);
}
