/*
 * Averages the frame rate over half-second intervals. While recording, it keeps the lowest and
 * highest interval averages, skipping a 120-frame warm-up. StartRecording resets the figures,
 * Update takes each frame's time, and StopRecording ends recording.
 */
using System;
using System.Linq;
using UnityEngine;

using MiniJSON;
			
public class FpsStats {
	public float updateInterval = 0.5f;
	private float accum = 0; // FPS accumulated over the interval
	private float frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	private float minFps;
	private float maxFps;
	private float accumulatedFps;
	private float numRecordedFrames;

	private bool recording;

	public void StartRecording() {
		timeleft = updateInterval;
		ResetFpsStats();
		recording = true;
	}

	private static readonly bool sendToAnalytics = false;

	public void StopRecording(TrackDescriptor currentTrack) {
		#pragma warning disable 162
		if(recording && numRecordedFrames > 0 && sendToAnalytics) {
			SendFpsStats(currentTrack);
		}
		#pragma warning restore 162

		recording = false;
	}

	private float GetMaxFps() {
		return maxFps;
	}

	private float GetMinFps() {
		return minFps;
	}

	private float GetAverageFps() {
		return accumulatedFps / numRecordedFrames;
	}

	private void ResetFpsStats() {
		// Starting min at MaxValue lets the first counted interval replace it.
		minFps = float.MaxValue;
		maxFps = 0;
		accumulatedFps = 0;
		numRecordedFrames = -120; // ignore the first 120 frames of the benchmark.
		recording = false;
	}

	private void SendFpsStats(TrackDescriptor curTrack) 
	{
	}

	public void Update(float deltaTime, float timeScale) {
		// A zero deltaTime is skipped to avoid dividing by zero below.
		if(deltaTime == 0 || !sendToAnalytics) return;
		
		timeleft -= deltaTime;
		// Frame rate is scaled by timeScale, so slowed time lowers the reading.
		accum += timeScale / deltaTime;
		++frames;
	
		if(timeleft <= 0.0) {
			if(recording) {
				// Min and max are checked before the warm-up count is advanced, so the interval
				// that reaches 0 is not counted.
				if(numRecordedFrames >= 0) {
					float fps = accum / frames;
					minFps = System.Math.Min(minFps, fps);
					maxFps = System.Math.Max(maxFps, fps);
			
					accumulatedFps += accum;
				}
				
				if(numRecordedFrames < 0) {
					// ignore the first 120 frames.
					numRecordedFrames += System.Math.Min(frames, -numRecordedFrames);
				} else {
					numRecordedFrames += frames;
				}
			}
	
			timeleft = updateInterval;
			accum = 0;
			frames = 0;
		}	
	}
}
