/*
 * Public logging contract covering level-specific writes from trace to fatal and trace start and
 * end markers. It also has switches that turn levels on and off in pairs. Upkeep of the log
 * folder, such as day-based retention, a saved options file and zipping the logs, is part of it
 * too.
 */
using System;

namespace GARVAREN.Common.Logging
{
    public interface ILogger
    {
        string AsmName { get; set; }
        string FullLogFileName { get; }
        /// <summary>
        /// LogDays exposes only a getter, so any change to the day count goes through methods
        /// rather than the property.
        /// </summary>
        int LogDays { get; }
        string LogFolder { get; }
        /// <summary>
        /// Levels are switched in three pairs: debug with trace, info with warning, and error with
        /// fatal. Only the debug and info states can be queried.
        /// </summary>
        void DisableDebugAndTraceLogging();
        void DisableErrorAndFatalLogging();
        void DisableInfoAndWarningLogging();
        void EnableDebugAndTraceLogging();
        void EnableErrorAndFatalLogging();
        void EnableInfoAndWarningLogging();
        bool IsDebugEnabled();
        bool IsInfoEnabled();
        void RemoveOldLogs();
        void SaveLogOptionsToFile();
        void SetInitialLogDays();
        void SetLogDays(int setDays);
        void SetLogOptionsFile(string folder);
        /// <summary>
        /// Trace markers take parameters either as an object array or as one preformatted string,
        /// matching IIPS_TraceLog.
        /// </summary>
        void TraceEnd(string className, string methodName);
        void TraceEnd(string className, string methodName, object[] parameters);
        void TraceEnd(string className, string methodName, string methodParams);
        void TraceStart(string className, string methodName);
        void TraceStart(string className, string methodName, object[] parameters);
        void TraceStart(string className, string methodName, string methodParams);
        /// <summary>
        /// Debug, info, trace and warning writes take strings only; Exception overloads exist just
        /// for error and fatal.
        /// </summary>
        void WriteDebug(string msg);
        void WriteDebug(string msg, string methodParams);
        void WriteDebug(string msg, string className, string methodName);
        void WriteDebug(string msg, string className, string methodName, string methodParams);
        /// <summary>
        /// The two four-argument WriteError overloads differ only by argument order. As in
        /// IIPS_Log, that order decides which overload is bound, so swapping ex and msg changes the
        /// call.
        /// </summary>
        void WriteError(Exception ex, string msg);
        void WriteError(Exception ex, string msg, string methodParams);
        void WriteError(Exception ex, string msg, string className, string methodName);
        void WriteError(string msg, Exception ex, string className, string methodName);
        void WriteError(Exception ex, string msg, string className, string methodName, string methodParams);
        void WriteError(string msg);
        void WriteError(string msg, string className, string methodName);
        void WriteError(string msg, string className, string methodName, string methodParams);
        void WriteFatal(Exception ex, string msg);
        void WriteFatal(Exception ex, string msg, string methodParams);
        void WriteFatal(Exception ex, string msg, string className, string methodName);
        void WriteFatal(string msg, Exception ex, string className, string methodName);
        void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams);
        void WriteFatal(string msg);
        void WriteFatal(string msg, string className, string methodName);
        void WriteFatal(string msg, string className, string methodName, string methodParams);
        void WriteInfo(string msg);
        void WriteInfo(string msg, string methodParams);
        void WriteInfo(string msg, string className, string methodName);
        void WriteInfo(string msg, string className, string methodName, string methodParams);
        void WriteToLog(string msg);
        void WriteTrace(string msg);
        void WriteTrace(string msg, string methodParams);
        void WriteTrace(string msg, string className, string methodName);
        void WriteTrace(string msg, string className, string methodName, string methodParams);
        void WriteWarn(string msg);
        void WriteWarn(string msg, string methodParams);
        void WriteWarn(string msg, string className, string methodName);
        void WriteWarn(string msg, string className, string methodName, string methodParams);
        void Write(string msg);
        /// <summary>
        /// Takes the application name and the includeDbworks flag, and returns a string.
        /// </summary>
        string ZipLogs(string applicationName, bool includeDbworks);
    }
}
