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
    /// Records that a visitor was placed in a variation and is sent as USER_TRACKING_REQUEST. The
    /// attributes dictionary is kept by reference, not copied.
    /// </summary>
    public class VisitorTrackingApiRequest : ApiRequest
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(VisitorTrackingApiRequest).FullName);
        private string VisitorId;
        private string ExperimentKey;
        private string VariationKey;
        private string ProjectKey;
        private Dictionary<string, string> CustomAttributes;

        /// <summary>
        /// Retrieve visitorId.
        /// </summary>
        /// <returns>visitorId</returns>
        public String GetVisitorId()
        {
            return this.VisitorId;
        }

        /// <summary>
        /// Retrieve experimentKey.
        /// </summary>
        /// <returns>experimentKey</returns>
        public String GetExperimentKey()
        {
            return this.ExperimentKey;
        }

        /// <summary>
        /// Retrieve variationKey.
        /// </summary>
        /// <returns>variationKey</returns>
        public String GetVariationKey()
        {
            return this.VariationKey;
        }

        /// <summary>
        /// Retrieve projectKey.
        /// </summary>
        /// <returns>projectKey</returns>
        public String GetProjectKey()
        {
            return this.ProjectKey;
        }

        /// <summary>
        /// Retrieve customAttributes.
        /// </summary>
        /// <returns>customAttributes</returns>
        public Dictionary<string, string> GetCustomAttributes()
        {
            return this.CustomAttributes;
        }

        /// <summary>
        /// Initializes a new instance of VisitorTrackingApiRequest.
        /// This is used to create a new user tracking api request object based on the input parameters.
        /// </summary>
        /// <param name="visitorId"> Unique Id of the Visitor</param>
        /// <param name="experimentKey"> Experiment Key of the associated experiemnt</param>
        /// <param name="variationKey"> Unique variation key</param>
        /// <param name="projectKey"> Key of the PageSense Project</param>
        /// <param name="environmentKey"> PageSense Environment</param>
        /// <param name="languageKey"> PageSense Language</param>
        /// <param name="portalName"> PageSense Server Name</param>
        /// <param name="isDevelopmentMode"> Flag value to run the SDK on Development Mode</param>
        /// <param name="customAttributes"> Tracking Custom Attributes</param>
        public VisitorTrackingApiRequest(string visitorId, string experimentKey, string variationKey, string projectKey, string environmentKey, string languageKey, string portalName, bool isDevelopmentMode, Dictionary<string, string> customAttributes) : base(portalName, ApiRequestConstants.ApiRequestType.USER_TRACKING_REQUEST, isDevelopmentMode, environmentKey, languageKey)
        {
            this.VisitorId = visitorId;
            this.ExperimentKey = experimentKey;
            this.VariationKey = variationKey;
            this.ProjectKey = projectKey;
            this.CustomAttributes = customAttributes;
        }

        /// <summary>
        /// Get request parameters of a tracking api.
        /// This method is used to return the request parameters of tracking api to the request builder.
        /// </summary>
        /// <returns>The map of parameters needed to be passed in the tracking api.</returns>
        public override Dictionary<string, string> GetRequestParameters()
        {
            // Produces "type" with the request type code and "raw" with JSON. The JSON holds a
            // user object with the visitor id, plus a one-element array of tracking data under
            // VISITOR_RAW_DATA. This is the same layout the goal request uses under its own key.
            JObject jsonPayload = new JObject();
            JObject jsonTrackingData = new JObject();
            JArray jsonVariationRawData = new JArray();
            JObject rawData = new JObject();
            // The array is always created but attached only when DataUtility.ValidateDictionary
            // accepts the attributes. Otherwise the custom attributes key is left out.
            JArray customAttributesArray = new JArray();
            Dictionary<string, string> requestParameters = new Dictionary<string, string>();
            jsonPayload[ApiRequestConstants.USER_ID] = this.GetVisitorId();
            jsonTrackingData[ApiRequestConstants.PORTAL_NAME] = this.GetPortalName();
            jsonTrackingData[ApiRequestConstants.EXPERIMENT_KEY] = this.GetExperimentKey();
            jsonTrackingData[ApiRequestConstants.VARIATION_KEY] = this.GetVariationKey();
            jsonTrackingData[ApiRequestConstants.PROJECT_KEY] = this.GetProjectKey();
            jsonTrackingData[ApiRequestConstants.ENVIRONMENT_KEY] = this.GetEnvironmentKey();
            jsonTrackingData[ApiRequestConstants.LANGUAGE_KEY] = this.GetLanguageKey();
            if (DataUtility.ValidateDictionary(this.GetCustomAttributes()))
            {
                // One object per entry, pairing the attribute link name with its value. The order
                // follows dictionary enumeration.
                foreach (var customKeyValue in this.GetCustomAttributes())
                {
                    JObject customAttribute = new JObject
                    {
                        [ApiRequestConstants.ATTRIBUTE_LINK_NAME] = customKeyValue.Key,
                        [ApiRequestConstants.ATTRIBUTE_VALUE] = customKeyValue.Value
                    };
                    customAttributesArray.Add(customAttribute);
                }
                jsonTrackingData[ApiRequestConstants.CUSTOM_ATTRIBUTES] = customAttributesArray;
            }
            // Tracking data is wrapped in an array even though it holds exactly one entry.
            jsonVariationRawData.Add(jsonTrackingData);
            rawData[ApiRequestConstants.USER_RAW_DATA] = jsonPayload;
            rawData[ApiRequestConstants.VISITOR_RAW_DATA] = jsonVariationRawData;
            // JToken.ToString() writes indented JSON, so the line breaks and spaces are part of
            // the "raw" value that is sent.
            requestParameters.Add("type", ApiRequestConstants.GetTypeCode(this.GetApiRequestType()).ToString());
            requestParameters.Add("raw", rawData.ToString());
            return requestParameters;
        }

        /// <summary>
        /// Get HTTP request of Visitor Tracking Api.
        /// </summary>
        /// <returns>HttpRequestMessage</returns>
        public override HttpRequestMessage GetHttpRequest()
        {
            // Null is returned whenever building fails. The exception message is logged and
            // nothing is rethrown.
            HttpRequestMessage requestMessage = null;
            try
            {
                UrlFactory urlFactory = new UrlFactory(this.GetApiRequestType());
                String requestUrl = urlFactory.GetRequestUrl();
                requestMessage = Http.HttpRequestBuilder.CreateHttpGetRequest(requestUrl, null, this.GetRequestParameters());
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return requestMessage;
        }
    }
}
