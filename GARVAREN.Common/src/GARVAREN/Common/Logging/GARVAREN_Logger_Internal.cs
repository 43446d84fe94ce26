/*
 * Implements every abstract logging call of the base class by forwarding it to one of six writer
 * objects, one per level, and only when that level's flag is on. The flags live in the base class
 * and are read on each call, so enabling or disabling a level there applies at once. The writers
 * are protected fields that nothing here assigns; a subclass must set them before any enabled call
 * reaches them. Trace and debug share a flag pair, as do info with warnings and error with fatal.
 */
using System;


namespace GARVAREN.Common.Logging
{
    /// <summary>
    /// Forwarding layer between the base logger's flags and the per-level writer objects.
    /// </summary>
    internal abstract class GARVAREN_Logger_Internal : GARVAREN_Logger_Base
    {
        /// <summary>
        /// One writer per level; trace uses its own interface because it also handles start and end
        /// entries. Each must be non-null whenever its level flag is on.
        /// </summary>
        protected IIPS_TraceLog traceLog;
        protected IIPS_Log debugLog;
        protected IIPS_Log infoLog;
        protected IIPS_Log warnLog;
        protected IIPS_Log errorLog;
        protected IIPS_Log fatalLog;

        /// <summary>
        /// Passes the application name to the base, which uses it for folder and file names; no
        /// writer is created here.
        /// </summary>
        public GARVAREN_Logger_Internal(string appName) : base(appName)
        {

        }

        #region -Logger-interface_methods

        /// <summary>
        /// The six trace start and end overloads each pass their arguments straight to the trace
        /// writer under TraceEnabled, which DisableDebugAndTraceLogging clears together with debug.
        /// </summary>
        public override void TraceEnd(string className, string methodName)
        {
            if (TraceEnabled)
            {
                traceLog.TraceEnd(className, methodName);
            }
        }

        public override void TraceEnd(string className, string methodName, object[] parameters)
        {
            if (TraceEnabled)
            {
                traceLog.TraceEnd(className, methodName, parameters);
            }
        }

        public override void TraceEnd(string className, string methodName, string methodParams)
        {
            if (TraceEnabled)
            {
                traceLog.TraceEnd(className, methodName, methodParams);
            }
        }

        public override void TraceStart(string className, string methodName)
        {
            if (TraceEnabled)
            {
                traceLog.TraceStart(className, methodName);
            }
        }

        public override void TraceStart(string className, string methodName, object[] parameters)
        {
            if (TraceEnabled)
            {
                traceLog.TraceStart(className, methodName, parameters);
            }
        }

        public override void TraceStart(string className, string methodName, string methodParams)
        {
            if (TraceEnabled)
            {
                traceLog.TraceStart(className, methodName, methodParams);
            }
        }

        /// <summary>
        /// Write, WriteToLog and the one-argument WriteDebug all end up in debugLog.Write, so all
        /// three follow DebugEnabled.
        /// </summary>
        public override void Write(string msg)
        {
            if (DebugEnabled)
            {
                debugLog.Write(msg);
            }
        }

        public override void WriteDebug(string msg)
        {
            if (DebugEnabled)
            {
                debugLog.Write(msg);
            }
        }

        /// <summary>
        /// Two- and three-argument forms call WriteMessage on the writer, while four-argument forms
        /// call Write; the same split holds for every level below.
        /// </summary>
        public override void WriteDebug(string msg, string methodParams)
        {
            if (DebugEnabled)
            {
                debugLog.WriteMessage(msg, methodParams);
            }
        }

        public override void WriteDebug(string msg, string className, string methodName)
        {
            if (DebugEnabled)
            {
                debugLog.WriteMessage(msg, className, methodName);
            }
        }

        /// <summary>
        /// DebugEnabled alone decides; trace output from the same pair is governed separately by
        /// TraceEnabled.
        /// </summary>
        public override void WriteDebug(string msg, string className, string methodName, string methodParams)
        {
            if (DebugEnabled)
            {
                debugLog.Write(msg, className, methodName, methodParams);
            }
        }

        /// <summary>
        /// Error overloads check only ErrorEnabled, which defaults to on and is cleared only by
        /// DisableErrorAndFatalLogging.
        /// </summary>
        public override void WriteError(Exception ex, string msg)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(ex, msg);
            }
        }

        public override void WriteError(Exception ex, string msg, string methodParams)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(ex, msg, methodParams);
            }
        }

        public override void WriteError(Exception ex, string msg, string className, string methodName)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(ex, msg, className, methodName);
            }
        }

        public override void WriteError(string msg, Exception ex, string className, string methodName)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(msg, ex, className, methodName);
            }
        }

        public override void WriteError(Exception ex, string msg, string className, string methodName, string methodParams)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(ex, msg, className, methodName, methodParams);
            }
        }

        public override void WriteError(string msg)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(msg);
            }
        }

        public override void WriteError(string msg, string className, string methodName)
        {
            if (ErrorEnabled)
            {
                errorLog.WriteMessage(msg, className, methodName);
            }
        }

        public override void WriteError(string msg, string className, string methodName, string methodParams)
        {
            if (ErrorEnabled)
            {
                errorLog.Write(msg, className, methodName, methodParams);
            }
        }

        public override void WriteFatal(Exception ex, string msg)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(ex, msg);
            }
        }

        public override void WriteFatal(Exception ex, string msg, string methodParams)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(ex, msg, methodParams);
            }
        }

        /// <summary>
        /// Passes the message before the exception, which is the same writer call the message-first
        /// overload below makes.
        /// </summary>
        public override void WriteFatal(Exception ex, string msg, string className, string methodName)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(msg, ex, className, methodName);
            }
        }

        public override void WriteFatal(string msg, Exception ex, string className, string methodName)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(msg, ex, className, methodName);
            }
        }

        public override void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(ex, msg, className, methodName, methodParams);
            }
        }

        public override void WriteFatal(string msg)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(msg);
            }
        }

        public override void WriteFatal(string msg, string className, string methodName)
        {
            if (FatalEnabled)
            {
                fatalLog.WriteMessage(msg, className, methodName);
            }
        }

        public override void WriteFatal(string msg, string className, string methodName, string methodParams)
        {
            if (FatalEnabled)
            {
                fatalLog.Write(msg, className, methodName, methodParams);
            }
        }

        /// <summary>
        /// Info overloads are gated by InfoEnabled, which the options file sets together with the
        /// warning flag.
        /// </summary>
        public override void WriteInfo(string msg)
        {
            if (InfoEnabled)
            {
                infoLog.Write(msg);
            }
        }

        public override void WriteInfo(string msg, string methodParams)
        {
            if (InfoEnabled)
            {
                infoLog.WriteMessage(msg, methodParams);
            }
        }

        public override void WriteInfo(string msg, string className, string methodName)
        {
            if (InfoEnabled)
            {
                infoLog.WriteMessage(msg, className, methodName);
            }
        }

        public override void WriteInfo(string msg, string className, string methodName, string methodParams)
        {
            if (InfoEnabled)
            {
                infoLog.Write(msg, className, methodName, methodParams);
            }
        }

        public override void WriteToLog(string msg)
        {
            if (DebugEnabled)
            {
                debugLog.Write(msg);
            }
        }

        /// <summary>
        /// Free-text trace lines use the trace writer's Write and WriteMessage, and are gated like
        /// TraceStart and TraceEnd.
        /// </summary>
        public override void WriteTrace(string msg)
        {
            if (TraceEnabled)
            {
                traceLog.Write(msg);
            }
        }

        public override void WriteTrace(string msg, string methodParams)
        {
            if (TraceEnabled)
            {
                traceLog.WriteMessage(msg, methodParams);
            }
        }

        public override void WriteTrace(string msg, string className, string methodName)
        {
            if (TraceEnabled)
            {
                traceLog.WriteMessage(msg, className, methodName);
            }
        }

        public override void WriteTrace(string msg, string className, string methodName, string methodParams)
        {
            if (TraceEnabled)
            {
                traceLog.Write(msg, className, methodName, methodParams);
            }
        }

        /// <summary>
        /// Warning overloads check WarnEnabled, which the base switches together with InfoEnabled.
        /// </summary>
        public override void WriteWarn(string msg)
        {
            if (WarnEnabled)
            {
                warnLog.Write(msg);
            }
        }

        public override void WriteWarn(string msg, string methodParams)
        {
            if (WarnEnabled)
            {
                warnLog.WriteMessage(msg, methodParams);
            }
        }

        public override void WriteWarn(string msg, string className, string methodName)
        {
            if (WarnEnabled)
            {
                warnLog.WriteMessage(msg, className, methodName);
            }
        }

        public override void WriteWarn(string msg, string className, string methodName, string methodParams)
        {
            if (WarnEnabled)
            {
                warnLog.Write(msg, className, methodName, methodParams);
            }
        }

        #endregion -Logger-interface_methods
    }
}
