/*
 * Static factory methods that check their inputs and then build a concrete request object for
 * visitor tracking, project settings or goal tracking. Each method follows the same pattern:
 * validation failures are raised as exceptions inside a try block. The catch wraps any failure,
 * from validation or from the constructor, in a new Exception whose message is a fixed prefix
 * followed by the original message. Callers therefore get either a fully constructed request or an
 * exception, never null.
 */
using System;
using System.Collections.Generic;
using PageSenseSDK.Request;
using PageSenseSDK.Constants;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Request
{
    /// <summary>
    /// Creates request type objects according to the constructor parameters
    /// </summary>
    public class ApiRequestFactory
    {
        public static ApiRequest CreateVisitorTrackingApiRequest(string visitorId,
                                                                 string experimentKey,
                                                                 string variationKey,
                                                                 string projectKey,
                                                                 string environmentKey,
                                                                 string languageKey,
                                                                 string portalName,
                                                                 bool isDevelopmentMode,
                                                                 Dictionary<string, string> customAttributes)
        {

            // Stays null only until the constructor succeeds; any earlier failure leaves through
            // the catch below, so the return statement never sees null.
            ApiRequest apiRequest = null;
            try
            {
                // All eight scalar inputs go to a single validator; customAttributes is not part
                // of that check and is passed through as given, including null.
                if (!DataUtility.ValidateVisitorTrackingRequest(visitorId, experimentKey, variationKey, projectKey, environmentKey, languageKey, portalName, isDevelopmentMode))
                {
                    // This message ends up nested by the catch, giving "Unable to create the
                    // Visitor Tracking API Request. Parameters are not valid. Unable to create the
                    // Visitor Tracking API Request."
                    throw new Exception("Parameters are not valid. Unable to create the Visitor Tracking API Request.");
                }
                apiRequest = new VisitorTrackingApiRequest(visitorId,
                                                           experimentKey,
                                                           variationKey,
                                                           projectKey,
                                                           environmentKey,
                                                           languageKey,
                                                           portalName,
                                                           isDevelopmentMode,
                                                           customAttributes);
            }
            catch (Exception ex)
            {
                // Only the message text is carried over; the original exception is not attached as
                // an inner exception, so its type and stack trace do not reach callers.
                throw new Exception("Unable to create the Visitor Tracking API Request. " + ex.Message);
            }

            return apiRequest;
        }


        /// <summary>
        /// Builds the request used to fetch project settings; the four strings are checked one at a
        /// time in declaration order, so only the first invalid one is reported.
        /// </summary>
        public static ApiRequest CreateProjectSettingApiRequest(string accountId,
                                                                string sdkKey,
                                                                string projectName,
                                                                string portalName)
        {
            ApiRequest apiRequest = null;
            try
            {
                if (!DataUtility.ValidateString(accountId))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PROJECTSETTING_APIEVENT_ACCOUNTID_NOT_VALID));
                }
                if (!DataUtility.ValidateString(sdkKey))
                {
                    // From the second check on, accountId is passed as a message argument; it has
                    // already passed validation at this point.
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PROJECTSETTING_APIEVENT_SDKKEY_NOT_VALID, accountId));
                }
                if (!DataUtility.ValidateString(projectName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PROJECTSETTING_APIEVENT_PROJECTNAME_NOT_VALID, accountId));
                }
                if (!DataUtility.ValidateString(portalName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PROJECTSETTING_APIEVENT_PORTALNAME_NOT_VALID, accountId));
                }
                // Unlike the tracking requests, this one takes no development-mode flag and no
                // environment or language keys.
                apiRequest = new ProjectSettingApiRequest(accountId, sdkKey, projectName, portalName);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create the Project Setting API Request. " + ex.Message);
            }
            return apiRequest;
        }

        /// <summary>
        /// Same shape as the visitor tracking method with two extra goal inputs, goalLinkName and
        /// isPrimaryGoal, which the validator also receives.
        /// </summary>
        public static ApiRequest CreateGoalTrackingApiRequest(string visitorId,
                                                              string experimentKey,
                                                              string variationKey,
                                                              string projectKey,
                                                              string goalLinkName,
                                                              bool isPrimaryGoal,
                                                              string environmentKey,
                                                              string languageKey,
                                                              string portalName,
                                                              bool isDevelopmentMode,
                                                              Dictionary<string, string> customAttributes)
        {

            ApiRequest apiRequest = null;
            try
            {
                if (!DataUtility.ValidateGoalTrackingRequest(visitorId, experimentKey, variationKey, projectKey, goalLinkName, isPrimaryGoal, environmentKey, languageKey, portalName, isDevelopmentMode))
                {
                    throw new Exception("Parameters are not valid. Unable to create the Goal Tracking API Request.");
                }
                apiRequest = new GoalTrackingApiRequest(visitorId, 
                                                        experimentKey, 
                                                        variationKey, 
                                                        projectKey, 
                                                        goalLinkName, 
                                                        isPrimaryGoal,
                                                        environmentKey, 
                                                        languageKey, 
                                                        portalName, 
                                                        isDevelopmentMode, 
                                                        customAttributes);
            }
            catch (Exception ex)
            {
                // Wrapped the same way as the other methods, so a validation failure yields a
                // doubled description of the failed request.
                throw new Exception("Unable to create the Goal Tracking API Request. " + ex.Message);
            }

            return apiRequest;
        }
    }
}
