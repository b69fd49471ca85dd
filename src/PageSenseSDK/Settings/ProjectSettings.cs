/*
 * Holds one parsed project: its identifying strings, the raw settings JSON it came from, and three
 * maps. ProjectSettingParser fills the experiments map keyed by name and the audiences and goals
 * maps keyed by link name. The full constructor checks the scalar strings through
 * DataUtility.ValidateProject and throws on failure, while the maps are stored by reference
 * without checks. GetExperimentByName and GetGoalLinkName index the maps directly; the other
 * lookups scan every entry.
 */
using System;
using System.Collections.Generic;
using PageSenseSDK.Constants;
using PageSenseSDK.Entity;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Settings
{
    public class ProjectSettings
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(ProjectSettings).FullName);
        /// <summary>
        /// Backing values are private properties, reached only through the Get and Set methods
        /// below.
        /// </summary>
        private string ProjectKey { set; get; }
        private string ProjectName { set; get; }
        private string ProjectLinkName { set; get; }
        private string PortalName { set; get; }
        private string SdkAccountId { set; get; }
        private string SdkKey { set; get; }
        private string SdkVersionNumber { set; get; }
        private string SdkLanguage { set; get; }
        private string SdkEnvironment { set; get; }
        private string ProjectSettingString { set; get; }
        private Dictionary<string, Goal> Goals { set; get; }
        private Dictionary<string, Audience> Audiences { set; get; }
        private Dictionary<string, Experiment> Experiments { set; get; }

        /// <summary>
        /// Leaves every value null, so the lookups below throw or return null until the maps are
        /// set.
        /// </summary>
        public ProjectSettings()
        {
        }

        public ProjectSettings(string projectKey, string projectName, string projectLinkName, string portalName, string sdkAccountId, string sdkKey, string sdkVersionNumber, string sdkLanguage, string sdkEnvironment, string projectSettingString, Dictionary<string, Experiment> experiments, Dictionary<string, Audience> audiences, Dictionary<string, Goal> goals)
        {
            try
            {
                // Only the ten strings are checked; the three maps are never passed to validation.
                if (DataUtility.ValidateProject(projectKey, projectName, projectLinkName, portalName, sdkAccountId, sdkKey, sdkVersionNumber, sdkLanguage, sdkEnvironment, projectSettingString))
                {
                    ProjectKey = projectKey;
                    ProjectName = projectName;
                    ProjectLinkName = projectLinkName;
                    PortalName = portalName;
                    SdkAccountId = sdkAccountId;
                    SdkKey = sdkKey;
                    SdkVersionNumber = sdkVersionNumber;
                    SdkLanguage = sdkLanguage;
                    SdkEnvironment = sdkEnvironment;
                    ProjectSettingString = projectSettingString;
                    Experiments = experiments;
                    Audiences = audiences;
                    Goals = goals;
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.PROJECT_INPUTPARAMETERS_NOT_VALID));
                }
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
                // Logs here and rethrows with the message only, so the parser's catch logs the
                // same message a second time.
                throw new Exception(e.Message);
            }
        }

        public string GetProjectKey()
        {
            return ProjectKey;
        }

        public void SetProjectKey(string projectKey)
        {
            ProjectKey = projectKey;
        }

        public string GetProjectName()
        {
            return ProjectName;
        }

        public string GetProjectLinkName()
        {
            return ProjectLinkName;

        }



        public void SetProjectName(string projectName)
        {
            ProjectName = projectName;
        }

		public string GetPortalName()
		{
			return PortalName;
		}

		public void SetPortalName(string portalName)
		{
			PortalName = portalName;
		}

		public string GetSdkAccountId()
		{
			return SdkAccountId;
		}

		public void SetSdkAccountId(string sdkAccountId)
		{
			SdkAccountId = sdkAccountId;
		}

		public string GetSdkKey()
		{
			return SdkKey;
		}

		public void SetSdkKey(string sdkKey)
		{
			SdkKey = sdkKey;
		}

		public string GetSdkVersionNumber()
		{
			return SdkVersionNumber;
		}

		public void SetSdkVersionNumber(string sdkVersionNumber)
		{
			SdkVersionNumber = sdkVersionNumber;
		}

		public string GetSdkLanguage()
		{
			return SdkLanguage;
		}

		public void SetSdkLanguage(string sdkLanguage)
		{
			SdkLanguage = sdkLanguage;
		}

		public string GetSdkEnvironment()
		{
			return SdkEnvironment;
		}
		public void SetSdkEnvironment(string sdkEnvironment)
		{
			SdkEnvironment = sdkEnvironment;
		}

		public string GetProjectSettingString()
		{
			return ProjectSettingString;
		}

		public void SetProjectSettingString(string projectSettingString)
		{
			ProjectSettingString = projectSettingString;
		}

		public Dictionary<string, Goal> GetGoals()
		{
			return Goals;
		}

		public void SetGoals(Dictionary<string, Goal> goals)
		{
			Goals = goals;
		}
		public Dictionary<string, Audience> GetAudiences()
		{
			return Audiences;
		}

		public void SetAudiences(Dictionary<string, Audience> audiences)
		{
			Audiences = audiences;
		}

		public Dictionary<string, Experiment> GetExperiments()
		{
			return Experiments;
		}

		public void SetExperiments(Dictionary<string, Experiment> experiments)
		{
			Experiments = experiments;
		}

        /// <summary>
        /// Direct lookup, since Experiments is keyed by experiment name. Returns null for an
        /// unknown name and throws if the map was never set.
        /// </summary>
        public Experiment GetExperimentByName(string experimentName)
        {
            if (Experiments.ContainsKey(experimentName))
            {
                return Experiments[experimentName];
            }
            else
                return null;
        }

        /// <summary>
        /// Linear scan that returns the first experiment whose key equals the argument, or null.
        /// With several matches, the dictionary's enumeration order decides which one is returned.
        /// </summary>
        public Experiment GetExperimentByKey(string experimentKey)
        {
            foreach (KeyValuePair<string, Experiment> item in GetExperiments())
            {

                Experiment experiment = item.Value; 

                if (experiment.GetExperimentKey().Equals(experimentKey))
                {
                    return experiment;

                }
            }
            return null;
        }

        /// <summary>
        /// Returns the experiment's name, not the experiment. The scan does not stop at a match, so
        /// with duplicate link names the last one enumerated wins. Errors such as a null map are
        /// logged and give null.
        /// </summary>
        public string GetExperimentByLinkName(string experimentLinkName)
        {
            string experimentName = null;
            try
            {
                foreach (KeyValuePair<string, Experiment> item in GetExperiments())
                {

                    Experiment experiment = item.Value; 

                    if (experiment.GetExperimentLinkName().Equals(experimentLinkName))
                    {
                        experimentName = experiment.GetExperimentName();
                    }

                }
            }
            catch (Exception e)
            {
                experimentName = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);

            }
            return experimentName;
        }

        /// <summary>
        /// Same pattern for goals: returns the name of the last enumerated goal whose link name
        /// matches, or null.
        /// </summary>
        public string GetGoalByLinkName(string goalLinkName)
        {
            string goalName = null;
            try
            {
                foreach (KeyValuePair<string, Goal> item in GetGoals())
                {
                    Goal goal = item.Value; 

                    if (goal.GetGoalLinkName().Equals(goalLinkName))
                    {
                        goalName = goal.GetGoalName();
                    }

                }
            }
            catch (Exception e)
            {
                goalName = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);

            }
            return goalName;

        }

        /// <summary>
        /// Looks the argument up as a key of Goals and returns that goal's link name, or null when
        /// no entry has that key.
        /// </summary>
        public string GetGoalLinkName(string goalName)
        {
            string goalLinkName = null;
            if (Goals.ContainsKey(goalName))
            {
                goalLinkName = Goals[goalName].GetGoalLinkName();
            }
            return goalLinkName; 
        }

        /// <summary>
        /// Leaves out the SDK key, the raw JSON and the maps.
        /// </summary>
        public override string ToString()
        {
            return "Project [projectKey=" + ProjectKey + ", projectName=" + ProjectName + ", projectLinkName=" + ProjectLinkName + ", portalName=" + PortalName + ", sdkAccountId=" + SdkAccountId + ", sdkVersionNumber=" + SdkVersionNumber + ", sdkLanguage=" + SdkLanguage + ", sdkEnvironment=" + SdkEnvironment + "]";
        }
    }
}
