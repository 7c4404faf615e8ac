// Stand-in server: one ASP.NET Core app that stands in for Azure AD sign-in (SignIn.cs), the Azure AD
// Graph 1.6 directory (Graph.cs) and the company's goals REST API (Goals.cs). This file starts it on
// 127.0.0.1 and holds its data: in memory, seeded from seed.json at each start.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace StandIn.Server;

public static class StandInServer
{
    static State last;

    /// <summary>The notifications sent by the most recently started server (a copy).</summary>
    public static List<Notification> Notifications
    {
        get { var s = last; if (s == null) return new(); lock (s) return s.Notifications.ToList(); }
    }

    /// <summary>Builds, seeds and starts the server (not blocking); dispose or StopAsync it to stop.</summary>
    public static WebApplication Start(int port, int tokenLifetimeSeconds = 3600)
    {
        var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        b.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.IncludeFields = true;
            o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });
        var app = b.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        var s = last = new State(tokenLifetimeSeconds);
        SignIn.Map(app, s);
        Graph.Map(app, s);
        Goals.Map(app, s);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }
}

public record Notification(string UserId, string DisplayName, string Kind, string Message);

// Shapes of the seed and of the API's JSON (public fields: every JsonSerializerOptions here has IncludeFields).
public class DirUser { public string ObjectId, DisplayName, GivenName, Surname, UserPrincipalName, JobTitle, Department, City, TelephoneNumber; }

public class UserRequest { public string UserId, DisplayName, Email, RolType; public DateTime RegistrationDatetime; }

public class ScoreRequest { public string ScoreId, ScorerId, AssistantId, CriteriaId, Reason, AssignedBy; public DateTime CreationDatetime; }

public class ScoreAdminRequest { public ScoreRequest Score; public UserRequest UserScorer, UserAssistant; }

public class Criteria { public string CriteriaId, Name; }

public class Seed
{
    public string Tenant, TenantId, ApiResource;
    public int PageSize;
    public List<DirUser> Users;
    public List<UserRequest> Registered;
    public List<Criteria> Criteria;
    public List<string> Phrases;
    public List<ScoreRequest> Scores;
}

public record Token(string Oid, string Resource, DateTime Expires);

/// <summary>The data of one running server. Lists are used under lock(this).</summary>
public class State
{
    public readonly Seed Seed;
    public readonly int Lifetime;
    public readonly List<UserRequest> ApiUsers;
    public readonly List<ScoreRequest> Scores;
    public readonly List<Notification> Notifications = new();
    public readonly ConcurrentDictionary<string, (string Oid, string Resource)> Codes = new();
    public readonly ConcurrentDictionary<string, string> Refresh = new();
    public readonly ConcurrentDictionary<string, Token> Tokens = new();

    public State(int lifetime)
    {
        var o = new JsonSerializerOptions(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip, IncludeFields = true };
        Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), o);
        Lifetime = lifetime;
        ApiUsers = Seed.Registered;
        Scores = Seed.Scores;
        ApiUsers.ForEach(u => u.UserId = u.UserId.ToUpperInvariant());
    }

    /// <summary>camelCase, as the directory's JSON.</summary>
    public static readonly JsonSerializerOptions Camel = new(JsonSerializerOptions.Web) { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };

    public static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public static string NewId() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_');

    public DirUser Dir(string idOrUpn) => Seed.Users.FirstOrDefault(u => Eq(u.ObjectId, idOrUpn) || Eq(u.UserPrincipalName, idOrUpn));

    public UserRequest ApiUser(string id) => ApiUsers.FirstOrDefault(u => Eq(u.UserId, id));

    public string Name(string id) => ApiUser(id)?.DisplayName ?? Dir(id)?.DisplayName ?? id;

    public bool IsApi(string resource) => Eq(resource, Seed.ApiResource);

    public string Issue(string oid, string resource)
    {
        var t = NewId();
        Tokens[t] = new Token(oid, resource, DateTime.UtcNow.AddSeconds(Lifetime));
        return t;
    }

    /// <summary>The bearer token of the request, or null when missing or unknown; expired ones are returned.</summary>
    public Token Bearer(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && Tokens.TryGetValue(h[7..].Trim(), out var t) ? t : null;
    }
}
