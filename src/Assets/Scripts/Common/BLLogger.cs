/*
 * Logging helper. LogWarning, both Log overloads, LogFormat, LogAuth, LogAnalytics and LogStartup
 * have empty bodies and carry a Conditional attribute. LogException and LogError forward to
 * Unity's Debug console.
 */
using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Helper class for Logging
/// </summary>
public class BLLogger
{
    /// <summary>
    /// Under Conditional, the compiler removes every call to this method when the symbol is not
    /// defined. The call's arguments are then not evaluated either, so costly message building at a
    /// call site has no runtime cost.
    /// </summary>
    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void LogWarning(string message)
    {
    }

    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void Log(string message)
    {
    }
    
    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void Log(string message, UnityEngine.Object obj)
    {
    }

    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void LogFormat(string message, params object[] args)
    {
    }
    
    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void LogAuth(string message)
    {
    }
    
    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void LogAnalytics(string message)
    {
    }

    
    [Conditional("DONT_COMPILE_ME_BRO")]
    public static void LogStartup(string message)
    {
    }

    public static void LogException(Exception e)
    {
        UnityEngine.Debug.LogException(e);
    }
    
    public static void LogError(System.Object error)
    {
        UnityEngine.Debug.LogError(error);
    }
}
