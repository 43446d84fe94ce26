/*
 * Tools register loggers keyed by their upper-cased assembly names, and each ILogger member then
 * resolves one target through GetLogger and forwards the call with its arguments unchanged.
 * Overloads that take a class name try that name first. The others, and any name that matches
 * nothing, fall to a stack walk that finds the first frame outside this assembly and matches its
 * assembly name by its first dotted segment. Each successful resolution overwrites the shared
 * lastLog, so where later calls go depends on the order of earlier ones. When nothing resolves,
 * void calls do nothing and the property getters read a logger built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace GARVAREN.Common.Logging
{
    /// <summary>
    /// Routes every ILogger call to one registered logger, chosen by assembly or class name,
    /// falling back to the last logger used.
    /// </summary>
    internal class LoggingMediator : ILoggingMediator
    {
        /// <summary>
        /// Holds one logger per upper-cased AsmName. Every lookup upper-cases the name it searches
        /// for, so an entry whose key is stored in lower or mixed case is never found.
        /// </summary>
        Dictionary<string, ILogger> _loggerList = new Dictionary<string, ILogger>();
        /// <summary>
        /// The logger most recently registered, selected or resolved, and the last resort in
        /// GetLogger. It is null until a logger is registered or picked, and GetLogger can only
        /// return null while it is null.
        /// </summary>
        private ILogger lastLog;
        /// <summary>
        /// Used by the four property getters when GetLogger finds nothing. It is never put in the
        /// dictionary or assigned to lastLog, so no forwarded write or level call reaches it.
        /// </summary>
        private ILogger mediationLogger;

        /// <summary>
        /// The logging type is read once here, so a later change to that setting does not replace
        /// mediationLogger in an existing mediator.
        /// </summary>
        public LoggingMediator()
        {

            // Type 1 selects the plain-text logger, and any other value selects NLog.
            if (SharedCode.General_Library.GetLoggingType() == 1)
            {
                mediationLogger = new GARVAREN_Logger_PlainText("OTHER");
            }
            else
            {
                mediationLogger = new GARVAREN_Logger_NLOG("OTHER");
            }

            // The fallback logger always has debug and trace turned on, so even low-level lookups
            // of it stay visible.
            mediationLogger.EnableDebugAndTraceLogging();

        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Any caller can add or remove entries and change
        /// routing without going through RegisterLogger.
        /// </summary>
        public Dictionary<string, ILogger> Loggers
        {
            get { return _loggerList; }
        }

        /// <summary>
        /// Keys are upper-cased, so names that differ only in case share one entry, and the first
        /// one registered keeps it. Even a duplicate still becomes the current logger.
        /// </summary>
        public void RegisterLogger(ILogger logger)
        {
            // A null logger or a null AsmName throws here, before the dictionary or lastLog
            // changes. ToUpper uses the current culture, so the stored key follows that culture's
            // casing rules.
            if (!Loggers.ContainsKey(logger.AsmName.ToUpper()))
            {
                Loggers.Add(logger.AsmName.ToUpper(), logger);
            }
            lastLog = logger;
        }

        /// <summary>
        /// An unknown name is ignored, and the current logger stays as it was.
        /// </summary>
        public void SetLogger(string applicationName)
        {
            // Both sides are upper-cased, so "mwec" selects the entry stored as "MWEC". A null
            // name throws. The name is matched whole, with no dotted-segment split and no alias,
            // unlike GetLoggerByName.
            if (Loggers.ContainsKey(applicationName.ToUpper()))
            {
                // This only sets lastLog, which GetLogger consults last. The next call that names
                // a registered class, or that comes from an assembly with its own entry, moves
                // lastLog away again.
                lastLog = Loggers[applicationName.ToUpper()];
            }
        }

        /// <summary>
        /// methodName and param only label the call, and the lookup reads neither. Every overload
        /// therefore routes the same way for the same name and caller.
        /// </summary>
        private ILogger GetLogger(string asmName, string methodName)
        {
            return GetLogger(asmName, methodName, null);
        }

        /// <summary>
        /// Lookup order is explicit name, then calling assembly, then last used. Any hit becomes
        /// the new last used, so later calls with no name go to the same logger. Returns null only
        /// before anything is registered.
        /// </summary>
        private ILogger GetLogger(string asmName, string methodName, string[] param)
        {
            ILogger logger = null;

            // sender context is mediator's caller
            if (!string.IsNullOrEmpty(asmName) && !string.IsNullOrWhiteSpace(asmName))
            {
                // A null, empty or whitespace-only name skips the by-name lookup entirely and
                // relies on the calling assembly.
                logger = GetLoggerByName(asmName);
            }

            // This step is also reached when a name matched nothing. A class from an unregistered
            // tool is then routed by the calling assembly instead of falling straight to lastLog.
            if (logger == null)
            {
                // Most calls pass an empty name, so this is the usual path.
                logger = GuessLogger();  //my caller was deep
            }

            if (logger == null)
            {
                // Reached only when both the name and the stack failed. The result is null only
                // while no logger has been registered or selected.
                logger = lastLog;
            }

            if (logger != null)
            {
                lastLog = logger;
            }

            // Every caller checks for null. Void calls then do nothing, and the getters and Is
            // checks use their fallback.
            return logger;

        }

        /// <summary>
        /// A dotted name is tried whole and then by its first segment, and the segment match wins.
        /// For example, "MWEC.Forms.Main" resolves to the "MWEC" entry when one exists.
        /// </summary>
        private ILogger GetLoggerByName(string asmName)
        {
            ILogger logger = null;

            if (Loggers.ContainsKey(asmName.ToUpper()))
            {
                logger = Loggers[asmName.ToUpper()];
            }

            //check for hierarchical or dotted name
            if (asmName.IndexOf('.') > 0)
            {
                // From here asmName holds only the first segment, so the alias test below sees the
                // segment and not the full name. Because the test is IndexOf > 0, a name with a
                // leading dot, such as ".Forms", is left unsplit and can only match whole.
                asmName = asmName.Substring(0, asmName.IndexOf("."));

                // When the segment has no entry, a whole-name match found above is kept.
                if (Loggers.ContainsKey(asmName.ToUpper()))
                {
                    logger = Loggers[asmName.ToUpper()];
                }
            }

            // This is a fixed alias: this name maps to the "MWEC" logger when nothing else
            // matched.
            if (logger == null && asmName.ToUpper() == "MWENGINEERINGCHANGE" && Loggers.ContainsKey("MWEC"))
            {
                // Since asmName was cut above, "MWEngineeringChange.Forms.Main" also reaches this
                // alias when neither the full name nor "MWENGINEERINGCHANGE" is registered.
                logger = Loggers["MWEC"];
            }

            // Null means no step matched, and the caller moves on to its next source.
            return logger;
        }

        private ILogger GuessLogger()
        {
            ILogger logger = null;

            // Cut to the first segment here as well. GetLoggerByName splits again, which changes
            // nothing for an undotted name. The caller is the first frame outside this assembly;
            // Assembly.GetCallingAssembly() here would only see the mediator's own assembly.
            Assembly callingAssembly = null;
            // Frame 0 is this method, and the mediator's own frames above it share this assembly,
            // so the loop passes over them. Frames with no method or no declaring type are skipped
            // as well. The first frame in another assembly wins, and that may be a shared library
            // sitting between the mediator and the tool rather than the tool itself.
            foreach (StackFrame frame in new StackTrace().GetFrames())
            {
                Type type = frame.GetMethod()?.DeclaringType;
                if (type != null && type.Assembly != typeof(LoggingMediator).Assembly)
                {
                    callingAssembly = type.Assembly;
                    break;
                }
            }

            // Null when every frame belongs to this assembly, which leaves GetLogger to fall back
            // to lastLog.
            if (callingAssembly != null)
            {

                // GetName().Name is the simple assembly name, without version, culture or file
                // extension.
                string name = callingAssembly.GetName().Name;
                //check for hierarchical or dotted name
                if (name.Contains("."))
                {
                    name = name.Substring(0, name.IndexOf("."));
                }

                logger = GetLoggerByName(name);
            }

            return logger;
        }

        //ILoggerProperties
        public string AsmName
        {
            get
            {
                // Even a property read goes through GetLogger, so reading AsmName can move lastLog
                // to the caller's logger just as a write call does.
                ILogger logger = GetLogger("", "AsmName.Get");
                if (logger != null)
                {
                    return logger.AsmName;
                }
                else
                {
                    // Reached only while no logger is registered or selected, so the value comes
                    // from the logger built in the constructor.
                    return mediationLogger.AsmName;
                }
            }
            set
            {
                ILogger logger = GetLogger("", "AsmName.Set");
                if (logger != null)
                {
                    // With nothing resolved the value is dropped, because the setter has no
                    // fallback like the getter's. The dictionary is not re-keyed, so the logger
                    // stays registered under its old upper-cased name while reporting the new one.
                    logger.AsmName = value;
                }
            }
        }

        /// <summary>
        /// FullLogFileName, LogDays and LogFolder follow the AsmName getter: they return the
        /// resolved logger's value, or mediationLogger's before anything is registered.
        /// </summary>
        public string FullLogFileName
        {
            get
            {
                ILogger logger = GetLogger("", "FullLogFileName");
                if (logger != null)
                {
                    return logger.FullLogFileName;
                }
                else
                {
                    return mediationLogger.FullLogFileName;
                }
            }
        }

        public int LogDays
        {
            get
            {
                ILogger logger = GetLogger("", "LogDays");
                if (logger != null)
                {
                    return logger.LogDays;
                }
                else
                {
                    return mediationLogger.LogDays;
                }
            }
        }

        public string LogFolder
        {
            get
            {
                ILogger logger = GetLogger("", "LogFolder");
                if (logger != null)
                {
                    return logger.LogFolder;
                }
                else
                {
                    return mediationLogger.LogFolder;
                }
            }
        }

        //ILoggerMethods
        public void DisableDebugAndTraceLogging()
        {
            // The switch reaches only the one logger that resolves, normally the calling
            // assembly's. When neither name nor stack matches, it goes to lastLog, which may
            // belong to a different tool, so level changes follow the same routing as writes.
            ILogger logger = GetLogger("", "DisableDebugAndTraceLogging");

            if (logger != null)
            {
                logger.DisableDebugAndTraceLogging();
            }
        }

        public void DisableErrorAndFatalLogging()
        {
            ILogger logger = GetLogger("", "DisableErrorAndFatalLogging");

            if (logger != null)
            {
                logger.DisableErrorAndFatalLogging();
            }
        }

        public void DisableInfoAndWarningLogging()
        {
            ILogger logger = GetLogger("", "DisableInfoAndWarningLogging");

            if (logger != null)
            {
                logger.DisableInfoAndWarningLogging();
            }
        }

        public void EnableDebugAndTraceLogging()
        {
            ILogger logger = GetLogger("", "EnableDebugAndTraceLogging");

            if (logger != null)
            {
                logger.EnableDebugAndTraceLogging();
            }
        }

        public void EnableErrorAndFatalLogging()
        {
            ILogger logger = GetLogger("", "EnableErrorAndFatalLogging");

            if (logger != null)
            {
                logger.EnableErrorAndFatalLogging();
            }
        }

        public void EnableInfoAndWarningLogging()
        {
            ILogger logger = GetLogger("", "EnableInfoAndWarningLogging");

            if (logger != null)
            {
                logger.EnableInfoAndWarningLogging();
            }
        }

        /// <summary>
        /// Reports false when no logger is registered.
        /// </summary>
        public bool IsDebugEnabled()
        {
            ILogger logger = GetLogger("", "IsDebugEnabled");

            return (logger != null && logger.IsDebugEnabled());
        }

        public bool IsInfoEnabled()
        {
            ILogger logger = GetLogger("", "IsInfoEnabled");

            // As with IsDebugEnabled, the result is false when no logger resolves, so output
            // guarded by it is skipped before registration.
            return (logger != null && logger.IsInfoEnabled());
        }

        public void RemoveOldLogs()
        {
            ILogger logger = GetLogger("", "RemoveOldLogs");

            if (logger != null)
            {
                logger.RemoveOldLogs();
            }
        }

        public void SaveLogOptionsToFile()
        {
            ILogger logger = GetLogger("", "SaveLogOptionsToFile");

            if (logger != null)
            {
                logger.SaveLogOptionsToFile();
            }
        }

        public void SetInitialLogDays()
        {
            ILogger logger = GetLogger("", "SetInitialLogDays");

            if (logger != null)
            {
                logger.SetInitialLogDays();
            }
        }

        public void SetLogDays(int setDays)
        {
            // setDays is forwarded unchecked, so any range rule belongs to the resolved logger.
            ILogger logger = GetLogger("", "SetLogDays");

            if (logger != null)
            {
                logger.SetLogDays(setDays);
            }
        }

        public void SetLogOptionsFile(string folder)
        {
            ILogger logger = GetLogger("", "SetLogOptionsFile");

            if (logger != null)
            {
                logger.SetLogOptionsFile(folder);
            }
        }

        /// <summary>
        /// The class name is used for lookup, so a dotted class name routes by its first segment.
        /// </summary>
        public void TraceEnd(string className, string methodName)
        {
            // methodName is wrapped into the param array only as a label. For example, className
            // "MWEC.Forms.Main" routes to the "MWEC" entry even when called from another tool's
            // assembly, because the name match comes before the stack guess.
            ILogger logger = GetLogger(className, "TraceEnd", new string[] { methodName });

            if (logger != null)
            {
                logger.TraceEnd(className, methodName);
            }
        }

        public void TraceEnd(string className, string methodName, object[] parameters)
        {
            ILogger logger = GetLogger(className, "TraceEnd", new string[] { methodName });

            if (logger != null)
            {
                logger.TraceEnd(className, methodName, parameters);
            }
        }

        public void TraceEnd(string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "TraceEnd", new string[] { methodName });

            if (logger != null)
            {
                logger.TraceEnd(className, methodName, methodParams);
            }
        }

        public void TraceStart(string className, string methodName)
        {
            ILogger logger = GetLogger(className, "TraceStart", new string[] { methodName });

            if (logger != null)
            {
                logger.TraceStart(className, methodName);
            }
        }

        public void TraceStart(string className, string methodName, object[] parameters)
        {
            ILogger logger = GetLogger(className, "TraceStart", new string[] { methodName });

            if (logger != null)
            {
                logger.TraceStart(className, methodName, parameters);
            }
        }

        public void TraceStart(string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "TraceStart", new string[] { methodName });

            if (logger != null)
            {
                logger.TraceStart(className, methodName, methodParams);
            }
        }

        public void Write(string msg)
        {
            // An empty name means the calling assembly, or else lastLog, decides where this line
            // goes.
            ILogger logger = GetLogger("", "Write");

            if (logger != null)
            {
                logger.Write(msg);
            }
        }

        public void WriteDebug(string msg)
        {
            // No level is checked here. The call is forwarded even while debug is off, and any
            // suppression is left to the resolved logger.
            ILogger logger = GetLogger("", "WriteDebug");

            if (logger != null)
            {
                logger.WriteDebug(msg);
            }
        }

        public void WriteDebug(string msg, string methodParams)
        {
            // The second argument is methodParams, not a class name, so this overload never routes
            // by name even when the string looks like a dotted class.
            ILogger logger = GetLogger("", "WriteDebug");

            if (logger != null)
            {
                logger.WriteDebug(msg, methodParams);
            }
        }

        public void WriteDebug(string msg, string className, string methodName)
        {
            // A null or blank className makes this behave like the overloads that take no class
            // name.
            ILogger logger = GetLogger(className, "WriteDebug", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteDebug(msg, className, methodName);
            }
        }

        public void WriteDebug(string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteDebug", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteDebug(msg, className, methodName, methodParams);
            }
        }

        public void WriteError(Exception ex, string msg)
        {
            // ex is forwarded without a null check, so the resolved logger decides what a null
            // exception does.
            ILogger logger = GetLogger("", "WriteError");

            if (logger != null)
            {
                logger.WriteError(ex, msg);
            }
        }

        public void WriteError(Exception ex, string msg, string methodParams)
        {
            ILogger logger = GetLogger("", "WriteError");

            if (logger != null)
            {
                logger.WriteError(ex, msg, methodParams);
            }
        }

        public void WriteError(Exception ex, string msg, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteError", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteError(ex, msg, className, methodName);
            }
        }

        public void WriteError(string msg, Exception ex, string className, string methodName)
        {
            // Argument order is kept when forwarding, so the logger uses its message-first format.
            // The lookup uses className either way.
            ILogger logger = GetLogger(className, "WriteError", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteError(msg, ex, className, methodName);
            }
        }

        public void WriteError(Exception ex, string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteError", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteError(ex, msg, className, methodName, methodParams);
            }
        }

        public void WriteError(string msg)
        {
            ILogger logger = GetLogger("", "WriteError");

            if (logger != null)
            {
                logger.WriteError(msg);
            }
        }

        public void WriteError(string msg, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteError", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteError(msg, className, methodName);
            }
        }

        public void WriteError(string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteError", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteError(msg, className, methodName, methodParams);
            }
        }

        public void WriteFatal(Exception ex, string msg)
        {
            // Fatal lines use the same routing as errors, and the error and fatal switch is not
            // checked here.
            ILogger logger = GetLogger("", "WriteFatal");

            if (logger != null)
            {
                logger.WriteFatal(ex, msg);
            }
        }

        public void WriteFatal(Exception ex, string msg, string methodParams)
        {
            ILogger logger = GetLogger("", "WriteFatal");

            if (logger != null)
            {
                logger.WriteFatal(ex, msg, methodParams);
            }
        }

        public void WriteFatal(Exception ex, string msg, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteFatal", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteFatal(ex, msg, className, methodName);
            }
        }

        public void WriteFatal(string msg, Exception ex, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteFatal", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteFatal(msg, ex, className, methodName);
            }
        }

        public void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteFatal", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteFatal(ex, msg, className, methodName, methodParams);
            }
        }

        public void WriteFatal(string msg)
        {
            ILogger logger = GetLogger("", "WriteFatal");

            if (logger != null)
            {
                logger.WriteFatal(msg);
            }
        }

        public void WriteFatal(string msg, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteFatal", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteFatal(msg, className, methodName);
            }
        }

        public void WriteFatal(string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteFatal", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteFatal(msg, className, methodName, methodParams);
            }
        }

        public void WriteInfo(string msg)
        {
            ILogger logger = GetLogger("", "WriteInfo");

            if (logger != null)
            {
                logger.WriteInfo(msg);
            }
        }

        public void WriteInfo(string msg, string methodParams)
        {
            ILogger logger = GetLogger("", "WriteInfo");

            if (logger != null)
            {
                logger.WriteInfo(msg, methodParams);
            }
        }

        public void WriteInfo(string msg, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteInfo", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteInfo(msg, className, methodName);
            }
        }

        public void WriteInfo(string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteInfo", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteInfo(msg, className, methodName, methodParams);
            }
        }

        public void WriteToLog(string msg)
        {
            ILogger logger = GetLogger("", "WriteToLog");

            if (logger != null)
            {
                logger.WriteToLog(msg);
            }
        }

        public void WriteTrace(string msg)
        {
            ILogger logger = GetLogger("", "WriteTrace");

            if (logger != null)
            {
                logger.WriteTrace(msg);
            }
        }

        public void WriteTrace(string msg, string methodParams)
        {
            ILogger logger = GetLogger("", "WriteTrace");

            if (logger != null)
            {
                logger.WriteTrace(msg, methodParams);
            }
        }

        public void WriteTrace(string msg, string className, string methodName)
        {
            // Trace lines with a class name route exactly like TraceStart and TraceEnd, by the
            // class name first.
            ILogger logger = GetLogger(className, "WriteTrace", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteTrace(msg, className, methodName);
            }
        }

        public void WriteTrace(string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteTrace", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteTrace(msg, className, methodName, methodParams);
            }
        }

        public void WriteWarn(string msg)
        {
            ILogger logger = GetLogger("", "WriteWarn");

            if (logger != null)
            {
                logger.WriteWarn(msg);
            }
        }

        public void WriteWarn(string msg, string methodParams)
        {
            ILogger logger = GetLogger("", "WriteWarn");

            if (logger != null)
            {
                logger.WriteWarn(msg, methodParams);
            }
        }

        public void WriteWarn(string msg, string className, string methodName)
        {
            ILogger logger = GetLogger(className, "WriteWarn", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteWarn(msg, className, methodName);
            }
        }

        public void WriteWarn(string msg, string className, string methodName, string methodParams)
        {
            ILogger logger = GetLogger(className, "WriteWarn", new string[] { methodName });

            if (logger != null)
            {
                logger.WriteWarn(msg, className, methodName, methodParams);
            }
        }

        /// <summary>
        /// Resolves by application name, not by the caller. Returns an empty string when there is
        /// no logger.
        /// </summary>
        public string ZipLogs(string applicationName, bool includeDbworks)
        {
            // applicationName goes through the full chain, so an unregistered name still resolves
            // by the calling assembly or by lastLog. An empty result therefore does not mean the
            // name was unknown. The call also moves lastLog like any other call.
            ILogger logger = GetLogger(applicationName, "ZipLogs");
            if (logger != null)
            {
                // applicationName is forwarded as given, even when the logger was found by the
                // stack or by lastLog instead of by that name.
                return logger.ZipLogs(applicationName, includeDbworks);
            }
            // Reached only while no logger has been registered or selected.
            return "";
        }

    }
}
