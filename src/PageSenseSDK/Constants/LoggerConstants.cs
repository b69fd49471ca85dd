/*
 * Defines log levels in which a higher code means more detail, from SEVERE at 1 to TRACE at 6. It
 * also converts between level names, level codes and the enum, with INFO as the default code.
 */
using System;

namespace PageSenseSDK.Constants
{
    public class LoggerConstants
    {
        public const string LOG_PROPERTY_FILE = "log4j.properties";
        public enum Level
        {
            TRACE = 6,
            DEBUG = 5,
            INFO = 4,
            WARNING = 3,
            ERROR = 2,
            SEVERE = 1,
        }

        public class LogLevel
        {
            /// <summary>
            /// Names match without regard to case, so "warning" gives 3, and an unknown name throws
            /// ArgumentException. Enum.TryParse also accepts numeric text, so "9" returns 9 even
            /// though no level carries that code.
            /// </summary>
            public static int GetLevelCode(string levelName)
            {
                if (Enum.TryParse(levelName, true, out Level level))
                {
                    return (int)level;
                }
                else
                {
                    throw new ArgumentException("Invalid log level name", nameof(levelName));
                }
            }
            /// <summary>
            /// Returns the enum's zero value, which is not a named level, for zero, negative or
            /// unknown codes. For example, 7 gives 0, not TRACE.
            /// </summary>
            public static Level GetLevelByCode(int logLevel)
            {
                if (logLevel > 0)
                {
                    foreach (Level name in Enum.GetValues(typeof(Level)))
                    {
                        if (logLevel.Equals((int)name))
                        {
                            return name;
                        }
                    }
                }
                return 0;
            }

            public static int DefaultLogLevel()
            {
                return (int) Level.INFO;
            }
        }
    }
}
