using System;
using System.IO;

namespace  Drasania.ICSharpCode.SharpZipLib.Zip {
	/// <summary>
	/// Defines facilities for data storage when updating Zip Archives.
	/// </summary>
	public interface IArchiveStorage
		{
		/// <summary>
		/// Get the <see cref="FileUpdateMode"/> to apply during updates.
		/// </summary>
		FileUpdateMode UpdateMode
			{
			// Safe keeps existing entries available during an update; Direct writes to the
			// original and can lose data part way through.
			get;
			}
		
		/// <summary>
		/// Get an empty <see cref="Stream"> that can be used for temporary output.</see>
		/// </summary>
		/// <returns>Returns a temporary output <see cref="Stream"/></returns>
		/// <remarks>
		/// The storage implementation is not required to commit data written to
		/// the temporary stream instance until <see cref="ConvertTemporaryToFinal"/> is called.
		/// </remarks>
		Stream GetTemporaryOutput();
		
		/// <summary>
		/// Convert a temporary <see cref="Stream">output stream</see> obtained using <see cref="GetTemporaryOutput"/> into
		/// its final form.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> that can be used to read
		/// the final storage for the archive.</returns>
		/// <remarks>The value returned is dependant on the underlying implementation and may or may
		/// not just be the same stream passed to <see cref="ConvertTemporaryToFinal"/></remarks>
		Stream ConvertTemporaryToFinal();
		
		/// <summary>
		/// Make a temporary copy of a stream.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to copy.</param>
		/// <returns>Returns a temporary output <see cref="Stream"/> that is a copy of the input.</returns>
		Stream MakeTemporaryCopy(Stream stream);
		
		/// <summary>
		/// Return a stream suitable for performing direct updates on the original source.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to open for direct update.</param>
		/// <returns>Returns a <see cref="Stream"/> suitable for direct updating.</returns>
		/// <remarks>If the implementation returns a different stream to that given then
		/// <see cref="ConvertTemporaryToFinal"/> must be used to obtain an updated <see cref="Stream"/> for the archive.
		/// This is all handled by the <see cref="ZipFile.CommitUpdate"/> method</remarks>
		Stream OpenForDirectUpdate(Stream stream);
		
		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		void Dispose();
		}
	}
