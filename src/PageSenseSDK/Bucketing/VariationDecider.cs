using System;
using PageSenseSDK.Constants;
using PageSenseSDK.Entity;
using PageSenseSDK.Logging;
using PageSenseSDK.Storage;
using PageSenseSDK.Utility;
using System.Collections.Generic;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Bucketing
{
    /// <summary>
    /// This class is used to decide on the variation that a visitor needs to go to. 
    /// </summary>
    public class VariationDecider
    {
        /// <summary>
        /// This may be null; then nothing is looked up or saved, and every call buckets afresh.
        /// </summary>
        private IUserStorageService userStorageService = 
            null;

        /// <summary>
        /// VariationDecider Constructor
        /// </summary>
        /// <param name="userStorageService">userStorageService value</param>
        public VariationDecider(IUserStorageService userStorageService)
        {
            this.userStorageService = userStorageService;
        }

        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(VariationDecider).Name);


        /// <summary>
        /// Returns the calculated variation or already existing variation for the given visitor for the experiment.
        /// </summary>
        /// <param name="experiment">experiment Object</param>
        /// <param name="visitorId">visitorId value</param>
        /// <param name="attributes">attributes Object</param>
        /// <returns></returns>
        public Variation GetVariation(Experiment experiment, string visitorId, Dictionary<string, string> attributes)
        {
            // The order is validate, then saved variation, then audience match, then hash, then
            // save. Every failure, including a visitor who does not qualify, is logged at ERROR
            // and gives null.
            Variation variation = null;
            List<string> messageParams = new List<string>();

            try
            {
                if (!DataUtility.ValidateObject(experiment))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.VARIATIONDECIDER_EXPERIMENT_NOT_VALID));
                }

                if (!DataUtility.ValidateString(visitorId))
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.VARIATIONDECIDER_VISITORID_NOT_VALID));
                }

                // Get an already existing variation details for the given visitor for the experiment (Through User Storage Service) - if available.
                variation = GetSavedVariation(experiment, visitorId, attributes);
                // A saved variation is returned before the audience check, so a visitor keeps it
                // even if their attributes no longer match.
                if (DataUtility.ValidateObject(variation))
                {
                    return variation;//already saved variation.
                }

                // Match the attributes with the audience profile of the experiment.
                SegmentUtility audienceMatcher = new SegmentUtility(attributes);
                if (!audienceMatcher.IsAudienceProfileMatching(experiment))
                {
                    // Throwing sends a non-qualifying visitor to the catch, which returns null.
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.VARIATIONDECIDER_VISITOR_NOT_QUALIFIED));
                }
                else
                {
                    // The visitor is qualified - Get the variation for the visitor from the base service.
                    variation = GetVariationUsingMurmurHash3(experiment, visitorId, attributes);
                    // Only a variation that was actually found is saved.
                    if(DataUtility.ValidateObject(variation) && DataUtility.ValidateObject(userStorageService))
                    {
                        // Save the variation - If user storage service is available.
                        if (SaveVariation(visitorId, variation))
                        {
                            // The visitor id goes first and the experiment name second, in the
                            // order the message parameters are supplied.
                            messageParams.Add(visitorId);
                            messageParams.Add(experiment.ExperimentName);
                            LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.VARIATIONDECIDER_VISITOR_VARIATION_SAVED, messageParams));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                variation = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

            return variation;
        }

        /// <summary>
        /// Returns already existing variation details of the experiment for the given visitor.
        /// </summary>
        /// <param name="experiment">Experiment Object</param>
        /// <param name="visitorId">visitorId value</param>
        /// <param name="attributes">Attributes Object</param>
        /// <returns></returns>
        public Variation GetSavedVariation(Experiment experiment, string visitorId, Dictionary<string, string> attributes)
        {
            // Errors give null, so GetVariation falls through to fresh bucketing instead of
            // failing.
            Variation variation = null;
            UserStorage userStorage = null;
            string userStorageData = null;

            try
            {
                if (DataUtility.ValidateObject(userStorageService))
                {
                    // Get the user profile from the user storage service.
                    userStorageData = userStorageService.LookUp(visitorId);
                    if (DataUtility.ValidateString(userStorageData))
                    {
                        userStorage = new UserStorage(userStorageData);
                        variation = userStorage?.GetVariationForExperiment(experiment);
                    }
                }
            }
            catch (Exception ex)
            {
                variation = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

            return variation;
        }

        /// <summary>
        /// Returns the variation for the given visitor for the experiment.
        /// </summary>
        /// <param name="experiment">Experiment Object</param>
        /// <param name="visitorId">visitorId value</param>
        /// <param name="attributes">Attributes Object</param>
        /// <returns>Variation Object</returns>
        private Variation GetVariationUsingMurmurHash3(Experiment experiment, string visitorId, Dictionary<string, string> attributes)
        {
            Variation variation = null;
            long visitorHashValue = 0;
            
            try
            {
                // Both calls catch and log their own errors. A hashing failure yields 0, which
                // matches no range, so the result is null.
                visitorHashValue = BucketingService.GetVisitorHashValueForExperiment(experiment, visitorId);
                variation = BucketingService.GetBucketedVariationForExperiment(experiment, visitorHashValue);
            }
            catch (Exception ex)
            {
                variation = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }

            return variation;
        }

        /// <summary>
        /// Save the variation for the given visitor for the given experiment.
        /// </summary>
        /// <param name="visitorId">visitorId value</param>
        /// <param name="variation">Variation Object</param>
        /// <returns>true when the user storage service saved the variation</returns>
        private bool SaveVariation(string visitorId, Variation variation)
        {
            UserStorage userStorage = null;
            string userStorageData = null;
            Dictionary<string, string> userData = new Dictionary<string, string>();

            try
            {
                if (DataUtility.ValidateObject(userStorageService))
                { // user storage service is available.
                    // Get the existing user data from the user storage service.
                    userStorageData = userStorageService.LookUp(visitorId);

                    // Update the user storage with variation details of the user.
                    if (DataUtility.ValidateObject(variation))
                    {
                        // These keys are the field names of the stored entry.
                        userData["visitor_id"] = visitorId;
                        userData["experiment_key"] = variation.GetExperimentKey();
                        userData["variation_key"] = variation.GetVariationKey();

                        if (DataUtility.ValidateString(userStorageData))
                        {
                            userStorage = new UserStorage(userStorageData, userData);
                        }
                        else
                        {
                            userStorage = new UserStorage(userData);
                        }

                        if(DataUtility.ValidateObject(userStorage))
                        {
                            // Save the variation for a visitor with the help of the user storage service.
                            userStorageService.Save(userStorage);
                            // This is true only once Save returns without throwing. A throwing
                            // Save is logged and gives false, and GetVariation still returns the
                            // variation.
                            return true;
                        }
                        else
                        {
                            throw new Exception(MessageFactory.GetMessage(MessageConstants.VARIATIONDECIDER_USERPROFILE_NOT_VALID));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }
            // This is also false when there is no storage service or no variation.
            return false;
        }
    }
}
