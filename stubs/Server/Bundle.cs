// Stands in for the Lambda-style bundle endpoint API.cs posts to: createUser stores the user's bundle, ckBundle answers from it
using System.Text.Json;

namespace Server
{
    /// <summary>
    /// Bundles are kept only in process memory, keyed by userPK (a missing or non-numeric userPK
    /// gives 0). createUser overwrites any earlier bundle, and ckBundle compares the stored key
    /// with the one sent.
    /// </summary>
    public static class Bundle
    {
        static readonly Dictionary<long, (string apiKey, DateTime created)> bundles = new();

        public static void Map(WebApplication app)
        {
            app.MapPost("/bundle", async (HttpRequest request) =>
            {
                using JsonDocument doc = await JsonDocument.ParseAsync(request.Body);
                JsonElement body = doc.RootElement;
                string action = body.TryGetProperty("action", out var a) ? a.GetString() : null;
                string apiKey = body.TryGetProperty("apiKey", out var k) ? k.GetString() : null;
                long userPK = body.TryGetProperty("userPK", out var u) && u.TryGetInt64(out long pk) ? pk : 0;
                lock (bundles)
                {
                    if (action == "createUser")
                    {
                        bundles[userPK] = (apiKey, DateTime.UtcNow);
                        return Results.Json(new { userPK, apiKey, created = bundles[userPK].created });
                    }
                    if (action == "ckBundle")
                    {
                        if (!bundles.TryGetValue(userPK, out var b)) return Results.Json(new { userPK, valid = false, message = "No bundle for this user." });
                        return Results.Json(new { userPK, apiKey = b.apiKey, created = b.created, valid = b.apiKey == apiKey });
                    }
                    return Results.BadRequest(new { message = "Unknown action " + action + "." });
                }
            });
        }
    }
}
