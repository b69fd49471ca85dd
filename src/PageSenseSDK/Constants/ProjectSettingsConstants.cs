namespace PageSenseSDK.Constants
{
    /// <summary>
    /// The codes of the project settings that the services compare with an experiment's status and type.
    /// </summary>
    public class ProjectSettingsConstants
    {
        public class ExperimentStatus
        {
            /// <summary>
            /// These copy the ExperimentConstants codes, so changing those codes changes these
            /// comparisons too.
            /// </summary>
            internal const int RUNNING = (int)ExperimentConstants.ExperimentStatus.RUNNING;
        }

        public class ExperimentType
        {
            internal const int AB_TEST = (int)ExperimentConstants.ExperimentType.FULLSTACK_ABTEST;
        }
    }
}
