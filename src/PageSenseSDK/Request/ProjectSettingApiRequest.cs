using System;
using System.Collections.Generic;
using System.Net.Http;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PageSenseSDK.Request
{
    /// <summary>
    /// Requests the project settings for an account, SDK key and project. The base always gets
    /// development mode false and no environment or language key, and this payload reads none of
    /// them.
    /// </summary>
    public class ProjectSettingApiRequest : ApiRequest
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(ProjectSettingApiRequest).FullName);
        private string AccountId;
        private string SdkKey;
        private string ProjectName;

        /// <summary>
        /// Retrieve accountId.
        /// </summary>
        /// <returns>accountId</returns>
        public string GetAccountId()
        {
            return this.AccountId;
        }

        /// <summary>
        /// Retrieve sdkKey.
        /// </summary>
        /// <returns>sdkKey</returns>
        public string GetSdkKey()
        {
            return this.SdkKey;
        }

        /// <summary>
        /// Retrieve projectName
        /// </summary>
        /// <returns>projectName</returns>
        public string GetProjectName()
        {
            return this.ProjectName;
        }

        /// <summary>
        /// Initializes a new instance of ProjectSettingApiRequest.
        /// This is used to get the project settings based on the input parameters.
        /// </summary>
        /// <param name="accountId">Unique Account Id</param>
        /// <param name="sdkKey">Unique SDK Key for a particular Project</param>
        /// <param name="projectName">PageSense Project Name</param>
        /// <param name="portalName">PageSense Server Name</param>
        public ProjectSettingApiRequest(string accountId, string sdkKey, string projectName, string portalName)
            : base(portalName, ApiRequestConstants.ApiRequestType.PROJECT_SETTING_UPDATE_REQUEST, false, null, null)
        {
            // Values are stored as given. Nothing is validated until the payload is built.
            this.AccountId = accountId;
            this.SdkKey = sdkKey;
            this.ProjectName = projectName;
        }

        /// <summary>
        /// Get request parameters of a project setting api.
        /// This method is used to return the request parameters of project setting api to the request builder.
        /// </summary>
        /// <returns>The map of parameters needed to be passed in the project setting api</returns>
        public override Dictionary<string, string> GetRequestParameters()
        {
            // Unlike the tracking requests, "raw" here holds a single object under
            // PROJECT_QUERY_DATA rather than a user object plus an array. Only "type" and "raw"
            // are sent.
            Dictionary<string, string> requestParameters = new Dictionary<string, string>();
            JObject requestPayload = new JObject();
            JObject requestObj = new JObject();
            requestPayload[ApiRequestConstants.ACCOUNT_ID] = this.GetAccountId();
            requestPayload[ApiRequestConstants.SDK_KEY] = this.GetSdkKey();
            requestPayload[ApiRequestConstants.PROJECT_NAME] = this.GetProjectName();
            requestPayload[ApiRequestConstants.PORTAL_NAME] = this.GetPortalName();
            requestPayload[ApiRequestConstants.SDK_GROUP_ID] = "YOUR_SGI_VALUE";
            requestObj[ApiRequestConstants.PROJECT_QUERY_DATA] = requestPayload;
            // The type code comes from PROJECT_SETTING_UPDATE_REQUEST, set in the constructor.
            requestParameters.Add("type", ApiRequestConstants.GetTypeCode(this.GetApiRequestType()).ToString());
            requestParameters.Add("raw", requestObj.ToString());
            return requestParameters;
        }

        /// <summary>
        /// Get HTTP request of Project Setting Api.
        /// </summary>
        /// <returns></returns>
        public override HttpRequestMessage GetHttpRequest()
        {
            // Stays null if the URL factory or request builder throws. The failure is only logged
            // at error level, so callers must check for null before sending.
            HttpRequestMessage requestMessage = null;
            try
            {
                UrlFactory urlFactory = new UrlFactory(this.GetApiRequestType());
                String requestUrl = urlFactory.GetRequestUrl();
                requestMessage = Http.HttpRequestBuilder.CreateHttpGetRequest(requestUrl, null, GetRequestParameters());
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return requestMessage;
        }
    }
}
