/*
 * Exposes a lazily built shared AppLogger. Its constructor first initializes the shared code with
 * the application name, then creates the logger and writes a debug line.
 */
using System;
using GARVAREN.Common.Logging;

namespace ClearDirtyRevFlag.Data
{
    public sealed class AppLogger
    {
        /// <summary>
        /// Lazy&lt;T&gt; uses thread-safe creation by default, so concurrent first reads of
        /// Instance run the constructor once.
        /// </summary>
        private static readonly Lazy<AppLogger> _lazy = new Lazy<AppLogger>(() => new AppLogger());

        public static AppLogger Instance { get { return _lazy.Value; } }

        private ILogger logger;
        public ILogger Logger
        {
            get { return logger; }
        }

        public AppLogger()
        {
            SharedCode.Initialize(Constants.AppName);

            this.logger = new GARVAREN_Logger_NLOG(Constants.AppName);
            this.logger.WriteDebug("Initialized Logger...");
        }
    }
}
