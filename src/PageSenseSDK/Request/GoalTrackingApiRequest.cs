/*
 * Holds the inputs of one goal conversion and turns them into an HTTP GET request.
 * GetRequestParameters nests the values into JSON: a user object with the visitor id, and an array
 * containing a single goal object with the experiment, variation, project, goal, environment and
 * language details plus optional custom attributes. That JSON is serialized into a "raw" parameter
 * alongside a numeric "type" parameter. GetHttpRequest combines those parameters with the URL that
 * UrlFactory picks for this request type, and logs and returns null if anything fails.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PageSenseSDK.Logging;
using PageSenseSDK.Http;
using PageSenseSDK.Constants;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Request
{
    /// <summary>
    /// Creates request object for the track goal event.
    /// </summary>
    public class GoalTrackingApiRequest : ApiRequest
    {
        private string VisitorId;
        private string ExperimentKey;
        private string VariationKey;
        private string ProjectKey;
        private string GoalLinkName;
        private bool IsPrimaryGoal;
        /// <summary>
        /// Stored as the caller's dictionary reference, so later changes by the caller show up in
        /// parameters built afterwards.
        /// </summary>
        private Dictionary<string, string> CustomAttributes;

        public string GetVisitorId() => VisitorId;
        public string GetExperimentKey() => ExperimentKey;
        public string GetVariationKey() => VariationKey;
        public string GetProjectKey() => ProjectKey;
        public string GetGoalLinkName() => GoalLinkName;
        public bool GetIsPrimaryGoal() => IsPrimaryGoal;
        public Dictionary<string, string> GetCustomAttributes() => CustomAttributes;


        /// <summary>
        /// The request type is fixed to GOAL_TRACKING_REQUEST here rather than taken from the
        /// caller.
        /// </summary>
        public GoalTrackingApiRequest(string visitorId,
                                      string experimentKey,
                                      string variationKey,
                                      string projectKey,
                                      string goalLinkName,
                                      bool isPrimaryGoal,
                                      string environmentKey,
                                      string languageKey,
                                      string portalName,
                                      bool isDevelopmentMode,
                                      Dictionary<string, string> customAttributes) : base(portalName, ApiRequestConstants.ApiRequestType.GOAL_TRACKING_REQUEST, isDevelopmentMode, environmentKey, languageKey)
        {
            VisitorId = visitorId;
            ExperimentKey = experimentKey;
            VariationKey = variationKey;
            ProjectKey = projectKey;
            GoalLinkName = goalLinkName;
            IsPrimaryGoal = isPrimaryGoal;
            CustomAttributes = customAttributes;
        }

        public override Dictionary<string, string> GetRequestParameters()
        {
            JObject userData = new JObject
            {
                {ApiRequestConstants.USER_ID, GetVisitorId()}
            };
            JObject data = new JObject
            {
                { ApiRequestConstants.PORTAL_NAME, GetPortalName()},
                { ApiRequestConstants.EXPERIMENT_KEY, GetExperimentKey()},
                { ApiRequestConstants.VARIATION_KEY, GetVariationKey()},
                { ApiRequestConstants.PROJECT_KEY, GetProjectKey()},
                { ApiRequestConstants.GOAL_LINK_NAME, GetGoalLinkName()},
                { ApiRequestConstants.IS_PRIMARY_GOAL, GetIsPrimaryGoal()},
                { ApiRequestConstants.ENVIRONMENT_KEY, GetEnvironmentKey()},
                { ApiRequestConstants.LANGUAGE_KEY, GetLanguageKey()},
            };

            // Null or empty attributes leave the custom-attribute key out of the JSON entirely
            // instead of sending an empty array. Each entry becomes one object of link name and
            // value; for example a dictionary with key Plan and value Pro yields one object
            // pairing those two strings.
            if (CustomAttributes != null && CustomAttributes.Count > 0)
            {
                JArray customAttributesArray = new JArray();
                foreach (KeyValuePair<string, string> keyValuePair in CustomAttributes)
                {
                    JObject customAttribute = new JObject
                    {
                        { ApiRequestConstants.ATTRIBUTE_LINK_NAME, keyValuePair.Key},
                        {ApiRequestConstants.ATTRIBUTE_VALUE, keyValuePair.Value}
                    };

                    customAttributesArray.Add(customAttribute);
                }
                data[ApiRequestConstants.CUSTOM_ATTRIBUTES] = customAttributesArray;
            }
            // Even a single goal is sent inside an array.
            JArray trackGoalDataArray = new JArray()
            {
                data
            };
            JObject rawData = new JObject
            {
                { ApiRequestConstants.USER_RAW_DATA, userData },
                { ApiRequestConstants.GOAL_RAW_DATA, trackGoalDataArray }
            };
            // The type code is sent in its string form, and the whole JSON tree is serialized with
            // JToken.ToString, which produces indented JSON.
            var parameters = new Dictionary<string, string>()
            {
                {"type", ApiRequestConstants.GetTypeCode(GetApiRequestType()).ToString()},
                {"raw", rawData.ToString()}
            };
            return parameters;
        }

        public override HttpRequestMessage GetHttpRequest()
        {
            HttpRequestMessage httpRequestMessage = null;
            try
            {
                UrlFactory urlFactory = new UrlFactory(GetApiRequestType());
                String url = urlFactory.GetRequestUrl();

                // The goal data goes out only through the parameter map built above; the second
                // argument is passed as null.
                httpRequestMessage = HttpRequestBuilder.CreateHttpGetRequest(url, null, GetRequestParameters());

            }
            catch (Exception ex)
            {
                // Failures from URL lookup or request building are logged at error level and
                // swallowed, so callers must handle a null return.
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

            return httpRequestMessage;
        }

        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(GoalTrackingApiRequest).FullName);
    }
}
