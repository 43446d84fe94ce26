/*
 * Passes GARVAREN's trace, info and error calls, with their arguments unchanged, to the log
 * mediator in global::SharedCode, which makes the mediator on first use.
 */
using System;

namespace GARVAREN.SharedCode
{
    /// <summary>
    /// GARVAREN's calls into the log mediator that the global SharedCode holds.
    /// </summary>
    public static class Log
    {
        public static void TraceStart(string className, string methodName, params object[] parameters)
        {
            // The global:: prefix is needed because inside namespace GARVAREN.SharedCode the bare
            // name SharedCode binds to that namespace, not to the static class.
            global::SharedCode.Log.TraceStart(className, methodName, parameters);
        }

        public static void TraceEnd(string className, string methodName, params object[] parameters)
        {
            global::SharedCode.Log.TraceEnd(className, methodName, parameters);
        }

        public static void WriteInfo(string msg, string className, string methodName)
        {
            global::SharedCode.Log.WriteInfo(msg, className, methodName);
        }

        public static void WriteError(Exception ex, string msg, string className, string methodName)
        {
            global::SharedCode.Log.WriteError(ex, msg, className, methodName);
        }
    }
}
