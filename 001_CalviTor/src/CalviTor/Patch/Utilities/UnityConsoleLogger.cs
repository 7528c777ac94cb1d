using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace CalviTor.Patch.Utilities
{
    /// <summary>
    /// Writes the patch core's log to the Unity console. Debug lines are written only while
    /// LauncherManager.loggerLogsToConsole is set.
    /// </summary>
    public class UnityConsoleLogger : CalviTor.Patch.Core.Logging.ILogger
    {
        public void Debug(string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            if (LauncherManager.Instance != null && LauncherManager.Instance.loggerLogsToConsole)
            {
                UnityEngine.Debug.Log(Format(messageTemplate, callerPath, callerLine, callerMember));
            }
        }

        public void Info(string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            UnityEngine.Debug.Log(Format(messageTemplate, callerPath, callerLine, callerMember));
        }

        public void Warning(string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            UnityEngine.Debug.LogWarning(Format(messageTemplate, callerPath, callerLine, callerMember));
        }

        public void Error(Exception exception, string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            var message = Format(messageTemplate, callerPath, callerLine, callerMember);
            UnityEngine.Debug.LogError(exception == null ? message : message + " " + exception);
        }

        private static string Format(string message, string callerPath, long callerLine, string callerMember)
        {
            return $"[Patch] {message} ({Path.GetFileName(callerPath)}:{callerLine} {callerMember})";
        }
    }
}
