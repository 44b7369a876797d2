/*
 * Places and animates a start gate: Setup rebuilds one gate piece per bike and lifts the gate to
 * the track height at the start line, Reset tilts it to the closed angle, and Open swings it
 * upright once, plays the gate sound and tells the HUD the race has started.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartGate : MonoBehaviour
{
    public GameObject gatePrefab;

    private bool opened = false;

    private float angle = 65f;

    private float startLineOffset = 0f;

    public void Setup(Track track, List<Bike> bikes)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays the same while
            // this loop runs.
            Destroy(transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < bikes.Count; i++)
        {
            // Each piece lines up with one bike in z only.
            Vector3 pos = new Vector3(0f, 0f, bikes[i].transform.localPosition.z);
            Quaternion rot = Quaternion.Euler(90f, 90f, 0f);
            GameObject go = Instantiate(gatePrefab) as GameObject;
            go.name = gatePrefab.name;
            go.transform.parent = transform;
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;
        }

        Vector3 p = transform.localPosition;
        float h = track.GetHeightAtStartLine();
        // startLineOffset holds the height added last time, so only the difference is applied:
        // heights 3 then 5 move the gate up 3, then 2.
        p.y += h - startLineOffset;
        startLineOffset = h;
        transform.localPosition = p;
    }

    public void Reset()
    {
        transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));
        opened = false;
    }

    public void Open()
    {
        // Repeated calls do nothing until Reset clears opened.
        if (!opened)
        {
            transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 90f));
            MonoSingleton<GameSoundManager>.instance.PlayOpenStartGate();
            MonoSingleton<GameSystem>.instance.hud.RaceStarted();
            opened = true;
        }
    }
}
