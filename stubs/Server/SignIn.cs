// Stands in for Azure AD sign-in (login.microsoftonline.com, the OAuth2 v1 endpoints that ADAL uses):
// instance discovery, /{tenant}/oauth2/authorize (the account comes as login_hint from the sign-in
// page) and /{tenant}/oauth2/token (authorization_code and refresh_token grants, unsigned id_token).
using System.Text;
using System.Text.Json;

namespace StandIn.Server;

/// <summary>
/// Signs in whichever account comes as the last non-empty login_hint, with no password and no
/// sign-in page, unlike Azure AD, which shows its own page. An unknown account goes back to the
/// redirect_uri with error=access_denied.
/// </summary>
static class SignIn
{
    public static void Map(WebApplication app, State s)
    {
        app.MapGet("/common/discovery/instance", (HttpRequest r) =>
        {
            var host = new Uri(r.Query["authorization_endpoint"].FirstOrDefault() ?? "https://login.microsoftonline.com/").Host;
            return Results.Json(new Dictionary<string, object>
            {
                ["tenant_discovery_endpoint"] = $"https://{host}/{s.Seed.Tenant}/.well-known/openid-configuration",
                ["api-version"] = "1.1",
                ["metadata"] = new[] { new Dictionary<string, object> { ["preferred_network"] = host, ["preferred_cache"] = host, ["aliases"] = new[] { host } } }
            });
        });

        app.MapGet("/{tenant}/oauth2/authorize", (HttpRequest r) =>
        {
            string redirect = r.Query["redirect_uri"], state = r.Query["state"];
            if (string.IsNullOrEmpty(redirect)) return Results.BadRequest("redirect_uri is missing");
            var account = r.Query["login_hint"].LastOrDefault(h => !string.IsNullOrEmpty(h));
            var u = s.Dir(account);
            var query = u != null
                ? "code=" + Code(s, u.ObjectId, r.Query["resource"])
                : "error=access_denied&error_description=" + Uri.EscapeDataString(
                    $"AADSTS50034: The user account {account} does not exist in the {s.Seed.Tenant} directory.");
            return Results.Redirect($"{redirect}{(redirect.Contains('?') ? '&' : '?')}{query}&state={Uri.EscapeDataString(state ?? "")}");
        });

        app.MapPost("/{tenant}/oauth2/token", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            string grant = f["grant_type"], resource = f["resource"], oid = null;
            if (grant == "authorization_code" && s.Codes.TryRemove(f["code"].ToString(), out var c))
            {
                oid = c.Oid;
                if (string.IsNullOrEmpty(resource)) resource = c.Resource;
            }
            else if (grant == "refresh_token") s.Refresh.TryGetValue(f["refresh_token"].ToString(), out oid);
            if (oid == null || string.IsNullOrEmpty(resource))
                return Results.Json(new Dictionary<string, string>
                {
                    ["error"] = "invalid_grant",
                    ["error_description"] = "AADSTS70000: The code or refresh token is invalid or already used, or no resource was named."
                }, statusCode: 400);
            var u = s.Dir(oid);
            var now = DateTimeOffset.UtcNow;
            // Both tokens are random opaque strings that only this server's State can look up.
            // Azure AD's access tokens are signed JWTs.
            var rt = State.NewId();
            s.Refresh[rt] = oid;
            return Results.Json(new Dictionary<string, string>
            {
                ["token_type"] = "Bearer",
                ["scope"] = "user_impersonation",
                ["expires_in"] = s.Lifetime.ToString(),
                ["ext_expires_in"] = s.Lifetime.ToString(),
                ["expires_on"] = now.AddSeconds(s.Lifetime).ToUnixTimeSeconds().ToString(),
                ["not_before"] = now.ToUnixTimeSeconds().ToString(),
                ["resource"] = resource,
                ["access_token"] = s.Issue(oid, resource),
                ["refresh_token"] = rt,
                ["id_token"] = IdToken(s, u, f["client_id"], now)
            });
        });
    }

    static string Code(State s, string oid, string resource)
    {
        var code = State.NewId();
        s.Codes[code] = (oid, resource);
        return code;
    }

    static string IdToken(State s, DirUser u, string clientId, DateTimeOffset now)
    {
        var payload = new Dictionary<string, object>
        {
            ["aud"] = clientId,
            ["iss"] = $"https://sts.windows.net/{s.Seed.TenantId}/",
            ["iat"] = now.ToUnixTimeSeconds(),
            ["nbf"] = now.ToUnixTimeSeconds(),
            ["exp"] = now.AddSeconds(s.Lifetime).ToUnixTimeSeconds(),
            ["ver"] = "1.0",
            ["tid"] = s.Seed.TenantId,
            ["oid"] = u.ObjectId,
            ["sub"] = u.ObjectId,
            ["upn"] = u.UserPrincipalName,
            ["unique_name"] = u.UserPrincipalName,
            ["name"] = u.DisplayName,
            ["given_name"] = u.GivenName,
            ["family_name"] = u.Surname
        };
        // The id_token has alg none and an empty signature, unlike Azure AD, which signs it.
        return B64("{\"typ\":\"JWT\",\"alg\":\"none\"}") + "." + B64(JsonSerializer.Serialize(payload)) + ".";
    }

    static string B64(string json) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
