/*
 * Plain-text logger: fills the base class's six level writers, using Log_PlainText_Trace for trace
 * and Log_PlainText for debug through fatal, each on its own file.
 */
namespace GARVAREN.Common.Logging
{
    internal class GARVAREN_Logger_PlainText : GARVAREN_Logger_Internal
    {
        public GARVAREN_Logger_PlainText(string appName) : base(appName)
        {
            traceLog = new Log_PlainText_Trace(TraceLogFile);
            debugLog = new Log_PlainText(DebugLogFile);
            infoLog = new Log_PlainText(InfoLogFile);
            warnLog = new Log_PlainText(WarningLogFile);
            errorLog = new Log_PlainText(ErrorLogFile);
            fatalLog = new Log_PlainText(FatalLogFile);

        }
    }
}
