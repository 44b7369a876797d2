/*
 * Toggles its own game object, and reports visibility from that object's active flag.
 */
using UnityEngine;

public class NoConnection : MonoBehaviour
{
	public bool isVisible
	{
		get
		{
			return gameObject.activeSelf;
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
