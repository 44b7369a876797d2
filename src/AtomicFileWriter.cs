using System.IO;
using UnityEngine;

/// <summary>
/// Atomic file writer allows writing to files without losing proper file contents
/// on unexpected situations e.g. when app is killed while writing.
/// </summary>
/// <remarks>Uses temporary file in the same folder that will atomically replace the destination file.</remarks>
internal class AtomicFileWriter : FileStream
{
    private string tempPath;
    private string outputPath;
    private bool failedAtDisposing;

    private AtomicFileWriter(string path, string tempPath)
        : base(tempPath, File.Exists(tempPath) ? FileMode.Truncate : FileMode.OpenOrCreate, FileAccess.Write, FileShare.None)
    {
        this.tempPath = tempPath;
        this.outputPath = path;
    }

    public static AtomicFileWriter Open(string file)
    {
        string directory = Path.GetDirectoryName(file);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // Creates the target directory when missing, so the later replace has a place to land.
        return new AtomicFileWriter(file, Paths.AtomicFileFor(file));
    }
    
    ~AtomicFileWriter()
    {
        // On finalization this retries a replace that failed during Dispose, if the temp file is
        // still there.
        if(failedAtDisposing && File.Exists(this.tempPath) && !Paths.ReplaceFile(this.tempPath, this.outputPath)) {		
            Debug.LogError("Failed to replace " + this.outputPath + " with " + this.tempPath);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The base stream must be closed first, or the temp file would still be open when it is
        // swapped in.
        base.Dispose(disposing);

        if (File.Exists(this.tempPath))
        {
            // At this point processing was successfully completed
            // and stream should be closed by now so we can try to move
            // temporary file to the destination.
            failedAtDisposing = !Paths.ReplaceFile(this.tempPath, this.outputPath);
        }
    }
}
