using System;
using System.Diagnostics;
using UnityEngine;

//handles all the debug log messages that we spit out
//makes it easier to hide debug logs when we aren't in that mode
/*to set this up all you gotta do is:
Player settings --> Other settings --> script compilation --> define symbols put symbols here! */

/*How to enable and disable debug compilation
 * in Unity editor:
 * go to File -> Build settings -> player settings -> other settings -> script compilation -> scripting define symbols
 * 
 * ADD: DEBUG_NETWORKING to scripting symbols to see networking debug messages
 * ADD: DEBUG_BATTLE_SERVER_STEPS to see battle steps, and other info
 * ADD: DEBUG_BATTLE_VISUALIZATION See debug logs in the 3d battle field - various messiness everywhere
 * ADD: DEBUG_BATTLE_TARGET - debug logging for selecting enemy units
 * ADD: DEBUG_BATTLE_DAMAGE - debug logging for battle damage
 * 
 * Extra:
 * ADD DEBUG_BATTLE_ABILITIES
 * ADD DEBUG_BATTLE_UPDATEFORMATION
 * ADD DEBUG_BATTLE_END
 * ADD DEBUG_CAMERA
 * ADD DEBUG_ANALYTICS
 * 
 * ADD: DEBUG_LEVEL_LOG, DEBUG_LEVEL_WARN or DEBUG_LEVEL_ERROR to scripting symbols to enable the general log levels
 * Log is compiled with any of them, Warn with DEBUG_LEVEL_WARN or DEBUG_LEVEL_ERROR, Error only with DEBUG_LEVEL_ERROR*/

/// <summary>
/// Using D for debug handling, hides log messages when not in debug mode
/// </summary>
public static class D
{
    /// <summary>
    /// This runs on first use of any member of D. If every call site is compiled out, the
    /// constructor never runs and engine logs are not mirrored to the console.
    /// </summary>
    static D()
    {
        //print stack log on errors
        UnityEngine.Application.RegisterLogCallback(logCallback);
    }

    //lets us get the stack trace of errors as well
    public static void logCallback(string log, string stackTrace, LogType type)
    {
        //only give stack trace on errors, keeps the logs much more clean
        if (type == LogType.Error)
        {
            // Only LogType.Error gets the stack trace, so Exception and Assert entries print just
            // the message.
            Console.WriteLine(log);
            Console.WriteLine(stackTrace);
        }
        else
        {
            Console.WriteLine(log);
        }
    }

    #region Debug Channels

    /// <summary>
    /// Conditional is decided by the symbols of the calling code, not this file. When the symbol is
    /// missing, the whole call, argument evaluation included, is removed.
    /// </summary>
    [Conditional("DEBUG_NETWORKING")]
    public static void NetLog(object format, params object[] paramList)
    {
        // A string is always treated as a format string, so a literal brace, or fewer paramList
        // items than placeholders, throws FormatException. Any other object, null included, is
        // appended as is and paramList is ignored.
        if (format is string)
        {
            UnityEngine.Debug.Log("NET: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("NET: " + format);
        }
    }
    [Conditional("DEBUG_BATTLE_SERVER_STEPS")]
    public static void BattleServerStepsLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE STEP: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE STEP " + format);
        }
    }

    [Conditional("DEBUG_BATTLE_VISUALIZATION")]
    public static void BattleVisualLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE VISUAL: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE VISUAL: " + format);
        }
    }

    [Conditional("DEBUG_BATTLE_TARGET")]
    public static void BattleTargetLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE TARGETING: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE TARGETING " + format);
        }
    }

    [Conditional("DEBUG_BATTLE_DAMAGE")]
    public static void BattleDamageLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE DAMAGE: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE DAMAGE: " + format);
        }
    }

    [Conditional("DEBUG_BATTLE_ABILITIES")]
    public static void BattleAbilityLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE ABILITY: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE ABILITY: " + format);
        }
    }

    [Conditional("DEBUG_BATTLE_UPDATEFORMATION")]
    public static void BattleUpdateFormationLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE UPDATE FORMATION: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE UPDATE FORMATION: " + format);
        }
    }

    [Conditional("DEBUG_BATTLE_END")]
    public static void BattleEndLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("BATTLE END CHECK: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("BATTLE END CHECK: " + format);
        }
    }

    [Conditional("DEBUG_CAMERA")]
    public static void CameraLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("CAM: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("CAM: " + format);
        }
    }

    [Conditional("DEBUG_ANALYTICS")]
    public static void AnalyticsLog(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log("ANALYTIC: " + string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log("ANALYTIC: " + format);
        }
    }

    #endregion Debug Channels

    #region General Debug Log Channels

    /// <summary>
    /// Several Conditional attributes combine as OR, so any one of these symbols keeps the call.
    /// </summary>
    [Conditional("DEBUG_LEVEL_LOG")]
    [Conditional("DEBUG_LEVEL_WARN")]
    [Conditional("DEBUG_LEVEL_ERROR")]
    public static void Log(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.Log(string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.Log(format);
        }
    }

    /// <summary>
    /// Warn is kept with either the warn or the error symbol, so enabling errors also enables
    /// warnings.
    /// </summary>
    [Conditional("DEBUG_LEVEL_ERROR")]
    [Conditional("DEBUG_LEVEL_WARN")]
    public static void Warn(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.LogWarning(string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.LogWarning(format);
        }
    }

    /// <summary>
    /// Error is kept only with DEBUG_LEVEL_ERROR, the highest level.
    /// </summary>
    [Conditional("DEBUG_LEVEL_ERROR")]
    public static void Error(object format, params object[] paramList)
    {
        if (format is string)
        {
            UnityEngine.Debug.LogError(string.Format(format as string, paramList));
        }
        else
        {
            UnityEngine.Debug.LogError(format);
        }
    }

    #endregion

    #region assert

    //defaults pauseOnFailure to true
    [Conditional("DEBUG_LEVEL_LOG"), Conditional("UNITY_EDITOR")]
    public static void assert(bool condition)
    {
        // This inner call is itself conditional and decided when this file is compiled, so this
        // overload does nothing unless UNITY_EDITOR or DEBUG_LEVEL_LOG was set here.
        D.assert(condition, string.Empty, true);
    }

    [Conditional("UNITY_EDITOR"), Conditional("DEBUG_LEVEL_LOG")]
    public static void assert(bool condition, string assertString)
    {
        // Unlike the one-argument overload, passing a message means the game does not pause on
        // failure.
        D.assert(condition, assertString, false);
    }
    //Halt debugging on a failed assert!
    [Conditional("UNITY_EDITOR"), Conditional("DEBUG_LEVEL_LOG")]
    public static void assert(bool condition, string assertString, bool pauseOnFail)
    {
        if (!condition)
        {
            // The failure is reported through LogError, so it reaches the console callback with
            // its stack trace.
            UnityEngine.Debug.LogError("assert failed! " + assertString);

            if (pauseOnFail)
            {
                //stop the game, provide a break for the developer to examine the state
                UnityEngine.Debug.Break();
            }
        }
    }

    #endregion
}
