/*
 * Stands in for a tracking API: every method does nothing, and appToken returns string.Empty.
 */
using UnityEngine;
public class TestFlight {
	public static string appToken {
		get {
			return string.Empty;
		}
	}
	public static void Init () {}
	public static void TakeOff () {}
	public static void PassCheckpoint(string checkpoint) {}
	public static void Log(string line) {}
}
