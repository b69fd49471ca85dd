/*
 * Holds one visitor's saved experiment assignments as a visitor id plus a JSON array of
 * experiment_key/variation_key objects, and looks up the stored variation for an experiment. The
 * three constructors fill that state from a saved JSON string, from a single key-value map, or
 * from both, merging the map's assignment into the saved array. Each constructor throws a plain
 * Exception carrying the failure message when its input is rejected. GetVariationForExperiment
 * instead logs each failure at ERROR and returns null rather than throwing from its checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using static PageSenseSDK.Constants.LoggerConstants;
using static PageSenseSDK.Constants.MessageConstants;
using static PageSenseSDK.Logging.SdkLogger;

namespace PageSenseSDK.Storage
{
    public class UserStorage
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(UserStorage).Name);
        /// <summary>
        /// Set by ValidateAndUpdateUserProfileData or by the map constructor; in the combined
        /// constructor it comes from the saved data, and the map's visitor_id must equal it.
        /// </summary>
        private string visitorId;
        private JArray userProfileArray; // 1 User can be a part of multiple experiments and several Variation Ids.

        /// <summary>
        ///  Getter for VisitorId 
        /// </summary>
        /// <returns></returns>
        public string GetVisitorId()
        {
            return visitorId;
        }
        /// <summary>
        ///  Getter for UserProfileArray 
        /// </summary>
        /// <returns></returns>

        public JArray GetUserProfileArray()
        {
            // Hands out this same JArray instance, so changes made through it alter what
            // GetVariationForExperiment reads afterwards.
            return userProfileArray;
        }

        /// <summary>
        /// Constructor to Initialise UserStorage file using SavedUserProfileData
        /// </summary>
        /// <param name="userProfileData"></param>
        public UserStorage(string userProfileData)
        {
            try
            {
                // The helper both checks and assigns visitorId and userProfileArray; false means
                // the string was empty, was not a JSON object, or lacked visitor_id or
                // experiments.
                if (!ValidateAndUpdateUserProfileData(userProfileData))
                {
                    throw new Exception(USER_PROFILE_STRING_NOT_VALID);
                }
            }
            catch (Exception exception)
            {
                // Rewraps any failure, including the one thrown just above, as a plain Exception
                // holding only the message, so callers cannot tell failures apart by type.
                throw new Exception(exception.Message);
            }

        }


        /// <summary>
        /// Constructor to Initialise UserStorage file using UserProfileMap
        /// </summary>
        /// <param name="userProfileMap"></param>
        public UserStorage(Dictionary<string, string> userProfileMap)
        {
            string visitorId, experimentKey, variationKey;

            JObject userProfileData = new JObject();

            try
            {
                // Every entry of the map must have a non-empty key and value, not just the three
                // read below; any other keys are otherwise ignored.
                if (!ValidateUserProfileMap(userProfileMap))
                {
                    throw new Exception(USER_PROFILE_HASHMAP_NOT_VALID);
                }

                visitorId = userProfileMap["visitor_id"];
                experimentKey = userProfileMap["experiment_key"];
                variationKey = userProfileMap["variation_key"];
                userProfileData["experiment_key"] = experimentKey;
                userProfileData["variation_key"] = variationKey;

                this.visitorId = visitorId;
                // The array always has exactly one element: map {visitor_id: v1, experiment_key:
                // e1, variation_key: a} gives visitorId v1 and [{experiment_key: e1,
                // variation_key: a}].
                this.userProfileArray = new JArray { userProfileData }; // Converting into an array
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }

        }


        /// <summary>
        /// Constructor to Initialise UserStorage file using SavedUserProfileData and userProfileMap
        /// </summary>
        /// <param name="savedUserProfileData"></param>
        /// <param name="userProfileMap"></param>
        public UserStorage(string savedUserProfileData, Dictionary<string, string> userProfileMap)
        {

            string visitorId, experimentKey, variationKey;

            JObject userProfileData = new JObject();

            try
            {
                // The map is checked before the saved data, so an invalid map is the failure
                // reported even when the saved string is also bad.
                if (!ValidateUserProfileMap(userProfileMap))
                {
                    throw new Exception(USER_PROFILE_HASHMAP_NOT_VALID);
                }

                // This call assigns this.visitorId and userProfileArray from the saved string
                // before the map is applied to them.
                if (!ValidateAndUpdateUserProfileData(savedUserProfileData))
                {
                    throw new Exception(USER_PROFILE_SAVEDDATA_NOT_VALID);
                }

                visitorId = userProfileMap["visitor_id"];

                // Case-sensitive comparison; a map for a different visitor is rejected rather than
                // merged.
                if (this.visitorId.Equals(visitorId))
                {
                    experimentKey = userProfileMap["experiment_key"];
                    variationKey = userProfileMap["variation_key"];
                    userProfileData["experiment_key"] = experimentKey;
                    userProfileData["variation_key"] = variationKey;
                    // ToList snapshots the matches first, because removing tokens from the JArray
                    // while enumerating it would throw; every earlier entry for the same
                    // experiment is dropped so the map's assignment replaces it, e.g. saved [e1/a,
                    // e2/b] plus map e1/c ends as [e2/b, e1/c].
                    userProfileArray.Where(item => (string)item["experiment_key"] == experimentKey).ToList().ForEach(item => item.Remove());
                    userProfileArray.Add(userProfileData);

                }
                else
                {
                    throw new Exception(USER_PROFILE_VISITORID_NOT_VALID);
                }

            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Function to fetch the corresponding variation for experiment
        /// </summary>
        /// <param name="experiment"></param>
        /// <returns></returns>
        public Entity.Variation GetVariationForExperiment(Entity.Experiment experiment)
        {

            Entity.Variation variation = null;
            string experimentKey = null;
            string variationKey = null;

            try
            {
                if (!DataUtility.ValidateObject(experiment))
                {
                    throw new Exception(USER_PROFILE_EXPERIMENT_NOT_VALID);
                }

                experimentKey = experiment.ExperimentKey;

                if (!DataUtility.ValidateString(experimentKey))
                {
                    throw new Exception(USER_PROFILE_EXPERIMENTKEY_NOT_VALID);
                }

                if (!DataUtility.ValidateJSONArray(userProfileArray))
                {
                    throw new Exception(USER_PROFILE_STRINGFORMAT_NOT_VALID);
                }

                // Each element is cast to JObject, so a non-object element throws into the catch
                // below; the first element whose experiment_key matches wins and later duplicates
                // are ignored.
                foreach (JObject item in userProfileArray)
                {
                    if (item.ContainsKey("experiment_key") && item["experiment_key"].ToString() == experimentKey)
                    {
                        variationKey = item.ContainsKey("variation_key") ? item["variation_key"].ToString() : null;
                        break;
                    }
                }

                // Fails with a null key when no element matched or the match had no variation_key,
                // and with an empty key when it was stored as empty.
                if (!DataUtility.ValidateString(variationKey))
                {
                    throw new Exception(USER_PROFILE_VARIATIONKEY_NOT_VALID);
                }

                variation = experiment.GetVariationByKey(variationKey);

            }
            catch (Exception exception)
            {
                // Every validation failure and exception ends here: it is logged at ERROR and the
                // caller receives null.
                variation = null;
                LOGGER.Log(Level.ERROR, exception.Message);
            }

            return variation;
        }


        /// <summary>
        /// Function to Validate User profile map
        /// </summary>
        /// <param name="userProfileMap"></param>
        /// <returns></returns>
        private bool ValidateUserProfileMap(Dictionary<string, string> userProfileMap)
        {
            bool flag = true;

            try
            {
                // The && chain short-circuits, so the indexer lookups only run after ContainsKey
                // has confirmed each key, and ValidateDictionary rejects null or empty maps before
                // any lookup.
                if (!(DataUtility.ValidateDictionary(userProfileMap) &&
                    userProfileMap.ContainsKey("visitor_id") && userProfileMap.ContainsKey("experiment_key") && userProfileMap.ContainsKey("variation_key") &&
                    DataUtility.ValidateString(userProfileMap["visitor_id"]) && DataUtility.ValidateString(userProfileMap["experiment_key"]) && DataUtility.ValidateString(userProfileMap["variation_key"])))
                {
                    flag = false;
                }

            }
            catch (Exception exception)
            {
                flag = false;
                LOGGER.Log(Level.ERROR, exception.Message);
            }

            return flag;

        }

        /// <summary>
        /// Function to Validate saved user profile data
        /// </summary>
        /// <param name="userProfileData"></param>
        /// <returns></returns>
        private bool ValidateAndUpdateUserProfileData(string userProfileData)
        {
            bool flag = true;

            try
            {
                if (!DataUtility.ValidateJSONString(userProfileData))
                {
                    throw new Exception(USER_PROFILE_STRING_NOT_VALID);
                }

                // Parsed a second time because ValidateJSONString only reports success and keeps
                // no parsed object.
                JObject userProfileMap = JObject.Parse(userProfileData);

                if (!(userProfileMap.ContainsKey("visitor_id") && userProfileMap.ContainsKey("experiments")))
                {
                    throw new Exception(USER_PROFILE_EXPERIMENTDETAILS_NOT_VALID);
                }

                // Assigned before the cast below; if that cast fails the method returns false with
                // visitorId already set.
                this.visitorId = userProfileMap["visitor_id"].ToString();
                // An experiments value that is not a JSON array makes this cast throw, which the
                // catch turns into a false result.
                this.userProfileArray = (JArray)userProfileMap["experiments"];

            }
            catch (Exception exception)
            {
                flag = false;
                LOGGER.Log(Level.ERROR, exception.Message);
            }

            return flag;

        }
    }
}
