using System;
using Newtonsoft.Json.Linq;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK.Utility;

namespace PageSenseSDK.Entity
{
    /// <summary>
    /// Holds one audience rule of an experiment. Objects built with the full constructor have
    /// always passed DataUtility.ValidateAudience. The parameterless constructor leaves every field
    /// null.
    /// </summary>
    public class Audience
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(Audience).Name);
        private String AudienceName;
        private String AudienceLinkName;
        private JObject AudienceConditionJObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="Audience" /> class.
        /// </summary>
        public Audience()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Audience" /> class with its name, link name and condition.
        /// </summary>
        /// <param name="audienceName"> : audience name </param>
        /// <param name="audienceLinkName"> : audience link name </param>
        /// <param name="audienceConditionJObject"> : audience condition JSON object </param>
        public Audience(String audienceName, String audienceLinkName, JObject audienceConditionJObject)
        {
            try
            {
                if (DataUtility.ValidateAudience(audienceName, audienceLinkName, audienceConditionJObject))
                {
                    this.AudienceName = audienceName;
                    this.AudienceLinkName = audienceLinkName;
                    this.AudienceConditionJObject = audienceConditionJObject;
                }
                else
                {
                    // A validation failure and any exception from ValidateAudience both end in the
                    // catch below. Callers therefore always get a plain Exception carrying only
                    // the message, and the original exception type is not kept.
                    throw new Exception(MessageFactory.GetMessage(MessageConstants.AUDIENCE_INPUTPARAMETERS_NOT_VALID));
                }
            }
            catch (Exception e)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, e.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// This method will be used to return the Audience Name of the particular Audience that is currently being utilized.
        /// </summary>
        /// <returns> Audience Name </returns>
        public String GetAudienceName()
        {
            return AudienceName;
        }

        /// <summary>
        /// This method will be used to return the Audience Link Name of the particular Audience that is currently being utilized.
        /// </summary>
        /// <returns> AudienceLink Name </returns>
        public String GetAudienceLinkName()
        {
            return AudienceLinkName;
        }

        /// <summary>
        /// This method will be used to return the AudieceCondition JSON Object of the particular Audience that is currently being utilized.
        /// </summary>
        /// <returns> JSONObject containing the AudienceCondition </returns>
        public JObject GetAudienceConditionJObject()
        {
            // Returns the stored JObject itself, so changes the caller makes to it show up in this
            // audience.
            return AudienceConditionJObject;
        }

        /// <returns> Audience instance as String </returns>
        public override String ToString()
        {
            // The condition uses ?. because an audience from the parameterless constructor has no
            // condition.
            return "Audience [audienceName=" + AudienceName + ", audienceLinkName=" + AudienceLinkName + ", audienceConditionJObject=" + AudienceConditionJObject?.ToString() + "]";
        }
    }
}
