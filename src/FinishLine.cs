/*
 * Places one lap-line sprite per lap plus a finish-line sprite on the track. Each sprite sits at
 * the track height at its x, is turned by the track plane there, and spans most of the drive
 * area's width.
 */
using UnityEngine;
public class FinishLine : MonoBehaviour {
	public void Init(MutableDictionary environmentInfo, Shader shader, Track track) {
		string lineTexture = "lap_line";
		string finishLineTexture = "finish_line";

		// laps spaced evenly between start line and end line
		for(int i = 0; i < track.numLaps; i++) {
			Sprite lineRenderer = Sprite.Create(lineTexture);
			// Queue 2455 comes before the far fence's 2458.
			lineRenderer.renderer.material.renderQueue = 2455;
			lineRenderer.renderer.material.shader = shader;
			float lapLinePosition = GetLapLinePosition(track, i);
			SetupLine(track, lineRenderer, lapLinePosition, 1);
		}

		Sprite finishRenderer = Sprite.Create(finishLineTexture);
		finishRenderer.renderer.material.renderQueue = 2455;
		finishRenderer.renderer.material.shader = shader;
		SetupLine(track, finishRenderer, track.finishLinePosition, 2);
	}

    /// <summary>
    /// Example: start 10, padding 4, middle 50, lap 2 gives 10 - 2 + 2 * 52 = 112.
    /// </summary>
    private float GetLapLinePosition(Track track, int lap) {
        if(lap == 0) {
            return track.startLapPosition;
        }

        float extra = track.lapPadding;

        if(track.numLaps > 1) {
            return track.startLapPosition - extra / 2 + lap * (track.middleLinePosition + extra / 2);
        }

        return track.startLapPosition - extra / 2 + track.lapLength + track.lapPadding / 2;
    }

	private void SetupLine(Track track, Sprite line, float x, float w) {
		float y = track.GetInterpolatedHeightAt(x);

		Plane2 plane = track.GetPlaneAt(x);

		// Lines cover 80% of driveAreaWidth.
		float min = .1f;
		float max = .9f;
		float d = max - min;

		// The sprite faces opposite the plane normal, with its up along z.
		line.transform.rotation = Quaternion.LookRotation(
			new Vector3(-plane.normal.x, -plane.normal.y),
			new Vector3(0, 0, 1));
		line.size = new Vector2(w, track.driveAreaWidth * d);
		line.ReMesh();
		line.transform.localPosition = new Vector3(x, y, -track.driveAreaWidth / 2);
	}
}
