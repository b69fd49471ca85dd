/*
 * Names the JSON keys for audiences and their conditions, and defines enums for the condition
 * operators and for how conditions combine. Two lookups turn raw nullable integer codes into these
 * enums. Both return null for a null code or for a code that no member carries.
 */
using System;

namespace PageSenseSDK.Constants
{
    public class AudienceConstants
    {
        internal const String AUDIENCE = "audience";
        internal const String AUDIENCE_PLURAL = "audiences";
        internal const String AUDIENCE_NAME = "audience_name";
        internal const String AUDIENCE_LINK_NAME = "audience_link_name";
        internal const string AUDIENCE_CONDITION = "audience_condition";
        internal const string AUDIENCE_CONDITION_JSON = "audience_condition_json";
        internal const string CONDITION = "condition";
        internal const string CONDITION_PLURAL = "conditions";
        internal const string CONDITION_TYPE = "condition_type";
        internal const string ATTRIBUTE_TYPE = "type";
        internal const string ATTRIBUTE_VALUE = "value";
        internal const string ATTRIBUTE_NAME = "name";
        internal const string ATTRIBUTE_VALUE_PLURAL = "values";
        internal const string ATTRIBUTE_OPERATOR = "operator";

        /// <summary>
        /// An audience whose name equals this text opens an experiment to every user;
        /// Experiment.DoesExperimentAllowAllUsers compares against it exactly.
        /// </summary>
        internal const String ALL_AUDIENCES = "all";
        public enum ConditionOperator
        {
            EQUAL = 1,
            NOT_EQUAL = 2,
            CONTAIN = 3,
            NOT_CONTAIN = 4
        }
        public enum ConditionType
        {
            AND = 1,
            OR = 2
        }
        /// <summary>
        /// The HasValue test sits inside the loop, so a null code simply finds no match and returns
        /// null. For example, 3 gives CONTAIN and 5 gives null.
        /// </summary>
        public static ConditionOperator? GetOperator(int? operatorCode)
        {
            foreach (ConditionOperator name in Enum.GetValues(typeof(ConditionOperator)))
            {
                if (operatorCode.HasValue && (int)name == operatorCode.Value)
                {
                    return name;
                }
            }
            return null;
        }
        /// <summary>
        /// Same lookup as GetOperator, for the combining type: 1 gives AND, 2 gives OR, and any
        /// other code or null gives null.
        /// </summary>
        public static ConditionType? GetType(int? typeCode)
        {
            foreach (ConditionType name in Enum.GetValues(typeof(ConditionType)))
            {
                if (typeCode.HasValue && (int)name == typeCode.Value)
                {
                    return name;
                }
            }
            return null;
        }
    }
}
