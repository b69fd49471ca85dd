/*
 * Decides whether a visitor's attribute dictionary satisfies an experiment's audience rules, which
 * are held as JSON objects. The static entry point checks its inputs and returns true at once when
 * the experiment admits all users. Otherwise it builds a private instance that holds the
 * experiment, its name and the attributes for the evaluation. Evaluation runs in four levels:
 * every audience must match, each audience combines its condition groups by its own condition
 * type, each group combines single conditions, and each condition compares one attribute value
 * with a list of expected strings, ignoring case. Any exception along the way is rethrown as a
 * plain Exception that carries only the message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PageSenseSDK.Entity;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;

namespace PageSenseSDK.Bucketing
{
    public class AudienceMatcher
    {
        /// <summary>
        /// Source of the audience list read in IsUserProfileMatching; one instance serves one
        /// evaluation only.
        /// </summary>
        private Experiment experiment;
        /// <summary>
        /// Cached at construction so that error messages can name the experiment without calling
        /// back into it.
        /// </summary>
        private string experimentName;
        /// <summary>
        /// Maps an attribute key to the visitor's value; each condition reads its key from the
        /// attribute type in its JSON.
        /// </summary>
        private Dictionary<string, string> audienceAttributes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudienceMatcher" /> class.
        /// </summary>
        /// <param name="experiment">Experiment object.</param>
        /// <param name="audienceAttributes">Dictionary object with attribute key and it's value.</param>
        private AudienceMatcher(Experiment experiment, Dictionary<string, string> audienceAttributes)
        {
            // The only caller has already rejected a null experiment, so GetExperimentName is not
            // reached with a null here.
            try
            {
                this.experiment = experiment;
                experimentName = experiment.GetExperimentName();
                this.audienceAttributes = audienceAttributes;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns information whether the user profile (attributes passed) matches the audience profile for which the user is going to get experimented.
        /// </summary>
        /// <param name="audienceAttributes">Dictionary object with attribute key and it's value.</param>
        /// <param name="experiment">Experiment object.</param>
        /// <returns></returns>
        internal static bool DoUserAttributesMatchExperimentAudienceProfile(Dictionary<string, string> audienceAttributes, Experiment experiment)
        {
            bool isMatchingTheAudienceProfile = false;

            try
            {
                //Validating the inputs.
                if(experiment == null)
                {
                    throw new Exception("Experiment is not valid and hence the visitor attributes cannot be matched with the audience profile for the experiment.");
                }
                else if(String.IsNullOrEmpty(experiment.GetExperimentName()))
                {
                    throw new Exception("Experiment is not valid and hence the visitor attributes cannot be matched with the audience profile for the experiment.");
                }
                else if (experiment.DoesExperimentAllowAllUsers())
                {
                    // This is checked before the attribute checks, so an experiment that admits
                    // all users matches even with null or empty attributes, and its audiences are
                    // never evaluated.
                    return true;
                }
                else if(audienceAttributes == null)
                {
                    // Null and empty attribute sets are rejected with the same message, so callers
                    // cannot tell the two cases apart.
                    throw new Exception("No attributes details are available for the given visitor and hence the audience profile for the experiment cannot be matched.");
                }
                else if(audienceAttributes.Count == 0)
                {
                    throw new Exception("No attributes details are available for the given visitor and hence the audience profile for the experiment cannot be matched.");
                }

                //Validating the user attributes with the audience profile.
                AudienceMatcher audienceMatcher = new AudienceMatcher(experiment, audienceAttributes);
                // A new instance is created on each call, so no state is shared between
                // evaluations.
                isMatchingTheAudienceProfile = audienceMatcher.IsUserProfileMatching();
            }
            catch (Exception e)
            {
                // Rewrapping keeps the message but replaces the exception type and stack trace,
                // including for the validation exceptions thrown just above.
                throw new Exception(e.Message);
            }

            return isMatchingTheAudienceProfile;
        }

        /// <summary>
        /// Returns information on whether the user profile matches the audience profile for which the user is going to get experimented.
        /// </summary>
        /// <returns></returns>
        private bool IsUserProfileMatching()
        {
            // Fixed to AND, so every audience of the experiment must match; nothing here allows OR
            // across audiences.
            int conditionType = (int)AudienceConstants.ConditionType.AND;
            List<Audience> audienceProfiles = null;
            JObject audienceConditionJSON;
            List<bool> isAudienceConditionSatisfied = new List<bool>();

            try
            {
                audienceProfiles = experiment.GetAudiences();
                // A missing or empty audience list counts as a broken experiment and throws,
                // unlike an empty condition list inside an audience, which just yields a result.
                if (audienceProfiles == null)
                {
                    throw new Exception("Audience profile for the experiment " + GetExperimentName() + " is not available.");
                }
                else if (audienceProfiles.Count == 0)
                {
                    throw new Exception("Audience profile for the experiment " + GetExperimentName() + " is not available.");
                }

                // Every audience is evaluated before the results are combined, so a failing
                // audience does not stop later ones, and a malformed later audience still throws.
                for (int x = 0; x < audienceProfiles.Count; x++)
                {
                    Audience audience = audienceProfiles[x];
                    audienceConditionJSON = audience.GetAudienceConditionJObject();
                    if (audienceConditionJSON != null)
                    {
                        isAudienceConditionSatisfied.Add(ValidateAudienceCondition(audienceConditionJSON));
                    }
                    else
                    {
                        throw new Exception("Audience condition JSON for the experiment " + GetExperimentName() + " is not valid.");
                    }
                }
                
                // Example: audience results [true, false] give false; [true, true] give true.
                return ConditionOperator(isAudienceConditionSatisfied, conditionType);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns validity of audience condition json.
        /// </summary>
        /// <param name="audienceConditionJSON">Audience condition JSON object.</param>
        /// <returns></returns>
        private bool ValidateAudienceCondition(JObject audienceConditionJSON)
        {
            int conditionType = 0;
            int totalConditions = 0;
            JArray conditions = null;
            List<bool> areConditionSatisfied = new List<bool>();

            try
            {
                // Only the AND value is compared later; any other integer is treated as OR. A
                // missing value makes this cast throw.
                conditionType = (int)audienceConditionJSON.GetValue(AudienceConstants.CONDITION_TYPE);
                // If the key is absent, the cast yields null and reading Count throws, so each
                // audience condition must carry a conditions array.
                conditions = (JArray)audienceConditionJSON.GetValue(AudienceConstants.CONDITION_PLURAL);
                totalConditions = conditions.Count;
                // Unlike ValidateConditions, this loop evaluates every group before combining,
                // with no early return.
                for(int x = 0; x < totalConditions; x++)
                {
                    JObject conditionsJSON = (JObject) conditions[x];
                    if (conditionsJSON != null)
                    {
                        areConditionSatisfied.Add(ValidateConditions(conditionsJSON));
                    }
                    else
                    {
                        throw new Exception("Audience condition JSON for the experiment " + GetExperimentName() + " is not valid.");
                    }
                }

                // With an empty conditions array, ConditionOperator sees an empty list and returns
                // true for AND and false for OR.
                return ConditionOperator(areConditionSatisfied, conditionType);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns validity of conditions json.
        /// </summary>
        /// <param name="conditionsJSON">Conditions JSON object.</param>
        /// <returns></returns>
        private bool ValidateConditions(JObject conditionsJSON)
        {
            int conditionType = 0;
            int totalConditions = 0;
            JArray conditions = null;
            List<bool> areConditionSatisfied = new List<bool>();

            try
            {
                conditionType = (int)conditionsJSON.GetValue(AudienceConstants.CONDITION_TYPE);
                conditions = (JArray)conditionsJSON.GetValue(AudienceConstants.CONDITION_PLURAL);
                totalConditions = conditions.Count;
                for(int x = 0; x < totalConditions; x++)
                {
                    JObject conditionJSON = (JObject) conditions[x];
                    if (conditionJSON != null)
                    {
                        bool isConditionSatisfied = ValidateCondition(conditionJSON);
                        // Short-circuit: under AND the first false condition returns false,
                        // otherwise the first true one returns true. Later conditions are not
                        // read, so a malformed one after that point does not throw.
                        if(conditionType == (int)AudienceConstants.ConditionType.AND)
                        {
                            if(!isConditionSatisfied)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if(isConditionSatisfied)
                            {
                                return true;
                            }
                        }

                        // Only values that did not end the loop are stored, so under AND the list
                        // holds only true values and under OR only false ones.
                        areConditionSatisfied.Add(isConditionSatisfied);
                    }
                    else
                    {
                        throw new Exception("Audience condition JSON for the experiment " + GetExperimentName() + " is not valid.");
                    }
                }

                // Reached only when nothing short-circuited: AND with all conditions true, or with
                // none, gives true; OR then gives false. Example: OR over [false, false] returns
                // false.
                return ConditionOperator(areConditionSatisfied, conditionType);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns validity of condition json.
        /// </summary>
        /// <param name="conditionJSON">Condition JSON object.</param>
        /// <returns></returns>
        private bool ValidateCondition(JObject conditionJSON)
        {
            bool isConditionSatisfied = false;
            int operatorType = 0;
            string attributeType = null;
            string currentValue = null;
            JArray expectedValuesJSONArray = null;
            List<string> expectedValues = new List<string>();

            try
            {
                attributeType = (string)conditionJSON.GetValue(AudienceConstants.ATTRIBUTE_TYPE);
                operatorType = (int)conditionJSON.GetValue(AudienceConstants.ATTRIBUTE_OPERATOR);
                expectedValuesJSONArray = (JArray)conditionJSON.GetValue(AudienceConstants.ATTRIBUTE_VALUE_PLURAL);

                currentValue = GetAudienceAttributeValue(attributeType);

                // An absent attribute fails the condition for every operator, including NOT_EQUAL
                // and NOT_CONTAIN. This return also comes before the expected values array is
                // read, so that array is not checked in this case.
                if (currentValue == null)
                {
                    return false;
                }

                // If the values array key is absent, the cast gives null and Count throws; the
                // exception is then rethrown with its message.
                for (int x = 0; x < expectedValuesJSONArray.Count; x++)
                {
                    expectedValues.Add((string)expectedValuesJSONArray[x]);
                }

                isConditionSatisfied = ValidateAudienceMatch(operatorType, expectedValues, currentValue);

                return isConditionSatisfied;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Validate the current value of the audience attribute against expected values.
        /// </summary>
        /// <param name="operatorType">Operator constant value.</param>
        /// <param name="expectedValues">Expected values.</param>
        /// <param name="currentValue">Current value of the audience attribute.</param>
        /// <returns></returns>
        private bool ValidateAudienceMatch(int operatorType, List<string> expectedValues, string currentValue)
        {
            bool isAudienceMatch = false;

            try
            {
                switch (operatorType)
                {
                    case (int)AudienceConstants.ConditionOperator.EQUAL:
                        isAudienceMatch = ValueEquals(expectedValues, currentValue);
                        break;
                    case (int)AudienceConstants.ConditionOperator.NOT_EQUAL:
                        isAudienceMatch = ValueNotEquals(expectedValues, currentValue);
                        break;
                    case (int)AudienceConstants.ConditionOperator.CONTAIN:
                        isAudienceMatch = ValueContains(expectedValues, currentValue);
                        break;
                    case (int)AudienceConstants.ConditionOperator.NOT_CONTAIN:
                        isAudienceMatch = ValueNotContains(expectedValues, currentValue);
                        break;
                    // An operator integer outside the four known ones makes the condition false
                    // instead of throwing.
                    default:
                        isAudienceMatch = false;
                        break;
                }

                return isAudienceMatch;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Function to validate EQUALS operator and its values.
        /// </summary>
        /// <param name="expectedValues">Expected values.</param>
        /// <param name="currentValue">Current value of the audience attribute.</param>
        /// <returns></returns>
        private bool ValueEquals(List<string> expectedValues, string currentValue)
        {
            // Both sides are lowercased with the current culture, so "Chrome" equals "chrome".
            // Scanning backwards does not change the result, since any single match decides. An
            // empty expected list gives false.
            for (int x = expectedValues.Count - 1; x >= 0; x--)
            {
                if (expectedValues[x].ToLower().Equals(currentValue.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Function to validate NOT_EQUALS operator and its values.
        /// </summary>
        /// <param name="expectedValues">Expected values.</param>
        /// <param name="currentValue">Current value of the audience attribute.</param>
        /// <returns></returns>
        private bool ValueNotEquals(List<string> expectedValues, string currentValue)
        {
            // The negation of ValueEquals: true only when no expected value equals the current
            // one, so an empty expected list gives true.
            for (int x = expectedValues.Count - 1; x >= 0; x--)
            {
                if (expectedValues[x].ToLower().Equals(currentValue.ToLower()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Function to validate CONTAINS operator and its values.
        /// </summary>
        /// <param name="expectedValues">Expected values.</param>
        /// <param name="currentValue">Current value of the audience attribute.</param>
        /// <returns></returns>
        private bool ValueContains(List<string> expectedValues, string currentValue)
        {
            // Tests whether an expected value is a substring of the current value: current
            // "Mozilla Firefox" with expected ["firefox"] gives true. An empty expected string is
            // contained in any value.
            for (int x = expectedValues.Count - 1; x >= 0; x--)
            {
                if (currentValue.ToLower().Contains(expectedValues[x].ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Function to validate NOT_CONTAINS operator and its values.
        /// </summary>
        /// <param name="expectedValues">Expected values.</param>
        /// <param name="currentValue">Current value of the audience attribute.</param>
        /// <returns></returns>
        private bool ValueNotContains(List<string> expectedValues, string currentValue)
        {
            // True only when no expected value is a substring of the current one; expected ["fox"]
            // against "Firefox" gives false, and an empty expected list gives true.
            for (int x = expectedValues.Count - 1; x >= 0; x--)
            {
                if (currentValue.ToLower().Contains(expectedValues[x].ToLower()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns condition operator evaluation.
        /// </summary>
        /// <param name="isConditionSatisfied">Condition indicator.</param>
        /// <param name="conditionType">Type of condition.</param>
        /// <returns></returns>
        private bool ConditionOperator(List<bool> isConditionSatisfied, int conditionType)
        {
            // Any condition type other than the AND value is treated as OR.
            if(conditionType == (int)AudienceConstants.ConditionType.AND)
            {
                // AND gives false if any element is false, so an empty list yields true.
                int index = isConditionSatisfied.FindIndex(r => r.Equals(false));
                if(index > -1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // OR gives true if any element is true, so an empty list yields false.
                int index = isConditionSatisfied.FindIndex(r => r.Equals(true));
                if(index > -1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the attribute value against attribute key.
        /// </summary>
        /// <param name="attributeType">Attribute key.</param>
        /// <returns></returns>
        private string GetAudienceAttributeValue(string attributeType)
        {
            Dictionary<string, string> audienceAttributes = GetAudienceAttributes();
            string attributeValue = null;
            // A null key is skipped because a Dictionary lookup throws on a null key; the value
            // then stays null and the condition fails.
            if (attributeType != null)
            {
                // A missing key leaves the out value null. Keys are matched with the comparer of
                // the dictionary the caller passed in.
                audienceAttributes.TryGetValue(attributeType, out attributeValue);
            }

            return attributeValue;
        }

        /// <summary>
        /// Returns Audience attributes object.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetAudienceAttributes()
        {
            return audienceAttributes;
        }

        /// <summary>
        /// Returns experiment name.
        /// </summary>
        /// <returns></returns>
        private string GetExperimentName()
        {
            return experimentName;
        }

        /// <summary>
        /// Returns Experiment object.
        /// </summary>
        /// <returns></returns>
        private Experiment GetExperiment()
        {
            return experiment;
        }
    }
}
