/*
 * Holds the unlocked and locked cup sprites and a label.
 */
using UnityEngine;

public class PitsItemCup : MonoBehaviour 
{
	public UISprite cupEnabled;
	public UISprite cupDisabled;
	public UILabel label;
}
