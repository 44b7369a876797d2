/*
 * Print has an empty body, and calls to it compile only under TURBO_DEBUG or TURBO_TEST.
 */
using System.Diagnostics;
using UnityEngine;

public class DebugPrint : MonoBehaviour 
{

	[Conditional("TURBO_DEBUG")]
	[Conditional("TURBO_TEST")]
	public static void Print(object obj)
	{
	}
}
