using NLog;
using NLog.Config;
using NLog.Targets;

namespace GARVAREN.Common.Logging
{
    /// <summary>
    /// Writes every level through NLog into FullLogFileName, with the plain-text logger's line
    /// formats. The NLog file target is made on first write, so creating the logger touches no file.
    /// </summary>
    internal class GARVAREN_Logger_NLOG : GARVAREN_Logger_Internal
    {
        private Logger nlogLogger;

        public GARVAREN_Logger_NLOG(string appName) : base(appName)
        {
            traceLog = new Log_NLog(this, LogLevel.Trace);
            debugLog = new Log_NLog(this, LogLevel.Debug);
            infoLog = new Log_NLog(this, LogLevel.Info);
            warnLog = new Log_NLog(this, LogLevel.Warn);
            errorLog = new Log_NLog(this, LogLevel.Error);
            fatalLog = new Log_NLog(this, LogLevel.Fatal);
        }

        internal Logger NLogLogger
        {
            get
            {
                if (nlogLogger == null)
                {
                    LogFactory factory = new LogFactory();
                    LoggingConfiguration config = new LoggingConfiguration(factory);
                    FileTarget file = new FileTarget("file")
                    {
                        FileName = FullLogFileName,
                        Layout = "TIME: ${longdate} ${level:uppercase=true} ${message}"
                    };
                    config.AddRuleForAllLevels(file);
                    factory.Configuration = config;
                    nlogLogger = factory.GetLogger(AsmName);
                }
                return nlogLogger;
            }
        }
    }

    /// <summary>
    /// One level of the NLog logger: the plain-text formats, sent to NLog instead of a file.
    /// </summary>
    internal class Log_NLog : Log_PlainText_Trace
    {
        private readonly GARVAREN_Logger_NLOG owner;
        private readonly LogLevel level;

        public Log_NLog(GARVAREN_Logger_NLOG owner, LogLevel level) : base(null)
        {
            this.owner = owner;
            this.level = level;
        }

        protected override void WriteToFile(string msg)
        {
            owner.NLogLogger.Log(level, msg);
        }
    }
}
