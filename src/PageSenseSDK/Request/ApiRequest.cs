/*
 * Abstract base for outgoing API requests. The constructor sets the portal, request type,
 * development-mode flag, environment key and language key once, and each subclass builds its own
 * parameter map and HTTP message from them.
 */
using System.Collections.Generic;
using System.Net.Http;
using PageSenseSDK.Constants;

namespace PageSenseSDK.Request
{
    /// <summary>
    /// This API class helps to create the PageSense API requests in a structured format.
    /// </summary>
    public abstract class ApiRequest
    {
        private string PortalName;
        /// <summary>
        /// Protected, unlike the other fields, so subclasses can read it directly; it is set only
        /// through the constructor here.
        /// </summary>
        protected ApiRequestConstants.ApiRequestType ApiRequestType;
        private string EnvironmentKey;
        private string LanguageKey;
        private bool IsDevelopmentMode;


        public abstract Dictionary<string, string> GetRequestParameters();

        public abstract HttpRequestMessage GetHttpRequest();

        public string GetPortalName() => PortalName;
        public string GetEnvironmentKey() => EnvironmentKey;
        public string GetLanguageKey() => LanguageKey;
        public bool GetIsDevelopmentMode() => IsDevelopmentMode;
        public ApiRequestConstants.ApiRequestType GetApiRequestType() => ApiRequestType;

        public ApiRequest(string portalName, ApiRequestConstants.ApiRequestType apiRequestType, bool isDevelopmentMode, string environmentKey, string languageKey)
        {
                PortalName = portalName;
                ApiRequestType = apiRequestType;
                IsDevelopmentMode = isDevelopmentMode;
                EnvironmentKey = environmentKey;
                LanguageKey = languageKey;
        }
    }
}
