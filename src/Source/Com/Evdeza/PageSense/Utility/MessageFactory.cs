/*
 * Resolves message identifiers to text from a JSON resource embedded in the assembly, filling in
 * optional positional parameters with string.Format. InitializeMessageFactory must run first,
 * because it builds the static LogMessages map that every lookup reads. Until then each lookup
 * throws internally and GetMessage returns null. Unknown identifiers come back as the identifier
 * itself, and formatting errors come back as a bracketed notice, so callers get text or null
 * rather than exceptions.
 */
using Newtonsoft.Json;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility
{
    public class MessageFactory
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(MessageFactory).FullName);
        /// <summary>
        /// Manifest resource name of the messages JSON. It is public and static, so a change
        /// affects the next InitializeMessageFactory call.
        /// </summary>
        public static string MessagePropertyFile = MessageConstants.MESSAGE_PROPERTY_FILE;

        /// <summary>
        /// Shared by all callers; InitializeMessageFactory replaces it each time it runs.
        /// </summary>
        public static Dictionary<string, string> LogMessages;
        /// <summary>
        /// Starts from an empty map, so a missing resource leaves lookups falling back to the
        /// identifier instead of failing on a null map.
        /// </summary>
        public static void InitializeMessageFactory()
        {
            try
            {
                LogMessages = new Dictionary<string, string>();
                LoadMessagesFromJson();
            }
            catch (System.Exception exception)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, exception.Message);
            }
        }

        /// <summary>
        /// Returns null for an identifier that ValidateString rejects. It also returns null when
        /// the lookup throws, for example before InitializeMessageFactory has run.
        /// </summary>
        public static string GetMessage(string messageIdentifier)
        {
            if (!DataUtility.ValidateString(messageIdentifier)) return null;

            try
            {
                if (!DataUtility.ValidateString(messageIdentifier))
                {
                    return "[Invalid identifier: " + messageIdentifier + "]";
                }
                return GetMessageFromProperty(messageIdentifier);
            }
            catch (System.Exception exception)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, exception.Message);
                return null;
            }
        }

        public static string GetMessage(string messageIdentifier, string messageParam)
        {
            return GetMessage(messageIdentifier, new List<string> { messageParam });
        }

        public static string GetMessage(string messageIdentifier, string messageParam1, string messageParam2)
        {
            return GetMessage(messageIdentifier, new List<string> { messageParam1, messageParam2 });

        }

        public static string GetMessage(string messageIdentifier, string messageParam1, string messageParam2, string messageParam3)
        {
            return GetMessage(messageIdentifier, new List<string> { messageParam1, messageParam2, messageParam3 });
        }

        /// <summary>
        /// The overloads above wrap their parameters in a list and end here. The message is looked
        /// up and then formatted, so an unknown identifier is itself used as the format string.
        /// </summary>
        public static string GetMessage(string messageIdentifier, List<string> messageParams)
        {
            if (!DataUtility.ValidateString(messageIdentifier)) return null;

            try
            {
                if (!DataUtility.ValidateString(messageIdentifier))
                {
                    return "[Invalid identifier: " + messageIdentifier + "]";
                }
                string message = GetMessageFromProperty(messageIdentifier);
                return FormatMessage(message, messageParams);
            }
            catch (System.Exception exception)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Falls back to the code itself: "SOME_CODE" with no entry returns "SOME_CODE".
        /// </summary>
        private static string GetMessageFromProperty(string messageCode)
        {
            if (LogMessages.TryGetValue(messageCode, out string message))
            {
                return message;
            }
            else
                return messageCode;
        }

        private static void LoadMessagesFromJson()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // The name must match the resource's full manifest name. A mismatch gives a null
                // stream, which is logged and leaves the empty map from InitializeMessageFactory.
                using (Stream stream = assembly.GetManifestResourceStream(MessagePropertyFile))
                {

                    if (stream == null)
                    {
                        LOGGER.Log(LoggerConstants.Level.ERROR, "Unable to find Messages.json");
                        return;
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        string json = reader.ReadToEnd();
                        LogMessages = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    }
                }
            }
            catch (System.Exception e)
            {
                // On a read or parse error the map is emptied, so every lookup falls back to its
                // identifier.
                LogMessages?.Clear();
                LOGGER.Log(LoggerConstants.Level.ERROR, "Failed to load messages from JSON: " + e.Message);
            }
        }

        private static string FormatMessage(string message, List<string> messageParams)
        {
            try
            {
                // Placeholders are positional: "{0} of {1}" with ["3", "5"] gives "3 of 5". A
                // placeholder with no matching parameter, such as {1} with only one parameter,
                // throws FormatException and yields the bracketed notice. Extra parameters are
                // ignored.
                return string.Format(message, messageParams.ToArray());
            }
            catch (System.FormatException)
            {
                return "[Invalid format for message: " + message + "]";
            }
        }
    }
}
