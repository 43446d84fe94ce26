/*
 * Reads the floating licence database settings from a licence file, one NAME=value line at a time.
 * Names are trimmed and matched without regard to case. Unknown names and lines without '=' are
 * skipped, and a name given twice keeps its last value. A missing file leaves every property at
 * its empty default.
 */
using System.IO;

namespace GARVAREN.Soraco
{
    /// <summary>
    /// The on-premise floating licence database, read from NAME=value lines of the licence file
    /// (SERVER, DATABASE, AUTHENTICATION, CONNECTION_STRING, SQL_PASSWORD). Missing values are empty.
    /// </summary>
    internal class OnPremiseDatabaseInfo
    {
        public string ServerName { get; private set; } = "";
        public string DatabaseName { get; private set; } = "";
        public string AuthenticationType { get; private set; } = "";
        public string ConnectionStr { get; private set; } = "";
        public string SQLPassword { get; private set; } = "";

        public OnPremiseDatabaseInfo(string licenseFile)
        {
            if (!File.Exists(licenseFile))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(licenseFile))
            {
                // Only the first '=' splits the line, so
                // 'CONNECTION_STRING=Server=db1;Database=lic' keeps the value
                // 'Server=db1;Database=lic' whole.
                string[] pair = line.Split(new char[] { '=' }, 2);
                if (pair.Length < 2)
                {
                    continue;
                }
                // After ToUpper, both 'server' and 'Server' reach the SERVER case; values are
                // trimmed but keep their own case.
                switch (pair[0].Trim().ToUpper())
                {
                    case "SERVER":
                        ServerName = pair[1].Trim();
                        break;
                    case "DATABASE":
                        DatabaseName = pair[1].Trim();
                        break;
                    case "AUTHENTICATION":
                        AuthenticationType = pair[1].Trim();
                        break;
                    case "CONNECTION_STRING":
                        ConnectionStr = pair[1].Trim();
                        break;
                    case "SQL_PASSWORD":
                        SQLPassword = pair[1].Trim();
                        break;
                }
            }
        }
    }
}
