/*
 * Holds the current ProjectSettings for an SDK instance and keeps it fresh by polling the
 * project-settings API on a background task. GetSettingsManager is the only way to build one, and
 * it returns null instead of throwing when the given settings fail validation.
 * PollProjectSettingDetails loops while the poll flag is set. Each pass reads the account id, key,
 * project and portal from the current settings, fetches the raw JSON through the static
 * GetProjectSettings, and replaces the stored settings only when the text differs and parses into
 * a valid object. The poll flag and interval must be set before polling starts, because the loop
 * reads both on every pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PageSenseSDK.Constants;
using PageSenseSDK.Http;
using PageSenseSDK.Logging;
using PageSenseSDK.Request;
using PageSenseSDK.Utility;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;

namespace PageSenseSDK.Settings
{
    public class ProjectSettingManager
    {
        /// <summary>
        /// Pause between polling passes, handed to Thread.Sleep, so it is in milliseconds. Zero
        /// makes passes run back to back. A negative value other than -1 makes Thread.Sleep throw,
        /// which ends the loop's task.
        /// </summary>
        private int PollingInterval;
        /// <summary>
        /// Checked before each polling pass; clearing it stops the loop once the current pass and
        /// its sleep finish.
        /// </summary>
        private bool IsPollActive;
        /// <summary>
        /// Current settings. The polling task replaces this reference when fresh data parses, so
        /// two calls to GetProjectSettings may return different objects.
        /// </summary>
        private ProjectSettings ProjectSettings;
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(ProjectSettingManager).FullName);
        private static readonly HttpRequestHandler PROJECT_SETTINGS_HANDLER = HttpRequestHandler.GetDefaultRequestHandler();

        public int GetPollingInterval()
        {
            return PollingInterval;
        }

        public void SetPollingInterval(int pollingInterval)
        {
            PollingInterval = pollingInterval;
        }

        public Boolean GetIsPollActive()
        {
            return IsPollActive;
        }

        public void SetIsPollActive(bool isPollActive)
        {
            IsPollActive = isPollActive;

        }

        public ProjectSettings GetProjectSettings()
        {
            return ProjectSettings;
        }

        public void SetProjectSettings(ProjectSettings projectSettings)
        {
            ProjectSettings = projectSettings;
        }

        /// <summary>
        /// Private so that construction goes through GetSettingsManager; throws when the settings
        /// fail DataUtility.ValidateObject.
        /// </summary>
        private ProjectSettingManager(ProjectSettings projectSettings)
        {
            try
            {
                if (DataUtility.ValidateObject(projectSettings))
                {
                    SetProjectSettings(projectSettings);
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.SETTINGMANAGER_PROJECTSETTING_NOT_VALID));
                }
            }
            catch (Exception e)
            {
                // Rethrows with the message only, which GetSettingsManager then logs.
                throw new Exception(e.Message); 

            }
        }

        /// <summary>
        /// Returns a manager wrapping the given settings. When the constructor rejects them it logs
        /// two errors and returns null, so callers must check the result.
        /// </summary>
        public static ProjectSettingManager GetSettingsManager(ProjectSettings projectSettings)
        {

            
            try
            {
                return new ProjectSettingManager(projectSettings);
                
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
                LOGGER.Log(LoggerConstants.Level.ERROR, MessageFactory.GetMessage(MessageConstants.SETTINGMANAGER_PROJECTSETTING_CREATION_FAILURE));
                return null;
            }

        }
        /// <summary>
        /// Fetches the raw project-settings JSON for one project through a synchronous request
        /// built by ApiRequestFactory. Failures in building or sending the request are logged and
        /// give null instead of an exception.
        /// </summary>
        public static string GetProjectSettings(string accountId, string sdkKey, string projectName, string portalName)
        {
            ApiRequest apiRequest = null;
            string projectSettingString = null;
            HttpRequestHandler projectSettingsHandler = HttpRequestHandler.GetDefaultRequestHandler(); 
            
            try
            {
                apiRequest = ApiRequestFactory.CreateProjectSettingApiRequest(accountId, sdkKey, projectName, portalName);
                projectSettingString = PROJECT_SETTINGS_HANDLER.ProcessSyncRequest(apiRequest);
                
                
            }
            catch(Exception e)
            {
                projectSettingString = null;                
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message); 
            }
            return projectSettingString;
        }

        /// <summary>
        /// Starts one background task and returns at once; each call starts another loop. If
        /// IsPollActive is false at that moment, the task ends without fetching anything.
        /// </summary>
        public void PollProjectSettingDetails()
        {
            Task.Run(() =>
            {
                while (GetIsPollActive())
                {
                    try
                    {
                        LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.SETTINGMANAGER_PROJECTSETTING_POLLING_STARTED));
                        UpdateProjectSettingFile();
                        LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.SETTINGMANAGER_PROJECTSETTING_POLLING_ENDED));
                        
                    }
                    catch (Exception e)
                    {
                        // A failed pass, such as an empty response, is only logged; the loop
                        // carries on with the next pass.
                        LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);

                    }
                    finally
                    {
                        // Runs after success and failure alike, so a failing server is retried no
                        // faster than the interval.
                        Thread.Sleep(GetPollingInterval());
                    }

                }
            });
        }

        /// <summary>
        /// One polling pass. It refetches using the credentials in the current settings and throws
        /// when the response fails DataUtility.ValidateString, so PollProjectSettingDetails logs
        /// it.
        /// </summary>
        private void UpdateProjectSettingFile()
        {
            string sdkKey = null;
            string sdkAccountId = null;
            string projectName = null;
            string portalName = null;
            string prevProjectSettingString = null;
            string newProjectSettingString = null;
            ProjectSettings newProjectSettings = null; 

            sdkKey = GetProjectSettings().GetSdkKey();
            sdkAccountId = GetProjectSettings().GetSdkAccountId();
            projectName = GetProjectSettings().GetProjectName();
            portalName = GetProjectSettings().GetPortalName();
            prevProjectSettingString = GetProjectSettings().GetProjectSettingString();
            newProjectSettingString = GetProjectSettings(sdkAccountId, sdkKey, projectName, portalName);

            if (!DataUtility.ValidateString(newProjectSettingString))
            {
                throw new Exception(MessageFactory.GetMessage(MessageConstants.CLIENTBUILDER_PROJECTSETTING_JSONDATA_NOT_VALID));
            }
            // Compares the raw JSON text. Any textual change, even in whitespace or key order,
            // leads to a reparse, while identical text skips parsing.
            if (newProjectSettingString.Equals(prevProjectSettingString))
            {
                 LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.SETTINGMANAGER_PROJECTSETTING_NOT_MODIFIED));
            }
            else
            {
                //Invoke ProjectSettingParser to create New ProjectSetting
                ProjectSettingParser projectSettingParser = new ProjectSettingParser(newProjectSettingString);
                newProjectSettings = projectSettingParser.ParseProjectSettingData();

                // The parser returns null on any error, so bad data leaves the old settings in
                // place.
                if (DataUtility.ValidateObject(newProjectSettings))
                {
                    SetProjectSettings(newProjectSettings);
                    LOGGER.Log(LoggerConstants.Level.INFO, MessageFactory.GetMessage(MessageConstants.SETTINGMANAGER_NEW_PROJECTSETTING_UPDATED));
                }
            }         

        }
    }


}
