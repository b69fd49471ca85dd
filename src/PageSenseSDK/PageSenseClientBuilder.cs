/*
 * Collects configuration for a PageSenseClient through chained Add calls and builds the client
 * from a project-settings JSON string. GetBuilder stores only the raw string. BuildClient parses
 * it, sets up logging, applies a default polling interval and calls
 * PageSenseClient.CreateNewInstance, returning null on any failure. The static GetProjectSettings
 * fetches that JSON string for an account. The sequence is therefore GetProjectSettings, then
 * GetBuilder with its result, then the Add calls, then BuildClient.
 */
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Settings;
using PageSenseSDK.Storage;
using PageSenseSDK.Utility;
using System;

namespace PageSenseSDK
{
    public class PageSenseClientBuilder
    {
        private string projectSettingString;
        private string sdkLogLevel;
        private int pollingInterval;
        /// <summary>
        /// Set by BuildClient from the parsed string; null until then.
        /// </summary>
        private ProjectSettings projectSettings;
        private PageSenseLogger pageSenseLogger;
        private IUserStorageService userStorageService;

        private string GetSdkLogLevel()
        {
            return sdkLogLevel;
        }

        private ProjectSettings GetProjectSettings()
        {
            return projectSettings;
        }

        private string GetProjectSettingString()
        {
            return projectSettingString;
        }

        private int GetPollingInterval()
        {
            return pollingInterval;
        }

        private void SetProjectSettings(ProjectSettings projectSettings)
        {
            this.projectSettings = projectSettings;
        }

        private PageSenseLogger GetPageSenseLogger()
        {
            return pageSenseLogger;
        }

        private IUserStorageService GetUserProfileService()
        {
            return userStorageService;
        }

        /// <summary>
        /// Only stores the raw string and clears the other options. The string is not checked until
        /// BuildClient, so GetBuilder accepts null or malformed input.
        /// </summary>
        private PageSenseClientBuilder(string projectSettingString)
        {
            try
            {
                sdkLogLevel = null;
                this.projectSettingString = projectSettingString;
                pollingInterval = 0;
                projectSettings = null;
                pageSenseLogger = null;
                userStorageService = null;
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
        }

        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(PageSenseClientBuilder).FullName);

        public static PageSenseClientBuilder GetBuilder(string projectSettingString)
        {
            PageSenseClientBuilder clientBuilder = null;
            try
            {
                clientBuilder = new PageSenseClientBuilder(projectSettingString);
            }
            catch (Exception e)
            {
                clientBuilder = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return clientBuilder;
        }

        /// <summary>
        /// Each Add method only stores its argument and returns the same builder for chaining.
        /// Nothing is checked until BuildClient, and a later call overwrites an earlier one.
        /// </summary>
        public PageSenseClientBuilder AddPollingInterval(int pollingInterval)
        {
            this.pollingInterval = pollingInterval;
            return this;
        }

        public PageSenseClientBuilder AddUserProfileService(IUserStorageService userStorageService)
        {
            this.userStorageService = userStorageService;
            return this;
        }

        public PageSenseClientBuilder AddCustomLogger(PageSenseLogger pageSenseLogger)
        {
            this.pageSenseLogger = pageSenseLogger;
            return this;
        }

        public PageSenseClientBuilder AddLogLevel(string logLevel)
        {
            this.sdkLogLevel = logLevel;
            return this;
        }

        /// <summary>
        /// The settings string is parsed before logging is configured. An empty or unparsable
        /// string throws, and the exception is logged and null returned.
        /// </summary>
        public PageSenseClient BuildClient()
        {
            PageSenseClient pageSenseClient = null;
            try
            {

                if (DataUtility.ValidateString(GetProjectSettingString()))
                {
                    ProjectSettings projSettings = new ProjectSettingParser(GetProjectSettingString())
                            .ParseProjectSettingData();
                    if (!DataUtility.ValidateObject(projSettings))
                    {
                        throw new InvalidOperationException(MessageFactory
                                .GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_JSONDATA_NOT_VALID));
                    }
                    SetProjectSettings(projSettings);
                }
                else
                {
                    throw new InvalidOperationException(MessageFactory.GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_JSONDATA_NOT_VALID));
                }


                // A custom logger takes precedence. The level from AddLogLevel is used only for
                // the default logger and is ignored when a custom logger is set.
                if (DataUtility.ValidateObject(GetPageSenseLogger()))
                {
                    LoggerFactory.InitialiseCustomLogger(GetPageSenseLogger());
                }
                else
                {
                    LoggerFactory.InitialiseDefaultLogger(GetSdkLogLevel());
                }

                // When ValidateInt rejects the interval, 5000 is written into the builder's own
                // field, so a later BuildClient on the same builder also uses 5000.
                if (!DataUtility.ValidateInt(GetPollingInterval()))
                {
                    pollingInterval = 5000;
                }

                if (!DataUtility.ValidateObject(GetUserProfileService()))
                {
                    userStorageService = null;
                }

                // No event batch service is supplied, so the client holds null for it. A null
                // result from CreateNewInstance, after a setup failure, is returned unchanged.
                pageSenseClient = PageSenseClient.CreateNewInstance(GetProjectSettings(),
                        GetPollingInterval(), GetUserProfileService(), null);

            }
            catch (Exception e)
            {
                pageSenseClient = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return pageSenseClient;
        }

        /// <summary>
        /// Static, so no builder is needed. The message table is loaded first so that the messages
        /// used in the exceptions below resolve from it. Returns the raw settings JSON, or null
        /// after logging a failure.
        /// </summary>
        public static string GetProjectSettings(string sdkAccountId, string sdkKey, string projectName)
        {
            string projectSettings = null;

            try
            {
                MessageFactory.InitializeMessageFactory();
                if (DataUtility.ValidateProjectSettingParameters(sdkAccountId, sdkKey, projectName))
                {
                    // Follows the same split rule as PageSenseClient.GetAndUpdateProjectSettings.
                    // Text before the first hyphen is the account id and the rest is the data
                    // center; both must pass ValidateString.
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
                    // The URL factory is initialised with the data center before the fetch.
                    UrlFactory.InitialiseUrlFactory(dataCenter);
                    projectSettings = ProjectSettingManager.GetProjectSettings(accountId, sdkKey, projectName,
                            accountId);
                }
                else
                {
                    throw new InvalidOperationException(MessageFactory
                            .GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_INVALID_INPUTPARAMETERS));
                }

            }
            catch (Exception e)
            {
                projectSettings = null;
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
            }
            return projectSettings;
        }


    }
}
