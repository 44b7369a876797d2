/*
 * Popup with no behaviour beyond Popup; TrackSelect pushes it by name when a locked bonus track is
 * clicked.
 */
using UnityEngine;


public class BonusTrackLockedPopup : Popup
{
}
