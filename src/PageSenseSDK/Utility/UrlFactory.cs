using static PageSenseSDK.Constants.ApiRequestConstants;
using static PageSenseSDK.Constants.DataTypeConstants;
using static PageSenseSDK.Constants.LoggerConstants;
using static PageSenseSDK.Constants.MessageConstants;
using static PageSenseSDK.Constants.UrlConstants;
using PageSenseSDK.Logging;
using System;
using System.Text;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Utility
{
    public class UrlFactory
    {
        private string protocol, hostName, mainDirectory, subDirectory;
        /// <summary>
        /// Shared by every instance and written only by InitialiseUrlFactory.
        /// </summary>
        private static DataCenterHost dataCenterHost;

        /// <summary>
        ///  Get the protocol of the request URL
        /// </summary>
        /// <returns></returns>
        public string GetProtocol()
        {
            return protocol;
        }

        /// <summary>
        ///  Get the hostname of the request 
        /// </summary>
        /// <returns></returns>
        public string GetHostName()
        {
            return hostName;
        }

        /// <summary>
        ///  Get the main directory that contains all the services
        /// </summary>
        /// <returns></returns>
        public string GetMainDirectory()
        {
            return mainDirectory;
        }

        /// <summary>
        ///  Get the sub directory that contains the services 
        /// </summary>
        /// <returns></returns>
        public string GetSubDirectory()
        {
            return subDirectory;
        }

        /// <summary>
        ///  Get the dataCenterHost 
        /// </summary>
        /// <returns></returns>
        public DataCenterHost GetDataCenterHost()
        {
            // Returns the static host, so every instance reports the same value.
            return dataCenterHost;
        }
        

        /// <summary>
        ///  Initialize the URLFactory with the given dataCenterName 
        /// </summary>
        /// <param name="dataCenterName"></param>
        public static void InitialiseUrlFactory(string dataCenterName)
        {
            // A null or empty name throws at once; a non-empty name is only looked up while no
            // host is stored, so once a host is set, later calls, even with another name, leave it
            // unchanged, while a lookup that yields no host lets the next call try again.
            if (DataUtility.ValidateString(dataCenterName))
            {
                if (dataCenterHost == null)
                {
                    dataCenterHost = DataCenterHost.GetDataCenterByName(dataCenterName);
                }
            }
            else
            {
                throw new Exception(MessageFactory.GetMessage(CLIENTBUILDER_URLFACTORY_HOSTNAME_NOT_VALID));
            }
        }

        /// <summary>
        ///  Initialize the URLFactory with the given request type 
        /// </summary>
        /// <param name="requestType"></param>
        public UrlFactory(ApiRequestType requestType)
        {
            try
            {
                protocol = "https";

                // Throws if InitialiseUrlFactory has not stored a host; the catch only logs,
                // leaving hostName, mainDirectory and subDirectory null.
                hostName = dataCenterHost.DataCenterUrl;

                mainDirectory = "psfullstacksdk";

                // A request type not listed in this switch leaves subDirectory null.
                switch (requestType)
                {
                    case ApiRequestType.USER_TRACKING_REQUEST:
                        subDirectory = "trackvisitor";
                        break;
                    case ApiRequestType.GOAL_TRACKING_REQUEST:
                        subDirectory = "trackgoal";
                        break;
                    case ApiRequestType.PROJECT_SETTING_UPDATE_REQUEST:
                        subDirectory = "updateprojectsettings";
                        break;
                    case ApiRequestType.EVENT_BATCH_REQUEST:
                        subDirectory = "updateprojectsettings";
                        break;
                }
            }
            catch (Exception e)
            {
                LOGGER.Log(Level.ERROR, e.Message);
            }

        }

        /// <summary>
        ///  Build THe Request URL from its components
        /// </summary>
        public string GetRequestUrl()
        {
            string requestUrl = null;
            StringBuilder requestUrlBuilder = new StringBuilder("");
            try
            {
                requestUrlBuilder.Append(GetProtocol());
                requestUrlBuilder.Append("://");
                requestUrlBuilder.Append(GetHostName());
                requestUrlBuilder.Append("/");
                requestUrlBuilder.Append(GetMainDirectory());
                requestUrlBuilder.Append("/");
                requestUrlBuilder.Append(GetSubDirectory());
                requestUrl = requestUrlBuilder.ToString();
            }
            catch (Exception e)
            {
                requestUrl = null;
                LOGGER.Log(Level.ERROR, e.Message);
            }
            return requestUrl;
        }

        /// <summary>
        /// Used by the constructor and GetRequestUrl to log caught exceptions at ERROR.
        /// </summary>
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(UrlFactory).FullName);
    }
}
