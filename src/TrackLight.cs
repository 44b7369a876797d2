/*
 * Carries the ambient color that TrackLayer copies into RenderSettings.
 */
using UnityEngine;

public class TrackLight : MonoBehaviour
{
	public Color ambientLight;
}
