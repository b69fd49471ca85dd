using System;

namespace PageSenseSDK.Logging
{
    /// <summary>
    /// Abstract class for PageSenseLogger which will be inherited by its child classes.
    /// </summary>
    public abstract class PageSenseLogger
    {
        /// <summary>
        /// Stays null until SetClassName is called; nothing else in this class assigns it.
        /// </summary>
        private String className;
        /// <summary>
        /// Kept as free text; this class never reads it to decide whether a message gets logged.
        /// </summary>
        private String logLevel;

        /// <summary>
        /// Basic void method to log trace logs.
        /// </summary>
        /// <param name="logMessage">Log message to be printed.</param>
        public abstract void Trace(String logMessage);
        /// <summary>
        /// Basic void method to log debug logs.
        /// </summary>
        /// <param name="logMessage">Log message to be printed.</param>
        public abstract void Debug(String logMessage);
        /// <summary>
        /// Basic void method to log informational logs.
        /// </summary>
        /// <param name="logMessage">Log message to be printed.</param>
        public abstract void Info(String logMessage);
        /// <summary>
        /// Basic void method to log warning logs.
        /// </summary>
        /// <param name="logMessage">Log message to be printed.</param>
        public abstract void Warn(String logMessage);
        /// <summary>
        /// Basic void method to log error logs.
        /// </summary>
        /// <param name="logMessage">Log message to be printed.</param>
        public abstract void Error(String logMessage);
        /// <summary>
        /// Basic void method to log severe logs.
        /// </summary>
        /// <param name="logMessage">Log message to be printed.</param>
        public abstract void Severe(String logMessage);

        /// <summary>
        /// The class is abstract, so this runs only as part of a subclass constructor, leaving both
        /// fields null.
        /// </summary>
        public PageSenseLogger()
        {

        }

        /// <summary>
        /// Get logger's class name on which it initialised
        /// </summary>
        /// <returns></returns>
        public String GetClassName()
        {
            // Returns null if SetClassName has not been called yet.
            return className;
        }
        /// <summary>
        /// Set className of the logger to identify logger instance
        /// </summary>
        /// <param name="className">Logger class</param>
        public void SetClassName(String className)
        {
            this.className = className;
        }
        /// <summary>
        /// Will return logging level like info, debug or error etc.
        /// </summary>
        /// <returns>logLevel</returns>
        public String GetLogLevel()
        {
            return logLevel;
        }
        /// <summary>
        /// Sets logging level - info, debug & error
        /// </summary>
        /// <param name="logLevel"> : logging level</param>
        public void SetLogLevel(String logLevel)
        {
            // Any string, including null or one naming no known level, is stored without checking.
            this.logLevel = logLevel;
        }
    }
}
