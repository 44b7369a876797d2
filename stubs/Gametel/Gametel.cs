// Stands in for the Gametel game-pad plug-in: no pad is connected unless the host fills the key sets.
using System.Collections.Generic;

public static class Gametel
{
	/// <summary>Buttons held down now.</summary>
	public static readonly HashSet<int> keysHeld = new HashSet<int>();
	/// <summary>Buttons released this frame.</summary>
	public static readonly HashSet<int> keysReleased = new HashSet<int>();

	public static bool GetKey(int key) { return keysHeld.Contains(key); }
	public static bool GetKeyUp(int key) { return keysReleased.Contains(key); }
}
