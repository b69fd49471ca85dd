/*
 * Holds the short key strings used in API request payloads and the integer codes for each request
 * type. The two static methods convert between a request type and its code: GetTypeCode casts the
 * enum, and GetRequestType searches the enum members and returns null when a code has no member.
 */
using System;

namespace PageSenseSDK.Constants
{
    public class ApiRequestConstants
    {
        internal const String VISITOR_RAW_DATA = "fvrd";
        internal const String GOAL_RAW_DATA = "fgrd";
        internal const String USER_RAW_DATA = "furd";
        internal const String PROJECT_QUERY_DATA = "fpqd";
        internal const String USER_ID = "f";
        internal const String PORTAL_NAME = "a";
        internal const String EXPERIMENT_KEY = "b";
        internal const String VARIATION_KEY = "c";
        internal const String GOAL_LINK_NAME = "gln";
        internal const String IS_PRIMARY_GOAL = "ipl";
        internal const String ACCOUNT_ID = "ai";
        internal const String SDK_KEY = "sk";
        internal const String SDK_GROUP_ID = "sgi";
        internal const String PROJECT_NAME = "pn";
        internal const String ENVIRONMENT_KEY = "ek";
        internal const String LANGUAGE_KEY = "lk";
        internal const String PROJECT_KEY = "p";
        internal const String ATTRIBUTE_LINK_NAME = "ln";
        internal const String ATTRIBUTE_VALUE = "v";
        internal const String CUSTOM_ATTRIBUTES = "fsca";

        /// <summary>
        /// Codes 22 to 25 are the integer values sent for each request type, so changing one
        /// changes what GetRequestType accepts.
        /// </summary>
        public enum ApiRequestType
        {
            USER_TRACKING_REQUEST = 22,
            GOAL_TRACKING_REQUEST = 23,
            PROJECT_SETTING_UPDATE_REQUEST = 24,
            EVENT_BATCH_REQUEST = 25
        }
        public static int GetTypeCode(ApiRequestType requestType)
        {
            return (int)requestType;
        }

        /// <summary>
        /// Linear scan over the enum members: for example, 23 yields GOAL_TRACKING_REQUEST, while
        /// 21 or 26 match nothing and return null without throwing.
        /// </summary>
        public static ApiRequestType? GetRequestType(int requestTypeCode)
        {
            foreach (ApiRequestType name in Enum.GetValues(typeof(ApiRequestType)))
            {
                if ((int)name == requestTypeCode)
                {
                    return name;
                }
            }
            return null;
        }
    }
}
