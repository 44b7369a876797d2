namespace Drasania.Net {
	/// <summary>
	/// This status is used to show whether or not the request was successful.
	/// </summary>
	public enum FileCacheStatus {
		/// <summary>
		/// Failed to connect.
		/// </summary>
		ConnectionFailed,
		/// <summary>
		/// The connection failed with some unknown error.
		/// </summary>
		Failure,
		/// <summary>
		/// We are retrying the connection
		/// </summary>
		Retrying,
		/// <summary>
		/// Operation was completed successfully.
		/// </summary>
		Success
	}
}
