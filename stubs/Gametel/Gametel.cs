// Stands in for the Gametel game-pad plug-in: no pad ever connects, so no button is held or released.
public static class Gametel
{
	public static bool GetKey(int key) { return false; }
	public static bool GetKeyUp(int key) { return false; }
}
