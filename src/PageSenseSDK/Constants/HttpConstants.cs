/*
 * Groups HTTP settings: a method enum, connection pool and queue sizes, timeouts with their unit
 * names, and the JSON Content-Type and Accept header values.
 */
using System;

namespace PageSenseSDK.Constants
{
    public class HttpConstants
    {
        public enum HttpMethod
        {
            GET = 1,
            POST = 2,
        }
        internal const int MAX_TOTAL_CONNECTIONS = 200;
        internal const int MAX_CONNECTIONS_PER_ROUTE = 20;
        internal const int CORE_POOL_SIZE = 10;
        internal const int FIXED_POOL_SIZE = 20;
        internal const int MAX_POOL_SIZE = 50;
        internal const int KEEP_ALIVE_TIME = 600;
        /// <summary>
        /// Units are kept as strings beside their counts, so KEEP_ALIVE_TIME and CLOSE_TIMEOUT must
        /// be read together with these names.
        /// </summary>
        internal const string KEEP_ALIVE_TIMEUNIT = "SECONDS";
        internal const int QUEUE_CAPACITY = 10000;
        internal const int CLOSE_TIMEOUT = 9000;
        internal const string CLOSE_TIMEOUT_UNIT = "SECONDS";
        /// <summary>
        /// These two timeouts have no unit constant of their own, unlike the keep-alive and close
        /// values.
        /// </summary>
        internal const int CONNECTION_TIMEOUT = 3000;
        internal const int READ_TIMEOUT = 3000;
        internal const string CONTENT_TYPE_HEADER = "Content-Type";
        internal const string CONTENT_TYPE_VALUE = "application/json; utf-8";
        internal const string ACCEPT_HEADER = "Accept";
        internal const string ACCEPT_HEADER_VALUE = "application/json";
    }
}
