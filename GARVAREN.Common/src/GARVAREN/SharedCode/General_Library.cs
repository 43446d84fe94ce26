using System;
using System.Configuration;

namespace GARVAREN.SharedCode
{
    public static class General_Library
    {
        /// <summary>
        /// Local time as yyyyMMdd_HHmmss; the first eight characters name the day's log folder.
        /// </summary>
        public static string GetDateAndTimeString()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }

        /// <summary>
        /// The appSettings value LoggingType: 1 selects the plain-text logger, anything else NLog.
        /// </summary>
        public static int GetLoggingType()
        {
            int type;
            return int.TryParse(ConfigurationManager.AppSettings["LoggingType"], out type) ? type : 0;
        }
    }
}
