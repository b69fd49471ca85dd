/*
 * Works out which variation a visitor falls into for a named experiment, without sending any
 * tracking request. The inputs are checked in a fixed order, the experiment is looked up in the
 * project settings and must be running and an A/B test, and only then is the variation decider
 * asked. Any failed check or error surfaces as a null result and an error log entry rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using PageSenseSDK.Bucketing;
using PageSenseSDK.Entity;
using PageSenseSDK.Logging;
using PageSenseSDK.Constants;
using PageSenseSDK.Settings;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Services
{
    /// <summary>
    /// Contains method for initiating a call to get Variation.
    /// </summary>
    public class BucketVariation
    {
        /// <summary>
        /// Takes experimentName and visitorId as plain strings and needs both project settings and
        /// a decider from the caller; nothing here is kept between calls.
        /// </summary>
        public static Variation GetVariation(string experimentName,
                                           String visitorId,
                                           Dictionary<string, string> customAttributes,
                                           ProjectSettings projectSettings,
                                           VariationDecider variationDecider)
        {
            Experiment experiment = null;
            Variation variation = null;
            string portalName = null;
            try
            {
                // Name and visitor id are checked before the start message is logged, so invalid
                // calls produce only the error entry.
                if (!DataUtility.ValidateString(experimentName))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENTNAME_NOT_VALID));
                }

                if (!DataUtility.ValidateString(visitorId))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VISITORID_NOT_VALID));
                }

                LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage("Initiating the Activate API call for the Visitor {0} for the Experiment {1}.", visitorId, experimentName));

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

                experiment = projectSettings.GetExperimentByName(experimentName);
                if (!DataUtility.ValidateObject(experiment))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENT_NOT_VALID, experimentName));
                }

                // Only RUNNING experiments of type AB_TEST qualify; any other status or type ends
                // with null after an error log naming the experiment.
                if (!(experiment.GetExperimentStatus() == ProjectSettingsConstants.ExperimentStatus.RUNNING))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENT_NOT_RUNNING, experimentName));
                }

                if (!(experiment.GetExperimentType() == ProjectSettingsConstants.ExperimentType.AB_TEST))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_EXPERIMENT_NOT_APPLICABLE, experimentName));
                }

                // customAttributes is forwarded unchanged; a result that fails ValidateObject is
                // treated the same as a failed check.
                variation = variationDecider.GetVariation(experiment, visitorId, customAttributes);
                if (!DataUtility.ValidateObject(variation))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VARIATION_NOT_AVAILABLE, experimentName));
                }


                LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.PAGESENSECLIENT_ACTIVATE_VARIATION_ACTIVATED, experimentName, variation.GetVariationName(), visitorId));
            }
            catch (Exception ex)
            {
                // Reset so that no partly decided variation leaks out; at this point it is either
                // already null or, if the final log call threw, a valid variation that is
                // discarded.
                variation = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

            return variation;
        }

        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(BucketVariation).FullName);



    }
}
