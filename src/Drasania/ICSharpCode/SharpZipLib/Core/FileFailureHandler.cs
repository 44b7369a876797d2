using System;

namespace Drasania.ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when a file failure is detected by scanning methods.
	/// </summary>
	/// <remarks>Applications can set <see cref="ScanFailureEventArgs.ContinueRunning"/> to determine
	/// the ultimate outcome.</remarks>
	public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);
}
