/*
 * Declares four log levels, each taking a message template. The CallerFilePath, CallerLineNumber
 * and CallerMemberName defaults are filled in by the compiler at each call site, so callers pass
 * only the template (and the exception for Error) and implementers still receive the source
 * location. Passing those arguments explicitly overrides the captured location.
 */
using System;
using System.Runtime.CompilerServices;

namespace CalviTor.Patch.Core.Logging
{
    public interface ILogger
    {
        void Debug(
            string messageTemplate,
            [CallerFilePath] string callerPath = "",
            [CallerLineNumber] long callerLine = 0,
            [CallerMemberName] string callerMember = "");

        void Info(
            string messageTemplate,
            [CallerFilePath] string callerPath = "",
            [CallerLineNumber] long callerLine = 0,
            [CallerMemberName] string callerMember = "");

        void Warning(
            string messageTemplate,
            [CallerFilePath] string callerPath = "",
            [CallerLineNumber] long callerLine = 0,
            [CallerMemberName] string callerMember = "");

        void Error(
            Exception exception,
            string messageTemplate,
            [CallerFilePath] string callerPath = "",
            [CallerLineNumber] long callerLine = 0,
            [CallerMemberName] string callerMember = "");
    }
}
