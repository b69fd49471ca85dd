/*
 * Names the JSON keys that describe a goal and defines the goal type enum, whose single member
 * carries code 10.
 */
namespace PageSenseSDK.Constants
{
    public class GoalConstants
    {
        internal const string GOAL = "goal";
        internal const string GOAL_PLURAL = "goals";
        internal const string GOAL_LINK_NAME = "goal_link_name";
        internal const string GOAL_NAME = "goal_name";
        internal const string GOAL_TYPE = "goal_type";
        internal const string IS_PRIMARY_GOAL = "is_primary_goal";
        public enum GoalType
        {
            FULLSTACK_CUSTOM_EVENT_GOAL = 10
        }
    }
}
