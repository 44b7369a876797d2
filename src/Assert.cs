using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Simple static assertion class that automatically removes itself from release builds.
/// </summary>
public class Assert
{
    /// <summary>
    /// Assert if the given comparison equals false.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    static public void Test(bool comparison)
    {
        // Only compiled into editor builds; in other builds calls to this method and their
        // argument expressions are removed entirely.
        if (!comparison)
        {
            // Log first so the message is recorded even if no debugger is attached to honour the
            // break.
            Debug.LogError("Assert Failed!");
            Debug.DebugBreak();
            // Pauses the editor player after the native debugger break request.
            Debug.Break();
        }
    }

    /// <summary>
    /// Assert with custom message if the given comparison is false.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    static public void Test(bool comparison, string message)
    {
        if (!comparison)
        {
            Debug.LogError(message);
            Debug.DebugBreak();
            Debug.Break();
        }
    }

    /// <summary>
    /// Object overload; performs no check.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    static public void Test(object objectNotNull)
    {
    }

    /// <summary>
    /// Object overload with message; performs no check.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    static public void Test(object objectNotNull, string message)
    {
    }
}
