// Stands in for the Azure AD Graph 1.6 directory (graph.windows.net): /{tenant}/users in pages with
// odata.nextLink, /{tenant}/users/{id}/thumbnailPhoto, /{tenant}/me/thumbnailPhoto, and odata.error
// when the bearer token is not a valid directory token.
using System.Globalization;

namespace StandIn.Server;

static class Graph
{
    public static void Map(WebApplication app, State s)
    {
        app.MapGet("/{tenant}/users", (string tenant, HttpContext c) =>
        {
            var bad = Check(s, tenant, c, out _);
            if (bad != null) return bad;
            // Only $skiptoken is read, so the page size comes from the seed and options such as
            // $top or $filter are ignored, whereas Azure AD Graph applies them to user lists.
            int skip = 0, size = s.Seed.PageSize, count = s.Seed.Users.Count;
            var st = c.Request.Query["$skiptoken"].ToString();
            if (st != "" && !(st.StartsWith('X') && int.TryParse(st[1..], NumberStyles.HexNumber, null, out skip)))
                return Error(400, "Request_BadRequest", "Invalid skip token.");
            var body = new Dictionary<string, object>
            {
                ["odata.metadata"] = $"{c.Request.Scheme}://{c.Request.Host}/{tenant}/$metadata#directoryObjects/Microsoft.DirectoryServices.User",
                ["value"] = s.Seed.Users.Skip(skip).Take(size)
            };
            if (skip + size < count)
                body["odata.nextLink"] = $"directoryObjects/$/Microsoft.DirectoryServices.User?$skiptoken=X{skip + size:X8}";
            return Results.Json(body, State.Camel);
        });

        app.MapGet("/{tenant}/users/{id}/thumbnailPhoto", (string tenant, string id, HttpContext c) =>
            Check(s, tenant, c, out _) ?? Photo(s.Dir(id)));

        app.MapGet("/{tenant}/me/thumbnailPhoto", (string tenant, HttpContext c) =>
            Check(s, tenant, c, out var t) ?? Photo(s.Dir(t.Oid)));
    }

    /// <summary>An odata.error result when the tenant or token is wrong, else null.</summary>
    static IResult Check(State s, string tenant, HttpContext c, out Token t)
    {
        t = s.Bearer(c);
        if (t == null || s.IsApi(t.Resource))
            return Error(401, "Authentication_MissingOrMalformed", "Access Token missing or malformed.");
        if (t.Expires <= DateTime.UtcNow)
            return Error(401, "Authentication_ExpiredToken", "Your access token has expired. Please renew it before submitting the request.");
        if (!State.Eq(tenant, s.Seed.Tenant) && !State.Eq(tenant, s.Seed.TenantId))
            return Error(400, "Request_BadRequest", "Invalid domain name in the request url.");
        return null;
    }

    static IResult Photo(DirUser u)
    {
        var path = u == null ? null : Path.Combine(AppContext.BaseDirectory, "photos", u.ObjectId + ".png");
        return File.Exists(path)
            ? Results.File(path, "image/png")
            : Error(404, "Request_ResourceNotFound", "Resource 'thumbnailPhoto' does not exist or one of its queried reference-property objects are not present.");
    }

    static IResult Error(int status, string code, string message) =>
        Results.Json(new Dictionary<string, object>
        {
            ["odata.error"] = new { code, message = new { lang = "en", value = message } }
        }, statusCode: status);
}
