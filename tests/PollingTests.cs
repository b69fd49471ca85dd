/*
 * Checks the settings polling a client starts at its builder's interval, against StandIn data that
 * a test can rewrite: a change reaches the client at a later poll, a failed poll keeps the old
 * settings, and closing stops polling.
 */
using System.Diagnostics;
using System.Threading;
using PageSenseSDK;
using Xunit;

namespace PageSenseCSharpSDK.Tests
{
    /// <summary>Polling the settings at the builder's interval, against the stand-in.</summary>
    public class PollingTests : ServerTestBase
    {
        [Fact]
        public void AClientFollowsTheServerBetweenPollsUntilItIsClosed()
        {
            PageSenseClient client = BuildFromServer(1000);
            Assert.Equal("Original", client.GetVariationName(Checkout, "alice@example.com", Member));

            // Status 3 takes the experiment out of running, so the loop waits up to 15 seconds for
            // a poll to bring the change in.
            StandIn.SetData(project => Experiment(project, Checkout)["experiment_status"] = 3);
            Stopwatch waited = Stopwatch.StartNew();
            while (client.GetVariationName(Checkout, "alice@example.com", Member) != null && waited.ElapsedMilliseconds < 15000)
            {
                Thread.Sleep(200);
            }
            Assert.Null(client.GetVariationName(Checkout, "alice@example.com", Member));

            Close(client);
            // The first pause lets any request already under way finish; after it the request
            // count must stay flat.
            Thread.Sleep(3000);
            int requestsAfterClose = StandIn.SettingsRequests();
            Thread.Sleep(4000);
            Assert.Equal(requestsAfterClose, StandIn.SettingsRequests());
        }

        [Fact]
        public void AFailedPollKeepsTheSettingsAndWaitsForTheNextInterval()
        {
            var logger = new CollectingLogger("INFO");
            PageSenseClient client = Build(PageSenseClientBuilder.GetProjectSettings(AccountId, SdkKey, ProjectName), logger: logger, pollingInterval: 4000);
            StandIn.SetData(project => project["project_name"] = "Another Project");
            int requestsBefore = StandIn.SettingsRequests();

            // At a 4000 ms interval eight seconds allows about two polls, and the range leaves
            // room for timing; the changed project name makes each fetched settings invalid.
            Thread.Sleep(8000);

            Assert.InRange(StandIn.SettingsRequests() - requestsBefore, 1, 3);
            Assert.True(logger.Received("ERROR The project settings data is not valid."));
            Assert.Equal("Original", client.GetVariationName(Checkout, "alice@example.com", Member));
        }
    }
}
