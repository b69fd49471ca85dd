/*
 * Activates a visitor in an experiment: it runs the same checks and variation choice as
 * BucketVariation, then reports the assignment with a visitor tracking request. Activate validates
 * inputs, including the HTTP handler, finds the experiment, requires it to be running and an A/B
 * test, asks the decider for a variation, and hands the result to MakePostApiCall. That method
 * builds the request through ApiRequestFactory and sends it synchronously. Failures in Activate
 * are logged and yield null; failures while sending are logged inside MakePostApiCall and do not
 * change the returned variation.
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
    /// Contains method for initiating a call to activate 
    /// </summary>
    public class ExperimentLaunch
    {
        public static Variation Activate(string experimentName,
                                         String visitorId,
                                         Dictionary<string, string> customAttributes,
                                         HttpRequestHandler requestHandler,
                                         ProjectSettings projectSettings,
                                         VariationDecider variationDecider,
                                         EventBatchService eventBatchService)
        {
            Experiment experiment = null;
            Variation variation = null;
            string portalName = null;
            try
            {
                if (!DataUtility.ValidateString(experimentName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENTNAME_NOT_VALID));
                }

                if (!DataUtility.ValidateString(visitorId))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VISITORID_NOT_VALID));
                }

                LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage("Initiating the Activate API call for the Visitor {0} for the Experiment {1}.", visitorId, experimentName));

                // The request handler is checked up front, before any settings lookup, because the
                // send step at the end needs it.
                if (!DataUtility.ValidateObject(requestHandler))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_HTTPCLIENT_NOT_VALID));
                }

                if (!DataUtility.ValidateObject(projectSettings))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_PROJECTSETTING_NOT_VALID));
                }

                if (!DataUtility.ValidateObject(variationDecider))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VARIATIONDECIDER_NOT_VALID));
                }

                portalName = projectSettings.GetPortalName();
                if (!DataUtility.ValidateObject(portalName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_PORTALNAME_NOT_VALID));
                }

                // A lookup result that fails ValidateObject, a non-running status or a non-A/B
                // type each end the call with an error log and a null result.
                experiment = projectSettings.GetExperimentByName(experimentName);
                if (!DataUtility.ValidateObject(experiment))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENT_NOT_VALID, experimentName));
                }

                if (!(experiment.GetExperimentStatus() == ProjectSettingsConstants.ExperimentStatus.RUNNING))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENT_NOT_RUNNING, experimentName));
                }

                if (!(experiment.GetExperimentType() == ProjectSettingsConstants.ExperimentType.AB_TEST))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENT_NOT_APPLICABLE, experimentName));
                }

                variation = variationDecider.GetVariation(experiment, visitorId, customAttributes);
                if (!DataUtility.ValidateObject(variation))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VARIATION_NOT_AVAILABLE, experimentName));
                }

                // Sending happens before the success log, but a send failure is caught inside
                // MakePostApiCall, so the variation is still returned and the activation message
                // is still logged.
                MakePostApiCall(visitorId, experiment, variation, portalName, customAttributes, requestHandler);

                LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VARIATION_ACTIVATED, experimentName, variation.GetVariationName(), visitorId));
            }
            catch (Exception ex)
            {
                // Discards the variation for any failure in the try block, including one thrown by
                // the final log call after the send already went out.
                variation = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

            return variation;
        }

        /// <summary>
        /// Dereferences experiment and variation directly, so null arguments surface as an
        /// exception that the catch below logs.
        /// </summary>
        public static void MakePostApiCall(string visitorId,
                                           Experiment experiment,
                                           Variation variation,
                                           string portalName,
                                           Dictionary<string, string> customAttributes,
                                           HttpRequestHandler requestHandler)
        {
            try
            {
                ApiRequest apiRequest;

                // The experiment, project, environment and language keys and the development-mode
                // flag all come from the experiment; only the variation key comes from the
                // variation, and the portal name from the caller.
                string experimentKey = experiment.GetExperimentKey();
                string variationKey = variation.GetVariationKey();
                bool isDevelopmentMode = experiment.GetIsDevelopmentMode();
                string projectKey = experiment.GetProjectKey();
                string environmentKey = experiment.GetEnvironmentKey();
                string languageKey = experiment.GetLanguageKey();

                // Validation happens in the factory, which throws on bad values, so an invalid key
                // stops the send here.
                apiRequest = ApiRequestFactory.CreateVisitorTrackingApiRequest(visitorId,
                                                                               experimentKey,
                                                                               variationKey,
                                                                               projectKey,
                                                                               environmentKey,
                                                                               languageKey,
                                                                               portalName,
                                                                               isDevelopmentMode,
                                                                               customAttributes);

                // Sent synchronously through the caller's handler; any exception it throws is
                // logged below rather than passed up to Activate.
                requestHandler.ProcessSyncRequest(apiRequest);
            }
            catch (Exception ex)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }
        }


        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(ExperimentLaunch).FullName);

    }
}
