/*
 * Sends error and warning messages to Unity's console through three overload families: generic
 * messages with an optional caller object, messages tied to a context object, and plain messages.
 * Each public method fixes the LogType and hands off to a private router. Each router sends
 * Warning to Debug.LogWarning and every other LogType to Debug.LogError.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Utilities
{
    public static class LogX
    {
        /// <summary>
        /// Because of [CallerFilePath], the compiler fills callerFile with the calling source
        /// file's path when the argument is left out.
        /// </summary>
        public static void Error<T>(string msg,  string assetName, Object caller = null, [CallerFilePath] string callerFile = "") where T : Object
        { 
            Log<T>(msg, assetName, LogType.Error, caller, callerFile);
        }
        
        public static void Warning<T>(string msg, string assetName, Object caller = null, [CallerFilePath] string callerFile = "") where T : Object
        {
            Log<T>(msg, assetName, LogType.Warning, caller, callerFile);
        }
        /// <summary>
        /// Passing the context object to Debug lets the console entry point back at that object in
        /// the editor.
        /// </summary>
        public static void Error(string msg, Object context)
        {
            LogWithContext(msg, context, LogType.Error);
        }

        public static void Warning(string msg, Object context)
        {
            LogWithContext(msg, context, LogType.Warning);
        }
        /// <summary>
        /// The second argument's type, string here and UnityEngine.Object above, picks the
        /// overload, so a bare null literal in that position is ambiguous and does not compile.
        /// </summary>
        public static void Error(string msg, string scriptName)
        {
            LogScript(msg, scriptName, LogType.Error);
        }
        public static void Warning(string msg, string scriptName)
        {
            LogScript(msg, scriptName, LogType.Warning);
        }
        #region Log

        private static void LogWithContext(string msg, Object context, LogType type)
        {
            // Only Warning is matched on its own; Exception, Assert and Log fall through to the
            // same LogError call as Error and default.
            switch (type)
            {
                case LogType.Warning:
                    Debug.LogWarning(msg, context);
                    break;
                case LogType.Exception:
                case LogType.Assert:
                case LogType.Log:
                case LogType.Error:
                default:
                    Debug.LogError(msg, context);
                    break;
            }
        }
        
        private static void LogScript(string msg, string scriptName, LogType type)
        {
            switch (type)
            {
                case LogType.Warning:
                    Debug.LogWarning(msg);
                    break;
                case LogType.Exception:
                case LogType.Assert:
                case LogType.Log:
                case LogType.Error:
                default:
                    Debug.LogError(msg);
                    break;
            }
        }

        private static void Log<T>(string msg, string assetName, LogType type, Object caller, string callerFile) where T : Object
        {
            switch (type)
            {
                case LogType.Warning:
                    Debug.LogWarning(msg, caller);
                    break;
                case LogType.Exception:
                case LogType.Assert:
                case LogType.Log:
                case LogType.Error:
                default:
                    Debug.LogError(msg, caller);
                    break;
            }
        }
        #endregion
    }
}
