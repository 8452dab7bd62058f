/*
 * Short wrappers over Unity's Debug log, warning and error calls, plus c, a check that logs an
 * error when its condition is false. The Conditional attributes strip every call site unless
 * UNITY_EDITOR or UNITY_LOG is defined, so argument expressions, interpolated strings included,
 * are not evaluated in other builds. HideInCallstack marks each wrapper frame so the console can
 * leave it out of the shown call stack. c only logs; it neither throws nor stops execution, so
 * code after a failed check still runs.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class D
{
    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void i(string message)
    {
        Debug.Log(message);
    }

    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void i(string message, Object context)
    {
        Debug.Log(message, context);
    }

    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void w(string message)
    {
        Debug.LogWarning(message);
    }

    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void w(string message, Object context)
    {
        Debug.LogWarning(message, context);
    }

    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void e(string message)
    {
        Debug.LogError(message);
    }

    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void e(string message, Object context)
    {
        Debug.LogError(message, context);
    }

    [HideInCallstack]
    [Conditional("UNITY_EDITOR")]
    [Conditional("UNITY_LOG")]
    public static void c(bool condition, string message)
    {
        if (!condition)
            Debug.LogError($"Debug check failed: {message}");
    }
}
