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

            StandIn.SetData(project => Experiment(project, Checkout)["experiment_status"] = 3);
            Stopwatch waited = Stopwatch.StartNew();
            while (client.GetVariationName(Checkout, "alice@example.com", Member) != null && waited.ElapsedMilliseconds < 15000)
            {
                Thread.Sleep(200);
            }
            Assert.Null(client.GetVariationName(Checkout, "alice@example.com", Member));

            Close(client);
            Thread.Sleep(3000);
            int requestsAfterClose = StandIn.SettingsRequests();
            Thread.Sleep(4000);
            Assert.Equal(requestsAfterClose, StandIn.SettingsRequests());
        }
    }
}
