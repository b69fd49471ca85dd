/*
 * Holds one experiment's settings together with its variations, audiences and goals. The full
 * constructor validates the scalar settings through DataUtility, stores everything and derives
 * VarQuantity from the variation count. Any failure during construction is logged and rethrown as
 * a plain Exception. The lookups by variation key, variation name and goal name validate their
 * argument and scan the lists in order. They return null when nothing matches, or, after logging,
 * when the argument fails validation.
 */
using Newtonsoft.Json.Linq;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using System;
using System.Collections.Generic;

namespace PageSenseSDK.Entity
{
    public class Experiment
    {
        /// <summary>
        /// Shared by every instance; construction failures and lookup failures are logged through
        /// it.
        /// </summary>
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(Experiment).FullName);
        public string ProjectKey;
        public string ProjectName;
        public string ExperimentKey;
        public string ExperimentName;
        public string ExperimentLinkName;
        /// <summary>
        /// Raw integer codes; ExperimentConstants.GetExperimentTypeByCode and GetStatusByCode can
        /// map them to enums, returning null for unknown codes.
        /// </summary>
        public int ExperimentType;
        public int ExperimentStatus;
        public int PermittedTraffic;
        public bool IsDevelopmentMode;
        public string EnvironmentKey;
        public string EnvironmentName;
        public string LanguageKey;
        public string LanguageName;
        /// <summary>
        /// These lists stay null under the parameterless constructor. CalculateVariationQuantity,
        /// DoesExperimentAllowAllUsers, the lookups and ToString all iterate them, so they must be
        /// assigned before any of those calls.
        /// </summary>
        public List<Goal> Goals;
        public List<Variation> Variations;
        public List<Audience> Audiences;
        /// <summary>
        /// Written only by CalculateVariationQuantity. Until that runs it holds NO_VARIATION, which
        /// is the enum's zero value.
        /// </summary>
        public ExperimentConstants.VariationQuantity VarQuantity;

        public string GetProjectKey()
        {
            return ProjectKey;
        }
        public string GetProjectName()
        {
            return ProjectName;
        }
        public string GetExperimentKey()
        {
            return ExperimentKey;
        }
        public string GetExperimentName()
        {
            return ExperimentName;
        }
        public string GetExperimentLinkName()
        {
            return ExperimentLinkName;
        }
        public int GetExperimentType()
        {
            return ExperimentType;
        }
        public int GetExperimentStatus()
        {
            return ExperimentStatus;
        }
        public int GetPermittedTraffic()
        {
            return PermittedTraffic;
        }
        public bool GetIsDevelopmentMode()
        {
            return IsDevelopmentMode;
        }
        public string GetEnvironmentKey()
        {
            return EnvironmentKey;
        }
        public string GetEnvironmentName()
        {
            return EnvironmentName;
        }
        public string GetLanguageKey()
        {
            return LanguageKey;
        }
        public string GetLanguageName()
        {
            return LanguageName;
        }

        public List<Variation> GetVariations()
        {
            return Variations;
        }
        public List<Audience> GetAudiences()
        {
            return Audiences;
        }
        public List<Goal> GetGoals()
        {
            return Goals;
        }
        public ExperimentConstants.VariationQuantity GetVariationQuantity()
        {
            return VarQuantity;
        }

        /// <summary>
        /// Leaves every field at its default without validation: the lists are null and VarQuantity
        /// is NO_VARIATION.
        /// </summary>
        public Experiment()
        {

        }

        /// <summary>
        /// The variations, audiences and goals are not passed to ValidateExperiment, so only the
        /// scalar settings are checked here. The three lists are stored as the same objects the
        /// caller passed.
        /// </summary>
        public Experiment(string projectKey, string projectName, string experimentKey, string experimentName,
            string experimentLinkName, int experimentType, int experimentStatus, int permittedTraffic, bool isDevelopmentMode,
            string environmentKey, string environmentName, string languageKey, string languageName, List<Variation> variations, List<Audience> audiences, List<Goal> goals)
        {
            try
            {
                if (DataUtility.ValidateExperiment(projectKey, projectName, experimentKey, experimentName,
                        experimentLinkName, experimentType, experimentStatus, permittedTraffic, isDevelopmentMode,
                        environmentKey, environmentName, languageKey, languageName))
                {
                    this.ProjectKey = projectKey;
                    this.ProjectName = projectName;
                    this.ExperimentKey = experimentKey;
                    this.ExperimentName = experimentName;
                    this.ExperimentLinkName = experimentLinkName;
                    this.ExperimentType = experimentType;
                    this.ExperimentStatus = experimentStatus;
                    this.PermittedTraffic = permittedTraffic;
                    this.IsDevelopmentMode = isDevelopmentMode;
                    this.EnvironmentKey = environmentKey;
                    this.EnvironmentName = environmentName;
                    this.LanguageKey = languageKey;
                    this.LanguageName = languageName;
                    this.Variations = variations;
                    this.Audiences = audiences;
                    this.Goals = goals;

                    // Must run after Variations is assigned, because it reads Variations.Count. A
                    // null variations argument throws here, and the catch below turns that into a
                    // plain Exception.
                    CalculateVariationQuantity();
                }
                else
                {
                    // Thrown inside the try so that the catch logs it at ERROR level like any
                    // other failure.
                    throw new Exception(MessageFactory.GetMessage
                        (MessageConstants.EXPERIMENT_INPUTPARAMETERS_NOT_VALID));
                }
            }
            catch (Exception exception)
            {
                LOGGER.Log(
                    LoggerConstants.Level.ERROR,
                    exception.Message);
                // Callers receive a new Exception carrying only the message; the original
                // exception type and stack trace are not attached.
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Comparison is exact and case-sensitive against ALL_AUDIENCES. An empty Audiences list
        /// gives false, and an audience with a null name throws NullReferenceException from Equals.
        /// </summary>
        public bool DoesExperimentAllowAllUsers()
        {
            foreach (Audience audience in Audiences)
            {
                if (audience.GetAudienceName().Equals(AudienceConstants.ALL_AUDIENCES))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the count to the enum: 0 gives NO_VARIATION, 1 gives ONLY_ORIGINAL, and 2 or more
        /// (for example, 3) gives ORIGINAL_AND_VARIATION. It must be called again if Variations is
        /// replaced after construction.
        /// </summary>
        public void CalculateVariationQuantity()
        {
            int variationCount = Variations.Count;
            switch (variationCount)
            {
                case 0:
                    this.VarQuantity = ExperimentConstants.VariationQuantity.NO_VARIATION;
                    break;
                case 1:
                    this.VarQuantity = ExperimentConstants.VariationQuantity.ONLY_ORIGINAL;
                    break;
                default:
                    this.VarQuantity = ExperimentConstants.VariationQuantity.ORIGINAL_AND_VARIATION;
                    break;
            }
        }

        /// <summary>
        /// Returns the first variation whose key equals variationKey exactly, so any later
        /// duplicate is never reached. Invalid input is logged and yields null, the same result as
        /// no match, so a caller cannot tell the two cases apart.
        /// </summary>
        public Variation GetVariationByKey(string variationKey)
        {
            try
            {
                // The validation failure is thrown only to reach the catch, which logs a message
                // that names this experiment.
                if (!DataUtility.ValidateString(variationKey))
                {
                    throw new Exception(MessageFactory.GetMessage
                        (MessageConstants.EXPERIMENT_VARIATIONKEY_NOT_VALID, this.ExperimentName));
                }

                foreach (Variation variation in Variations)
                {
                    if (variation.GetVariationKey().Equals(variationKey))
                    {
                        return variation;
                    }
                }
            }
            catch (Exception exception)
            {
                LOGGER.Log(
                    LoggerConstants.Level.ERROR,
                    exception.Message);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetVariationByKey, but it matches the variation's display name instead
        /// of its key.
        /// </summary>
        public Variation GetVariationByName(string variationName)
        {
            try
            {
                if (!DataUtility.ValidateString(variationName))
                {
                    throw new Exception(MessageFactory.GetMessage
                        (MessageConstants.EXPERIMENT_VARIATIONNAME_NOT_VALID, this.ExperimentName));
                }

                foreach (Variation variation in Variations)
                {
                    if (variation.GetVariationName().Equals(variationName))
                    {
                        return variation;
                    }
                }
            }
            catch (Exception exception)
            {
                LOGGER.Log(
                    LoggerConstants.Level.ERROR,
                    exception.Message);
            }
            return null;
        }

        /// <summary>
        /// First-match scan over Goals by name. A null Goals list, or a goal whose name is null,
        /// ends in the catch and is logged, and the method then returns null.
        /// </summary>
        public Goal GetGoalByName(string goalName)
        {
            try
            {
                if (!DataUtility.ValidateString(goalName))
                {
                    throw new Exception(MessageFactory.GetMessage
                        (MessageConstants.EXPERIMENT_GOALNAME_NOT_VALID, this.ExperimentName));
                }

                foreach (Goal goal in Goals)
                {
                    if (goal.GetGoalName().Equals(goalName))
                    {
                        return goal;
                    }
                }
            }
            catch (Exception exception)
            {
                LOGGER.Log(
                    LoggerConstants.Level.ERROR,
                    exception.Message);
            }
            return null;
        }

        /// <summary>
        /// string.Join calls each entry's ToString, so the variation and goal formats appear
        /// inline. A null list makes string.Join throw ArgumentNullException.
        /// </summary>
        public override string ToString()
        {
            return "Experiment [ProjectKey=" + ProjectKey + ", ProjectName=" + ProjectName + ", ExperimentKey=" + ExperimentKey + ", ExperimentName=" + ExperimentName + ", ExperimentLinkName=" + ExperimentLinkName +
                ", " + string.Format("ExperimentType={0}, ", ExperimentType) + string.Format("ExperimentStatus={0}, ", ExperimentStatus) + string.Format("PermittedTraffic={0}, ", PermittedTraffic) + string.Format("IsDevelopmentMode={0}, ", IsDevelopmentMode) +
                "EnvironmentKey=" + EnvironmentKey + ", EnvironmentName=" + EnvironmentName + ", LanguageKey=" + LanguageKey + ", LanguageName=" + LanguageName + ", Variations=" + string.Join(",", Variations) + ", Audiences=" + string.Join(",", Audiences) + ", Goals=" + string.Join(",", Goals) + "]";
        }
    }
}
