using Segmentio.Model;

namespace Segmentio.Request
{
	/// <summary>
	/// Abstraction for handling an action that has been sent through <see cref="IFlushHandler"/>
	/// Can range from writing the action to disk or immediately sending the request to the server
	/// </summary>
	internal interface IRequestHandler
	{
		/// <summary>
		/// This method will handle sending a batch up to the Segment API, which will take over
		/// the data from that point forward to process the request and act accordingly
		/// </summary>
		/// <param name="batch">Batch to be sent up to the Segment API</param>
		void MakeRequest (Batch batch);
		/// <summary>
		/// Some RequestHandlers, especially those that are doing remote calls to the API, need to
		/// throttle their connections to the API.  This method provides communication back to the 
		/// client of whether or not the handler is capable of taking more tasks or should be throttled
		/// Additionally, this will allow external callers (IFlushHandler) to not always have to call 
		/// the expensive Poll() method to try and send requests.
		/// </summary>
		bool IsReady ();
		/// <summary>
		/// Remote handlers need a method that will allow the RequestHandler to monitor the response and
		/// try to "recover" based on status codes that are provided.
		/// For example, a 408 - Time out response code, would cause the handler to want to retry as long as 
		/// the underlying handler was capable of doing so.  If the handler needs to throttle itself to let
		/// a queue clear up, for example, this is where it should live.
		/// This method will be invoked by <see cref="IFlushHandler"/>.Flush() is called by the calling 
		/// client and the result will be pushed out on that thread. 	
		/// </summary>
		void Poll ();
	}
}
