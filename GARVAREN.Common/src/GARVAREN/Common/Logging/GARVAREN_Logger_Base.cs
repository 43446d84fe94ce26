/*
 * Provides the shared part of a file logger. It builds a per-run folder and file names under the
 * temp path, holds an on/off flag for each log level, and reads and writes a key=value options
 * file. It also deletes log folders and files older than a set number of days, and zips today's
 * logs. Paths are built lazily and cached on first read, so AsmName must be settled before any
 * path property or LogPrefix is first used. Writing itself is left to abstract members; the
 * options, cleanup and zip methods here call them for their own trace, debug and error output.
 * SetLogOptionsFile has to run before SetInitialLogDays or SaveLogOptionsToFile can reach the
 * options file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.IO.Compression;

namespace GARVAREN.Common.Logging
{
    /// <summary>
    /// Base for loggers that keeps paths, level flags, retention and maintenance in one place, and
    /// leaves every write operation to a subclass.
    /// </summary>
    internal abstract class GARVAREN_Logger_Base : ILogger
    {
        #region Member Declarations

        /// <summary>
        /// Retention in days when no valid value comes from the options file; SetInitialLogDays
        /// resets to it before reading the file.
        /// </summary>
        private const int defaultLogDays = 7;
        /// <summary>
        /// Inclusive bounds enforced by SetLogDays; a value outside 1..30 from the options file or
        /// a caller is ignored rather than clamped.
        /// </summary>
        public const int minLogDays = 1;
        public const int maxLogDays = 30;
        /// <summary>
        /// Keys in the options file; GetValueFromFile matches them without regard to case, and
        /// SaveLogOptionsToFile writes all three back.
        /// </summary>
        private const string logDaysOpt = "DELETE_LOGS_AFTER_DAYS";
        private const string debugOptOn = "LOG_DEBUG_AND_TRACE";
        private const string infoOptOn = "LOG_INFO_AND_WARNINGS";

        #endregion Member Declarations

        /// <summary>
        /// All levels start enabled, so everything is logged until SetInitialLogDays or an
        /// Enable/Disable call changes the flags; the subclass checks these flags on each call.
        /// </summary>
        protected bool TraceEnabled = true;
        protected bool DebugEnabled = true;
        protected bool InfoEnabled = true;
        protected bool WarnEnabled = true;
        protected bool ErrorEnabled = true;
        protected bool FatalEnabled = true;

        private string _asmName;
        internal string CurrentAppName = "";

        /// <summary>
        /// Name used for the application folder and the per-level file names; a null, empty or
        /// whitespace value is replaced on first read.
        /// </summary>
        public string AsmName
        {
            get
            {
                if (string.IsNullOrEmpty(_asmName) || string.IsNullOrWhiteSpace(_asmName))
                {
                    // GetExecutingAssembly returns the assembly holding this logging code, not
                    // necessarily the host application's, so the fallback names the library.
                    _asmName = Assembly.GetExecutingAssembly().GetName().Name;
                }
                return _asmName;
            }
            set
            {
                _asmName = value;
            }
        }

        private string _logPrefix;

        /// <summary>
        /// Uses logic to set and get the log name prefix in one place
        /// </summary>
        private string LogPrefix
        {
            get
            {
                // Computed once and cached, so changing AsmName after the first read does not
                // change the prefix used by logName, SetLogOptionsFile or the legacy cleanup.
                if (string.IsNullOrEmpty(_logPrefix))
                {
                    string prefix;
                    if(string.IsNullOrEmpty(AsmName) || string.IsNullOrWhiteSpace(AsmName))
                    {
                        prefix = Assembly.GetExecutingAssembly().GetName().Name;
                    }
                    else
                    {
                        prefix = AsmName;
                    }
                    // The comparison is done in upper case, so a name that already starts with the
                    // fixed prefix in any case is not prefixed twice.
                    if (!prefix.ToUpper().StartsWith("MWPDM_"))
                    {
                        prefix = "MWPDM_" + prefix;
                    }

                    _logPrefix = prefix;
                }
                return _logPrefix;
            }
        }

        private string _logName;
        /// <summary>
        /// Cached file name of the form prefix_yyyyMMdd_HHmmss.LOG; the timestamp is taken on first
        /// read, which may be during RemoveOldLogsLegacy rather than at the first write.
        /// </summary>
        private string logName
        {
            get
            {
                if (string.IsNullOrEmpty(_logName))
                {
                    _logName = LogPrefix + "_" + GetDateAndTime() + ".LOG";
                }
                return _logName;
            }
        }

        private string _asmFolder;
        /// <summary>
        /// Per-application folder under the temp path; cached, and created on first read if
        /// missing.
        /// </summary>
        private string AsmFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_asmFolder) || string.IsNullOrWhiteSpace(_asmFolder))
                {
                    _asmFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MechWorks_PDM", AsmName);
                    if (!Directory.Exists(_asmFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(_asmFolder);
                        }
                        catch (Exception ex)
                        {
                            // On failure a message box is shown and the path is still returned and
                            // cached, so later file operations in it will fail on their own.
                            MessageBox.Show("Unable to create application folder: " + ex.Message);
                        }
                    }
                }
                return _asmFolder;
            }
        }

        private string _logFolder;
        /// <summary>
        /// One folder per logger run: AsmFolder, then a yyyyMMdd folder, then an HHmmss folder
        /// taken at first read. RemoveOldLogs relies on the date-named middle level.
        /// </summary>
        public string LogFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_logFolder))
                {
                    // GetDate and GetTime each read the clock separately, so a run started at
                    // 09:05:03 gets a folder path ending in the date folder and then 090503.
                    _logFolder = System.IO.Path.Combine(AsmFolder, GetDate(), GetTime());
                    if (!Directory.Exists(_logFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(_logFolder);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Unable to create log folder: " + ex.Message);
                        }
                    }
                }
                return _logFolder;
            }
        }

        private string _fullLogFileName;
        /// <summary>
        /// Combined path of the run folder and logName; both are fixed on first use.
        /// </summary>
        public string FullLogFileName
        {
            get
            {
                if (string.IsNullOrEmpty(_fullLogFileName))
                {
                    _fullLogFileName = Path.Combine(LogFolder, logName);
                }
                return _fullLogFileName;
            }
        }

        private string _traceLogFile;

        /// <summary>
        /// Each level gets its own file in the run folder, named AsmName_LEVEL_stamp.LOG. The stamp
        /// is taken when that property is first read, so different levels can carry different
        /// times.
        /// </summary>
        protected string TraceLogFile
        {
            get
            {
                if (string.IsNullOrEmpty(_traceLogFile) || string.IsNullOrWhiteSpace(_traceLogFile))
                {
                    // These names use AsmName without the LogPrefix prefix, unlike logName.
                    _traceLogFile = Path.Combine(LogFolder, AsmName + "_TRACE_" + GetDateAndTime() + ".LOG");
                }
                return _traceLogFile;
            }
        }

        private string _debugLogFile;

        protected string DebugLogFile
        {
            get
            {
                if (string.IsNullOrEmpty(_debugLogFile) || string.IsNullOrWhiteSpace(_debugLogFile))
                {
                    _debugLogFile = Path.Combine(LogFolder, AsmName + "_DEBUG_" + GetDateAndTime() + ".LOG");
                }
                return _debugLogFile;
            }
        }

        private string _infoLogFile;

        protected string InfoLogFile
        {
            get
            {
                if (string.IsNullOrEmpty(_infoLogFile) || string.IsNullOrWhiteSpace(_infoLogFile))
                {
                    _infoLogFile = Path.Combine(LogFolder, AsmName + "_INFO_" + GetDateAndTime() + ".LOG");
                }
                return _infoLogFile;
            }
        }

        private string _warnLogFile;

        protected string WarningLogFile
        {
            get
            {
                if (string.IsNullOrEmpty(_warnLogFile) || string.IsNullOrWhiteSpace(_warnLogFile))
                {
                    _warnLogFile = Path.Combine(LogFolder, AsmName + "_WARNING_" + GetDateAndTime() + ".LOG");
                }
                return _warnLogFile;
            }
        }

        private string _errorLogFile;

        protected string ErrorLogFile
        {
            get
            {
                if (string.IsNullOrEmpty(_errorLogFile) || string.IsNullOrWhiteSpace(_errorLogFile))
                {
                    _errorLogFile = Path.Combine(LogFolder, AsmName + "_ERROR_" + GetDateAndTime() + ".LOG");
                }
                return _errorLogFile;
            }
        }

        private string _fatalLogFile;

        protected string FatalLogFile
        {
            get
            {
                if (string.IsNullOrEmpty(_fatalLogFile) || string.IsNullOrWhiteSpace(_fatalLogFile))
                {
                    _fatalLogFile = Path.Combine(LogFolder, AsmName + "_FATAL_" + GetDateAndTime() + ".LOG");
                }
                return _fatalLogFile;
            }
        }

        /// <summary>
        /// Null until SetLogOptionsFile is called; SetInitialLogDays checks for null, but
        /// SaveLogOptionsToFile does not.
        /// </summary>
        private string LogOptionsFile;

        /// <summary>
        /// Current retention in days; changed only through SetLogDays or reset by
        /// SetInitialLogDays.
        /// </summary>
        private int _logDays = defaultLogDays;
        public int LogDays
        {
            get
            {
                return _logDays;
            }
        }

        /// <summary>
        /// A null or blank appName is allowed; AsmName then falls back to the assembly name on
        /// first read.
        /// </summary>
        public GARVAREN_Logger_Base(string appName)
        {
            AsmName = appName;
        }

        #region -Logger-interface_methods

        /// <summary>
        /// Every log entry point is abstract. The options, cleanup and zip methods in this class
        /// call TraceStart, TraceEnd, WriteDebug and WriteError, so a subclass must be able to
        /// handle those calls before those methods run.
        /// </summary>
        public abstract void TraceEnd(string className, string methodName);

        public abstract void TraceEnd(string className, string methodName, object[] parameters);

        public abstract void TraceEnd(string className, string methodName, string methodParams);

        public abstract void TraceStart(string className, string methodName);

        public abstract void TraceStart(string className, string methodName, object[] parameters);

        public abstract void TraceStart(string className, string methodName, string methodParams);

        public abstract void WriteDebug(string msg);

        public abstract void WriteDebug(string msg, string methodParams);

        public abstract void WriteDebug(string msg, string className, string methodName);

        public abstract void WriteDebug(string msg, string className, string methodName, string methodParams);

        public abstract void WriteError(Exception ex, string msg);

        public abstract void WriteError(Exception ex, string msg, string methodParams);

        public abstract void WriteError(Exception ex, string msg, string className, string methodName);

        public abstract void WriteError(string msg, Exception ex, string className, string methodName);

        public abstract void WriteError(Exception ex, string msg, string className, string methodName, string methodParams);

        public abstract void WriteError(string msg);

        public abstract void WriteError(string msg, string className, string methodName);

        public abstract void WriteError(string msg, string className, string methodName, string methodParams);

        public abstract void WriteFatal(Exception ex, string msg);

        public abstract void WriteFatal(Exception ex, string msg, string methodParams);

        public abstract void WriteFatal(Exception ex, string msg, string className, string methodName);

        public abstract void WriteFatal(string msg, Exception ex, string className, string methodName);

        public abstract void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams);

        public abstract void WriteFatal(string msg);

        public abstract void WriteFatal(string msg, string className, string methodName);

        public abstract void WriteFatal(string msg, string className, string methodName, string methodParams);

        public abstract void WriteInfo(string msg);

        public abstract void WriteInfo(string msg, string methodParams);

        public abstract void WriteInfo(string msg, string className, string methodName);

        public abstract void WriteInfo(string msg, string className, string methodName, string methodParams);

        public abstract void WriteToLog(string msg);

        public abstract void WriteTrace(string msg);

        public abstract void WriteTrace(string msg, string methodParams);

        public abstract void WriteTrace(string msg, string className, string methodName);

        public abstract void WriteTrace(string msg, string className, string methodName, string methodParams);

        public abstract void WriteWarn(string msg);

        public abstract void WriteWarn(string msg, string methodParams);

        public abstract void WriteWarn(string msg, string className, string methodName);

        public abstract void WriteWarn(string msg, string className, string methodName, string methodParams);

        public abstract void Write(string msg);

        #endregion -Logger-interface_methods

        #region -internal_methods-

        #region -date/time-methods-

        /// <summary>
        /// Returns the local date as yyyyMMdd, used for folder names and file stamps.
        /// </summary>
        private string GetDate()
        {
            string year = DateTime.Now.Year.ToString();
            string month = DateTime.Now.Month.ToString();
            string day = DateTime.Now.Day.ToString();
            // Pads to two digits so the result sorts and parses by position; month 3 becomes 03.
            while (month.Length < 2)
                month = "0" + month;
            while (day.Length < 2)
                day = "0" + day;
            return year + month + day;
        }

        /// <summary>
        /// Returns the local time as HHmmss, with each part padded to two digits, so 9:05:03 gives
        /// 090503.
        /// </summary>
        private string GetTime()
        {
            string hour = DateTime.Now.Hour.ToString();
            string minute = DateTime.Now.Minute.ToString();
            string sec = DateTime.Now.Second.ToString();
            while (hour.Length < 2)
                hour = "0" + hour;
            while (minute.Length < 2)
                minute = "0" + minute;
            while (sec.Length < 2)
                sec = "0" + sec;
            return hour + minute + sec;
        }

        /// <summary>
        /// Joins date and time with an underscore, giving yyyyMMdd_HHmmss.
        /// </summary>
        private string GetDateAndTime()
        {
            return GetDate() + "_" + GetTime();
        }

        #endregion -date/time-methods-

        #region -trace/debug/display-methods-

        /// <summary>
        /// Trace and debug are switched as one pair, and likewise info with warnings and error with
        /// fatal; the subclass reads the flags on every call, so changes apply at once.
        /// </summary>
        public void EnableDebugAndTraceLogging()
        {
            TraceEnabled = true;
            DebugEnabled = true;
        }

        public void DisableDebugAndTraceLogging()
        {
            TraceEnabled = false;
            DebugEnabled = false;
        }

        public void EnableInfoAndWarningLogging()
        {
            InfoEnabled = true;
            WarnEnabled = true;
        }

        public void DisableInfoAndWarningLogging()
        {
            InfoEnabled = false;
            WarnEnabled = false;
        }

        public void EnableErrorAndFatalLogging()
        {
            ErrorEnabled = true;
            FatalEnabled = true;
        }

        /// <summary>
        /// NOTE: don't recommend using this...
        /// </summary>
        public void DisableErrorAndFatalLogging()
        {
            ErrorEnabled = false;
            FatalEnabled = false;
        }

        /// <summary>
        /// Reports only DebugEnabled; the trace flag is not consulted, though in practice the two
        /// change together.
        /// </summary>
        public bool IsDebugEnabled()
        {
            if (DebugEnabled)
                return true;
            return false;
        }

        public bool IsInfoEnabled()
        {
            if (InfoEnabled)
                return true;
            return false;
        }

        #endregion -trace/debug/display-methods-

        #region -options-&-log-days

        /// <summary>
        /// Builds the options path as folder\prefix_LOG.PAR; reading LogPrefix here fixes the
        /// prefix if it was not already cached.
        /// </summary>
        public void SetLogOptionsFile(string folder)
        {
            LogOptionsFile = System.IO.Path.Combine(folder, LogPrefix + "_LOG.PAR");
        }
        //==================================================================================================

        public void SetInitialLogDays()
        {
            // This trace call runs under whatever TraceEnabled was before the file is read, so it
            // is written even if the file turns tracing off.
            TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Retention is reset first, so a missing, empty, non-numeric or out-of-range value
            // leaves the default of 7 days.
            _logDays = defaultLogDays;
            if (LogOptionsFile != null)
            {
                if (File.Exists(LogOptionsFile))
                {
                    string value = GetValueFromFile(LogOptionsFile, logDaysOpt, "=");
                    int i;
                    // TryParse rejects text such as 7d, and SetLogDays then drops values outside
                    // 1..30, so a value of 45 leaves 7.
                    if (value != "" && Int32.TryParse(value, out i))
                    {
                        SetLogDays(i);
                    }

                    //now check for the log option file to enable/disable logging
                    value = GetValueFromFile(LogOptionsFile, debugOptOn, "=").ToUpper();
                    // Only 0, FALSE, F or NO (any case) turn the pair off. Anything else turns it
                    // on, including a missing key, which returns an empty string. The file's
                    // True/False text from SaveLogOptionsToFile reads back correctly.
                    if (value == "0" || value == "FALSE" || value == "F" || value == "NO")
                    {
                        DisableDebugAndTraceLogging();
                    }
                    else
                    {
                        EnableDebugAndTraceLogging();
                    }

                    value = GetValueFromFile(LogOptionsFile, infoOptOn, "=").ToUpper();
                    if (value == "0" || value == "FALSE" || value == "F" || value == "NO")
                    {
                        DisableInfoAndWarningLogging();
                    }
                    else
                    {
                        EnableInfoAndWarningLogging();
                    }
                }
                else
                {
                    // When the file does not exist, the flags keep their current values; only
                    // retention was reset.
                    WriteDebug("LogOptionsFile does not exist: " + LogOptionsFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
            }
            else
            {
                WriteDebug("LogOptionsFile is null", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }
            TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Update the log options file
        /// </summary>
        public void SaveLogOptionsToFile()
        {
            try
            {
                // The file is overwritten in full, so any other keys in it are lost. Write errors,
                // and a null LogOptionsFile that makes the constructor throw, go to the error log.
                using (StreamWriter sw = new StreamWriter(LogOptionsFile, false))
                {
                    // A bool writes as True or False, which SetInitialLogDays reads back after
                    // upper-casing.
                    sw.WriteLine(debugOptOn + "=" + DebugEnabled);
                    sw.WriteLine(infoOptOn + "=" + InfoEnabled);
                    sw.WriteLine(logDaysOpt + "=" + LogDays);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                WriteError(ex, "Unable to save the log options to " + LogOptionsFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }
        }

        /// <summary>
        /// Accepts 1..30 inclusive; other values are ignored silently and the previous retention
        /// stays.
        /// </summary>
        public void SetLogDays(int setDays)
        {
            if (setDays >= minLogDays && setDays <= maxLogDays)
            {
                _logDays = setDays;
            }
        }

        /// <summary>
        /// Deletes date-named run folders under AsmFolder that are older than LogDays, after first
        /// clearing old flat log files from the shared temp folder.
        /// </summary>
        public void RemoveOldLogs()
        {
            TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), LogDays.ToString());

            // Handles log files named by date directly in the shared temp folder, rather than in
            // dated subfolders.
            RemoveOldLogsLegacy();

            // clean up all of the logs
            DirectoryInfo appFolderInfo = new DirectoryInfo(AsmFolder);
            // Reading AsmFolder creates the folder if needed, so GetDirectories has a folder to
            // list.
            DirectoryInfo[] appFolders = appFolderInfo.GetDirectories();
            List<DirectoryInfo> deleteThese = new List<DirectoryInfo>();
            foreach (DirectoryInfo logFolder in appFolders)
            {
                string name = logFolder.Name;
                // A folder name needing at least eight characters is read as yyyyMMdd and
                // rewritten to MM/dd/yyyy for invariant parsing; names that do not parse as a date
                // are skipped.
                if (name.Length >= 8)
                {
                    string y = name.Substring(0, 4);
                    string m = name.Substring(4, 2);
                    string dd = name.Substring(6);
                    name = m + "/" + dd + "/" + y;

                    DateTime d;
                    if (DateTime.TryParse(name, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    {
                        // The parsed date is midnight. With LogDays 7, a folder dated 7 days ago
                        // gives today's midnight, which is before now, so it is deleted. One dated
                        // 6 days ago gives tomorrow's midnight and is kept. Today's folder always
                        // survives because LogDays is at least 1.
                        if (d.AddDays(LogDays) < DateTime.Now)
                        {
                            deleteThese.Add(logFolder);
                        }
                    }
                }
            }

            // Deletion runs after enumeration is finished. Each failure is logged and does not
            // stop the rest.
            foreach (DirectoryInfo di in deleteThese)
            {
                try
                {
                    WriteDebug("Will delete: " + di.FullName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    // Recursive delete removes the time-named run folders and their files inside
                    // the date folder.
                    System.IO.Directory.Delete(di.FullName, true);
                }
                catch (Exception ex)
                {
                    WriteError(ex, "Unable to delete folder: " + di.FullName, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
            }

            TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), LogDays.ToString());
        }

        /// <summary>
        /// Scans the shared temp folder (not AsmFolder) for files named prefix*.LOG and deletes
        /// those dated more than LogDays ago.
        /// </summary>
        private void RemoveOldLogsLegacy()
        {
            TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), LogDays.ToString());

            List<string> deleteThese;
            DirectoryInfo dbworks = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "MechWorks_PDM"));
            var fInfo = dbworks.GetFiles(LogPrefix + "*.LOG");
            deleteThese = new List<string>();

            foreach (var file in fInfo)
            {
                string name = file.Name;
                // The current run's log name is skipped, comparing without regard to case. Reading
                // logName here fixes its timestamp if it was not yet set.
                if (name.ToUpper() != logName.ToUpper())
                {
                    var dIndex = name.LastIndexOf(".");
                    if (dIndex > 0)
                    {
                        string date = name.Substring(0, dIndex);
                        // For a file named prefix_yyyyMMdd_HHmmss.LOG, the extension is cut, then
                        // the prefix and underscore are removed, leaving yyyyMMdd_HHmmss. This is
                        // cut to its first eight characters, yyyyMMdd.
                        if(date.Length > LogPrefix.Length + 1)
                        {
                            date = date.Substring(LogPrefix.Length + 1);
                            if (date.Length > 8)
                            {
                                date = date.Substring(0, 8);
                            }
                            //convert yyyyMMdd to MM/dd/yyyy so DateTime can be used
                            int year;
                            DateTime d;
                            // Eight digits always fit in an int, so TryParse here only checks that
                            // the part is all digits before it is rewritten as MM/dd/yyyy.
                            if (date.Length == 8 && Int32.TryParse(date, out year))
                            {
                                string y = date.Substring(0, 4);
                                string m = date.Substring(4, 2);
                                string dd = date.Substring(6);
                                date = m + "/" + dd + "/" + y;
                            }
                            try
                            {
                                // Text that was not eight digits is passed to TryParse unchanged
                                // and usually fails, which only writes a debug line.
                                if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                                {
                                    if (d.AddDays(LogDays) < DateTime.Now)
                                    {
                                        deleteThese.Add(file.FullName);
                                    }
                                }
                                else
                                {
                                    WriteDebug("unable to convert date time: " + date, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteError(ex, "Unable to get date from file name: " + name, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                            }
                        }
                    }
                }
            }

            // Files are deleted after the scan; a file that cannot be deleted is logged and the
            // loop continues.
            foreach (string f in deleteThese)
            {
                try
                {
                    WriteDebug("Will delete: " + f, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    File.Delete(f);
                }
                catch (Exception ex)
                {
                    WriteError(ex, "Unable to delete file: " + f, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
            }
            TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), LogDays.ToString());
        }

        #endregion -options-&-log-days

        #region -utilities-

        /// <summary>
        /// Get value from a file that uses a separater Character (sepChar) to split rows
        /// out into field names (left of sepChar) and value (right of sepChar).
        /// example file name: user_options.txt, sepChar: '='
        /// 
        /// OPTIONS=#
        /// ....
        /// DEBUG_CODE=false
        /// ....
        /// 
        /// rows that are empty or have no value pair are skipped
        ///     
        /// if the specified field is not found, an empty string will be returned
        /// </summary>
        /// <param name="file"></param>
        /// <param name="field"></param>
        /// <param name="sepChar"></param>
        /// <returns></returns>
        private string GetValueFromFile(string file, string field, string sepChar)
        {
            // The trace records the file, field and separator joined with pipes, and TraceEnd adds
            // the value found.
            TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), file + "|" + field + "|" + sepChar);

            // An empty string is the result for a missing file, a file that cannot be opened, or a
            // field that is not present; callers treat it as "not set".
            string val = "";
            if (File.Exists(file))
            {
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(file);
                }
                catch
                {
                    // An open failure is swallowed and the method returns the empty default.
                    sr = null;
                }
                if (sr != null)
                {
                    while (!sr.EndOfStream)
                    {
                        string row = sr.ReadLine();
                        if (row.Length > 0)
                        {
                            // Tabs become spaces and the row is trimmed, so indented or
                            // tab-separated rows still match.
                            row = row.Replace("\t", " ");
                            row = row.Trim();
                            if (row.Length > 0)
                            {
                                int split = row.IndexOf(sepChar);
                                // The separator must be neither first nor last. So a row holding
                                // only "=5" or "KEY=" is skipped, while " log_debug_and_trace = no
                                // " gives field LOG_DEBUG_AND_TRACE and value "no".
                                if (split > 0 && split < row.Length - 1)
                                {
                                    string rowField = row.Substring(0, split);
                                    string rowValue = row.Substring(split + 1);
                                    rowField = rowField.Trim();
                                    rowValue = rowValue.Trim();

                                    // The field is compared in upper case, and the first matching
                                    // row wins; later duplicates are never read.
                                    if (rowField.ToUpper() == field.ToUpper())
                                    {
                                        val = rowValue;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
            TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), file + "|" + field + "|" + sepChar + "|" + val);
            return val;
        }

        /// <summary>
        /// Copies today's logs for applicationName, and optionally extra temp-folder logs, into a
        /// new staging folder under the temp path. It zips that folder and returns the zip path.
        /// </summary>
        public string ZipLogs(string applicationName, bool includeDbworks)
        {
            TraceStart(GetType().Name, MethodBase.GetCurrentMethod().Name, new object[] { applicationName, includeDbworks });

            // create a folder for the zip
            string zipFolder = Path.Combine(Path.GetTempPath(), applicationName.ToUpper() + "_ABOUT_" + SharedCode.General_Library.GetDateAndTimeString());
            // The staging folder name includes a date-time string, so each call normally gets a
            // new folder.
            Directory.CreateDirectory(zipFolder);

            // Collects files from every run folder under today's date folder for that application.
            List<string> logs = GetLogs(applicationName);

            List<string> dbworkLogs = new List<string>();
            if (includeDbworks)
            {
                dbworkLogs = GetDbWorksLogs();
            }

            foreach (string log in logs)
            {
                string filename = Path.GetFileName(log);
                string newFile = Path.Combine(zipFolder, filename);
                try
                {
                    // Files are copied flat with overwrite. Two run folders holding files of the
                    // same name leave only the copy made last.
                    File.Copy(log, newFile, true);
                }
                catch (Exception ex)
                {
                    WriteError(ex, "Unable to copy file " + log + " to " + newFile, GetType().Name, MethodBase.GetCurrentMethod().Name);
                }
            }
            foreach (string log in dbworkLogs)
            {
                string filename = Path.GetFileName(log);
                string newFile = Path.Combine(zipFolder, filename);
                try
                {
                    File.Copy(log, newFile, true);
                }
                catch (Exception ex)
                {
                    WriteError(ex, "Unable to copy file " + log + " to " + newFile, GetType().Name, MethodBase.GetCurrentMethod().Name);
                }
            }

            //zip up the newly created folder
            string zipFile = Path.Combine(Path.GetTempPath(), "About " + applicationName.ToUpper() + "_" + SharedCode.General_Library.GetDateAndTimeString() + ".zip");

            try
            {
                // A failure here, such as a zip of that name already existing, is logged but not
                // rethrown.
                ZipFile.CreateFromDirectory(zipFolder, zipFile);
            }
            catch (Exception ex)
            {
                WriteError(ex, "Unable to create zip file: " + zipFile, GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
            

            TraceEnd(GetType().Name, MethodBase.GetCurrentMethod().Name, new object[] { applicationName, includeDbworks, zipFile });
            // The path is returned even when zipping failed, and the staging folder is left in
            // place.
            return zipFile;
        }

        /// <summary>
        /// Lists every file in each subfolder of temp\fixed folder\applicationName\today, one level
        /// down, matching the yyyyMMdd\HHmmss layout used by LogFolder.
        /// </summary>
        private List<string> GetLogs(string applicationName)
        {
            TraceStart(GetType().Name, MethodBase.GetCurrentMethod().Name, applicationName);

            List<string> logFiles = new List<string>();

            // The first eight characters of the shared date-time string are used as today's
            // yyyyMMdd folder name.
            string TodaysFolder = SharedCode.General_Library.GetDateAndTimeString().Substring(0, 8);

            DirectoryInfo todaysFolderInfo = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "MechWorks_PDM", applicationName, TodaysFolder));
            foreach (var logFolder in todaysFolderInfo.GetDirectories())
            {
                var files = logFolder.GetFiles();
                foreach (var file in files)
                {
                    logFiles.Add(file.FullName);
                }
            }

            TraceEnd(GetType().Name, MethodBase.GetCurrentMethod().Name, new object[] {applicationName, logFiles.Count.ToString()});
            return logFiles;
        }

        private List<string> GetDbWorksLogs()
        {
            TraceStart(GetType().Name, MethodBase.GetCurrentMethod().Name);
            List<string> logFiles = new List<string>();

            string temporary = Path.GetTempPath();
            string currentDate = SharedCode.General_Library.GetDateAndTimeString().Substring(0, 8);
            DirectoryInfo temporaryDirectory = new DirectoryInfo(temporary);
            // Only files directly in the temp root whose names start with the fixed prefix and
            // today's date and end in .LOG are taken.
            foreach (var logFile in temporaryDirectory.GetFiles($"DBWORKS_{currentDate}*.LOG"))
            {
                logFiles.Add(logFile.FullName);
            }

            TraceEnd(GetType().Name, MethodBase.GetCurrentMethod().Name, logFiles.Count.ToString());
            return logFiles;
        }

        #endregion -utilities-

        #endregion -internal_methods-
    }
}
