using System;
using System.Collections.Generic;
using PageSenseSDK.Utility;

namespace PageSenseSDK.Constants
{
    /// <summary>
    /// The PageSense server hosts of each data center.
    /// </summary>
    public class UrlConstants
    {
        /// <summary>
        /// Environment variable that, when set, names the host (and port) used for every data center.
        /// </summary>
        internal const string SERVER_HOST_VARIABLE = "PAGESENSE_SERVER_HOST";

        public class DataCenterHost
        {
            /// <summary>
            /// The keys are lowercase and compared case-sensitively, so "US" finds no data center.
            /// </summary>
            private static readonly Dictionary<string, string> DATA_CENTER_HOSTS = new Dictionary<string, string>
            {
                { "us", "pagesense.evdeza.com" },
                { "eu", "pagesense.evdeza.eu" },
                { "in", "pagesense.evdeza.in" },
                { "au", "pagesense.evdeza.com.au" },
                { "cn", "pagesense.evdeza.com.cn" },
                { "jp", "pagesense.evdeza.jp" }
            };

            /// <summary>
            /// The host (without the scheme) of the data center's PageSense server.
            /// </summary>
            public string DataCenterUrl { get; }

            private DataCenterHost(string dataCenterUrl)
            {
                DataCenterUrl = dataCenterUrl;
            }

            /// <summary>
            /// Get the data center host of the given data center name ("us", "eu", ...).
            /// </summary>
            /// <param name="dataCenterName">The data center after the dash of the account id</param>
            /// <returns>The data center host, or null for an unknown data center</returns>
            public static DataCenterHost GetDataCenterByName(string dataCenterName)
            {
                // An unknown name gives null; a null name throws from TryGetValue.
                if (!DATA_CENTER_HOSTS.TryGetValue(dataCenterName, out string dataCenterUrl))
                {
                    return null;
                }
                // The variable is read on every call. When DataUtility.ValidateString accepts it,
                // it replaces the host of every data center.
                string serverHost = Environment.GetEnvironmentVariable(SERVER_HOST_VARIABLE);
                return new DataCenterHost(DataUtility.ValidateString(serverHost) ? serverHost : dataCenterUrl);
            }
        }
    }
}
