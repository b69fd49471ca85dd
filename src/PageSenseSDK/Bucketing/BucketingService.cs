using System;
using System.Text;
using HashDepot;
using PageSenseSDK.Constants;
using PageSenseSDK.Entity;
using PageSenseSDK.Logging;

namespace PageSenseSDK.Bucketing
{
    /// <summary>
    /// This class is used to place a visitor in one of an experiment's variations by the MurmurHash3 value of the visitor.
    /// </summary>
    public class BucketingService
    {
        private static readonly SdkLogger LOGGER = LoggerFactory.GetLogger(typeof(BucketingService).Name);

        /// <summary>
        /// The hash values run from 1 to this value, the scale of the variations' hash ranges.
        /// </summary>
        internal const long MAX_HASH_VALUE = 10000;

        /// <summary>
        /// Returns the hash value (1 to 10000) of the visitor for the experiment.
        /// </summary>
        /// <param name="experiment">Experiment Object</param>
        /// <param name="visitorId">visitorId value</param>
        /// <returns>The visitor's hash value</returns>
        public static long GetVisitorHashValueForExperiment(Experiment experiment, string visitorId)
        {
            long visitorHashValue = 0;
            try
            {
                byte[] hashInput = Encoding.UTF8.GetBytes(experiment.GetExperimentKey() + visitorId);
                // Hash32 gives an unsigned value; % 10000 maps it to 0..9999 and +1 to 1..10000.
                // Example: 123456789 % 10000 = 6789, giving 6790. The experiment key goes before
                // the visitor id with no separator, under seed 0. Changing the order, the encoding
                // or the seed moves every visitor to another bucket.
                visitorHashValue = (MurmurHash3.Hash32(hashInput, 0) % MAX_HASH_VALUE) + 1;
            }
            catch (Exception ex)
            {
                // On failure the value stays 0, which is below the 1 to 10000 range.
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }
            return visitorHashValue;
        }

        /// <summary>
        /// Returns the variation of the experiment whose hash range holds the visitor's hash value.
        /// </summary>
        /// <param name="experiment">Experiment Object</param>
        /// <param name="visitorHashValue">The visitor's hash value</param>
        /// <returns>Variation Object, or null when the value is outside the permitted traffic</returns>
        public static Variation GetBucketedVariationForExperiment(Experiment experiment, long visitorHashValue)
        {
            try
            {
                foreach (Variation variation in experiment.GetVariations())
                {
                    // Both ends are inclusive and the first matching variation wins. With
                    // overlapping ranges the earlier variation takes the visitor; a value in a gap
                    // gives null.
                    if (visitorHashValue >= variation.GetStartHashValue() && visitorHashValue <= variation.GetEndHashValue())
                    {
                        return variation;
                    }
                }
            }
            catch (Exception ex)
            {
                LOGGER.Log(LoggerConstants.Level.ERROR, ex.Message);
            }
            return null;
        }
    }
}
