// Stand-in for the usage analytics backend (HERE.Analytics' Config.Host, https://analytics.example): takes the batches that
// the analytics client posts to /v1/import, keeps their events, and tells of each event's name as it arrives.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Servers
{
    public sealed class AnalyticsServer : ReplacementServer
    {
        private const string BatchPath = "/v1/import";

        /// <summary>Every event received (each batch entry as posted), oldest first.</summary>
        public static readonly List<JsonElement> Events = new List<JsonElement>();

        /// <summary>Raised with an event's name ("event", else its "type") and screen as it arrives.</summary>
        public static event Action<string> Received;

        public override IEnumerable<string> Hosts { get { return new[] { "analytics.example" }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            if (request.Path != BatchPath)
                return ServerResponse.Text(404, "{\"error\":\"no such address: " + request.Path + "\"}");
            if (request.Method != "POST")
                return ServerResponse.Text(405, "{\"error\":\"batches are posted\"}");

            JsonElement package;
            try
            {
                using (var document = JsonDocument.Parse(request.Body))
                    package = document.RootElement.Clone();
            }
            catch (JsonException e)
            {
                return ServerResponse.Text(400, "{\"error\":" + JsonSerializer.Serialize("not JSON: " + e.Message) + "}");
            }

            JsonElement writeKey, batch;
            if (package.ValueKind != JsonValueKind.Object || !package.TryGetProperty("writeKey", out writeKey)
                || writeKey.ValueKind != JsonValueKind.String || string.IsNullOrEmpty(writeKey.GetString()))
                return ServerResponse.Text(401, "{\"error\":\"no writeKey\"}");
            if (!package.TryGetProperty("batch", out batch) || batch.ValueKind != JsonValueKind.Array)
                return ServerResponse.Text(400, "{\"error\":\"no batch\"}");

            foreach (var analyticsEvent in batch.EnumerateArray())
            {
                lock (Events) Events.Add(analyticsEvent);
                Received?.Invoke(Describe(analyticsEvent));
            }
            return ServerResponse.Text(200, "{\"success\":true}");
        }

        /// <summary>The event's name and, when it has one, its screen, e.g. "StartSession (NavigationPage)".</summary>
        private static string Describe(JsonElement analyticsEvent)
        {
            string name = Text(analyticsEvent, "event") ?? Text(analyticsEvent, "type") ?? "(no name)";
            JsonElement properties;
            string screen = analyticsEvent.ValueKind == JsonValueKind.Object && analyticsEvent.TryGetProperty("properties", out properties)
                ? Text(properties, "screenName") : null;
            return string.IsNullOrEmpty(screen) ? name : name + " (" + screen + ")";
        }

        private static string Text(JsonElement element, string name)
        {
            JsonElement value;
            return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String
                ? value.GetString() : null;
        }
    }
}
