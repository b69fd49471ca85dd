/*
 * Describes one variation of an experiment: its key, names, traffic share, whether it is the
 * original, and the owning experiment's key and name. The validating constructor checks all of
 * these through DataUtility.ValidateVariation and logs and rethrows a plain Exception on failure.
 * The hash range is not a constructor argument. It stays null until SetHashValueRange is called,
 * so readers of GetStartHashValue and GetEndHashValue must handle null.
 */
using Newtonsoft.Json;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK;
using PageSenseSDK.Constants;
using PageSenseSDK.Logging;
using PageSenseSDK.Utility;
using System;

namespace PageSenseSDK.Entity
{
    public class Variation
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(Variation).FullName);

        private string VariationKey;
        private string VariationName;
        private string VariationLinkName;
        /// <summary>
        /// Stored exactly as given once validation passes; nothing in this class turns it into a
        /// hash range.
        /// </summary>
        private int TrafficDistribution;
        private bool IsOriginal;

        /// <summary>
        /// Copied in at construction; nothing here keeps them in step with the owning Experiment
        /// object.
        /// </summary>
        private string ExperimentKey;
        private string ExperimentName;
        /// <summary>
        /// Nullable, so an unassigned range reads as null and can be told apart from a real range
        /// that starts at 0.
        /// </summary>
        private long? StartHashValue;
        private long? EndHashValue;
        /// <summary>
        /// Leaves every field at its default without validation, with both hash bounds null.
        /// </summary>
        public Variation()
        {

        }
        /// <summary>
        /// ValidateVariation takes isOriginal last, unlike this signature, so the two argument
        /// orders must be kept in step when parameters change.
        /// </summary>
        public Variation(string variationKey, string variationName, string variationLinkName, int trafficDistribution,
            bool isOriginal, string experimentKey, string experimentName)
        {
            try
            {
                if (DataUtility.ValidateVariation(variationKey, variationName, variationLinkName, trafficDistribution,
                        experimentKey, experimentName, isOriginal))
                {
                    this.VariationKey = variationKey;
                    this.VariationName = variationName;
                    this.VariationLinkName = variationLinkName;
                    this.TrafficDistribution = trafficDistribution;
                    this.IsOriginal = isOriginal;
                    this.ExperimentKey = experimentKey;
                    this.ExperimentName = experimentName;
                }
                else
                {
                    throw new Exception(MessageFactory.GetMessage
                        (MessageConstants.VARIATION_INPUTPARAMETERS_NOT_VALID));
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
        /// <summary>
        /// Callers are responsible for the order of the bounds; both are stored as given and
        /// replace any earlier range.
        /// </summary>
        public void SetHashValueRange(long startHashValue, long endHashValue)
        {
            this.StartHashValue = startHashValue;
            this.EndHashValue = endHashValue;
        }
        public string GetVariationKey() { return this.VariationKey; }
        public string GetVariationName() { return this.VariationName; }
        public string GetVariationLinkName() { return this.VariationLinkName; }
        public int GetTrafficDistribution() { return this.TrafficDistribution; }
        public string GetExperimentKey() { return this.ExperimentKey; }
        public string GetExperimentName() { return this.ExperimentName; }
        public bool GetIsOriginal() { return this.IsOriginal; }
        public long? GetStartHashValue() { return this.StartHashValue; }
        public long? GetEndHashValue() { return this.EndHashValue; }

        public override string ToString()
        {
            // An unset hash bound formats as empty text, for example "startHashValue=, ", because
            // string.Format writes a null argument as an empty string.
            return "Variation [variationKey=" + VariationKey + ", variationName=" + VariationName + ", variationLinkName=" + VariationLinkName + ", " + string.Format("trafficDistribution={0}, ", TrafficDistribution) + string.Format("isOriginal={0}, ", IsOriginal) + string.Format("startHashValue={0}, ", StartHashValue) + string.Format("endHashValue={0}, ", EndHashValue) + "experimentKey=" + ExperimentKey + ", experimentName=" + ExperimentName + "]";
        }
    }

}
