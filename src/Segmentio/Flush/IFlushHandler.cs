/*
 * Disposable handler that takes actions one at a time and flushes them.
 */
using System;
using Segmentio.Model;

namespace Segmentio.Flush
{
	public interface IFlushHandler : IDisposable
	{
	    void Process (BaseAction action);
	    void Flush ();
	}
}
