/*
 * Sends the patch core's log calls to Unity's console by level, tagging each line with "[Patch]"
 * and the calling file, line and member. The caller-info attributes fill these in at each call
 * site. Every level passes through Show before printing. With no LauncherManager instance, Debug
 * lines are dropped and the other levels still print.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace CalviTor.Patch.Utilities
{
    /// <summary>
    /// Writes the patch core's log to the Unity console. Debug lines are written only while
    /// LauncherManager.loggerLogsToConsole is set. Without simple log messages (secret mode) each
    /// line written also goes to the launcher's message line.
    /// </summary>
    public class UnityConsoleLogger : CalviTor.Patch.Core.Logging.ILogger
    {
        public void Debug(string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            if (LauncherManager.Instance != null && LauncherManager.Instance.loggerLogsToConsole)
            {
                UnityEngine.Debug.Log(Show(Format(messageTemplate, callerPath, callerLine, callerMember)));
            }
        }

        public void Info(string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            UnityEngine.Debug.Log(Show(Format(messageTemplate, callerPath, callerLine, callerMember)));
        }

        public void Warning(string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            UnityEngine.Debug.LogWarning(Show(Format(messageTemplate, callerPath, callerLine, callerMember)));
        }

        public void Error(Exception exception, string messageTemplate, [CallerFilePath] string callerPath = "", [CallerLineNumber] long callerLine = 0, [CallerMemberName] string callerMember = "")
        {
            var message = Format(messageTemplate, callerPath, callerLine, callerMember);
            // A non-null exception's ToString, which carries its type, message and stack trace,
            // follows the message after a space.
            UnityEngine.Debug.LogError(Show(exception == null ? message : message + " " + exception));
        }

        private static string Show(string line)
        {
            var manager = LauncherManager.Instance;
            if (manager != null && !manager.UseSimpleLogMessage)
            {
                // The message line is set through the manager's Dispatcher, whatever thread the
                // log call comes from.
                manager.Dispatcher.Invoke(() => manager.SetDebugMessage(line));
            }
            return line;
        }

        private static string Format(string message, string callerPath, long callerLine, string callerMember)
        {
            // Example: ("Started", "/src/Core/Updater.cs", 42, "Run") gives "[Patch] Started
            // (Updater.cs:42 Run)".
            return $"[Patch] {message} ({Path.GetFileName(callerPath)}:{callerLine} {callerMember})";
        }
    }
}
