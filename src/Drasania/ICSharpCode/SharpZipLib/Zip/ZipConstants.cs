namespace Drasania.ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines the desired handling when updating ZIP entries.
	/// </summary>
	public enum FileUpdateMode
	{
		/// <summary>Perform Updates safely to ensure existing entries are always available.</summary>
		Safe,
		/// <summary>Perform updates directly.  Existing data can be lost while updates are being made.</summary>
		Direct
	}

	/// <summary>
	/// Identifies the encryption algorithm used to encrypt an entry.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		/// <summary>
		/// No encryption has been used.
		/// </summary>
		None    = 0,
		/// <summary>
		/// Encrypted using PKZIP 2.0 or 'classic' encryption.
		/// </summary>
		PkzipClassic = 1,
		/// <summary>
		/// DES encryption has been used.
		/// </summary>
		Des    = 26113,
		/// <summary>
		/// RC2 encryption has been used for encryption.
		/// </summary>
		RC2    = 26114,
		/// <summary>
		/// Triple DES encryption with 168 bit keys has been used for this entry.
		/// </summary>
		TripleDes168 = 26115,
		/// <summary>
		/// The IDs are ZIP strong-encryption algorithm IDs. 26121 is 0x6609, and the list runs from
		/// 0x6601 (Des) to 0x6801 (RC4), with Unknown at 0xFFFF.
		/// </summary>
		TripleDes112 = 26121,
		/// <summary>
		/// AES 128 has been used for encryption.
		/// </summary>
		Aes128 = 26126,
		/// <summary>
		/// AES 192 has been used for encryption.
		/// </summary>
		Aes192 = 26127,
		/// <summary>
		/// AES 256 has been used for encryption.
		/// </summary>
		Aes256 = 26128,
		/// <summary>
		/// RC2 corrected has been used for encryption.
		/// </summary>
		RC2Corrected = 26370,
		/// <summary>
		/// Blowfish has been used for encryption.
		/// </summary>
		Blowfish = 26400,
		/// <summary>
		/// Twofish has been used for encryption.
		/// </summary>
		Twofish = 26401,
		/// <summary>
		/// RC4 has been used for encryption.
		/// </summary>
		RC4 = 26625,

		/// <summary>
		/// An unknown algorithm has been used for encryption.
		/// </summary>
		Unknown = 0xffff
	}

	/// <summary>
	/// Defines the contents of the general bit flags field for an archive entry.
	/// </summary>
	[System.FlagsAttribute]
	public enum GeneralBitFlags
	{
		/// <summary>
		/// Bit 0 if set indicates that the file is encrypted
		/// </summary>
		Encrypted    = 1,
		/// <summary>
		/// Bits 1 and 2 - Two bits defining the compression method (only for Method 6 Imploding and 8,9 Deflating)
		/// </summary>
		Method       = 6,
		/// <summary>
		/// Bit 3 if set indicates a trailing data desciptor is appended to the entry data
		/// </summary>
		Descriptor   = 8,
		/// <summary>
		/// Bit 4 is reserved for use with method 8 for enhanced deflation
		/// </summary>
		ReservedPKware4 = 16,
		/// <summary>
		/// Bit 5 if set indicates the file contains Pkzip compressed patched data.
		/// Requires version 2.7 or greater.
		/// </summary>
		Patched      = 32,
		/// <summary>
		/// Bit 6 if set indicates strong encryption has been used for this entry.
		/// </summary>
		StrongEncryption = 64,
		/// <summary>
		/// Bit 7 is currently unused
		/// </summary>
		Unused7      = 128,
		/// <summary>
		/// Bit 8 is currently unused
		/// </summary>
		Unused8      = 256,
		/// <summary>
		/// Bit 9 is currently unused
		/// </summary>
		Unused9      = 512,
		/// <summary>
		/// Bit 10 is currently unused
		/// </summary>
		Unused10     = 1024,
		/// <summary>
		/// Bit 11 if set indicates the filename and
		/// comment fields for this file must be encoded using UTF-8.
		/// </summary>
		UnicodeText  = 2048,
		/// <summary>
		/// Bit 12 is documented as being reserved by PKware for enhanced compression.
		/// </summary>
		EnhancedCompress = 4096,
		/// <summary>
		/// Bit 13 if set indicates that values in the local header are masked to hide
		/// their actual values, and the central directory is encrypted.
		/// </summary>
		/// <remarks>
		/// Used when encrypting the central directory contents.
		/// </remarks>
		HeaderMasked = 8192,
		/// <summary>
		/// Bit 14 is documented as being reserved for use by PKware
		/// </summary>
		ReservedPkware14 = 16384,
		/// <summary>
		/// Bit 15 is documented as being reserved for use by PKware
		/// </summary>
		ReservedPkware15 = 32768
	}

	/// <summary>
	/// Defines the host system code used for the creation of the zip entry.
	/// </summary>
	public enum HostSystemID
	{
		/// <summary>
		/// Host system = MSDOS
		/// </summary>
		Msdos		= 0,
		/// <summary>
		/// Host system = Amiga
		/// </summary>
		Amiga		= 1,
		/// <summary>
		/// Host system = OpenVms.
		/// </summary>
		OpenVms		= 2,
		/// <summary>
		/// Host system = Unix
		/// </summary>
		Unix		= 3,
		/// <summary>
		/// Host system = VMCms
		/// </summary>
		VMCms		= 4,
		/// <summary>
		/// Host system = Atari STx
		/// </summary>
		AtariST		= 5,
		/// <summary>
		/// Host system = OS2
		/// </summary>
		OS2			= 6,
		/// <summary>
		/// Host system = Macintosh
		/// </summary>
		Macintosh	= 7,
		/// <summary>
		/// Host system = Z-System.
		/// </summary>
		ZSystem		= 8,
		/// <summary>
		/// Host system = Cpm
		/// </summary>
		Cpm			= 9,
		/// <summary>
		/// Host system = Windows NT
		/// </summary>
		WindowsNT	= 10,
		/// <summary>
		/// Host system = MVS
		/// </summary>
		MVS			= 11,
		/// <summary>
		/// Host system = VSE
		/// </summary>
		Vse			= 12,
		/// <summary>
		/// Host system = Acorn Risc
		/// </summary>
		AcornRisc	= 13,
		/// <summary>
		/// Host system = Vfat
		/// </summary>
		Vfat		= 14,
		/// <summary>
		/// Host system = Alternate MVS
		/// </summary>
		AlternateMvs= 15,
		/// <summary>
		/// Host system = BeOS
		/// </summary>
		BeOS		= 16,
		/// <summary>
		/// Host system = Tandem
		/// </summary>
		Tandem		= 17,
		/// <summary>
		/// Host system = OS400
		/// </summary>
		OS400		= 18,
		/// <summary>
		/// Host system = OSX
		/// </summary>
		OSX			= 19,
		/// <summary>
		/// Host system = WinZIP AES
		/// </summary>
		WinZipAES	= 99
	}

	/// <summary>
	/// Defines whether Zip64 extensions are used for entries when creating an archive
	/// </summary>
	public enum UseZip64
	{
		/// <summary>
		/// Zip64 will not be forced on entries during processing.
		/// </summary>
		/// <remarks>An entry can have this overridden if required <see cref="ZipEntry.ForceZip64"></see></remarks>
		Off,
		/// <summary>
		/// Zip64 should always be used.
		/// </summary>
		On,
		/// <summary>
		/// #ZipLib will determine use based on entry values when added to archive.
		/// </summary>
		Dynamic
	}

	/// <summary>
	/// Basic Compression Methods for Zip entries
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// Stored - No compression is used
		/// </summary>
		Stored		= 0,
		/// <summary>
		/// Deflated - Standard zip compression method
		/// </summary>
		Deflated	= 8,
		/// <summary>
		/// Deflated - 64 KB block size variant with extended dictionary and match information. Not supported in #Zip.
		/// </summary>
		Deflate64	= 9,
		/// <summary>
		/// BZip2 - Not supported in #Zip.
		/// </summary>
		BZip2		= 11,
		/// <summary>
		/// WinZip special for AES encryption, Now supported by #Zip.
		/// </summary>
		WinZipAES = 99
	}
}
