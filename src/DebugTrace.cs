/*
 * Editor-only helper that logs the calling method's name with its file, line and column. Calls to
 * Trace are removed from builds without UNITY_EDITOR.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public static class DebugTrace
{
    [Conditional("UNITY_EDITOR")]
    public static void Trace()
    {
        // Skipping one frame makes frame 0 the caller of Trace rather than Trace itself; the true
        // argument requests file and line information.
        StackTrace stackTrace = new StackTrace(1, true);
        StackFrame stackFrame = stackTrace.GetFrames()[0];
        System.Reflection.MethodBase method = stackFrame.GetMethod();

        Debug.Log(method.Name + "\n" + stackFrame.GetFileName() + ":" + stackFrame.GetFileLineNumber() + ":" + stackFrame.GetFileColumnNumber());
    }
}
