// Stands in for the live servers: the ASP.NET SignalR 2 hub MainHub (serverSentEvents and longPolling), AWS SNS Publish and the FCM push queue
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.WebUtilities;

namespace Server
{
    /// <summary>
    /// One in-process hub passes MainHub sendToClient and sendDeliveryConfirmation calls to the
    /// target user's open connections. SNS Publish calls fill per-token queues, which GET
    /// /push/{token} empties. Only the serverSentEvents and longPolling receive paths exist, and
    /// each connection's outbox is an unbounded channel.
    /// </summary>
    public static class Live
    {
        class Conn
        {
            public string id, user;
            public long messageId;
            public int receiving;
            public DateTime lastSeen = DateTime.UtcNow;
            public Channel<JsonNode> outbox = Channel.CreateUnbounded<JsonNode>();
            // A client is on the hub while a receive request (SSE stream or poll) is open, or just closed (it reconnects or polls again).
            public bool Alive => receiving > 0 || DateTime.UtcNow - lastSeen < TimeSpan.FromSeconds(5);
        }

        static readonly ConcurrentDictionary<string, Conn> conns = new();
        static readonly ConcurrentDictionary<string, ConcurrentQueue<JsonNode>> pushQueues = new();

        public static void Map(WebApplication app)
        {
            // The 2.4.2 client appends "signalr" to the hub URL it is given, so the hub answers under both forms of DORLAFEN_HUB_URL.
            foreach (string prefix in new[] { "/signalr", "/signalr/signalr" })
            {
                RouteGroupBuilder hub = app.MapGroup(prefix);
                hub.MapGet("/negotiate", (HttpRequest q) =>
                {
                    Conn c = new Conn { id = Guid.NewGuid().ToString(), user = q.Query["userName"] };
                    conns[c.id] = c;
                    // Unlike SignalR 2, which by default offers WebSockets and sends keep-alives,
                    // this negotiate reply turns both off. Its connection token is just the
                    // connection id, not a protected token.
                    return Results.Json(new JsonObject
                    {
                        ["Url"] = "/signalr", ["ConnectionToken"] = c.id, ["ConnectionId"] = c.id, ["KeepAliveTimeout"] = null,
                        ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = (string)q.Query["clientProtocol"] ?? "1.5", ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                    });
                });
                hub.MapMethods("/connect", new[] { "GET", "POST" }, (HttpContext x) => Receive(x, true));
                hub.MapMethods("/reconnect", new[] { "GET", "POST" }, (HttpContext x) => Receive(x, false));
                hub.MapMethods("/poll", new[] { "GET", "POST" }, (HttpContext x) => Receive(x, false));
                hub.MapGet("/start", (HttpRequest q) => Find(q) == null ? Results.NotFound() : Results.Json(new JsonObject { ["Response"] = "started" }));
                hub.MapGet("/ping", () => Results.Json(new JsonObject { ["Response"] = "pong" }));
                hub.MapPost("/abort", (HttpRequest q) =>
                {
                    if (Find(q) is Conn c && conns.TryRemove(c.id, out _)) c.outbox.Writer.TryComplete();
                    return Results.Ok();
                });
                hub.MapPost("/send", async (HttpRequest q) =>
                {
                    Conn c = Find(q);
                    if (c == null) return Results.NotFound();
                    // The client posts "data=<invocation>" form-encoded, without a Content-Type.
                    JsonNode call = JsonNode.Parse((string)QueryHelpers.ParseQuery(await new StreamReader(q.Body).ReadToEndAsync())["data"]);
                    return Results.Json(Invoke(c, (string)call["H"], (string)call["M"], call["A"].AsArray(), call["I"].ToString()));
                });
            }

            // SNS (AWS query protocol): Publish to a device endpoint puts the GCM data in that device's push queue.
            app.MapPost("/", async (HttpRequest q) =>
            {
                IFormCollection f = await q.ReadFormAsync();
                string token = Records.DeviceTokenForEndpoint(f["TargetArn"]);
                // Any Action other than Publish also gets this endpoint-not-found reply, whereas
                // SNS answers unknown actions with its own error.
                if (f["Action"] != "Publish" || token == null)
                    return Results.Content("<ErrorResponse xmlns=\"http://sns.amazonaws.com/doc/2010-03-31/\"><Error><Type>Sender</Type><Code>NotFound</Code><Message>Endpoint does not exist</Message></Error><RequestId>"
                        + Guid.NewGuid() + "</RequestId></ErrorResponse>", "text/xml", null, 404);
                string message = f["Message"];
                JsonNode gcm = f["MessageStructure"] == "json" ? JsonNode.Parse(message)["GCM"] : null;
                pushQueues.GetOrAdd(token, _ => new()).Enqueue(gcm != null ? JsonNode.Parse((string)gcm)["data"] : new JsonObject { ["default"] = message });
                return Results.Content("<PublishResponse xmlns=\"http://sns.amazonaws.com/doc/2010-03-31/\"><PublishResult><MessageId>" + Guid.NewGuid()
                    + "</MessageId></PublishResult><ResponseMetadata><RequestId>" + Guid.NewGuid() + "</RequestId></ResponseMetadata></PublishResponse>", "text/xml");
            });

            // FCM delivery: the Firebase stand-in drains its token's queue.
            app.MapGet("/push/{token}", (string token) =>
            {
                JsonArray messages = new JsonArray();
                if (pushQueues.TryGetValue(token, out var queue))
                    while (queue.TryDequeue(out JsonNode m)) messages.Add(m.DeepClone());
                return Results.Json(messages);
            });
        }

        static Conn Find(HttpRequest q) => conns.TryGetValue((string)q.Query["connectionToken"] ?? "", out Conn c) ? c : null;

        // MainHub: sendToClient(SigRMessagePacket) and sendDeliveryConfirmation(SigRDeliveryPacket) post the payload to the target user's connections.
        static JsonObject Invoke(Conn caller, string hub, string method, JsonArray args, string id)
        {
            JsonNode packet = args.Count > 0 ? args[0] : null;
            string target = null, clientMethod = null;
            if (string.Equals(hub, "MainHub", StringComparison.OrdinalIgnoreCase) && packet != null)
            {
                if (string.Equals(method, "sendToClient", StringComparison.OrdinalIgnoreCase)) { target = (string)packet["targetUserEmail"]; clientMethod = "postMessage"; }
                if (string.Equals(method, "sendDeliveryConfirmation", StringComparison.OrdinalIgnoreCase)) { target = (string)packet["senderEmail"]; clientMethod = "postMessageConfirmation"; }
            }
            if (clientMethod == null)
                return new JsonObject { ["I"] = id, ["E"] = "'" + method + "' method could not be resolved." };
            List<Conn> targets = conns.Values.Where(c => c.user == target && c.Alive).ToList();
            if (targets.Count == 0)
                return new JsonObject { ["I"] = id, ["E"] = "User " + target + " is not connected." };
            foreach (Conn c in targets)
                c.outbox.Writer.TryWrite(new JsonObject { ["H"] = "MainHub", ["M"] = clientMethod, ["A"] = new JsonArray((string)packet["messagePayload"]) });
            if (clientMethod == "postMessage")
                caller.outbox.Writer.TryWrite(new JsonObject { ["H"] = "MainHub", ["M"] = "sigRResponseHandler", ["A"] = new JsonArray(packet.DeepClone()) });
            return new JsonObject { ["I"] = id };
        }

        static JsonObject Frame(Conn c, JsonArray messages, bool init)
        {
            JsonObject frame = new JsonObject { ["C"] = "d-" + Interlocked.Increment(ref c.messageId), ["M"] = messages };
            if (init) frame["S"] = 1;
            return frame;
        }

        static async Task Receive(HttpContext x, bool connect)
        {
            Conn c = Find(x.Request);
            if (c == null) { x.Response.StatusCode = 404; return; }
            Interlocked.Increment(ref c.receiving);
            CancellationToken aborted = x.RequestAborted;
            try
            {
                if (x.Request.Query["transport"] == "serverSentEvents")
                {
                    x.Response.ContentType = "text/event-stream";
                    await x.Response.WriteAsync("data: initialized\n\n" + (connect ? "data: " + Frame(c, new JsonArray(), true).ToJsonString() + "\n\n" : ""), aborted);
                    await x.Response.Body.FlushAsync(aborted);
                    await foreach (JsonNode m in c.outbox.Reader.ReadAllAsync(aborted))
                    {
                        await x.Response.WriteAsync("data: " + Frame(c, new JsonArray(m), false).ToJsonString() + "\n\n", aborted);
                        await x.Response.Body.FlushAsync(aborted);
                    }
                }
                else if (connect)
                    await x.Response.WriteAsJsonAsync(Frame(c, new JsonArray(), true), aborted);
                else
                {
                    JsonArray messages = new JsonArray();
                    using (CancellationTokenSource wait = CancellationTokenSource.CreateLinkedTokenSource(aborted))
                    {
                        wait.CancelAfter(TimeSpan.FromSeconds(30));
                        try { await c.outbox.Reader.WaitToReadAsync(wait.Token); } catch (OperationCanceledException) { }
                    }
                    while (c.outbox.Reader.TryRead(out JsonNode m)) messages.Add(m);
                    await x.Response.WriteAsJsonAsync(Frame(c, messages, false), aborted);
                }
            }
            catch (OperationCanceledException) { }
            finally
            {
                c.lastSeen = DateTime.UtcNow;
                Interlocked.Decrement(ref c.receiving);
            }
        }
    }
}
