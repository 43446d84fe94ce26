/*
 * Each trace method builds one EVENT line marked START or END and passes it to the base
 * WriteToFile, which adds the time, appends the line and swallows write failures. The object-array
 * overloads flatten their values with the base CreateStringFromArray and pass the result to the
 * string overload, so both forms give the same PARAMS text.
 */
namespace GARVAREN.Common.Logging
{
    /// <summary>
    /// Adds start and end events to the plain-text log, writing to the same file as its base.
    /// </summary>
    internal class Log_PlainText_Trace : Log_PlainText, IIPS_TraceLog
    {
        public Log_PlainText_Trace(string logFileName) : base(logFileName) { }

        #region IIPS_TraceLog

        public void TraceEnd(string className, string methodName)
        {
            WriteToFile("EVENT: END CLASS: " + className + " METHOD: " + methodName);
        }

        public void TraceEnd(string className, string methodName, object[] parameters)
        {
            // For example, "A", "B" and {1, null} write "EVENT: END CLASS: A METHOD: B PARAMS:
            // 1|NULL" after the time.
            string paramList = CreateStringFromArray(parameters);
            TraceEnd(className, methodName, paramList);
        }

        public void TraceEnd(string className, string methodName, string methodParams)
        {
            WriteToFile("EVENT: END CLASS: " + className + " METHOD: " + methodName + " PARAMS: " + methodParams);
        }

        public void TraceStart(string className, string methodName)
        {
            WriteToFile("EVENT: START CLASS: " + className + " METHOD: " + methodName);
        }

        public void TraceStart(string className, string methodName, object[] parameters)
        {
            string paramList = CreateStringFromArray(parameters);
            TraceStart(className, methodName, paramList);
        }

        public void TraceStart(string className, string methodName, string methodParams)
        {
            WriteToFile("EVENT: START CLASS: " + className + " METHOD: " + methodName + " PARAMS: " + methodParams);
        }

        #endregion
    }
}
