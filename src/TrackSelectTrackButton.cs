/*
 * Holds the TrackDescriptor that TrackSelect assigns to each button and reads back on click.
 */
using UnityEngine;

public class TrackSelectTrackButton : MonoBehaviour
{
    public TrackDescriptor trackDesc;
}
