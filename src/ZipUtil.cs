/*
 * Packs single files or JSON dictionaries into password-protected zip data and passes the result
 * through SecurityUtil.FastEncrypt, then reverses that on load. Packing runs Compress into a
 * memory buffer and encrypts that buffer into the output. Unpacking decrypts into memory and lets
 * Decompress extract the entry with the given name. AppendZip and DeleteZipEntry rebuild a whole
 * multi-entry archive in a temp file, then replace the archive on disk and encrypt it again. Every
 * bool-returning method catches any exception, logs it through Unity and returns false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

public static class ZipUtil
{
    /// <summary>
    /// Adapts an existing stream to IStaticDataSource; GetSource hands back the same instance on
    /// each call, so its position carries over between reads.
    /// </summary>
    public class StreamSource : IStaticDataSource
    {
        private Stream stream;

        public StreamSource(Stream stream)
        {
            this.stream = stream;
        }

        public Stream GetSource()
        {
            return stream;
        }
    }

    /// <summary>
    /// The entry is named after the bare file name, so "dir/save.bin" is stored as "save.bin".
    /// FileMode.Create truncates an existing output file before packing starts.
    /// </summary>
    public static bool PackFile(string inputFilePath, string outputFilePath)
    {
        try
        {
            using (FileStream input = File.OpenRead(inputFilePath))
            using (FileStream output = File.Open(outputFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                return PackFile(Path.GetFileName(inputFilePath), input, output);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Compression runs into a memory buffer presized from input.Length, so input must report its
    /// length. Output is written only after compression succeeds; on failure, nothing is encrypted
    /// into it. Compress reads input from its current position.
    /// </summary>
    public static bool PackFile(string fileName, Stream input, Stream output)
    {
        try
        {
            using (var memStream = new MemoryStream((int)input.Length))
            {
                bool compressed = true;
                compressed &= Compress(fileName, input, memStream);
                if (compressed)
                {
                    // Compress leaves the buffer positioned at its end, so it is rewound and
                    // encryption starts from the first compressed byte.
                    memStream.Seek(0, SeekOrigin.Begin);
                    SecurityUtil.FastEncrypt(memStream, output);
                }
                return compressed;
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Writes a new zip into a temp file holding every existing file entry except one named
    /// fileName, followed by the new entry, so an existing entry with that name is replaced. The
    /// temp file then replaces zipPath and is encrypted. Level 0 stores entry data uncompressed.
    /// Directory entries of the old archive are not carried over.
    /// </summary>
    public static bool AppendZip(string fileName, Stream input, string zipPath)
    {
        try
        {
            // One 4 KB buffer is shared by every entry copy below.
            byte[] buffer = new byte[4096];
            string tempPathName = Paths.CreateTempFile();
            using (var zipOutput = new ZipOutputStream(File.OpenWrite(tempPathName)))
            {
                zipOutput.SetLevel(0);
                zipOutput.Password = SecurityUtil.GetPassword();
                // With no archive at zipPath yet, the result holds only the new entry.
                if (File.Exists(zipPath))
                {
                    // The file at zipPath is decrypted into memory before ZipFile reads it, so it
                    // stays encrypted on disk if anything below fails.
                    using (var fileStream = new MemoryStream())
                    {
                        using (var encrypted = File.OpenRead(zipPath))
                        {
                            SecurityUtil.FastDecrypt(encrypted, fileStream);
                        }
                        fileStream.Seek(0, SeekOrigin.Begin);
                        ZipFile zipFile = new ZipFile(fileStream);
                        // ZipFile must not close the memory stream, which the enclosing using
                        // disposes.
                        zipFile.IsStreamOwner = false;
                        zipFile.Password = SecurityUtil.GetPassword();
                        foreach (ZipEntry v in zipFile)
                        {
                            if (!v.IsFile)
                            {
                                continue;
                            }
                            String entryFileName = v.Name;
                            if (entryFileName == fileName) continue; // Replaced by the new entry below
                            Stream inputStream = zipFile.GetInputStream(v);

                            // A fresh entry keeps only the name, time and size of the old one;
                            // other settings come from zipOutput, such as level 0.
                            ZipEntry oldZipEntry = new ZipEntry(entryFileName);
                            oldZipEntry.DateTime = v.DateTime;
                            oldZipEntry.Size = v.Size;

                            // Try adding the new entry.
                            zipOutput.PutNextEntry(oldZipEntry);
                            // Now copy the data.
                            StreamUtils.Copy(inputStream, zipOutput, buffer);
                            // Close the entry.
                            zipOutput.CloseEntry();
                        }
                    }
                }
                // The new entry is written after all copied ones and gets the current UTC time.
                // Its size comes from input.Length, and its data is read from input's current
                // position.
                ZipEntry newEntry = new ZipEntry(fileName);
                newEntry.DateTime = System.DateTime.UtcNow;
                newEntry.Size = input.Length;

                // Try adding the new entry.
                zipOutput.PutNextEntry(newEntry);
                // Now copy the data.
                StreamUtils.Copy(input, zipOutput, buffer);
                // Close the entry.
                zipOutput.CloseEntry();
            }
            // This runs only after the using has disposed zipOutput, which finishes the zip and
            // closes the temp file. File.Delete does nothing when zipPath does not exist.
            File.Delete(zipPath);
            File.Move(tempPathName, zipPath);
            // The temp file held a plain zip; it is now passed to FastEncrypt by path, matching
            // the FastDecrypt used when the archive is read back above.
            SecurityUtil.FastEncrypt(zipPath);
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Rebuilds the archive like AppendZip but at level 9 and without adding an entry. If no entry
    /// matches fileName, the file entries are rewritten unchanged. If zipPath does not exist, an
    /// empty zip is created and encrypted there.
    /// </summary>
    public static bool DeleteZipEntry(string fileName, string zipPath)
    {
        try
        {
            byte[] buffer = new byte[4096];
            string tempPathName = Paths.CreateTempFile();
            using (var zipOutput = new ZipOutputStream(File.OpenWrite(tempPathName)))
            {
                zipOutput.SetLevel(9);
                zipOutput.Password = SecurityUtil.GetPassword();
                if (File.Exists(zipPath))
                {
                    using (var fileStream = new MemoryStream())
                    {
                        using (var encrypted = File.OpenRead(zipPath))
                        {
                            SecurityUtil.FastDecrypt(encrypted, fileStream);
                        }
                        fileStream.Seek(0, SeekOrigin.Begin);
                        ZipFile zipFile = new ZipFile(fileStream);
                        zipFile.IsStreamOwner = false;
                        zipFile.Password = SecurityUtil.GetPassword();
                        foreach (ZipEntry v in zipFile)
                        {
                            if (!v.IsFile)
                            {
                                continue;
                            }
                            String entryFileName = v.Name;
                            if (entryFileName == fileName) continue; // Ignore the deleted file when recreating the package
                            Stream inputStream = zipFile.GetInputStream(v);

                            ZipEntry oldZipEntry = new ZipEntry(entryFileName);
                            oldZipEntry.DateTime = v.DateTime;
                            oldZipEntry.Size = v.Size;

                            // Try adding the new entry.
                            zipOutput.PutNextEntry(oldZipEntry);
                            // Now copy the data.
                            StreamUtils.Copy(inputStream, zipOutput, buffer);
                            // Close the entry.
                            zipOutput.CloseEntry();
                        }
                    }
                }
            }
            File.Delete(zipPath);
            File.Move(tempPathName, zipPath);
            SecurityUtil.FastEncrypt(zipPath);
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// The output file is created or truncated before unpacking, so it stays empty or partial when
    /// decryption fails or no entry matches.
    /// </summary>
    public static bool UnpackFile(string packedFileName, string inputFilePath, string outputFilePath)
    {
        try
        {
            using (FileStream input = File.OpenRead(inputFilePath))
            using (FileStream output = File.Create(outputFilePath))
            {
                return UnpackFile(packedFileName, input, output);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }

    }

    /// <summary>
    /// Reverses PackFile: the whole input is decrypted into a buffer sized from input.Length, the
    /// buffer is rewound, and the named entry is extracted. Returns false when no entry has that
    /// name.
    /// </summary>
    public static bool UnpackFile(string packedFileName, Stream input, Stream output)
    {
        try
        {
            using (var memStream = new MemoryStream((int)input.Length))
            {
                SecurityUtil.FastDecrypt(input, memStream);
                memStream.Seek(0, SeekOrigin.Begin);
                return Decompress(packedFileName, memStream, output);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Writes one deflated entry at level 9 under the shared password. IsStreamOwner is false, so
    /// outStream stays open after the zip stream closes and PackFile can rewind and read it.
    /// </summary>
    public static bool Compress(string name, Stream inStream, Stream outStream)
    {
        try
        {
            using (ZipOutputStream outZipStream = new ZipOutputStream(outStream))
            {
                outZipStream.Password = SecurityUtil.GetPassword();
                outZipStream.SetLevel(9);
                outZipStream.IsStreamOwner = false;
                ZipEntry entry = new ZipEntry(name);
                entry.CompressionMethod = CompressionMethod.Deflated;
                outZipStream.PutNextEntry(entry);

                // 1024 × 400 gives a 409,600-byte read buffer; the loop reads inStream until Read
                // returns 0.
                byte[] buf = new byte[1024 * 400];
                int n;
                while ((n = inStream.Read(buf, 0, buf.Length)) > 0)
                {
                    outZipStream.Write(buf, 0, n);
                }
                // Finish writes the zip trailer after the single entry. Close then ends the zip
                // stream without closing outStream.
                outZipStream.Finish();
                outZipStream.Close();
            }
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Entries are scanned in order, and the first one whose name equals name exactly is copied to
    /// outStream in 4 KB chunks. Reaching the end without a match returns false. A null name throws
    /// inside the try, so it is logged and also yields false.
    /// </summary>
    public static bool Decompress(string name, Stream inStream, Stream outStream)
    {
        try
        {
            using (ZipInputStream zipInputStream = new ZipInputStream(inStream))
            {
                zipInputStream.Password = SecurityUtil.GetPassword();
                zipInputStream.IsStreamOwner = false;
                ZipEntry entry;
                while ((entry = zipInputStream.GetNextEntry()) != null)
                {
                    if (name.Equals(entry.Name))
                    {
                        byte[] buf = new byte[4096];
                        int n;
                        // Read returns only the current entry's uncompressed bytes and 0 at that
                        // entry's end.
                        while ((n = zipInputStream.Read(buf, 0, buf.Length)) > 0)
                        {
                            outStream.Write(buf, 0, n);
                        }
                        return true;
                    }
                }
            }

            return false;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Returns the uncompressed Size recorded for the named entry, or -1 when no entry matches.
    /// When isEncrypted is true, the whole stream is decrypted into memory and inStream's position
    /// is restored afterwards. Otherwise inStream is read directly and left advanced. Unlike the
    /// bool methods, exceptions propagate to the caller.
    /// </summary>
    public static long GetFileSize(string name, Stream inStream, bool isEncrypted)
    {
        Stream encodedStream = inStream;
        long pos = inStream.Position;
        if (isEncrypted)
        {
            encodedStream = new MemoryStream((int)inStream.Length);
            SecurityUtil.FastDecrypt(inStream, encodedStream);
            // Decryption consumed inStream, so it goes back to the position saved before it.
            inStream.Seek(pos, SeekOrigin.Begin);
            encodedStream.Seek(0, SeekOrigin.Begin);
        }
        using (ZipInputStream zipInputStream = new ZipInputStream(encodedStream))
        {
            zipInputStream.Password = SecurityUtil.GetPassword();
            zipInputStream.IsStreamOwner = false;
            ZipEntry entry;
            while ((entry = zipInputStream.GetNextEntry()) != null)
            {
                if (name.Equals(entry.Name))
                {
                    return entry.Size;
                }
            }
        }
        if (isEncrypted)
        {
            encodedStream.Dispose();
        }
        return -1;
    }
    
    /// <summary>
    /// Opens the archive by path without FastDecrypt, so it reads a plain zip file. Returns the
    /// stored CRC of the named entry, or 0 when no entry has that name.
    /// </summary>
    public static long GetCRC32(string zipfile, string file)
    {
        using (var zipFile = new ZipFile(zipfile))
        {
            var entry = zipFile.GetEntry (file);
            if (entry != null) {
                return entry.Crc;
            }
        }
        return 0;
    }

    /// <summary>
    /// Serializes the dictionary to memory and packs it under the entry name "data" through
    /// AtomicFileWriter. A failed pack is only logged, not reported to the caller.
    /// </summary>
    public static void SaveJSONEncrypted(Dictionary<string, object> dictionary, string path)
    {
        using (var memoryStream = new MemoryStream())
        {
            JSON.SaveToStream(memoryStream, dictionary);
            // PackFile compresses from the stream's current position, which JSON.SaveToStream left
            // at the end.
            memoryStream.Seek(0, SeekOrigin.Begin);
            using (var atomicFile = AtomicFileWriter.Open(path))
            {
                if (!PackFile("data", memoryStream, atomicFile))
                {
                    UnityEngine.Debug.LogError("Failed to Unpack stream");
                }
            }
        }
    }

    /// <summary>
    /// Counterpart of SaveJSONEncrypted: unpacks the "data" entry and parses it. Returns null when
    /// unpacking fails. Opening a missing path throws, because the FileStream is created outside
    /// any catch.
    /// </summary>
    public static Dictionary<string, object> LoadJSONEncrypted(string path)
    {
        using (var memStream = new MemoryStream())
        using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            if (UnpackFile("data", stream, memStream))
            {
                // UnpackFile leaves the buffer at its end, so it is rewound before parsing.
                memStream.Seek(0, SeekOrigin.Begin);
                return JSON.LoadFromStream(memStream);
            }
        }
        return null;
    }
}
