/*
 * Runs the calls that reach the server against StandIn, whose recorded requests show what the SDK
 * sent: settings fetches, visits from activation, goals, settings updates, and the SDKTesting
 * program end to end. ServerTestBase builds clients from freshly fetched settings and restores the
 * StandIn data after each test, so a change made through SetData does not carry into the next one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense;
using PageSenseSDK;
using PageSenseSDK.Utility;
using Xunit;

namespace PageSenseCSharpSDK.Tests
{
    /// <summary>The calls that talk to the PageSense server, against the stand-in.</summary>
    public class ServerTests : ServerTestBase
    {
        [Fact]
        public void GetProjectSettingsGivesTheServersSettingsAndNullForBadInput()
        {
            string settings = PageSenseClientBuilder.GetProjectSettings(AccountId, SdkKey, ProjectName);

            Assert.True(JToken.DeepEquals(JObject.Parse(SettingsJson()), JObject.Parse(settings)));
            // The account id needs a data center after a dash: with none, or an empty one, no
            // settings come back, and neither do they for an empty or wrong SDK key.
            Assert.Null(PageSenseClientBuilder.GetProjectSettings("10234567", SdkKey, ProjectName));
            Assert.Null(PageSenseClientBuilder.GetProjectSettings("10234567-", SdkKey, ProjectName));
            Assert.Null(PageSenseClientBuilder.GetProjectSettings(AccountId, "", ProjectName));
            Assert.Null(PageSenseClientBuilder.GetProjectSettings(AccountId, "0000", ProjectName));
        }

        [Fact]
        public void ActivateExperimentTracksTheVisitOfAVisitorInTheAudienceOnly()
        {
            PageSenseClient client = BuildFromServer();

            Assert.Equal("Green Button", client.ActivateExperiment(Checkout, "bob@example.com", Member));
            Assert.Null(client.ActivateExperiment(Checkout, "chen@example.com", Attributes("country=Germany;plan=premium")));

            // In the last visit, b and c carry the experiment and variation keys, and fsca lists
            // each of the visitor's attributes as ln and v.
            JObject visit = StandIn.Tracked("trackvisitor", "bob@example.com").Last();
            Assert.Equal("evdezashop|exp-3001|var-4002|prj-2001|env-01|lang-01",
                string.Join("|", new[] { "a", "b", "c", "p", "ek", "lk" }.Select(key => (string)visit[key])));
            Assert.Equal("country=US;plan=premium;browser=firefox",
                string.Join(";", visit["fsca"].Select(attribute => attribute["ln"] + "=" + attribute["v"])));
            // The refused visitor leaves no visit behind, so activation sends a visit only once a
            // variation is chosen.
            Assert.Empty(StandIn.Tracked("trackvisitor", "chen@example.com"));
        }

        [Fact]
        public void TrackGoalSendsTheGoalsLinkNameAndPrimaryFlag()
        {
            PageSenseClient client = BuildFromServer();

            // This goal is tracked before the visitor is ever activated, yet its record still
            // carries var-4001, the variation activation gives; ipl reads True for this goal and
            // False for the newsletter one.
            client.TrackGoal(Checkout, "tara@example.com", "Purchase Completed", Member);
            Assert.Equal("original", client.ActivateExperimentByIdentifier("checkoutbuttontest", "tara@example.com", Member));
            client.TrackGoalByIdentifier("checkoutbuttontest", "tara@example.com", "newslettersignup", Member);

            Assert.Equal("purchasecompleted:True:var-4001,newslettersignup:False:var-4001",
                string.Join(",", StandIn.Tracked("trackgoal", "tara@example.com").Select(goal => goal["gln"] + ":" + goal["ipl"] + ":" + goal["c"])));
            // Single shows that only the activation sent a visit; the goal calls sent none.
            Assert.Equal("var-4001", (string)StandIn.Tracked("trackvisitor", "tara@example.com").Single()["c"]);
        }

        [Fact]
        public void GetAndUpdateProjectSettingsFollowsTheServer()
        {
            // A client built from stored settings, in a process that has not fetched settings yet, takes the data center from the account id.
            typeof(UrlFactory).GetField("dataCenterHost", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.True(Build(SettingsJson()).GetAndUpdateProjectSettings(AccountId, SdkKey, ProjectName));

            // A client built from fetched settings then picks up the stopped status through an
            // explicit update, and a wrong key makes the update return false.
            PageSenseClient client = BuildFromServer();
            Assert.Equal("Original", client.GetVariationName(Checkout, "alice@example.com", Member));

            StandIn.SetData(project => Experiment(project, Checkout)["experiment_status"] = 3);

            Assert.True(client.GetAndUpdateProjectSettings(AccountId, SdkKey, ProjectName));
            Assert.Null(client.ActivateExperiment(Checkout, "alice@example.com", Member));
            Assert.False(client.GetAndUpdateProjectSettings(AccountId, "0000", ProjectName));
        }

        [Fact]
        public void TheProgramActivatesAndTracksEachUserOfItsProjectData()
        {
            string output = Path.Combine(Path.GetTempPath(), "pagesense-" + Guid.NewGuid() + ".log");
            string projectData = Path.Combine(AppContext.BaseDirectory, "ProjectData.json");
            string badKeyData = Path.ChangeExtension(output, ".json");
            try
            {
                // The copy swaps the SDK key for "0000", so the program cannot build a client and
                // writes its failure line to the same output file.
                File.WriteAllText(badKeyData, File.ReadAllText(projectData).Replace(SdkKey, "0000"));
                SDKTesting.Main(new[] { badKeyData, output });
                Assert.Contains("PageSenseClient could not be built from the project settings.", File.ReadAllText(output));

                SDKTesting.Main(new[] { projectData, output });

                string log = File.ReadAllText(output);
                // Each marker is counted by splitting the log, where n occurrences give n + 1
                // pieces; an empty variation name leaves nothing before the line break.
                Assert.Equal(2, log.Split("Variation selected: Original").Length - 1);
                Assert.Equal(2, log.Split("Variation selected: Green Button").Length - 1);
                Assert.Equal(2, log.Split("Variation selected: \n").Length - 1);
                Assert.Equal(3, log.Split("Project Settings updated successfully.").Length - 1);
            }
            finally
            {
                // The finally removes both temporary files even when an assertion fails.
                File.Delete(output);
                File.Delete(badKeyData);
            }
            foreach (string user in new[] { "alice@example.com", "bob@example.com" })
            {
                // Each of the two users got a visit for exp-3001 and a purchasecompleted goal,
                // while the third user got neither.
                Assert.Equal("exp-3001", (string)StandIn.Tracked("trackvisitor", user).Last()["b"]);
                Assert.Equal("purchasecompleted", (string)StandIn.Tracked("trackgoal", user).Last()["gln"]);
            }
            Assert.Empty(StandIn.Tracked("trackvisitor", "chen@example.com"));
            Assert.Empty(StandIn.Tracked("trackgoal", "chen@example.com"));
        }
    }
}
