/*
 * Records a run into a binary replay file laid out as a header, the JSON bike skin, a stream of
 * physics frames at up to 30 per second, then the event list. OpenFileForWriting opens the file,
 * writes a header with zero placeholders and the skin, and records where frames start. SaveFrame
 * then serializes frames through a small memory buffer into the file, and SaveEvent collects
 * events stamped with the last frame time. CloseAllFiles appends the events, patches the header
 * with the real finish time, counts and offsets, and trims the file. Restart rewinds an open file
 * to the first frame so a new attempt overwrites the old frames.
 */
using System;
using UnityEngine;
using System.IO;

public class ReplayRecorder
{
    // Header info - mostly
    private Replay.Header header = new Replay.Header();

    // Frame buffer
    private byte[] frameBuffer = new byte[162];

    const float SaveFrequency = 1f / 30f;
    PlayerBike bike;
    float dtSinceLastSavedFrame = 0f;
    float lastReplayTime = 0f;
    BinaryWriter fileWriter;
    BikePhysFrame replayFrame;
    bool fileOpen = false;
    ReplayEventList events;
    int brokenFrames = 0; // Keep track of broken frames, to avoid a cry wolf scenario

    /// <summary>
    /// Wraps a MemoryStream over frameBuffer, so each frame is serialized into that buffer first
    /// and only the bytes it wrote are copied to the file.
    /// </summary>
    BinaryWriterNoAlloc frameWriter;

    public ReplayRecorder(PlayerBike bike)
    {
        this.bike = bike;

        // Init replay events
        events = new ReplayEventList(100);

        replayFrame = new BikePhysFrame(); // Used to save a frame
        Reset();
    }

    public float finishTime
    {
        get { return header.finishTime; }
        set { this.header.finishTime = value; }
    }

    public ReplayFrameFlags frameFlags
    {
        get { return replayFrame.flags; }
    }

    public string filepath
    {
        get; private set;
    }

    /// <summary>
    /// Closes both writers without patching the header, so the header on disk keeps its placeholder
    /// zeros; it also re-reads engine ranges and voice from the bike.
    /// </summary>
    public void Reset()
    {
        if (fileWriter != null)
        {
            fileWriter.Flush();
            fileWriter.Close();
            fileWriter = null;
        }
        if (frameWriter != null)
        {
            frameWriter.Close();
            frameWriter = null;
        }

        dtSinceLastSavedFrame = SaveFrequency; // Force first save
        lastReplayTime = 0f;
        finishTime = -1f;
        replayFrame.flags.Clear();

        // Save bike config during re-init so we don't have to access bike data at reconstruction
        header.minLoad = bike.engine.minLoad;
        header.maxLoad = bike.engine.maxLoad;
        header.minRPM = bike.engine.idleRPM;
        header.maxRPM = Mathf.Max(bike.engine.maxRPMAir, bike.engine.maxRPMGround);
        header.voice = (byte)bike.voice;
        
        events.Clear();

        fileOpen = false;

        header.numberOfFrames = 0;
    }

    /// <summary>
    /// With the file open, this clears per-run state, including brokenFrames, and seeks back to
    /// startPositionFrames, so new frames overwrite old ones and CloseAllFiles later trims
    /// leftovers. With no file open, it reopens using the track name and version kept in the
    /// header.
    /// </summary>
    public void Restart()
    {
        if (fileOpen)
        {
            dtSinceLastSavedFrame = SaveFrequency; // Force first save
            lastReplayTime = 0f;
            finishTime = -1f;
            brokenFrames = 0;
            replayFrame.flags.Clear();
            events.Clear();

            // Rewind the frame counter, and start writing from there
            header.numberOfFrames = 0;
            fileWriter.BaseStream.Seek(header.startPositionFrames, SeekOrigin.Begin);
        }
        else
        {
            OpenFileForWriting(header.trackFilename, header.trackVersion);
        }
    }

    public bool isWriteFileOpen
    {
        get { return fileOpen; }
    }

    /// <summary>
    /// The fields written as zero here are the ones PatchHeader overwrites later, in the same
    /// order, so both methods must keep matching types and order or the patched values land on the
    /// wrong bytes.
    /// </summary>
    void WriteHeader()
    {
        fileWriter.BaseStream.Seek(0, SeekOrigin.Begin);
        fileWriter.Write((UInt32)0); // fourCC, patch on file close
        fileWriter.Write((UInt16)0); // version, patch on file close
        fileWriter.Write((float)0); // finishTime, patch on file close
        fileWriter.Write((Int32)0);
        fileWriter.Write((Int32)0);
        fileWriter.Write((Int64)0);
        fileWriter.Write((Int64)0);
        fileWriter.Write((Int64)0);
        fileWriter.Write(header.trackFilename != null ? header.trackFilename : "");
        fileWriter.Write(header.trackVersion);
        fileWriter.Write((byte)bike.bikeClass);
        Engine engine = bike.engine;
        fileWriter.Write(engine.idleRPM);
        fileWriter.Write(Mathf.Max(engine.maxRPMGround, engine.maxRPMAir));
        fileWriter.Write(engine.minLoad);
        fileWriter.Write(engine.maxLoad);
        fileWriter.Write(header.voice);
    }

    void PatchHeader()
    {
        fileWriter.BaseStream.Seek(0, SeekOrigin.Begin);
        fileWriter.Write((UInt32)794709); // fourCC
        fileWriter.Write((UInt16)1); // version
        fileWriter.Write(header.finishTime);
        fileWriter.Write(header.numberOfFrames);
        fileWriter.Write((Int32)(events.numEvents));

        fileWriter.Write(header.startPositionSkin);
        fileWriter.Write(header.startPositionFrames);
        fileWriter.Write(header.startPositionEvents);
    }

    void WriteEvents()
    {
        header.startPositionEvents = fileWriter.BaseStream.Position;
        events.SaveToFile(fileWriter);
    }

    void WriteSkin()
    {
        header.startPositionSkin = fileWriter.BaseStream.Position;

        fileWriter.Write(JSON.Serialize(PublicProfile.GetMe().bikeSkin.ToDictionary()));
    }

    public void CloseAllFiles()
    {
        if (fileOpen)
        {
            header.startPositionEvents = fileWriter.BaseStream.Position;

            WriteEvents();

            // The end position is taken before PatchHeader seeks to the start. SetLength then cuts
            // off bytes left behind by a longer earlier run after Restart, and a failure there is
            // only logged.
            long fileEndPosition = fileWriter.BaseStream.Position;
            
            PatchHeader();
            fileWriter.Flush();

            try
            {
                fileWriter.BaseStream.SetLength(fileEndPosition);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            fileWriter.Close();
            fileWriter = null;

            // Close frame buffers
            frameWriter.Close();
            frameWriter = null;

            fileOpen = false;
        }
    }

    /// <summary>
    /// While lastReplayTime is 0, the current frame is written straight to the file as an initial
    /// frame. After that, a frame is written only when replayTime advances and the accumulated dt
    /// reaches SaveFrequency, with the remainder carried over. Example with dt 0.02: the counter
    /// starts at 1/30, so the first tick gives 0.0533 and writes, leaving 0.02; the next gives 0.04
    /// and writes, leaving 0.0067; the next gives 0.0267 and skips.
    /// </summary>
    public void SaveFrame(float replayTime, float dt)
    {
        // Edge cases for specific timings
        if (replayTime == 0f)
        {
            replayFrame.UpdateFromBike(bike, replayTime);
            return;
        }
        if (lastReplayTime == 0f)
        {
            // Save at least an initial frame, in case the replay is VERY short
            replayFrame.SaveToFile(fileWriter, header);
            header.numberOfFrames++;
            replayFrame.flags.Clear();
        }
        // Tick while recording only
        if (replayTime <= lastReplayTime)
        {
            return;
        }
        lastReplayTime = replayTime;
        dtSinceLastSavedFrame += dt;
        if (dtSinceLastSavedFrame < SaveFrequency)
        {
            return;
        }
        dtSinceLastSavedFrame -= SaveFrequency;
        // Stream frame data to file
        replayFrame.UpdateFromBike(bike, replayTime);
        try
        {
            frameWriter.BaseStream.Seek(0, SeekOrigin.Begin);
            replayFrame.SaveToFile(frameWriter, header);
            // Copy to buffer
            long bytesWritten = frameWriter.BaseStream.Position;
            fileWriter.Write(frameBuffer, 0, (int)bytesWritten);
            // Flush buffers
            fileWriter.Flush();
            header.numberOfFrames++;
        }
        catch (System.Exception ex) // Catch all for memory stream errors
        {
            brokenFrames++;
            if (brokenFrames <= 10) // Only keep ten errors in the log
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        // Flags are cleared after every attempt, including a failed one, so flags pending for a
        // broken frame are dropped.
        replayFrame.flags.Clear();
    }

    public void SaveEvent(ReplayEvent replayEvent)
    {
        // Events take the time of the last accepted frame, not the time of the current tick.
        replayEvent.time = lastReplayTime;
        events.AddEvent(replayEvent);
    }


    /// <summary>
    /// A new temp path is created only when no file is open; otherwise the same path is reopened
    /// with FileMode.Create, which truncates it. Reset runs first so previous writers are closed
    /// before the file is opened again.
    /// </summary>
    public void OpenFileForWriting(string trackFilename, byte trackVersion)
    {
        header.trackFilename = trackFilename;
        header.trackVersion = trackVersion;

        brokenFrames = 0; // Reset so we don't have to check for that

        if (!isWriteFileOpen)
        {
            filepath = Paths.CreateTempFile();
            Debug.Log("Record replay: " + filepath);
        }
        Reset();

        fileWriter = new BinaryWriterNoAlloc(File.Open(filepath, FileMode.Create, FileAccess.Write, FileShare.None));

        frameWriter = new BinaryWriterNoAlloc(new MemoryStream(frameBuffer));

        WriteHeader();
        WriteSkin();

        header.startPositionFrames = fileWriter.BaseStream.Position;

        fileOpen = true;
    }

    public void DeleteFile()
    {
        Debug.Log("Deleting replay: " + filepath);
        if (isWriteFileOpen)
        {
            Reset();
        }
        File.Delete(filepath);
        filepath = null;
    }
}
