using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using static PageSenseSDK.Logging.SdkLogger;
using PageSenseSDK.Logging;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using static PageSenseSDK.Constants.LoggerConstants;
using static PageSenseSDK.Constants.MessageConstants;

namespace PageSenseSDK.Utility
{
    /// <summary>
    /// Static checks shared by the SDK. The simple checks return false for bad input instead of
    /// throwing. The composite checks test every listed field and pass only when none failed.
    /// </summary>
    public class DataUtility
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(DataUtility).FullName);

        /// <summary>
        /// Function to validate a int value
        /// </summary>
        /// <param name="variable">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateInt(int variable)
        {
            // Zero is valid; only negative values fail.
            if (variable < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to validate a long value
        /// </summary>
        /// <param name="variable">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateLong(long variable)
        {
            // Zero is valid; only negative values fail.
            if (variable < 0)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Function to validate a string value
        /// </summary>
        /// <param name="variable">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateString(string variable)
        {
            // Null and "" fail. Whitespace such as "  " passes, unlike ValidateObject and
            // ValidateArrayList, which trim.
            if (variable == null)
            {
                return false;
            }

            if (variable.Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function to validate a boolean value
        /// </summary>
        /// <param name="variable">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateBoolean(object variable)
        {
            // Fails for null and for anything that does not equal a boxed true or false. The
            // string "true" fails, because string.Equals(object) with a bool is false.
            if (variable == null)
            {
                return false;
            }
            if (variable.Equals(false) || variable.Equals(true))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Function to validate a object
        /// </summary>
        /// <param name="variable">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateObject(object variable)
        {
            if (variable == null)
            {
                return false;
            }
            // The ToString text is trimmed, so an object whose text is empty or whitespace only is
            // rejected.
            if (variable.ToString().Trim().Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to validate percentage value
        /// </summary>
        /// <param name="variable">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidatePercent(int variable)
        {
            // Both ends are inclusive: 0 and 100 pass, while -1 and 101 fail.
            if (variable < 0 || variable > 100)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to validate a List value
        /// </summary>
        /// <param name="arrayList">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateArrayList(List<string> arrayList)
        {
            bool flag = true;

            // A null list, an empty list, or any null or whitespace-only entry fails. For example,
            // {"a", " "} fails. Scanning stops at the first bad entry.
            if (arrayList == null)
            {
                return false;
            }

            if (arrayList.Count == 0)
            {
                return false;
            }

            foreach (string arrayListEntry in arrayList)
            {
                if (arrayListEntry == null)
                {
                    flag = false;
                    break;
                }

                if (arrayListEntry.Trim().Length == 0)
                {
                    flag = false;
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// Function to validate a dictionary value
        /// </summary>
        /// <param name="dataMap">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateDictionary(Dictionary<string, string> dataMap)
        {
            bool flag = true;

            // A null or empty map fails. Keys and values are checked only for null and zero
            // length, so a value of " " passes.
            if (dataMap == null)
            {
                return false;
            }

            if (dataMap.Count == 0)
            {
                return false;
            }

            foreach (KeyValuePair<string, string> dataEntry in dataMap)
            {
                if (dataEntry.Key == null || dataEntry.Value == null)
                {
                    flag = false;
                    break;
                }

                if (dataEntry.Key.Length == 0 || dataEntry.Value.Length == 0)
                {
                    flag = false;
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// Function to validate a string into JSON
        /// </summary>
        /// <param name="jsonString">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateJSONString(string jsonString)
        {
            bool flag = true;

            try
            {
                // Null and empty strings fail before any parsing.
                if (!ValidateString(jsonString))
                {
                    flag = false;
                }
                else
                {
                    // JObject.Parse throws for input that is not a single JSON object, such as
                    // "[1,2]" or "abc". The exception is logged and the result is false.
                    JObject jsonObject = JObject.Parse(jsonString);
                    if (!ValidateJSONObject(jsonObject))
                    {
                        flag = false;
                    }
                }
            }
            catch (Exception e)
            {
                flag = false;
                LOGGER.Log(Level.ERROR, e.Message);
            }
            return flag;
        }

        /// <summary>
        ///  Function to validate the JSONObject
        /// </summary>
        /// <param name="jsonObject">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateJSONObject(JObject jsonObject)
        {
            if (jsonObject == null)
            {
                return false;
            }
            // An empty object still passes: "{}" has text of length 2.
            if (jsonObject.ToString().Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///  Function to validate the JSONArray
        /// </summary>
        /// <param name="jsonArray">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateJSONArray(JArray jsonArray)
        {
            if (jsonArray == null)
            {
                return false;
            }
            // Unlike the object check, an empty array fails: a count of 0 is rejected.
            if (jsonArray.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to Validate whether project is valid or not
        /// </summary>
        /// <param name="projectKey">Variable to be validated</param>
        /// <param name="projectName">Variable to be validated</param>
        /// <param name="projectLinkName">Variable to be validated</param>
        /// <param name="portalName">Variable to be validated</param>
        /// <param name="sdkAccountId">Variable to be validated</param>
        /// <param name="sdkKey">Variable to be validated</param>
        /// <param name="sdkVersionNumber">Variable to be validated</param>
        /// <param name="sdkLanguage">Variable to be validated</param>
        /// <param name="sdkEnvironment">Variable to be validated</param>
        /// <param name="projectSettingString">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateProject(string projectKey, string projectName, string projectLinkName, string portalName, string sdkAccountId, string sdkKey, string sdkVersionNumber, string sdkLanguage, string sdkEnvironment, string projectSettingString)
        {
            // Failing field names are gathered, but only whether the list is empty decides the
            // result. Only the fields tested below count.
            List<string> inValidRows = new List<string>();

            if (!ValidateString(projectKey))
            {
                inValidRows.Add("project_key");
            }

            if (!ValidateString(projectName))
            {
                inValidRows.Add("project_name");
            }

            if (!ValidateString(projectLinkName))
            {
                inValidRows.Add("project_link_name");
            }

            if (!ValidateString(portalName))
            {
                inValidRows.Add("portal_name");
            }

            if (!ValidateString(sdkAccountId))
            {
                inValidRows.Add("sdk_account_id");
            }

            if (!ValidateString(sdkKey))
            {
                inValidRows.Add("sdk_key");
            }

            if (!ValidateString(sdkLanguage))
            {
                inValidRows.Add("sdk_language");
            }

            if (!ValidateString(sdkEnvironment))
            {
                inValidRows.Add("sdk_environment");
            }


            if (!ValidateString(projectSettingString))
            {
                inValidRows.Add("project_setting_string");
            }


            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Function to Validate whether experiment is valid or not
        /// </summary>
        /// <param name="projectKey">Variable to be validated</param>
        /// <param name="projectName">Variable to be validated</param>
        /// <param name="experimentKey">Variable to be validated</param>
        /// <param name="experimentName">Variable to be validated</param>
        /// <param name="experimentLinkName">Variable to be validated</param>
        /// <param name="experimentType">Variable to be validated</param>
        /// <param name="experimentStatus">Variable to be validated</param>
        /// <param name="permittedTraffic">Variable to be validated</param>
        /// <param name="isDevelopmentMode">Variable to be validated</param>
        /// <param name="environmentKey">Variable to be validated</param>
        /// <param name="environmentName">Variable to be validated</param>
        /// <param name="languageKey">Variable to be validated</param>
        /// <param name="languageName">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateExperiment(string projectKey, string projectName, string experimentKey, string experimentName, string experimentLinkName, int experimentType, int experimentStatus,
                                int permittedTraffic, bool isDevelopmentMode, string environmentKey, string environmentName, string languageKey, string languageName)
        {
            // Failing field names are gathered, but only whether the list is empty decides the
            // result.
            List<string> inValidRows = new List<string>();

            if (!ValidateString(projectKey))
            {
                inValidRows.Add("project_key");
            }

            if (!ValidateString(projectName))
            {
                inValidRows.Add("project_name");
            }

            if (!ValidateString(experimentKey))
            {
                inValidRows.Add("experiment_key");
            }

            if (!ValidateString(experimentName))
            {
                inValidRows.Add("experiment_name");
            }

            if (!ValidateString(experimentLinkName))
            {
                inValidRows.Add("experiment_link_name");
            }

            // Type and status only need to be zero or more. Permitted traffic must lie from 0 to
            // 100 inclusive.
            if (!ValidateInt(experimentType))
            {
                inValidRows.Add("experiment_type");
            }

            if (!ValidateInt(experimentStatus))
            {
                inValidRows.Add("experiment_status");
            }

            if (!ValidatePercent(permittedTraffic))
            {
                inValidRows.Add("permitted_traffic");
            }

            if (!ValidateBoolean(isDevelopmentMode))
            {
                inValidRows.Add("is_development_mode");
            }

            if (!ValidateString(environmentKey))
            {
                inValidRows.Add("environment_key");
            }

            if (!ValidateString(environmentName))
            {
                inValidRows.Add("environment_name");
            }

            if (!ValidateString(languageKey))
            {
                inValidRows.Add("language_key");
            }

            if (!ValidateString(languageName))
            {
                inValidRows.Add("language_name");
            }

            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Function to Validate whether variation is valid or not
        /// </summary>
        /// <param name="variationKey">Variable to be validated</param>
        /// <param name="variationName">Variable to be validated</param>
        /// <param name="variationLinkName">Variable to be validated</param>
        /// <param name="trafficDistribution">Variable to be validated</param>
        /// <param name="experimentKey">Variable to be validated</param>
        /// <param name="experimentName">Variable to be validated</param>
        /// <param name="isOriginal">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateVariation(string variationKey, string variationName, string variationLinkName, int trafficDistribution,
                                                    string experimentKey, string experimentName, bool isOriginal)
        {
            // Failing field names are gathered, but only whether the list is empty decides the
            // result.
            List<string> inValidRows = new List<string>();


            if (!ValidateString(variationKey))
            {
                inValidRows.Add("variation_key");
            }

            if (!ValidateString(variationName))
            {
                inValidRows.Add("variation_name");
            }

            if (!ValidateString(variationLinkName))
            {
                inValidRows.Add("variation_link_name");
            }

            // The traffic share of this one variation must be 0 to 100 inclusive.
            if (!ValidatePercent(trafficDistribution))
            {
                inValidRows.Add("traffic_distribution");
            }

            if (!ValidateString(experimentKey))
            {
                inValidRows.Add("experiment_key");
            }

            if (!ValidateString(experimentName))
            {
                inValidRows.Add("experiment_name");
            }

            if (!ValidateBoolean(isOriginal))
            {
                inValidRows.Add("is_original");
            }


            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Function to Validate whether audience is valid or not
        /// </summary>
        /// <param name="audienceName">Variable to be validated</param>
        /// <param name="audienceLinkName">Variable to be validated</param>
        /// <param name="audienceConditionJSON">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateAudience(string audienceName, string audienceLinkName, JObject audienceConditionJSON)
        {
            List<string> inValidRows = new List<string>();

            if (!ValidateString(audienceName))
            {
                inValidRows.Add("audience_name");
            }

            if (!ValidateString(audienceLinkName))
            {
                inValidRows.Add("audience_link_name");
            }

            // This uses the JSON object check, so an empty condition object {} passes.
            if (!ValidateJSONObject(audienceConditionJSON))
            {
                inValidRows.Add("audience_condition");
            }


            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Function to Validate whether goal is valid or not
        /// </summary>
        /// <param name="goalName">Variable to be validated</param>
        /// <param name="goalLinkName">Variable to be validated</param>
        /// <param name="goalType">Variable to be validated</param>
        /// <param name="isPrimaryGoal">Variable to be validated</param>
        /// <returns></returns>
        public static bool ValidateGoal(string goalName, string goalLinkName, int goalType, bool isPrimaryGoal)
        {
            List<string> inValidRows = new List<string>();

            if (!ValidateString(goalName))
            {
                inValidRows.Add("goal_name");
            }

            if (!ValidateString(goalLinkName))
            {
                inValidRows.Add("goal_link_name");
            }

            // Any goal type of zero or more passes.
            if (!ValidateInt(goalType))
            {
                inValidRows.Add("goal_type");
            }

            if (!ValidateBoolean(isPrimaryGoal))
            {
                inValidRows.Add("is_primary_goal");
            }

            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        ///  Function to convert a object array into a string
        /// </summary>
        /// <param name="objects">Variable to be converted into a string</param>
        /// <returns></returns>
        public static string ConvertArrayToString(List<Object> objects)
        {
            // Entries are appended back to back with no separator: "a" and "b" give "ab". An entry
            // whose text is null adds nothing.
            string text = "";
            StringBuilder objectsString = new StringBuilder();

            try
            {
                // A null list or a null entry throws inside the try. It is logged, and the method
                // returns null instead of partial text.
                foreach (object instance in objects)
                {
                    if (instance is Entity.Experiment)
                    {
                        Entity.Experiment experiment = (Entity.Experiment)instance;
                        text = experiment.ToString();
                        if (text != null)
                            objectsString.Append(text);
                    }
                    else if (instance is Entity.Variation)
                    {
                        Entity.Variation variation = (Entity.Variation)instance;
                        text = variation.ToString();
                        if (text != null)
                            objectsString.Append(text);
                    }
                    else if (instance is Entity.Audience)
                    {
                        Entity.Audience audience = (Entity.Audience)instance;
                        text = audience.ToString();
                        if (text != null)
                            objectsString.Append(text);
                    }
                    else if (instance is Entity.Goal)
                    {
                        Entity.Goal goal = (Entity.Goal)instance;
                        text = goal.ToString();
                        if (text != null)
                            objectsString.Append(text);
                    }
                    else
                    {
                        text = instance.ToString();
                        if (text != null)
                            objectsString.Append(text);
                    }
                }
            }


            catch (Exception e)
            {
                // Dropping the builder makes any failure return null, not the text built before
                // it.
                objectsString = null;
                LOGGER.Log(Level.ERROR, e.Message);
            }
            return objectsString == null ? null : objectsString.ToString();

        }

        /// <summary>
        /// Function to convert a dictionary into a string
        /// </summary>
        /// <param name="dataMap">Variable to be converted</param>
        /// <returns></returns>
        public static string ConvertDictionaryToString(Dictionary<string, object> dataMap)
        {
            // Only the values are written, in the dictionary's enumeration order, with no
            // separator. Keys never appear in the result.
            string text = "";
            StringBuilder objectString = new StringBuilder();

            try
            {
                // A null map or a null value throws inside the try, so the method returns null.
                foreach (KeyValuePair<string, object> instance in dataMap)
                {
                    object value = instance.Value;
                    if (value is Entity.Experiment)
                    {
                        Entity.Experiment experiment = value as Entity.Experiment;
                        text = experiment.ToString();
                        if (text != null)
                            objectString.Append(text);
                    }
                    else if (value is Entity.Variation)
                    {
                        Entity.Variation variation = value as Entity.Variation;
                        text = variation.ToString();
                        if (text != null)
                            objectString.Append(text);
                    }
                    else if (value is Entity.Audience)
                    {
                        Entity.Audience audience = value as Entity.Audience;
                        text = audience.ToString();
                        if (text != null)
                            objectString.Append(text);
                    }
                    else if (value is Entity.Goal)
                    {
                        Entity.Goal goal = value as Entity.Goal;
                        text = goal.ToString();
                        if (text != null)
                            objectString.Append(text);
                    }
                    else
                    {
                        text = value.ToString();
                        if (text != null)
                            objectString.Append(text);
                    }
                }
            }

            catch (Exception e)
            {
                objectString = null;
                LOGGER.Log(Level.ERROR, e.Message);
            }
            return objectString == null ? null : objectString.ToString();

        }

        /// <summary>
        /// Function to Validate whether the given visitor tracking request is valid or not
        /// </summary>
        /// <param name="visitorId"></param>
        /// <param name="experimentKey"></param>
        /// <param name="variationKey"></param>
        /// <param name="projectKey"></param>
        /// <param name="environmentKey"></param>
        /// <param name="languageKey"></param>
        /// <param name="portalName"></param>
        /// <param name="isDevelopmentMode"></param>
        /// <returns></returns>
        public static bool ValidateVisitorTrackingRequest(string visitorId, string experimentKey, string variationKey, string projectKey, string environmentKey, string languageKey, string portalName, bool isDevelopmentMode)
        {
            // Every key, the portal name and the visitor id must be non-empty. Whitespace-only
            // values still pass.
            List<string> inValidRows = new List<string>();

            if (!ValidateString(visitorId))
            {
                inValidRows.Add("visitor_id");
            }

            if (!ValidateString(experimentKey))
            {
                inValidRows.Add("experiment_key");
            }

            if (!ValidateString(variationKey))
            {
                inValidRows.Add("variation_key");
            }

            if (!ValidateString(projectKey))
            {
                inValidRows.Add("project_key");
            }

            if (!ValidateString(environmentKey))
            {
                inValidRows.Add("environment_key");
            }

            if (!ValidateString(languageKey))
            {
                inValidRows.Add("language_key");
            }

            if (!ValidateString(portalName))
            {
                inValidRows.Add("portal_name");
            }

            if (!ValidateBoolean(isDevelopmentMode))
            {
                inValidRows.Add("is_development_mode");
            }

            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function to Validate whether the given goal tracking request is valid or not
        /// </summary>
        /// <param name="visitorId"></param>
        /// <param name="experimentKey"></param>
        /// <param name="variationKey"></param>
        /// <param name="projectKey"></param>
        /// <param name="goalLinkName"></param>
        /// <param name="isPrimaryGoal"></param>
        /// <param name="environmentKey"></param>
        /// <param name="languageKey"></param>
        /// <param name="portalName"></param>
        /// <param name="isDevelopmentMode"></param>
        /// <returns></returns>
        public static bool ValidateGoalTrackingRequest(string visitorId, string experimentKey, string variationKey, string projectKey, string goalLinkName, bool isPrimaryGoal, string environmentKey, string languageKey, string portalName, bool isDevelopmentMode)
        {
            // Same rule as the visitor tracking check, with the goal link name and the
            // primary-goal flag added.
            List<string> inValidRows = new List<string>();


            if (!ValidateString(visitorId))
            {
                inValidRows.Add("visitor_id");
            }

            if (!ValidateString(experimentKey))
            {
                inValidRows.Add("experiment_key");
            }

            if (!ValidateString(variationKey))
            {
                inValidRows.Add("variation_key");
            }

            if (!ValidateString(projectKey))
            {
                inValidRows.Add("project_key");
            }

            if (!ValidateString(goalLinkName))
            {
                inValidRows.Add("goal_link_name");
            }

            if (!ValidateBoolean(isPrimaryGoal))
            {
                inValidRows.Add("is_primary_goal");
            }


            if (!ValidateString(environmentKey))
            {
                inValidRows.Add("environment_key");
            }

            if (!ValidateString(languageKey))
            {
                inValidRows.Add("language_key");
            }

            if (!ValidateString(portalName))
            {
                inValidRows.Add("portal_name");
            }

            if (!ValidateBoolean(isDevelopmentMode))
            {
                inValidRows.Add("is_development_mode");
            }

            if (inValidRows.Count != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function to validate whether the given project setting parameters are valid or not
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="sdkKey"></param>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public static bool ValidateProjectSettingParameters(string accountId, string sdkKey, string projectName)
        {
            List<string> inValidRow = new List<string>();

            if (!ValidateString(accountId))
            {
                inValidRow.Add("sdk_account_id");
            }

            if (!ValidateString(sdkKey))
            {
                inValidRow.Add("sdk_key");
            }

            if (!ValidateString(projectName))
            {
                inValidRow.Add("project_name");
            }


            // Same rule as the other composite checks, written the other way round: true only when
            // no field failed.
            if (inValidRow.Count == 0)
            {
                return true;
            }
            return false;
        }
    }
}
