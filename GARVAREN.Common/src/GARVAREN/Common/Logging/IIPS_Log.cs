/*
 * Contracts for the writer of a single log level. The trace variant adds paired start and end
 * entries for a method, with parameters given either as an array or as a preformatted string.
 */
using System;


namespace GARVAREN.Common.Logging
{
    #region IIPS_Log (base interface)

    internal interface IIPS_Log
    {
        void Write(string msg);
        void Write(string className, string methodName);
        /// <summary>
        /// Named WriteMessage because, as Write, these would clash with Write(className,
        /// methodName) and Write(className, methodName, methodParams), which take the same number
        /// of strings.
        /// </summary>
        void WriteMessage(string msg, string methodParams);
        void Write(string className, string methodName, string methodParams);
        void WriteMessage(string msg, string className, string methodName);
        void Write(string className, string methodName, object[] parameters);
        void Write(string msg, string className, string methodName, string methodParams);
        void Write(Exception ex, string msg);
        void Write(Exception ex, string msg, string methodParams);
        /// <summary>
        /// Argument order tells these two apart: with the Exception first, the fourth string is
        /// methodParams; with the message first, it is methodName.
        /// </summary>
        void Write(Exception ex, string msg, string className, string methodParams);
        void Write(string msg, Exception ex, string className, string methodName);
        void Write(Exception ex, string msg, string className, string methodName, string methodParams);

    }

    internal interface IIPS_TraceLog : IIPS_Log
    {
        void TraceEnd(string className, string methodName);
        void TraceEnd(string className, string methodName, object[] parameters);
        void TraceEnd(string className, string methodName, string methodParams);
        void TraceStart(string className, string methodName);
        void TraceStart(string className, string methodName, object[] parameters);
        void TraceStart(string className, string methodName, string methodParams);
    }

    #endregion
}
