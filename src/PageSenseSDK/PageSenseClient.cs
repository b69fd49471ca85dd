/*
 * Wraps a parsed project-settings object in a client that assigns users to experiment variations
 * and records goal conversions. The private constructor, reached only through CreateNewInstance,
 * stores the event batch service and takes the default HTTP handler. It then hands the settings to
 * a ProjectSettingManager, starts that manager's polling, and builds a VariationDecider over the
 * optional user storage. Every public operation reads the current settings from the manager at
 * call time and passes them, with the handler, decider and batch service, to ExperimentLaunch,
 * BucketVariation or VisitorConversion. Failures are logged and become a null or false result, or
 * a plain return, rather than an exception. Close stops polling, closes the handler and drops all
 * four references.
 */
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK.Bucketing;
using PageSenseSDK.Constants;
using PageSenseSDK.Entity;
using PageSenseSDK.EventHandler;
using PageSenseSDK.Http;
using PageSenseSDK.Logging;
using PageSenseSDK.Services;
using PageSenseSDK.Settings;
using PageSenseSDK.Storage;
using PageSenseSDK.Utility;
using System;
using System.Collections.Generic;

namespace PageSenseSDK
{
    public class PageSenseClient
    {
        /// <summary>
        /// Shared HTTP handler passed to activation and goal tracking. Close closes it and sets it
        /// to null.
        /// </summary>
        private HttpRequestHandler requestHandler;
        private VariationDecider variationDecider;
        /// <summary>
        /// Holds the live ProjectSettings. GetAndUpdateProjectSettings replaces its settings, and
        /// Close sets it to null. After that, every operation fails inside its try block and
        /// returns null or false, or only logs.
        /// </summary>
        private ProjectSettingManager settingsManager;
        /// <summary>
        /// May be null, because BuildClient supplies null here. It is handed unchanged to
        /// ExperimentLaunch and VisitorConversion.
        /// </summary>
        private EventBatchService eventBatchService;

        private HttpRequestHandler GetRequestHandler()
        {
            return requestHandler;
        }
        private VariationDecider GetVariationDecider()
        {
            return variationDecider;
        }
        private ProjectSettingManager GetProjectSettingManager()
        {
            return settingsManager;
        }

        private EventBatchService GetEventBatchService()
        {
            return eventBatchService;
        }

        /// <summary>
        /// Setup runs in a fixed order: batch service and handler first, then the settings manager
        /// and its polling, then the variation decider. Any exception is rethrown as a plain
        /// Exception that carries only the message. CreateNewInstance catches it, so a partly
        /// configured client never reaches the caller.
        /// </summary>
        private PageSenseClient(ProjectSettings projectSettings, int pollingInterval, IUserStorageService userStorageService, EventBatchService eventBatchService)
        {
            try
            {
                this.eventBatchService = eventBatchService;
                requestHandler = HttpRequestHandler.GetDefaultRequestHandler();

                ConfigureProjectSettings(projectSettings, pollingInterval);

                ConfigureVariationDecider(userStorageService);
            }
            catch (System.Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(PageSenseClient).FullName);

        /// <summary>
        /// This is the only public way to get a client. It returns null instead of throwing when
        /// setup fails, so callers must check the result for null.
        /// </summary>
        public static PageSenseClient CreateNewInstance(ProjectSettings projectSettings, int pollingInterval, IUserStorageService userStorageService, EventBatchService eventBatchService)
        {
            PageSenseClient client = null;
            try
            {
                client = new PageSenseClient(projectSettings, pollingInterval, userStorageService, eventBatchService);
            }
            catch (System.Exception e)
            {
                client = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return client;
        }

        /// <summary>
        /// Gets the manager for these settings and sets the polling interval and the active flag,
        /// then calls PollProjectSettingDetails. Failures are logged here and rethrown to the
        /// constructor.
        /// </summary>
        private void ConfigureProjectSettings(ProjectSettings projectSettings, int pollingInterval)
        {
            try
            {
                settingsManager = ProjectSettingManager.GetSettingsManager(projectSettings);

                settingsManager.SetPollingInterval(pollingInterval);
                settingsManager.SetIsPollActive(true);
                settingsManager.PollProjectSettingDetails();
            }
            catch (System.Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// userStorageService may be null; it is passed to VariationDecider as it is.
        /// </summary>
        private void ConfigureVariationDecider(IUserStorageService userStorageService)
        {
            try
            {
                variationDecider = new VariationDecider(userStorageService);
            }
            catch (System.Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Read on every call rather than cached, so each operation uses whatever settings the
        /// manager holds at that moment, including settings installed by
        /// GetAndUpdateProjectSettings.
        /// </summary>
        private ProjectSettings GetProjectSettings()
        {
            return GetProjectSettingManager().GetProjectSettings();
        }

        /// <summary>
        /// Supplies an empty attribute map, so the full overload never receives null attributes
        /// from this path.
        /// </summary>
        public string ActivateExperiment(string experimentName, string userId)
        {
            return ActivateExperiment(experimentName, userId, new Dictionary<string, string>());
        }

        /// <summary>
        /// Activates through ExperimentLaunch, which also receives the request handler and the
        /// event batch service, and returns the variation's display name. Returns null when
        /// ValidateObject rejects the variation or when any step throws.
        /// </summary>
        public string ActivateExperiment(string experimentName, string userId, Dictionary<string, string> userAttributes)
        {
            Variation variation = null;
            string variationName = null;
            try
            {
                variation = ExperimentLaunch.Activate(experimentName, userId, userAttributes, GetRequestHandler(), GetProjectSettings(), GetVariationDecider(), GetEventBatchService());
                if (DataUtility.ValidateObject(variation))
                {
                    variationName = variation.GetVariationName();
                }

            }
            catch (System.Exception e)
            {
                variationName = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return variationName;
        }

        public string GetVariationName(string experimentName, string userId)
        {
            return GetVariationName(experimentName, userId, new Dictionary<string, string>());
        }

        /// <summary>
        /// Gets the variation through BucketVariation alone. Unlike ActivateExperiment, it passes
        /// no request handler or event batch service. Returns the display name, or null on a
        /// rejected variation or any exception.
        /// </summary>
        public string GetVariationName(string experimentName, string userId, Dictionary<string, string> userAttributes)
        {
            Variation variation = null;
            string variationName = null;
            try
            {
                variation = BucketVariation.GetVariation(experimentName, userId, userAttributes, GetProjectSettings(), GetVariationDecider());
                if (DataUtility.ValidateObject(variation))
                {
                    variationName = variation.GetVariationName();
                }
            }
            catch (System.Exception e)
            {
                variationName = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return variationName;
        }

        public void TrackGoal(string experimentName, string userId, string goalName)
        {
            TrackGoal(experimentName, userId, goalName, new Dictionary<string, string>());
        }

        /// <summary>
        /// Returns nothing, so a failed conversion shows up only as an ERROR log entry.
        /// </summary>
        public void TrackGoal(string experimentName, string userId, string goalName, Dictionary<string, string> userAttributes)
        {
            try
            {
                VisitorConversion.TrackGoal(experimentName, userId, goalName, userAttributes, GetRequestHandler(), GetProjectSettings(), GetVariationDecider(), GetEventBatchService());
            }
            catch (System.Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
        }

        public string ActivateExperimentByIdentifier(string experimentIdentifier, string userId)
        {
            return ActivateExperimentByIdentifier(experimentIdentifier, userId, new Dictionary<string, string>());
        }

        /// <summary>
        /// GetExperimentByLinkName first maps the identifier to an experiment name. Activation then
        /// follows the same path as ActivateExperiment, but the variation's link name is returned
        /// instead of its display name. Any failure in the lookup or the activation gives null.
        /// </summary>
        public string ActivateExperimentByIdentifier(string experimentIdentifier, string userId, Dictionary<string, string> userAttributes)
        {
            Variation variation = null;
            string experimentName = null;
            string variationLinkName = null;
            try
            {
                experimentName = GetProjectSettings().GetExperimentByLinkName(experimentIdentifier);
                variation = ExperimentLaunch.Activate(experimentName, userId, userAttributes, GetRequestHandler(), GetProjectSettings(), GetVariationDecider(),
                        GetEventBatchService());
                if (DataUtility.ValidateObject(variation))
                {
                    variationLinkName = variation.GetVariationLinkName();
                }
            }
            catch (Exception e)
            {
                variationLinkName = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return variationLinkName;
        }

        public string GetVariationIdentifier(string experimentIdentifier, string userId)
        {
            return GetVariationIdentifier(experimentIdentifier, userId, new Dictionary<string, string>());
        }

        /// <summary>
        /// Uses the same identifier-to-name mapping as ActivateExperimentByIdentifier, then the
        /// BucketVariation path of GetVariationName, and returns the link name or null.
        /// </summary>
        public string GetVariationIdentifier(string experimentIdentifier, string userId, Dictionary<string, string> userAttributes)
        {
            Variation variation = null;
            string experimentName = null;
            string variationLinkName = null;
            try
            {
                experimentName = GetProjectSettings().GetExperimentByLinkName(experimentIdentifier);
                variation = BucketVariation.GetVariation(experimentName, userId, userAttributes, GetProjectSettings(), GetVariationDecider());
                if (DataUtility.ValidateObject(variation))
                {
                    variationLinkName = variation.GetVariationLinkName();
                }
            }
            catch (Exception e)
            {
                variationLinkName = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return variationLinkName;
        }

        public void TrackGoalByIdentifier(string experimentIdentifier, string userId, string goalIdentifier)
        {
            TrackGoalByIdentifier(experimentIdentifier, userId, goalIdentifier, new Dictionary<string, string>());
        }

        /// <summary>
        /// The experiment and goal identifiers are each translated through the current settings
        /// before tracking. A failure in either lookup, or in tracking itself, is only logged.
        /// </summary>
        public void TrackGoalByIdentifier(string experimentIdentifier, string userId, string goalIdentifier, Dictionary<string, string> userAttributes)
        {
            string experimentName = null;
            string goalName = null;
            try
            {
                experimentName = GetProjectSettings().GetExperimentByLinkName(experimentIdentifier);
                goalName = GetProjectSettings().GetGoalByLinkName(goalIdentifier);
                VisitorConversion.TrackGoal(experimentName, userId, goalName, userAttributes, GetRequestHandler(), GetProjectSettings(), GetVariationDecider(), GetEventBatchService());
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
        }

        /// <summary>
        /// Clears all four references, leaving the client unusable. No other method sets these
        /// fields again.
        /// </summary>
        private void ResetPageSenseClient()
        {
            try
            {
                settingsManager = null;
                variationDecider = null;
                eventBatchService = null;
                requestHandler = null;
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
        }

        /// <summary>
        /// Polling is switched off first, then the handler is closed, then the references are
        /// cleared. The null-conditional calls let a second Close pass without throwing.
        /// </summary>
        public void Close()
        {
            GetProjectSettingManager()?.SetIsPollActive(false);
            GetRequestHandler()?.Close();
            ResetPageSenseClient();
        }

        /// <summary>
        /// Fetches fresh settings for the account, parses them, installs them in the existing
        /// manager and then turns polling off. Returns true only when every step succeeds. Invalid
        /// parameters, a missing account id or data center, an empty response or unparsable JSON
        /// are logged and give false.
        /// </summary>
        public bool GetAndUpdateProjectSettings(string sdkAccountId, string sdkKey, string projectName)
        {
            bool isInitialized = false;
            string projectSettingString = null;

            try
            {
                if (DataUtility.ValidateProjectSettingParameters(sdkAccountId, sdkKey, projectName))
                {
                    // Splits at the first hyphen only. For example, "1234-ab" gives account "1234"
                    // and data center "ab", and "1234-ab-c" gives "1234" and "ab-c". Plain "1234"
                    // leaves the data center null, which fails the check below.
                    string[] parts = sdkAccountId.Split(new[] { '-' }, 2);
                    string accountId = parts[0];
                    string dataCenter = parts.Length > 1 ? parts[1] : null;

                    if (!DataUtility.ValidateString(accountId))
                    {
                        throw new InvalidOperationException(MessageFactory
                                .GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_INVALID_ACCOUNTID));
                    }

                    if (!DataUtility.ValidateString(dataCenter))
                    {
                        throw new InvalidOperationException(MessageFactory
                                .GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_INVALID_DATACENTER));
                    }

                    // The URL factory is initialised with the data center before the settings are
                    // fetched.
                    UrlFactory.InitialiseUrlFactory(dataCenter);
                    projectSettingString = ProjectSettingManager.GetProjectSettings(accountId, sdkKey, projectName,
                                accountId);
                    if (DataUtility.ValidateString(projectSettingString))
                    {
                        ProjectSettings projectSettings = new ProjectSettingParser(projectSettingString)
                                .ParseProjectSettingData();

                        if (!DataUtility.ValidateObject(projectSettings))
                        {
                            throw new InvalidOperationException(MessageFactory
                                    .GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_JSONDATA_NOT_VALID));
                        }

                        // Settings are replaced only after parsing and ValidateObject both pass,
                        // so a bad response leaves the previous settings in place.
                        settingsManager.SetProjectSettings(projectSettings);
                        settingsManager.SetIsPollActive(false);
                        isInitialized = true;
                        LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory
                                .GetMessage(MessageConstants.SETTINGMANAGER_NEW_PROJECTSETTING_UPDATED));
                    }
                    else
                    {
                        throw new InvalidOperationException(MessageFactory.GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_JSONDATA_NOT_VALID));
                    }

                }
                else
                {
                    throw new InvalidOperationException(MessageFactory
                            .GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_INVALID_INPUTPARAMETERS));
                }
            }
            catch (Exception e)
            {
                isInitialized = false;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return isInitialized;
        }

    }
}
