namespace Drasania.ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Event delegate for FileSystemScanner directory processing, <see cref="FileSystemScanner"></see>.
	/// </summary>
	public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);
}
