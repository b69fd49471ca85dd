/*
 * Represents one goal of an experiment by name, link name, integer type and a primary flag. Both
 * validating constructors pass their arguments to DataUtility.ValidateGoal and store them only
 * when it succeeds. On failure they log the message and rethrow it as a plain Exception. The
 * fields are private, so after construction the values can only be read through the getters.
 */
using Newtonsoft.Json;
using PageSenseSDK;
using PageSenseSDK.Constants;
using static PageSenseSDK.Constants.GoalConstants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using System;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Entity
{
    public class Goal
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(Goal).FullName);

        private string GoalName;
        private string GoalLinkName;
        /// <summary>
        /// Raw code; GoalConstants.GoalType defines 10 for custom event goals.
        /// </summary>
        private int GoalType;
        private bool IsPrimaryGoal;
        /// <summary>
        /// Leaves every field at its default without validation: null names, type 0, and not
        /// primary.
        /// </summary>
        public Goal()
        {

        }

        /// <summary>
        /// Behaves like the four-argument form with isPrimaryGoal false, except that its failure
        /// message is built from literal text rather than from a MessageConstants key.
        /// </summary>
        public Goal(string goalName, string goalLinkName, int goalType)
        {
            try
            {
                if (DataUtility.ValidateGoal(goalName, goalLinkName, goalType, false))
                {
                    GoalName = goalName;
                    GoalLinkName = goalLinkName;
                    GoalType = goalType;
                    IsPrimaryGoal = false;
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage
                        ("Goal parameters are not valid."));
                }
            }
            catch (Exception exception)
            {
                LOGGER.Log(
                    LoggerConstants.Level.ERROR,
                    exception.Message);
                // Only the message is carried into the new exception; the caller loses the
                // original type.
                throw new Exception(exception.Message);
            }
        }

        public Goal(string goalName, string goalLinkName, int goalType, bool isPrimaryGoal)
        {
            try
            {
                if (DataUtility.ValidateGoal(goalName, goalLinkName, goalType, isPrimaryGoal))
                {
                    GoalName = goalName;
                    GoalLinkName = goalLinkName;
                    GoalType = goalType;
                    IsPrimaryGoal = isPrimaryGoal;
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage
                        (MessageConstants.GOAL_INPUTPARAMETERS_NOT_VALID));

                }
            }
            catch (Exception exception)
            {
                LOGGER.Log(
                    LoggerConstants.Level.ERROR,
                    exception.Message);
                throw new Exception(exception.Message);
            }
        }

        public string GetGoalName()
        {
            return GoalName;
        }
        public string GetGoalLinkName()
        {
            return GoalLinkName;
        }
        public int GetGoalType()
        {
            return GoalType;
        }
        public bool GetIsPrimaryGoal()
        {
            return IsPrimaryGoal;
        }

        public override string ToString()
        {
            // Booleans format as True or False, for example "Goal [goalName=Signup,
            // goalLinkName=signup, goalType=10, isPrimaryGoal=False]".
            return String.Format("Goal [goalName={0}, goalLinkName={1}, goalType={2}, isPrimaryGoal={3}]", GoalName, GoalLinkName, GoalType, IsPrimaryGoal);
        }
    }
}
