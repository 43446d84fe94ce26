/*
 * Writes one log level to a text file. Each overload builds a labelled line from MESSAGE, CLASS,
 * METHOD, PARAMS and EXCEPTION parts and hands it to WriteToFile, which prefixes the time and
 * appends the line to the file named at construction. The object-array overload first joins its
 * values into a PARAMS string.
 */
using System;
using System.Text;
using System.IO;


namespace GARVAREN.Common.Logging
{
    internal class Log_PlainText : IIPS_Log
    {
        #region Members

        /// <summary>
        /// Set once by the constructor and never changed, so every write goes to the same file.
        /// </summary>
        private string _logFileName;
        public string LogFileName
        {
            get { return _logFileName; }
        }
        #endregion

        #region Constructors

        public Log_PlainText(string logFileName)
        {
          _logFileName = logFileName;
        }

        #endregion

        #region IIPS_Log

        public void Write(string msg)
        {
            WriteToFile("MESSAGE: " + msg);
        }

        public void Write(string className, string methodName)
        {
            WriteToFile("CLASS: " + className + " METHOD: " + methodName);
        }

        public void WriteMessage(string msg, string methodParams)
        {
            WriteToFile("MESSAGE: " + msg + " PARAMS: " + methodParams);
        }

        public void Write(string className, string methodName, string methodParams)
        {
            WriteToFile("CLASS: " + className + " METHOD: " + methodName + " PARAMS: " + methodParams);
        }

        public void WriteMessage(string msg, string className, string methodName)
        {
            WriteToFile("MESSAGE: " + msg + " CLASS: " + className + " METHOD: " + methodName);
        }

        /// <summary>
        /// Reuses the string overload, so array parameters and preformatted ones produce the same
        /// line shape; {"a", 2} logs PARAMS: a|2.
        /// </summary>
        public void Write(string className, string methodName, object[] parameters)
        {
            string paramList = CreateStringFromArray(parameters);
            Write(className, methodName, paramList);
        }

        public void Write(string msg, string className, string methodName, string methodParams)
        {
            WriteToFile("MESSAGE: " + msg + " CLASS: " + className + " METHOD: " + methodName + " PARAMS: " + methodParams);
        }

        /// <summary>
        /// ex.Message is read before WriteToFile's try block, so a null ex throws to the caller
        /// instead of being swallowed.
        /// </summary>
        public void Write(Exception ex, string msg)
        {
             WriteToFile("EXCEPTION: " + ex.Message + " MESSAGE: " + msg);
        }

        public void Write(Exception ex, string msg, string methodParams)
        {
            WriteToFile("EXCEPTION: " + ex.Message + " MESSAGE: " + msg + " PARAMS: " + methodParams);
        }

        /// <summary>
        /// This shape records CLASS and PARAMS but has no METHOD field.
        /// </summary>
        public void Write(Exception ex, string msg, string className, string methodParams)
        {
            WriteToFile("EXCEPTION: " + ex.Message + " MESSAGE: " + msg + " CLASS: " + className + " PARAMS: " + methodParams);
        }

        public void Write(string msg, Exception ex, string className, string methodName)
        {
            WriteToFile("EXCEPTION: " + ex.Message + " MESSAGE: " + msg + " CLASS: " + className + " METHOD: " + methodName);
        }

        public void Write(Exception ex, string msg, string className, string methodName, string methodParams)
        {
            WriteToFile("EXCEPTION: " + ex.Message + " MESSAGE: " + msg + " CLASS: " + className + " METHOD: " + methodName + " PARAMS: " + methodParams);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens the file in append mode on every call and disposes it, so no handle stays open
        /// between writes. Any failure, such as a locked file or a missing folder, is caught and
        /// the line is lost without notice. The method is virtual, so a subclass can change how
        /// lines reach the file.
        /// </summary>
        protected virtual void WriteToFile(string msg)
        {
            try
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(LogFileName, true))
                {
                    // DateTime.Now.ToString() uses local time and the current culture's format, so
                    // timestamps differ between machines with different settings.
                    file.WriteLine("TIME: " + DateTime.Now.ToString() + " " + msg);
                    file.Close();
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// A null parameters array throws in the foreach, and an empty one yields an empty string.
        /// Null items become NULL and items whose ToString throws become UNABLE_TO_CONVERT, so {1,
        /// null} gives 1|NULL.
        /// </summary>
        protected string CreateStringFromArray(object[] parameters)
        {
            StringBuilder sb = new StringBuilder("");
            bool first = true;

            foreach (object param in parameters)
            {
                string item = "";
                if (param != null)
                {
                    try
                    {
                        item = param.ToString();
                    }
                    catch (Exception)
                    {
                        item = "UNABLE_TO_CONVERT";
                    }
                }
                else
                {
                    item = "NULL";
                }
                // Every item after the first gets a separator, even after an empty one. For
                // example, {"", "x"} gives "|x".
                if (first)
                {
                    sb.Append(item);
                    first = false;
                }
                else
                {
                    sb.Append("|" + item);
                }
            }
            return sb.ToString();
        }

        #endregion

    }
}
