using UnityEngine;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// This interface is used to replace UnityEngine.WWW somewhere in the projects to allow
	/// mock testing. The actual implementation is then passed where this interface is used for connection.
	/// </summary>
	public interface IWWW
	{
		string text { get; }
		string error { get; }
		string url { get; }
		bool isDone { get; }
		byte[] bytes { get; }
		Dictionary<string, string> responseHeaders { get; }
		/// <summary>
		/// The only member tied to UnityEngine.WWW; every other member is a plain value a mock can
		/// return.
		/// </summary>
		WWW www { get; }
	}
}
