/*
 * Turns project-settings JSON text into a ProjectSettings object holding maps of experiments,
 * audiences and goals. ParseProjectSettingData reads the first entry of the projectsettings array
 * and builds the audience and goal maps first. It then parses each experiment, which looks up its
 * audiences and goals in those maps by link name. Every field is read through GetValue, which
 * records absent, null or unconvertible keys in MissingFields instead of throwing; once all
 * parsing is done, any recorded key fails the whole parse. The helper parsers wrap their errors in
 * plain exceptions, and ParseProjectSettingData catches them, logs them and returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PageSenseSDK.Bucketing;
using PageSenseSDK.Constants;
using PageSenseSDK.Entity;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Settings
{
    public class ProjectSettingParser
    {
         private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(ProjectSettingParser).FullName);
         private string ProjectSettingData;
         /// <summary>
         /// Keys that GetValue could not read, in the order they were met. Only the string
         /// constructor creates this list and nothing clears it, so a second parse on the same
         /// instance still sees the first parse's keys.
         /// </summary>
         private List<string> MissingFields;

        /// <summary>
        /// Leaves both the data and MissingFields null.
        /// </summary>
        public ProjectSettingParser()
        {
        }

        public ProjectSettingParser(string projectSettingData)
        {
            ProjectSettingData = projectSettingData;
            MissingFields = new List<string>();
        }

        public string GetProjectSettingData()
        {
            return ProjectSettingData;
        }

        public List<string> GetMissingFields()
        {
            return MissingFields;
        }

        /// <summary>
        /// Returns the parsed settings, or null after a SEVERE log on any failure. Failures include
        /// malformed JSON, a missing or empty projectsettings array, an audiences, goals or
        /// experiments array that fails DataUtility.ValidateJSONArray, an unknown audience or goal
        /// link, a duplicate map key, or any field recorded as missing. The raw input is stored in
        /// the result so that ProjectSettingManager can compare later fetches against it.
        /// </summary>
        public ProjectSettings ParseProjectSettingData()
        {
            string projectKey = null;
            string projectName = null;
            string projectLinkName = null;
            string portalName = null;
            string sdkAccountId = null;
            string sdkKey = null;
            string sdkVersionNumber = null;
            string sdkLanguage = null;
            string sdkEnvironment = null;
            ProjectSettings projectSettings = null;
            Dictionary<string, Goal> goalsMap = new Dictionary<string, Goal>();
            Dictionary<string, Experiment> experiments = new Dictionary<string, Experiment>();
            Dictionary<string, Audience> audienceMap = new Dictionary<string, Audience>();

            try
            {
                //Tell Json.NET to read the Raw JSON data
                JObject projectSettingsJSON = JObject.Parse(ProjectSettingData);

                //Get array of JSONOBject in root using indexer
                JArray projectSettingJSONArray = GetValue<JArray>(projectSettingsJSON, "projectsettings");

                //Get project json data
                JObject projectJSON = projectSettingJSONArray[0] as JObject;

                //Get Project details
                projectKey = GetValue<string>(projectJSON, "project_key");
                projectName = GetValue<string>(projectJSON, "project_name");
                projectLinkName = GetValue<string>(projectJSON, "project_link_name");
                portalName = GetValue<string>(projectJSON, "portal_name");
                // These strings are not checked here. A missing one is only recorded in
                // MissingFields and fails the parse at the end.
                sdkAccountId = GetValue<string>(projectJSON, "sdk_account_id");
                sdkKey = GetValue<String>(projectJSON, "sdk_key");
                sdkVersionNumber = GetValue<string>(projectJSON, "sdk_version");
                sdkLanguage = GetValue<string>(projectJSON, "sdk_language");
                sdkEnvironment = GetValue<string>(projectJSON, "sdk_environment");

                //Get Audience List and Create Audience Map
                JArray audiencesJSONArray = GetValue<JArray>(projectJSON, AudienceConstants.AUDIENCE_PLURAL);
                // Audiences and goals must be parsed before experiments, because
                // ParseExperimentJSON resolves each experiment's references against these two
                // maps.
                if (DataUtility.ValidateJSONArray(audiencesJSONArray))
                {
                    audienceMap = ParseAudienceJSON(audiencesJSONArray);
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_PROJECT_AUDIENCE_NOT_AVAILABLE)); 
                }

                //Get Goal List and Create Goal Map
                JArray goalsJSONArray = GetValue<JArray>(projectJSON, GoalConstants.GOAL_PLURAL);
                if(DataUtility.ValidateJSONArray(goalsJSONArray))
                {
                    goalsMap = ParseGoalJSON(goalsJSONArray);
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_PROJECT_GOAL_NOT_AVAILABLE));

                }
                //Get Experiment List and Create Experiment List
                JArray experimentsJSONArray = GetValue<JArray>(projectJSON, "experiments");

                if(DataUtility.ValidateJSONArray(experimentsJSONArray))
                {
                    foreach (JObject experimentJSON in experimentsJSONArray)
                    {
                        Experiment experiment = ParseExperimentJSON(projectKey, projectName, experimentJSON, audienceMap, goalsMap);
                        // Experiments are keyed by name, the key that
                        // ProjectSettings.GetExperimentByName looks up. Two experiments with the
                        // same name make Add throw, and the whole parse then returns null.
                        experiments.Add(experiment.GetExperimentName(),experiment);
                    }
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_PROJECT_EXPERIMENT_NOT_AVAILABLE));

                }
                
                // Checked only after everything else, so the error lists every missing key at
                // once, for example [sdk_key, variation_name].
                if (MissingFields.Count > 0)
                {
                    throw new Exception(BuildErrorMessage(MissingFields));
                }

                // ProjectSettings validates the scalar fields and throws when they fail; the catch
                // below turns that into a null result.
                projectSettings = new ProjectSettings(projectKey,
                    projectName, projectLinkName,
                    portalName, sdkAccountId,
                    sdkKey, sdkVersionNumber,
                    sdkLanguage, sdkEnvironment,
                    ProjectSettingData, experiments,
                    audienceMap, goalsMap);

            }
            catch (Exception e)
            {
                projectSettings = null;
                LOGGER.Log(LoggerConstants.Level.SEVERE, e.Message);
            }
            return projectSettings;
        }

        /// <summary>
        /// Builds one experiment with its variations, audiences and goals, and rethrows any problem
        /// as a plain exception with the same message. Scalar fields read before the try become 0,
        /// false or null when absent, and are reported only through MissingFields.
        /// </summary>
        private Experiment ParseExperimentJSON(string projectKey, string projectName, JObject experimentJSON, Dictionary<string, Audience> audiencesMap, Dictionary<string, Goal> goalsMap)
        {
            Experiment experiment = null;
            Variation variation = null;
            int size = 0;

            string experimentKey = GetValue<string>(experimentJSON, ExperimentConstants.EXPERIMENT_KEY);
            string experimentName = GetValue<string>(experimentJSON, ExperimentConstants.EXPERIMENT_NAME);
            string experimentLinkName = GetValue<string>(experimentJSON, ExperimentConstants.EXPERIMENT_LINK_NAME);
            int experimentType = GetValue<int>(experimentJSON, ExperimentConstants.EXPERIMENT_TYPE);
            int experimentStatus = GetValue<int> (experimentJSON, ExperimentConstants.EXPERIMENT_STATUS);
            int permittedTraffic = GetValue<int>(experimentJSON, ExperimentConstants.PERMITTED_TRAFFIC);
            Boolean isDevelopmentMode = GetValue<Boolean>(experimentJSON, ExperimentConstants.IS_DEVELOPMENT_MODE);
            string languageKey = GetValue<string>(experimentJSON, ExperimentConstants.LANGUAGE_KEY);
            string languageName = GetValue<string>(experimentJSON, ExperimentConstants.LANGUAGE_NAME);
            string environmentKey = GetValue<string>(experimentJSON, ExperimentConstants.ENVIRONMENT_KEY);
            string environmentName = GetValue<string>(experimentJSON, ExperimentConstants.ENVIRONMENT_NAME);
            //Create Goal List, Variation List & Audience List and Assign to Experiment
            List<Goal> goals = new List<Goal>();
            List<Variation> variations = new List<Variation>();
            List<Audience> audiences = new List<Audience>();

            try
            {
                //Parse Variation JSON and Create Variation List and Assign to Experiment
                JArray variationsJSONArray = GetValue<JArray>(experimentJSON, "variations");

                if (DataUtility.ValidateJSONArray(variationsJSONArray))
                {
                    variations = ParseVariationJSON(experimentKey, experimentName, variationsJSONArray);
                    // Sorting by variation key fixes the order in which hash ranges are handed
                    // out. The same data therefore gives the same ranges on every parse, whatever
                    // order the JSON lists the variations in.
                    variations.Sort((a, b) => a.GetVariationKey().CompareTo(b.GetVariationKey()));

                    long tempStartRange = 0;
                    size = variations.Count;
                    for (int i = 0; i < size; i++)
                    {
                        variation = variations[i];

                        int variationTrafficDistribution = variation.GetTrafficDistribution();

                        // Share of the whole hash space open to this experiment, rounded down. For
                        // example, permittedTraffic 50 gives half of
                        // BucketingService.MAX_HASH_VALUE.
                        long trafficRange = ((BucketingService.MAX_HASH_VALUE * permittedTraffic) / 100);

                        // This variation's slice of that share, rounded down by integer division.
                        long varHashRange = (trafficRange * variationTrafficDistribution) / 100;

                        long hashStartRange = tempStartRange + 1;

                        // Ranges start at 1 and follow on from each other. The last variation
                        // always ends exactly at trafficRange, so rounding losses go to it, and
                        // hash values above trafficRange fall in no range. With trafficRange 1000
                        // and distributions 30 and 70 this gives 1–300 and 301–1000. With
                        // trafficRange 999 and 33, 33, 34 it gives 1–329, 330–658 and 659–999.
                        long hashEndRange = (i == (size - 1)) ? trafficRange : tempStartRange + varHashRange;

                        variation.SetHashValueRange(hashStartRange, hashEndRange);

                        // Advances by the unadjusted slice size, so the next range begins right
                        // after this one.
                        tempStartRange = tempStartRange + varHashRange;

                    }
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_EXPERIMENT_VARIATION_NOT_AVAILABLE));

                }
                //Get Experiment JSON Array , Create Target Audience and Add it to Experiment
                JArray audiencesJSONArray = GetValue<JArray>(experimentJSON, AudienceConstants.AUDIENCE_PLURAL);

                if (DataUtility.ValidateJSONArray(audiencesJSONArray))
                {
                    foreach (JObject audienceLinkName in audiencesJSONArray)
                    {
                        // A missing link-name key makes the indexer return null, and ToString then
                        // throws. A link absent from audiencesMap makes the dictionary indexer
                        // throw KeyNotFoundException. Either way the catch below fails the
                        // experiment.
                        String audLinkName = audienceLinkName[AudienceConstants.AUDIENCE_LINK_NAME].ToString();
                        Audience audience = audiencesMap[audLinkName];
                        audiences.Add(audience);
                    }
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_EXPERIMENT_AUDIENCE_NOT_AVAILABLE));

                }

                //Get Experiment JSON Array, Create Goal & Add it to Experiment
                JArray experimentGoalJSONArray = GetValue<JArray>(experimentJSON, GoalConstants.GOAL_PLURAL); 

                if (DataUtility.ValidateJSONArray(experimentGoalJSONArray))
                {
                    foreach (JObject experimentGoal in experimentGoalJSONArray)
                    {
                        Goal goal = null;
                        string goalLinkName = GetValue<string>(experimentGoal, GoalConstants.GOAL_LINK_NAME);
                        Boolean isPrimaryGoal = GetValue<Boolean>(experimentGoal, GoalConstants.IS_PRIMARY_GOAL);

                        // A null link name makes ContainsKey throw, and an unknown one throws the
                        // goal-not-available error; either way the experiment fails.
                        if (goalsMap.ContainsKey(goalLinkName))
                        {
                            Goal templateGoal = goalsMap[goalLinkName];
                            // A fresh Goal per experiment carries that experiment's primary flag
                            // and leaves the shared template in goalsMap unchanged.
                            goal = new Goal(templateGoal.GetGoalName(), templateGoal.GetGoalLinkName(), templateGoal.GetGoalType(), isPrimaryGoal);
                        }
                        else
                        {
                            throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_EXPERIMENT_GOAL_NOT_AVAILABLE));
                        }
                        if (DataUtility.ValidateObject(goal))
                        {
                            goals.Add(goal);
                        }
                        else
                        {
                            throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_EXPERIMENT_GOAL_NOT_AVAILABLE));

                        }

                    }

                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGPARSER_EXPERIMENT_GOAL_NOT_AVAILABLE));

                }

                experiment = new Experiment(projectKey, projectName,
                    experimentKey, experimentName,
                    experimentLinkName, experimentType,
                    experimentStatus, permittedTraffic,
                    isDevelopmentMode, environmentKey,
                    environmentName,
                    languageKey, languageName,
                    variations, audiences, goals);
            }
            catch (Exception e)
            {
                // Keeps only the message and drops the original exception type and stack.
                throw new Exception(e.Message);

            }
        
            return experiment;
        } 
        /// <summary>
        /// Reads each variation in the order listed and tags it with its experiment's key and name;
        /// ParseExperimentJSON sets the hash ranges afterwards.
        /// </summary>
        private List<Variation> ParseVariationJSON(string experimentKey, string experimentName, JArray varJSONArray)
        {
            List<Variation> variations = new List<Variation>(); 
            try
            {
                foreach (JObject varJSON in varJSONArray)
                {
                    string varKey = GetValue<string>(varJSON, "variation_key");
                    string varName = GetValue<string>(varJSON, "variation_name");
                    string varLinkName = GetValue<string>(varJSON, "variation_link_name");
                    int trafficDistribution = GetValue<int>(varJSON, "traffic_distribution");
                    Boolean isOriginalVariation = GetValue<Boolean>(varJSON, "is_original");
                    Variation variation = new Variation(varKey, varName, varLinkName, trafficDistribution, isOriginalVariation, experimentKey, experimentName);

                    variations.Add(variation);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return variations;
        }
        /// <summary>
        /// Maps audiences by link name and keeps each condition as the raw JObject. A duplicate or
        /// null link name makes Add throw.
        /// </summary>
        private Dictionary<string, Audience> ParseAudienceJSON(JArray audienceJSONArray)
        {
            Dictionary<string, Audience> audiences = new Dictionary<string, Audience>();

            try
            {
                foreach (JObject audienceJSON in audienceJSONArray)
                {
                    string audLinkName = GetValue<string>(audienceJSON, AudienceConstants.AUDIENCE_LINK_NAME);
                    string audName = GetValue<string>(audienceJSON, AudienceConstants.AUDIENCE_NAME);
                    // Read directly rather than through GetValue, so a missing condition is passed
                    // on as null and not recorded as missing. A value that is not an object makes
                    // the cast throw.
                    JObject audCriteria = (JObject)audienceJSON[AudienceConstants.AUDIENCE_CONDITION_JSON];

                    Audience audience = new Audience(audLinkName, audName, audCriteria);

                    audiences.Add(audLinkName,audience);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return audiences;
        }
        /// <summary>
        /// Maps project goals by link name; ParseExperimentJSON copies these as templates. A
        /// duplicate or null link name makes Add throw.
        /// </summary>
        private Dictionary<string, Goal> ParseGoalJSON(JArray goalJSONArray)
        {
            Dictionary<string, Goal> goals = new Dictionary<string, Goal>();
            try
            {

                foreach (JObject goalJSON in goalJSONArray)
                {
                    string goalName = GetValue<string>(goalJSON, GoalConstants.GOAL_NAME);
                    string goalLinkName = GetValue<string>(goalJSON, GoalConstants.GOAL_LINK_NAME);
                    int goalType = GetValue<int>(goalJSON, GoalConstants.GOAL_TYPE);

                    Goal goal = new Goal(goalName,goalLinkName,goalType);
                    goals.Add(goalLinkName, goal);
                }
                    
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return goals;
        }
        /// <summary>
        /// Reads one key and converts it with Json.NET. It returns default(T), meaning null, 0 or
        /// false, and records the key in MissingFields when the object is null, the key is absent,
        /// the value is JSON null, or conversion fails. For example, the string "abc" read as int
        /// fails and records the key. Conversion errors are written to the console, not to the SDK
        /// logger.
        /// </summary>
        private T GetValue<T>(JObject objectJSON, string key)
        {

            if (objectJSON != null && objectJSON.ContainsKey(key))
            {
                JToken value = objectJSON[key];

                if (value != null && value.Type != JTokenType.Null)
                {
                    try
                    {
                        
                        return value.ToObject<T>();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(string.Format("Error converting token to {0}: {1}", typeof(T), e.Message));

                    }
                }
            }

            MissingFields.Add(key);
            return default(T);
        }

        /// <summary>
        /// Joins the keys with commas inside brackets after a fixed prefix, so sdk_key and
        /// variation_name give "... Data : [sdk_key, variation_name]".
        /// </summary>
        private string BuildErrorMessage(List<string> errorFields)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("The following fields are missing in the Project Settings Data : [");

            for (int i = 0; i < errorFields.Count; i++)
            {
                if (i > 0)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(errorFields[i]);
            }

            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }
    }
}
