/*
 * Sends one named class's log messages either to a user-supplied PageSenseLogger or to log4net.
 * The custom logger is kept in a static field, so after SetCustomLogger every SdkLogger instance
 * writes to that one object. Log chooses the route on each call, not at construction. Each message
 * is filtered against LoggerFactory.GetSdkLogLevel, which is read at call time, so a change to the
 * global level also applies to existing loggers.
 */
using System;
using log4net;
using PageSenseSDK.Constants;
using PageSenseSDK.Utility;

namespace PageSenseSDK.Logging
{
    public class SdkLogger
    {
        /// <summary>
        /// Set only when no custom logger existed at construction; otherwise it stays null.
        /// </summary>
        private ILog logger;
        private String className;
        /// <summary>
        /// Shared by all instances; while it is non-null, every Log call goes to it instead of
        /// log4net.
        /// </summary>
        private static PageSenseLogger customLogger = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SdkLogger" /> class.
        /// </summary>
        /// <param name="className">Name of the logger to log messages</param>
        /// <param name="logLevel">Log level in which SDK want to print logs</param>
        public SdkLogger(String className, int logLevel)
        {
            this.className = className;
            // Log checks again on every call, so loggers created before SetCustomLogger, such as
            // static LOGGER fields, still switch to the custom logger.
            if (IsCustomLogAvailable())
            {
                customLogger.SetClassName(className);
                if (!DataUtility.ValidateInt(logLevel))
                {
                    // This sets the level on the shared custom logger, so the level string changes
                    // for every user of that object.
                    customLogger.SetLogLevel(LoggerConstants.Level.INFO.ToString());
                }
            }
            else
            {
                logger = LogManager.GetLogger(className);
                // The threshold set below belongs to the whole log4net repository, so it applies
                // to every logger in it, not only this one.
                if (!DataUtility.ValidateInt(logLevel))
                {
                    ((log4net.Core.ILoggerWrapper)logger).Logger.Repository.Threshold = log4net.Core.Level.Info;
                }
            }
        }

        /// <summary>
        /// Sets the custom Logger.
        /// </summary>
        /// <param name="customLogger">PageSenseLogger object</param>               
        public static void SetCustomLogger(PageSenseLogger customLogger)
        {
            SdkLogger.customLogger = customLogger;
        }

        /// <summary>
        /// Check if the requested logging level is enabled.
        /// </summary>
        /// <param name="logLevel">Log Level</param>
        /// <returns>Returns log level</returns>
        public bool IsLogLevelEnabled(LoggerConstants.Level logLevel)
        {
            // A higher SDK level lets more messages through. With a global level of 3, a message
            // whose level value is 3 or lower is logged and one whose value is 4 is dropped.
            if (LoggerFactory.GetSdkLogLevel() >= (int)logLevel)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks if custom logging is available.
        /// </summary>
        /// <returns>true/false</returns>
        public bool IsCustomLogAvailable()
        {
            return customLogger != null;
        }

        /// <summary>
        /// Log the messages
        /// </summary>
        /// <param name="logLevel">Log Level info,debug or error</param>
        /// <param name="logMessage">Message to log</param>
        public void Log(LoggerConstants.Level logLevel, String logMessage)
        {
            if (IsLogLevelEnabled(logLevel))
            {
                if (IsCustomLogAvailable())
                {
                    // The custom logger is one shared object, so its class name is set to this
                    // instance's name before each message.
                    customLogger.SetClassName(className);
                    switch (logLevel)
                    {
                        case LoggerConstants.Level.TRACE:
                            customLogger.Trace(logMessage);
                            break;
                        case LoggerConstants.Level.DEBUG:
                            customLogger.Debug(logMessage);
                            break;
                        case LoggerConstants.Level.INFO:
                            customLogger.Info(logMessage);
                            break;
                        case LoggerConstants.Level.WARNING:
                            customLogger.Warn(logMessage);
                            break;
                        case LoggerConstants.Level.ERROR:
                            customLogger.Error(logMessage);
                            break;
                        case LoggerConstants.Level.SEVERE:
                            customLogger.Severe(logMessage);
                            break;
                    }
                }
                else
                {
                    switch (logLevel)
                    {
                        // log4net's ILog has no Trace method, so TRACE messages are written at
                        // Debug level.
                        case LoggerConstants.Level.TRACE:
                            logger.Debug(logMessage);
                            break;
                        case LoggerConstants.Level.DEBUG:
                            logger.Debug(logMessage);
                            break;
                        case LoggerConstants.Level.INFO:
                            logger.Info(logMessage);
                            break;
                        case LoggerConstants.Level.WARNING:
                            logger.Warn(logMessage);
                            break;
                        case LoggerConstants.Level.ERROR:
                            logger.Error(logMessage);
                            break;
                        case LoggerConstants.Level.SEVERE:
                            // SEVERE messages go to log4net's Fatal.
                            logger.Fatal(logMessage);
                            break;
                    }
                }
            }
        }
    }
}
