/*
 * Records that a visitor reached a goal in an experiment. TrackGoal validates the inputs, finds
 * the experiment, requires it to be running and an A/B test, asks the decider for the visitor's
 * variation, and confirms the goal exists in that experiment. MakePostApiCall then builds a goal
 * tracking request through ApiRequestFactory and sends it synchronously. Nothing is returned:
 * every failure, in checks or in sending, ends in an error log, so a caller cannot tell from the
 * call whether the goal was recorded.
 */
using System;
using System.Collections.Generic;
using PageSenseSDK.Bucketing;
using PageSenseSDK.EventHandler;
using PageSenseSDK.Entity;
using PageSenseSDK.Http;
using PageSenseSDK.Logging;
using PageSenseSDK.Constants;
using PageSenseSDK.Request;
using PageSenseSDK.Settings;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Services
{
    /// <summary>
    /// Contains method for initiating a call to track a visitor's goal
    /// </summary>
    public class VisitorConversion
    {
        /// <summary>
        /// The variation is recomputed by the decider on each call rather than passed in, so the
        /// goal is attributed to whatever the decider returns for this visitor at tracking time.
        /// </summary>
        public static void TrackGoal(string experimentName,
                                     String visitorId,
                                     string goalName,
                                     Dictionary<string, string> customAttributes,
                                     HttpRequestHandler requestHandler,
                                     ProjectSettings projectSettings,
                                     VariationDecider variationDecider,
                                     EventBatchService eventBatchService)
        {
            string portalName = null;
            Experiment experiment = null;
            Variation variation = null;
            try
            {
                // The identifier checks share one message, so the log entry does not say which
                // input was missing.
                if (!DataUtility.ValidateString(goalName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_MISSING_INPUTPARAMETERS));
                }

                if (!DataUtility.ValidateString(experimentName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_MISSING_INPUTPARAMETERS));
                }

                if (!DataUtility.ValidateString(visitorId))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_MISSING_INPUTPARAMETERS));
                }

                if (!DataUtility.ValidateString(goalName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_MISSING_INPUTPARAMETERS));
                }

                // The handler, settings and decider checks all report the same project-setting
                // message, so the log does not distinguish which object was missing.
                if (!DataUtility.ValidateObject(requestHandler))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_PROJECTSETTING_NOT_VALID));
                }

                if (!DataUtility.ValidateObject(projectSettings))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_PROJECTSETTING_NOT_VALID));
                }

                if (!DataUtility.ValidateObject(variationDecider))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_PROJECTSETTING_NOT_VALID));
                }

                // This check reuses the activate message for a missing portal name.
                portalName = projectSettings.GetPortalName();
                if (!DataUtility.ValidateObject(portalName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_PORTALNAME_NOT_VALID));
                }

                experiment = projectSettings.GetExperimentByName(experimentName);
                if (!DataUtility.ValidateObject(experiment))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_EXPERIMENT_NOT_AVAILABLE, experimentName));
                }

                if (!(experiment.GetExperimentStatus() == ProjectSettingsConstants.ExperimentStatus.RUNNING))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_EXPERIMENT_NOT_RUNNING, experimentName));
                }
                if (!(experiment.GetExperimentType() == ProjectSettingsConstants.ExperimentType.AB_TEST))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_EXPERIMENT_NOT_APPLICABLE, experimentName));
                }

                // The variation is chosen before the goal check, so an unknown goal name still
                // costs a decider call.
                variation = variationDecider.GetVariation(experiment, visitorId, customAttributes);
                if (!DataUtility.ValidateObject(variation))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_GETVARIATION_VARIATION_NOT_AVAILABLE, experimentName));
                }

                // The goal must be defined on the experiment; unknown goal names stop here and no
                // request is sent.
                if (!DataUtility.ValidateObject(experiment.GetGoalByName(goalName)))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.EXPERIMENT_GOALNAME_NOT_VALID, experimentName));
                }

                // Success is logged after MakePostApiCall returns, even if the send failed,
                // because that method catches its own errors.
                MakePostApiCall(visitorId, experiment, variation, goalName, portalName, customAttributes, requestHandler);

                LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_TRACKGOAL_GOAL_COMPLETED, experimentName, goalName, visitorId));
            }
            catch (Exception ex)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }
        }


        public static void MakePostApiCall(string visitorId,
                                           Experiment experiment,
                                           Variation variation,
                                           string goalName,
                                           string portalName,
                                           Dictionary<string, string> customAttributes,
                                           HttpRequestHandler requestHandler)
        {
            ApiRequest apiRequest;
            // These defaults stay in place when the goal lookup fails, so a direct caller with an
            // unknown goal name passes a null link name and false to the factory, whose validation
            // then decides whether the request is rejected.
            string goalLinkName = null;
            bool isPrimaryGoal = false;
            try
            {
                string experimentKey = experiment.GetExperimentKey();
                string variationKey = variation.GetVariationKey();
                bool isDevelopmentMode = experiment.GetIsDevelopmentMode();
                string projectKey = experiment.GetProjectKey();
                string environmentKey = experiment.GetEnvironmentKey();
                string languageKey = experiment.GetLanguageKey();

                // Looked up again by name because only the name is passed in; TrackGoal has
                // already confirmed it exists.
                Goal goal = experiment.GetGoalByName(goalName);

                if (DataUtility.ValidateObject(goal))
                {
                    goalLinkName = goal.GetGoalLinkName();
                    isPrimaryGoal = goal.GetIsPrimaryGoal();
                }

                // Any factory exception, including its validation failure, lands in the catch
                // below and the request is not sent.
                apiRequest = ApiRequestFactory.CreateGoalTrackingApiRequest(visitorId, experimentKey, variationKey, projectKey, goalLinkName, isPrimaryGoal, environmentKey, languageKey,
                                                                            portalName, isDevelopmentMode, customAttributes);

                // Same synchronous send path as visitor activation; exceptions from it are logged
                // and not rethrown.
                requestHandler.ProcessSyncRequest(apiRequest);
            }
            catch (Exception ex)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

        }

        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(VisitorConversion).FullName);

    }
}
