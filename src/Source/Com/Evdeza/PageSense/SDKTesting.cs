/*
 * Console harness that drives the client end to end from a JSON input file and mirrors its
 * progress to an output log file. Main reads credentials, an experiment, a goal and a user list
 * from the file, fetches the project settings and builds a client. Then, for each user, it
 * refreshes the settings, activates the experiment, reads the variation back and tracks the goal,
 * pausing a second between users. Optional command-line arguments replace the default input and
 * output paths.
 */
using log4net;
using Newtonsoft.Json.Linq;
using PageSenseCSharpSDK.Source.Com.Evdeza.PageSense.Utility;
using PageSenseSDK;
using PageSenseSDK.Logging;
using PageSenseSDK.Storage;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PageSenseCSharpSDK.Source.Com.Evdeza.PageSense
{
    public class SDKTesting
    {
        public static void Main(string[] args)
        {

            string jsonFilePath = "C:/Users/User/Documents/Visual Studio 2022/PageSenseCSharpSDK/Source/Com/Evdeza/Resources/ProjectData.json";
            string outputFilePath = "C:/Users/User/Documents/Visual Studio 2022/PageSenseCSharpSDK/Source/Com/Evdeza/Resources/output.log";
            // args[0] replaces the input path and args[1] the output path. A single argument
            // changes only the input.
            if (args.Length > 0) jsonFilePath = args[0];
            if (args.Length > 1) outputFilePath = args[1];

            StringBuilder jsonContent = new StringBuilder();

            try
            {
                // The output file is opened, replacing any existing content, before the input is
                // read. A run that later fails therefore leaves an empty or partial log.
                using (StreamReader reader = new StreamReader(jsonFilePath))
                using (StreamWriter writer = new StreamWriter(outputFilePath))
                {
                    // Read file line by line and append to StringBuilder
                    string line;
                    // Lines are appended without separators, so the line breaks between JSON
                    // tokens are dropped before parsing.
                    while ((line = reader.ReadLine()) != null)
                    {
                        jsonContent.Append(line);
                    }

                    // Parse JSON string
                    JObject jsonObject = JObject.Parse(jsonContent.ToString());

                    // Extract values
                    string accountId = jsonObject["accountId"]?.ToString();
                    // Each value becomes null when its key is absent. The accountId value must be
                    // in the hyphenated account and data-center form that GetProjectSettings
                    // splits.
                    string sdkKey = jsonObject["sdkKey"]?.ToString();
                    string projectName = jsonObject["projectName"]?.ToString();
                    string experimentName = jsonObject["experimentName"]?.ToString();
                    string goalName = jsonObject["goalName"]?.ToString();

                    // Each userList entry needs a userName and an attributes array of objects with
                    // attributeName and attributeValue. Names are kept in file order in the list,
                    // while the dictionary stores attributes by name. A repeated userName is
                    // therefore run twice, both times with the attributes of its last entry.
                    List<string> userNameList = new List<string>();
                    Dictionary<string, Dictionary<string, string>> userAttributeList = new Dictionary<string, Dictionary<string, string>>();

                    JArray userArray = (JArray)jsonObject["userList"];
                    foreach (JObject user in userArray)
                    {
                        string userName = user["userName"]?.ToString();
                        userNameList.Add(userName);
                        var attributeMap = new Dictionary<string, string>();

                        foreach (JObject attribute in (JArray)user["attributes"])
                        {
                            string attributeName = attribute["attributeName"]?.ToString();
                            string attributeValue = attribute["attributeValue"]?.ToString();
                            // A repeated attributeName within one user keeps the last value.
                            attributeMap[attributeName] = attributeValue;
                        }

                        userAttributeList[userName] = attributeMap;
                    }

                    // Returns null on failure. GetBuilder still accepts that null, BuildClient
                    // then returns null, and the check below reports it.
                    string projectSettings = PageSenseClientBuilder.GetProjectSettings(accountId, sdkKey, projectName);
                    // The log level and polling interval take effect only when BuildClient runs.
                    var pageSenseClient = PageSenseClientBuilder.GetBuilder(projectSettings)
                        .AddLogLevel("INFO")
                        .AddPollingInterval(600000)
                        .BuildClient();

                    // Only the masked key is printed or written to the log.
                    string maskedSdkKey = MaskSecret(sdkKey);

                    Console.WriteLine("\nPageSenseClient Account Details.\n");
                    Console.WriteLine($"Account ID: {accountId}\nSDK Key: {maskedSdkKey}\nProject Name: {projectName}\nExperiment Name: {experimentName}\nGoal Name: {goalName}\n");
                    Console.WriteLine("PageSense Java SDK Testing started.\n");

                    writer.WriteLine("PageSenseClient Account Details.");
                    writer.WriteLine($"Account ID: {accountId}");
                    writer.WriteLine($"SDK Key: {maskedSdkKey}");
                    writer.WriteLine($"Project Name: {projectName}");
                    writer.WriteLine($"Experiment Name: {experimentName}");
                    writer.WriteLine($"Goal Name: {goalName}\n");
                    writer.WriteLine("PageSense Java SDK Testing started.\n");

                    // The header lines are written before this check, so a failed build still
                    // records the account details.
                    if (pageSenseClient == null)
                    {
                        Console.WriteLine("\nPageSenseClient could not be built from the project settings.\n");
                        writer.WriteLine("\nPageSenseClient could not be built from the project settings.\n");
                        return;
                    }

                    foreach (var userName in userNameList)
                    {
                        var attributes = userAttributeList[userName];
                        // Settings are fetched again for every user, and each successful fetch
                        // also turns the manager's polling off. The result is only reported;
                        // activation goes ahead even after a failed update.
                        bool isInitialized = pageSenseClient.GetAndUpdateProjectSettings(accountId, sdkKey, projectName);

                        if (isInitialized)
                        {
                            Console.WriteLine("\nProject Settings updated successfully.\n");
                            writer.WriteLine("\nProject Settings updated successfully.\n");
                        }
                        else
                        {
                            Console.WriteLine("\nProject Settings update failed.\n");
                            writer.WriteLine("\nProject Settings update failed.\n");
                        }

                        // string.Join over a dictionary prints each KeyValuePair, so {"plan":
                        // "pro"} appears as "[plan, pro]".
                        Console.WriteLine($"\nActivate function initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)}");
                        writer.WriteLine($"\nActivate function initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)}");

                        // ActivateExperiment and GetVariationName return null on failure, which
                        // the interpolation prints as an empty value.
                        string variationName = pageSenseClient.ActivateExperiment(experimentName, userName, attributes);

                        Console.WriteLine($"\nVariation selected: {variationName}");
                        writer.WriteLine($"\nVariation selected: {variationName}");

                        Console.WriteLine($"\n\nGet Variation Name function initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)}");
                        writer.WriteLine($"\n\nGet Variation Name function initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)}");

                        string getVariationName = pageSenseClient.GetVariationName(experimentName, userName, attributes);

                        Console.WriteLine($"\nVariation selected: {getVariationName}");
                        writer.WriteLine($"\nVariation selected: {getVariationName}");

                        // A new Random is created for each user. For example, 4321 gives a balance
                        // value of 4321 % 4 = 1.
                        Random random = new Random();
                        int randomInt = random.Next(10000);
                        int balanceValue = randomInt % 4;

                        Console.WriteLine($"\n\nRandom Integer Value: {randomInt}");
                        Console.WriteLine($"Random Balance Value: {balanceValue}");

                        if (balanceValue >= 0)
                        {
                            Console.WriteLine($"\nTrack Goal function initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)} for the Goal: {goalName}");
                            writer.WriteLine($"\nTrack Goal function initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)} for the Goal: {goalName}");

                            pageSenseClient.TrackGoal(experimentName, userName, goalName, attributes);

                            Console.WriteLine($"\nGoal Tracking completed for the goal: {goalName}\n");
                            writer.WriteLine($"\nGoal Tracking completed for the goal: {goalName}\n");
                        }
                        else
                        {
                            Console.WriteLine($"\nGoal tracking is not initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)} for the Goal: {goalName}\n");
                            writer.WriteLine($"\nGoal tracking is not initiated for the Experiment: {experimentName} for the User: {userName} with the User Attributes: {string.Join(", ", attributes)} for the Goal: {goalName}\n");
                        }

                        // Pauses one second before the next user.
                        System.Threading.Thread.Sleep(1000);
                    }

                    Console.WriteLine("\nPageSense Java SDK Testing ended.\n");
                    writer.WriteLine("\nPageSense Java SDK Testing ended.\n");
                }
            }
            catch (IOException ioe)
            {
                // Only IOException is caught here, such as an unreadable input or output path.
                // Other exceptions, such as a JSON parse error, propagate out of Main.
                Console.WriteLine(ioe.Message);
            }
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Anything else becomes the same eight
        /// asterisks, so neither the key's content nor its length appears in the output.
        /// </summary>
        private static string MaskSecret(string secret)
        {
            if (string.IsNullOrEmpty(secret))
            {
                return secret;
            }
            return "********";
        }
    }
}
