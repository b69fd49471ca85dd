/*
 * Builds clients from the projects.json settings through ClientTestBase.Build and checks their
 * answers with no server involved: which settings are rejected, how a visitor's hash value picks a
 * variation, how audience rules decide entry, how user storage overrides bucketing, and where log
 * messages go. SettingsJson takes an edit callback, so one test can break a single field of the
 * project, and ClientTestBase.Dispose closes every client Build returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HashDepot;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK;
using PageSenseSDK.Entity;
using PageSenseSDK.Utility;
using Xunit;

namespace PageSenseCSharpSDK.Tests
{
    /// <summary>Building a client and bucketing visitors from a settings JSON, without a server.</summary>
    public class ClientTests : ClientTestBase
    {
        [Fact]
        public void BuildClientGivesAClientForValidSettingsAndNullForBrokenOnes()
        {
            // Broken input makes BuildClient return null rather than throw: a project without
            // sdk_key, an experiment without experiment_status, truncated JSON, and an empty
            // string.
            Assert.NotNull(Build(SettingsJson()));
            Assert.Null(Build(SettingsJson(project => project.Remove("sdk_key"))));
            Assert.Null(Build(SettingsJson(project => Experiment(project, Checkout).Remove("experiment_status"))));
            Assert.Null(Build("{ \"projectsettings\": "));
            Assert.Null(Build(""));
        }

        [Fact]
        public void AVisitorInTheAudienceGetsTheSameVariationOnEveryCall()
        {
            PageSenseClient client = Build(SettingsJson());

            // The variation follows from the hash of the experiment key plus the visitor id, so
            // repeated calls for one visitor agree while other visitors can land elsewhere.
            Assert.Equal("Original", client.GetVariationName(Checkout, "alice@example.com", Member));
            Assert.Equal("Original", client.GetVariationName(Checkout, "alice@example.com", Member));
            Assert.Equal("Green Button", client.GetVariationName(Checkout, "bob@example.com", Member));
            // The identifier overload takes the experiment's identifier and returns the
            // variation's identifier rather than its name.
            Assert.Equal("greenbutton", client.GetVariationIdentifier("checkoutbuttontest", "bob@example.com", Member));
        }

        [Fact]
        public void NoVariationOutsideTheAudienceOrForAnExperimentThatIsNotARunningABTest()
        {
            PageSenseClient client = Build(SettingsJson());

            // Null covers failing attributes, no attributes at all, an experiment that is not
            // running or not of the AB test type, and a name matching no experiment.
            Assert.Null(client.GetVariationName(Checkout, "chen@example.com", Attributes("country=Germany;plan=premium;browser=safari")));
            Assert.Null(client.GetVariationName(Checkout, "dora@example.com"));
            Assert.Null(client.GetVariationName("Header Banner Test", "alice@example.com", Member));
            Assert.Null(client.GetVariationIdentifier("searchfeaturetest", "alice@example.com", Member));
            Assert.Null(client.GetVariationName("No Such Test", "alice@example.com", Member));

            // A rule that can't be read turns the visitor away.
            client = Build(SettingsJson(project => ((JObject)project["audiences"][1].SelectToken("audience_condition_json.conditions[0].conditions[0]")).Remove("values")));
            // The edit deletes the values of the first rule in the second audience; the client is
            // still built, but a visitor who matched before is now refused.
            Assert.Null(client.GetVariationName(Checkout, "alice@example.com", Member));
        }

        [Fact]
        public void PermittedTrafficAndTrafficDistributionSplitTheHashRange()
        {
            // Pricing Page Test: 20% of the traffic, split 30/70: hash values 1-600, 601-2000, the rest untested.
            PageSenseClient client = Build(SettingsJson());
            var seen = new HashSet<string>();
            for (int i = 0; i < 300; i++)
            {
                string visitor = "visitor-" + i;
                // Recomputes the hash as BucketingService does: UTF-8 bytes of the experiment key
                // followed by the visitor id, MurmurHash3 with seed 0, then modulo 10000 plus 1,
                // giving 1 to 10000.
                long hashValue = MurmurHash3.Hash32(Encoding.UTF8.GetBytes("exp-3002" + visitor), 0) % 10000 + 1;
                // For example, a hash value of 450 expects Original, 1500 expects Annual First,
                // and 7000 expects null because it lies past the permitted traffic.
                string expected = hashValue <= 600 ? "Original" : hashValue <= 2000 ? "Annual First" : null;
                Assert.Equal(expected, client.GetVariationName(Pricing, visitor, Member));
                seen.Add(expected ?? "none");
            }
            // Three distinct outcomes prove the 300 visitors reached both variations and the
            // untested rest, not just one branch.
            Assert.Equal(3, seen.Count);
        }

        /// <summary>
        /// The Germany rows differ only in region: "north-america" contains "america" and so passes
        /// without a matching country, while "europe" fails. The last row leaves plan out and is
        /// still expected to fail.
        /// </summary>
        [Theory]
        [InlineData("country=US;plan=premium;browser=firefox", true)]
        [InlineData("country=canada;plan=business;browser=chrome", true)]
        [InlineData("country=Germany;region=north-america;plan=premium;browser=chrome", true)]
        [InlineData("country=Germany;region=europe;plan=premium;browser=chrome", false)]
        [InlineData("country=US;plan=free;browser=firefox", false)]
        [InlineData("country=US;plan=premium;browser=internet-explorer", false)]
        [InlineData("country=US;browser=firefox", false)]
        public void AudienceRulesCombineTheirOperatorsWithAndAndOr(string attributes, bool matches)
        {
            // The audience: (country equal US or Canada OR region containing "america")
            // AND (plan not equal free AND browser not containing "explorer").
            PageSenseClient client = Build(SettingsJson());

            Assert.Equal(matches, client.GetVariationName(Checkout, "sam@example.com", Attributes(attributes)) != null);
        }

        [Fact]
        public void UserStorageSavesTheFirstBucketingAndGivesBackASavedVariation()
        {
            var storage = new MemoryUserStorage();
            // The stored record, in the shape MemoryUserStorage.Save writes, puts this visitor in
            // var-4002 of exp-3001 before any bucketing.
            storage.Saved["dora@example.com"] =
                "{\"visitor_id\":\"dora@example.com\",\"experiments\":[{\"experiment_key\":\"exp-3001\",\"variation_key\":\"var-4002\"}]}";
            PageSenseClient client = Build(SettingsJson(), storage);

            Assert.Equal("Original", client.GetVariationName(Checkout, "alice@example.com", Member));
            Assert.Equal("Annual First", client.GetVariationName(Pricing, "alice@example.com", Member));
            // After two fresh bucketings the visitor's one record lists both experiments in the
            // order they were decided, so each save carries the earlier entry too.
            JArray saved = (JArray)JObject.Parse(storage.LookUp("alice@example.com"))["experiments"];
            Assert.Equal("exp-3001:var-4001,exp-3002:var-4012",
                string.Join(",", saved.Select(e => e["experiment_key"] + ":" + e["variation_key"])));

            // A saved variation comes back even for a visitor the audience rules would turn away.
            Assert.Equal("Green Button", client.GetVariationName(Checkout, "dora@example.com"));
        }

        [Fact]
        public void ACustomLoggerReceivesTheMessagesAtItsLevel()
        {
            MessageFactory.InitializeMessageFactory();
            var logger = new CollectingLogger("INFO");
            PageSenseClient client = Build(SettingsJson(), logger: logger);

            client.GetVariationName(Checkout, "alice@example.com", Member);
            client.GetVariationName("Header Banner Test", "alice@example.com", Member);

            // CollectingLogger prefixes each message with its level, so these strings check the
            // level and the exact text together.
            Assert.True(logger.Received("INFO The experiment Checkout Button Test gave the variation Original to the visitor alice@example.com."));
            Assert.True(logger.Received("ERROR The experiment Header Banner Test is not running."));

            // A logger set to ERROR still receives the not-running error, and the last check
            // proves no line at any other level reached it.
            var errorsOnly = new CollectingLogger("ERROR");
            client = Build(SettingsJson(), logger: errorsOnly);
            client.GetVariationName(Checkout, "alice@example.com", Member);
            client.GetVariationName("Header Banner Test", "alice@example.com", Member);
            Assert.Contains("ERROR The experiment Header Banner Test is not running.", errorsOnly.Lines);
            Assert.DoesNotContain(errorsOnly.Lines, line => !line.StartsWith("ERROR "));
        }

        [Fact]
        public void TheDefaultLoggerWritesToOneConsoleAppender()
        {
            for (int i = 0; i < 2; i++)
            {
                // No custom logger is given, so the SDK's own log4net logging is used; each client
                // is closed at once and never joins the list Dispose closes.
                PageSenseClientBuilder.GetBuilder(SettingsJson()).AddLogLevel("INFO").AddPollingInterval(600000).BuildClient().Close();
            }

            // One appender after two builds shows that building another client does not add a
            // second console output.
            Assert.Single(((Hierarchy)LogManager.GetRepository()).Root.Appenders);
        }

        [Fact]
        public void ConvertingEntitiesToAStringKeepsEveryEntity()
        {
            var goals = new List<object> { new Goal("Purchase Completed", "purchasecompleted", 10), new Goal("Newsletter Signup", "newslettersignup", 10) };
            string expected = goals[0].ToString() + goals[1].ToString();

            // Both helpers join each entity's ToString in order with no separator; the
            // dictionary's values come out in insertion order.
            Assert.Equal(expected, DataUtility.ConvertArrayToString(goals));
            Assert.Equal(expected, DataUtility.ConvertDictionaryToString(new Dictionary<string, object> { { "first", goals[0] }, { "second", goals[1] } }));
        }
    }
}
