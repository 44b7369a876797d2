namespace Drasania.Net {
	/// <summary>
	/// This status is used to show if the file was up to date or not
	/// </summary>
	public enum FileCacheFileStatus {
		/// <summary>
		/// No file, only available if error occurred
		/// </summary>
		NoFile,
		/// <summary>
		/// The file was already cached and it did not require an update
		/// </summary>
		Cached,
		/// <summary>
		/// The file was updated and it is the latest version
		/// </summary>
		Updated
	}
}
