using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using static PageSenseSDK.Constants.AudienceConstants;
using static PageSenseSDK.Constants.LoggerConstants;
using static PageSenseSDK.Constants.MessageConstants;
using PageSenseSDK.Logging;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Utility
{
    /// <summary>
    /// Checks an experiment's audiences against the visitor's custom attributes at three levels.
    /// Every audience must match. Inside each audience, its groups are combined by the audience's
    /// condition_type. Inside each group, its conditions are combined by the group's own
    /// condition_type.
    /// </summary>
    public class SegmentUtility
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(SegmentUtility).Name);

        private Dictionary<string, string> customAttributes;

        /// <summary>
        /// Constructor to initialise atttributes
        /// </summary>
        /// <param name="customAttributes"></param>
        public SegmentUtility(Dictionary<string, string> customAttributes)
        {
            try
            {
                // A null map becomes an empty one, so attribute lookups never run on null once
                // construction succeeds.
                this.customAttributes = customAttributes ?? new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                LOGGER.Log(Level.ERROR, e.Message);
            }
        }

        /// <summary>
        /// Function to check whether the user is a valid audience
        /// </summary>
        /// <param name="experiment">Variable Referenced to an experiment to check audience criteria</param>
        /// <returns></returns>
        public bool IsAudienceProfileMatching(Entity.Experiment experiment)
        {
            List<bool> isConditionSatisfied = new List<bool> { };
            List<Entity.Audience> audienceList = null;
            // Audiences are always combined with AND, so the visitor must satisfy every audience
            // that has a readable condition.
            ConditionType audiencesCondition = ConditionType.AND;

            try
            {
                // Check whether the experiment is targetted to all.
                if (experiment.DoesExperimentAllowAllUsers())
                {
                    // This runs before the attribute check, so a visitor with no attributes still
                    // gets experiments open to all users.
                    return true;
                }

                // Check whether attribute map is valid or not.
                if (!DataUtility.ValidateDictionary(GetVisitorAttributes()))
                {
                    LOGGER.Log(Level.ERROR, MessageFactory.GetMessage(SEGMENTATION_AUDIENCEMAP_NOT_VALID));
                    return false;
                }

                audienceList = experiment.GetAudiences();

                // Check whether audience object and audience condiiton object is valid or not.
                foreach (Entity.Audience audience in audienceList)
                {
                    JObject audienceConditionJSON = audience.GetAudienceConditionJObject();
                    // An audience whose condition JSON fails validation is skipped, not counted as
                    // false. If every audience is skipped, the empty list passes the AND check and
                    // the visitor matches.
                    if (DataUtility.ValidateJSONObject(audienceConditionJSON))
                    {
                        isConditionSatisfied.Add(ValidateAudienceCondition(audienceConditionJSON));
                    }
                }

            }
            catch (Exception exception)
            {
                // Any exception turns the visitor away. Examples are a missing key, a non-object
                // entry, or a null values array hit by the foreach.
                LOGGER.Log(Level.SEVERE, exception.Message);
                return false;
            }
            return ValidateConditionOperator(isConditionSatisfied, (int)audiencesCondition);
        }

        /// <summary>
        /// Function to check whether the audience conditions are satisfied or not
        /// </summary>
        /// <param name="audienceConditionJSON"></param>
        /// <returns></returns>
        private bool ValidateAudienceCondition(JObject audienceConditionJSON)
        {
            List<bool> isConditionSatisfied = new List<bool> { };

            // Only the AND code is treated as AND. ValidateConditionOperator treats every other
            // code as OR.
            int conditionType = audienceConditionJSON[CONDITION_TYPE].Value<int>();
            JArray conditions = (JArray)audienceConditionJSON[CONDITION_PLURAL];

            // Check whether condition object is valid or not.
            foreach (JToken condition in conditions)
            {
                // This cast throws if an entry is not a JSON object. The exception reaches the
                // catch in IsAudienceProfileMatching.
                JObject conditionJSON = (JObject)condition;
                if (DataUtility.ValidateJSONObject(conditionJSON))
                {
                    isConditionSatisfied.Add(ValidateConditions(conditionJSON));
                }
            }
            return ValidateConditionOperator(isConditionSatisfied, conditionType);
        }

        /// <summary>
        /// Function to check whether the audence condition sub object are satisfied or not
        /// </summary>
        /// <param name="conditionsJSON"></param>
        /// <returns></returns>
        private bool ValidateConditions(JObject conditionsJSON)
        {
            List<bool> isConditionSatisfied = new List<bool> { };

            int conditionType = conditionsJSON[CONDITION_TYPE].Value<int>();
            JArray conditions = (JArray)conditionsJSON[CONDITION_PLURAL];

            // Check whether condition object is valid or not.
            foreach (JToken condition in conditions)
            {
                JObject conditionJSON = (JObject)condition;
                if (DataUtility.ValidateJSONObject(conditionJSON))
                {
                    bool conditionResult = ValidateCondition(conditionJSON);
                    // The loop stops early: AND stops at the first false and OR at the first true.
                    // Later conditions are never read, so a malformed one after that point does
                    // not throw. Codes that are neither AND nor OR collect every result and end up
                    // as OR.
                    if (conditionType == (int)ConditionType.AND && conditionResult == false)
                        return false;
                    if (conditionType == (int)ConditionType.OR && conditionResult)
                        return true;

                    isConditionSatisfied.Add(conditionResult);
                }
            }
            return ValidateConditionOperator(isConditionSatisfied, conditionType);
        }

        /// <summary>
        /// Function to check whether the audence conditions are satisfied or not
        /// </summary>
        /// <param name="conditionJSON"></param>
        /// <returns></returns>
        private bool ValidateCondition(JObject conditionJSON)
        {
            List<string> listOfValues = new List<string> { };

            string type = conditionJSON[ATTRIBUTE_NAME].Value<string>();
            int conditionOperator = conditionJSON[ATTRIBUTE_OPERATOR].Value<int>();
            JArray values = (JArray)conditionJSON[ATTRIBUTE_VALUE_PLURAL];

            // Fetch corresponding reference attribute value.
            string currentValue = GetVisitorAttributeValue(type);

            // Check whether reference attribute value is valid or not.
            if (!DataUtility.ValidateString(currentValue))
            {
                // A missing or empty attribute fails the condition for every operator, including
                // NOT_EQUAL and NOT_CONTAIN. So "plan not equal free" fails when plan is absent.
                return false;
            }

            // Collect the condition values.
            foreach (JToken value in values)
            {
                // JValue.ToString gives a string's text without quotes. Numbers and booleans are
                // compared by their text form.
                listOfValues.Add(value.ToString());
            }

            return ValidateAudienceMatch((ConditionOperator)conditionOperator, listOfValues, currentValue);
        }

        /// <summary>
        /// Function to check whether the user is a valid audience
        /// </summary>
        /// <param name="operatorType"></param>
        /// <param name="expectedValues"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        private bool ValidateAudienceMatch(ConditionOperator operatorType, List<string> expectedValues, string currentValue)
        {
            switch (operatorType)
            {
                case ConditionOperator.EQUAL:
                    // Comparison is ordinal and ignores case, so "canada" matches an expected
                    // "Canada".
                    return expectedValues.Contains(currentValue, StringComparer.OrdinalIgnoreCase);

                case ConditionOperator.NOT_EQUAL:
                    return !expectedValues.Contains(currentValue, StringComparer.OrdinalIgnoreCase);

                case ConditionOperator.CONTAIN:
                    foreach (string expectedValue in expectedValues)
                    {
                        // This is a substring match that ignores case. An empty expected value
                        // matches any current value, because IndexOf of "" is 0.
                        if (currentValue.IndexOf(expectedValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                    return false;

                case ConditionOperator.NOT_CONTAIN:
                    // Any one expected value found inside the current value fails the condition.
                    // An empty expected value therefore always fails it.
                    foreach (string expectedValue in expectedValues)
                    {
                        if (currentValue.IndexOf(expectedValue, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return false;
                        }
                    }
                    return true;

                default:
                    // Operator codes outside the four handled here never match.
                    return false;
            }
        }

        /// <summary>
        /// Function to Validate Condition Operator
        /// </summary>
        /// <param name="isConditionSatisfied"></param>
        /// <param name="conditionType"></param>
        /// <returns></returns>
        private bool ValidateConditionOperator(List<bool> isConditionSatisfied, int conditionType)
        {

            // For AND, an empty list gives true. For OR, or any other code, an empty list gives
            // false.
            if (conditionType == (int)ConditionType.AND)
            {
                return !isConditionSatisfied.Contains(false);
            }
            else
            {
                return isConditionSatisfied.Contains(true);
            }

        }

        /// <summary>
        /// Function to fetch the corresponding reference attribute value
        /// </summary>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        private string GetVisitorAttributeValue(string attributeType)
        {
            string value;
            // The key is looked up with the comparer of the dictionary passed to the constructor.
            if (GetVisitorAttributes().TryGetValue(attributeType, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Function to fetch the custom attribute
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetVisitorAttributes()
        {
            return customAttributes;
        }
    }
}
