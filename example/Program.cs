// The example host: creates the agent, the handler plug-in and the Platinum client SDK, starts
// them and drives each call of the SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework;
using Torritix.DTM.Client.Platinum;
using Torritix.DTM.Platinum.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.DTM.Client.Platinum.Example
{
    internal static class Program
    {
        private static readonly ClientAppId AppId = new ClientAppId(Guid.Parse("5d0c8f7e-2a41-4b8e-9f3a-1c6e2b7d4a90"));
        private static readonly DataClassificationId Classification = new DataClassificationId(Guid.Parse("a3e1f2c4-7b6d-4e8f-9a0b-c1d2e3f4a5b6"));

        private static async Task<int> Main(string[] args)
        {
            // The three arguments are the event tag, the event value and the log file path; any
            // other count prints usage and exits with 2.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <event tag> <event value> <log file>");
                return 2;
            }

            var agent = new Agent("Platinum Example Host", "1.0.0");
            // The handler knows only the ids in this dictionary: GetApplicationNameAsync returns
            // null and RegisterAsync returns false for any other id.
            var handler = new PlatinumClientRequestHandler(new Dictionary<ClientAppId, string> { [AppId] = "Platinum Example" });
            var sdk = new PlatinumClientSdk(agent);
            // StartPlugins calls OnStartPlugin in the order added, so the handler starts before
            // the SDK, and then it raises PluginsStarted.
            agent.PluginManager.Add(handler);
            agent.PluginManager.Add(sdk);
            agent.PluginManager.StartPlugins();

            var info = sdk.GetAgentPluginInfo();
            Console.WriteLine($"Plug-in: {info.PluginName} {info.PluginVersion}");

            await sdk.InitializeAsync(AppId);
            sdk.TransmissionStatusUpdated += (sender, e) =>
                Console.WriteLine($"Update: {e.Status.TransmissionId.Value} {e.Status.Phase}");

            // Each call is awaited in turn, so the list keeps the ids in call order.
            var ids = new List<(string Call, TransmissionId Id)>
            {
                ("LogEvent", await sdk.LogEventAsync(args[0], args[1], Classification)),
                ("OneTimePing", await sdk.OneTimePingAsync(Classification)),
                ("Heartbeat", await sdk.HeartbeatAsync(Classification)),
                ("UploadTextLogFile", await sdk.UploadTextLogFileAsync(
                    args[2], new[] { KeyValuePair.Create("source", "example") }, Classification)),
            };

            // Subscriptions must come before SendQueued, because SendQueued notifies only (client,
            // id) pairs that are subscribed and whose client has an observer.
            foreach (var (call, id) in ids)
            {
                await sdk.SubscribeToTransmissionUpdatesAsync(id);
                // The handler keeps each new transmission Queued until SendQueued runs.
                var status = await sdk.GetTransmissionStatusAsync(id);
                Console.WriteLine($"{call}: {id.Value} {status.Phase}");
            }

            // Marks every Queued record Sent, then calls the observers' OnNext after releasing its
            // lock.
            handler.SendQueued();

            foreach (var record in handler.Records)
            {
                // Only the upload request stores metadata, so the other records print an empty
                // string here.
                var metadata = record.Metadata == null ? "" : " metadata: " + string.Join(", ", record.Metadata.Select(pair => $"{pair.Key}={pair.Value}"));
                Console.WriteLine($"Record: {record.Request} {record.Status.TransmissionId.Value} {record.Status.Phase} tag: {record.EventTag} value: {record.EventValue}{metadata}");
            }

            // Plug-ins stop in reverse order, so the SDK stops before the handler.
            agent.PluginManager.StopPlugins();
            return 0;
        }
    }
}
