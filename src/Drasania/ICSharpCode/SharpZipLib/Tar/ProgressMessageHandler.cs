namespace Drasania.ICSharpCode.SharpZipLib.Tar
{
	/// <summary>
	/// Called when an archive is processed on a per entry basis
	/// </summary>
	public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
