using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using PageSenseSDK.Constants;
using PageSenseSDK.Utility;

namespace PageSenseSDK.Logging
{
    /// <summary>
    /// Static holder of the SDK-wide log level. The private constructor keeps it from being
    /// instantiated.
    /// </summary>
    public class LoggerFactory
    {
        private static int sdkLogLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerFactory" /> class.
        /// </summary>
        private LoggerFactory()
        {
        }

        /// <summary>
        /// Gets the sdk log level.
        /// </summary>
        /// <returns>The SDK Log level</returns>
        public static int GetSdkLogLevel()
        {
            // Only codes 1 to 6 count as configured. A value of 0 (never initialised) or any code
            // outside that range falls back to the default level.
            if (sdkLogLevel > 0 && sdkLogLevel < 7)
                return sdkLogLevel;
            else
                return LoggerConstants.LogLevel.DefaultLogLevel();
        }

        /// <summary>
        /// Sets the log level name to the Sdk.
        /// </summary>
        /// <param name="logLevelName"></param>
        private static void SetSdkLogLevel(String logLevelName)
        {
            int levelCode = LoggerConstants.LogLevel.GetLevelCode(logLevelName);
            // The code is stored as returned, even when out of range. The range check happens on
            // read in GetSdkLogLevel.
            sdkLogLevel = levelCode;
        }

        /// <summary>
        /// Initialise Custom Logger.
        /// </summary>
        /// <param name="customLogger"></param>
        public static void InitialiseCustomLogger(PageSenseLogger customLogger)
        {
            if (customLogger != null)
            {
                // The custom logger is registered before the level is read from it. Every
                // SdkLogger then routes its calls to it.
                SdkLogger.SetCustomLogger(customLogger);
                String logLevel = customLogger.GetLogLevel();
                SetSdkLogLevel(logLevel);

            }
        }

        /// <summary>
        /// Initialize default Logger.
        /// </summary>
        /// <param name="logLevelName"></param>
        public static void InitialiseDefaultLogger(String logLevelName)
        {
            if (logLevelName != null)
            {
                SetSdkLogLevel(logLevelName);
            }
            else
            {
                // A null level name means INFO.
                SetSdkLogLevel(LoggerConstants.Level.INFO.ToString());
            }
            ConsoleAppender consoleAppender = new ConsoleAppender
            {
                Target = ConsoleAppender.ConsoleOut,
            };
            PatternLayout patternLayout = new PatternLayout("%d{yyyy-MM-dd'T'HH:mm:ss.fffzzz} %p %m%n");
            consoleAppender.Layout = patternLayout;
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            Logger rootLogger = hierarchy.Root;
            var levelObj = hierarchy.LevelMap[LoggerConstants.LogLevel.GetLevelByCode(GetSdkLogLevel()).ToString()];
            rootLogger.Level = levelObj;
            // Clearing the root appenders first means a repeated initialisation does not attach a
            // second console appender and print every line twice.
            rootLogger.RemoveAllAppenders();
            BasicConfigurator.Configure(hierarchy, consoleAppender);
        }

        /// <summary>
        /// Get SDK logger
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public static SdkLogger GetLogger(String className)
        {
            return new SdkLogger(className, GetSdkLogLevel());
        }
    }
}
