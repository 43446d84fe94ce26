/*
 * An ILogger that also holds named loggers, registers them, and selects one by application name.
 */
using System.Collections.Generic;

namespace GARVAREN.Common.Logging
{
    internal interface ILoggingMediator : ILogger
    {
        Dictionary<string, ILogger> Loggers { get; }
        void RegisterLogger(ILogger logger);
        void SetLogger(string applicationName);
    }
}
