/*
 * Names the JSON keys for an experiment's settings, defines enums for status, experiment type and
 * variation count, and maps nullable integer codes onto them. Each lookup tests for null first and
 * then uses Enum.IsDefined. As a result, an undefined code comes back as null instead of as an
 * out-of-range enum value.
 */
using System;

namespace PageSenseSDK.Constants
{
    public class ExperimentConstants
    {
        internal const string PROJECT_KEY = "project_key";
        internal const string PROJECT_NAME = "project_name";
        internal const string EXPERIMENT_KEY = "experiment_key";
        internal const string EXPERIMENT_NAME = "experiment_name";
        internal const string EXPERIMENT_LINK_NAME = "experiment_link_name";
        internal const string EXPERIMENT_TYPE = "experiment_type";
        internal const string EXPERIMENT_STATUS = "experiment_status";
        internal const string PERMITTED_TRAFFIC = "permitted_traffic";
        internal const string IS_DEVELOPMENT_MODE = "is_development_mode";
        internal const string ENVIRONMENT_KEY = "environment_key";
        internal const string ENVIRONMENT_NAME = "environment_name";
        internal const string LANGUAGE_KEY = "language_key";
        internal const string LANGUAGE_NAME = "language_name";
        public enum ExperimentStatus
        {
            DRAFT = 1,
            RUNNING = 2,
            PAUSED = 3,
            COMPLETED = 4,
            ARCHIVED = 5,
            SCHEDULED = 6
        }
        public enum ExperimentType
        {
            FULLSTACK_ABTEST = 14,
            FULLSTACK_FEATURE_TEST = 15,
            FULLSTACK_FEATURE_ROLLOUT = 16
        }
        /// <summary>
        /// Derived from the size of an experiment's variation list in
        /// Experiment.CalculateVariationQuantity: zero entries, one entry, or two or more.
        /// </summary>
        public enum VariationQuantity
        {
            NO_VARIATION = 0, ONLY_ORIGINAL = 1, ORIGINAL_AND_VARIATION = 2
        }
        /// <summary>
        /// The null test must come first, because Enum.IsDefined throws on a null value. A non-null
        /// int? boxes as a plain int, so 4 yields COMPLETED while 7 yields null.
        /// </summary>
        public static ExperimentStatus? GetStatusByCode(int? statusCode)
        {
            return (statusCode == null || !Enum.IsDefined(typeof(ExperimentStatus), statusCode)) ? null : ((ExperimentStatus?)statusCode.Value);
        }
        /// <summary>
        /// Only 14, 15 and 16 map to a type; a lower code such as 1 returns null.
        /// </summary>
        public static ExperimentType? GetExperimentTypeByCode(int? typeCode)
        {
            return (typeCode == null || !Enum.IsDefined(typeof(ExperimentType), typeCode)) ? null : ((ExperimentType?)typeCode.Value);
        }
        /// <summary>
        /// Accepts 0 to 2 only; a code such as 3 returns null.
        /// </summary>
        public static VariationQuantity? GetQuantityByCode(int? variationCode)
        {
            return (variationCode == null || !Enum.IsDefined(typeof(VariationQuantity), variationCode)) ? null : ((VariationQuantity?)variationCode.Value);
        }
    }
}
