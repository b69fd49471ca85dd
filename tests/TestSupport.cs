using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PageSenseSDK;
using PageSenseSDK.Logging;
using PageSenseSDK.Storage;
using Xunit;

// The SDK keeps static state (the HTTP client, the logger, the server host): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PageSenseCSharpSDK.Tests
{
    /// <summary>The project of the stand-in's projects.json, and clients built from it that each test closes.</summary>
    public abstract class ClientTestBase : IDisposable
    {
        public const string AccountId = "10234567-us";
        public const string SdkKey = "b7e4c1d09a3f4e2b8c6d5a1f0e9b7c3d";
        public const string ProjectName = "Storefront";
        public const string Checkout = "Checkout Button Test";
        public const string Pricing = "Pricing Page Test";

        private readonly List<PageSenseClient> clients = new List<PageSenseClient>();

        /// <summary>The settings JSON of the project, changed by <paramref name="change"/> when given.</summary>
        public static string SettingsJson(Action<JObject> change = null)
        {
            JArray documents = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "projects.json")));
            JObject document = (JObject)documents[0];
            // The change edits the first projectsettings entry of the parsed copy, so the returned
            // string carries it while projects.json itself is left alone and is read afresh on
            // every call.
            change?.Invoke((JObject)document["projectsettings"][0]);
            return document.ToString();
        }

        public static JObject Experiment(JObject project, string name)
        {
            // Throws when no experiment, or more than one, has that name.
            return project["experiments"].Children<JObject>().Single(e => (string)e["experiment_name"] == name);
        }

        /// <summary>Attributes written as "name=value;name=value".</summary>
        public static Dictionary<string, string> Attributes(string spec)
        {
            // Each pair needs an '='; a pair without one throws, and a value holding a second '='
            // loses what follows it. Repeated names throw, and an empty spec gives an empty
            // dictionary.
            return spec.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('='))
                .ToDictionary(pair => pair[0], pair => pair[1]);
        }

        public static readonly Dictionary<string, string> Member = Attributes("country=US;plan=premium;browser=firefox");

        protected PageSenseClient Build(string settingsJson, IUserStorageService storage = null, PageSenseLogger logger = null, int pollingInterval = 600000)
        {
            PageSenseClient client = PageSenseClientBuilder.GetBuilder(settingsJson)
                .AddLogLevel("INFO")
                .AddPollingInterval(pollingInterval)
                .AddUserProfileService(storage)
                .AddCustomLogger(logger ?? new CollectingLogger("INFO"))
                .BuildClient();
            // The builder can give back null, and only built clients are kept for closing.
            if (client != null)
            {
                clients.Add(client);
            }
            return client;
        }

        protected void Close(PageSenseClient client)
        {
            // Removing it first keeps Dispose from closing it a second time.
            clients.Remove(client);
            client.Close();
        }

        public virtual void Dispose()
        {
            clients.ForEach(client => client.Close());
        }
    }

    /// <summary>Clients built from the stand-in's settings; the stand-in's data is restored after each test.</summary>
    public abstract class ServerTestBase : ClientTestBase
    {
        protected PageSenseClient BuildFromServer(int pollingInterval = 600000)
        {
            return Build(PageSenseClientBuilder.GetProjectSettings(AccountId, SdkKey, ProjectName), pollingInterval: pollingInterval);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The base closes this test's clients before the data is rewritten.
            StandIn.SetData(null);
        }
    }

    /// <summary>A caller's logger that keeps what it receives.</summary>
    public class CollectingLogger : PageSenseLogger
    {
        public readonly List<string> Lines = new List<string>();

        public CollectingLogger(string logLevel)
        {
            SetLogLevel(logLevel);
        }

        private void Add(string level, string message)
        {
            // Add and Received take the same lock, so a log call from another thread can't
            // interleave with a read.
            lock (Lines)
            {
                Lines.Add(level + " " + message);
            }
        }

        public bool Received(string line)
        {
            lock (Lines)
            {
                return Lines.Contains(line);
            }
        }

        public override void Trace(string logMessage) => Add("TRACE", logMessage);
        public override void Debug(string logMessage) => Add("DEBUG", logMessage);
        public override void Info(string logMessage) => Add("INFO", logMessage);
        public override void Warn(string logMessage) => Add("WARN", logMessage);
        public override void Error(string logMessage) => Add("ERROR", logMessage);
        public override void Severe(string logMessage) => Add("SEVERE", logMessage);
    }

    /// <summary>A caller's user storage kept in memory, in the JSON shape that LookUp gives back.</summary>
    public class MemoryUserStorage : IUserStorageService
    {
        public readonly Dictionary<string, string> Saved = new Dictionary<string, string>();

        public string LookUp(string visitorId)
        {
            return Saved.TryGetValue(visitorId, out string data) ? data : null;
        }

        public void Save(UserStorage userProfile)
        {
            // A later save for the same visitor replaces the earlier one.
            Saved[userProfile.GetVisitorId()] = new JObject
            {
                { "visitor_id", userProfile.GetVisitorId() },
                { "experiments", userProfile.GetUserProfileArray() }
            }.ToString();
        }
    }

    /// <summary>The PageSense server stand-in that stubs/pagesense-server/serve started for this run.</summary>
    public static class StandIn
    {
        private static string Variable(string name)
        {
            // Fails with a message naming the variable when the tests run outside the serve
            // script.
            return Environment.GetEnvironmentVariable(name)
                ?? throw new InvalidOperationException(name + " is not set: run the tests under stubs/pagesense-server/serve");
        }

        /// <summary>The requests the stand-in answered, one JSON object each (path, type, raw, status).</summary>
        public static List<JObject> Events()
        {
            return File.ReadAllLines(Variable("PAGESENSE_STUB_EVENTS")).Select(JObject.Parse).ToList();
        }

        /// <summary>The tracking requests (visits or goals) the stand-in answered for a visitor.</summary>
        public static List<JObject> Tracked(string path, string visitorId)
        {
            // Visit requests hold their entry under "fvrd" and any other path under "fgrd"; only
            // the first entry of each request is taken.
            string listName = path == "trackvisitor" ? "fvrd" : "fgrd";
            return Events().Where(e => (string)e["path"] == "/psfullstacksdk/" + path && (string)e["raw"]["furd"]["f"] == visitorId)
                .Select(e => (JObject)e["raw"][listName][0]).ToList();
        }

        public static int SettingsRequests()
        {
            // Counts every settings request in the events file, including those of earlier tests,
            // since nothing here clears it.
            return Events().Count(e => (string)e["path"] == "/psfullstacksdk/updateprojectsettings");
        }

        /// <summary>Writes the project, changed by <paramref name="change"/>, to the stand-in's data; null restores it.</summary>
        public static void SetData(Action<JObject> change)
        {
            // The project goes back into a one-element array because SettingsJson reads the first
            // element of an array; a null change writes the project unchanged, which restores it.
            File.WriteAllText(Variable("PAGESENSE_STUB_DATA"), new JArray(JObject.Parse(ClientTestBase.SettingsJson(change))).ToString());
        }
    }
}
