// Stands in for the company's goals REST API (api/...): users, evaluation criteria, phrase of the day,
// goals, the month's scorers and top-scorer notifications (printed on the console). JSON in PascalCase;
// ids compared without case and stored upper-case, as the app keeps them.
namespace StandIn.Server;

static class Goals
{
    record Response(bool IsSuccess, string Message, object Result);

    public static void Map(WebApplication app, State s)
    {
        var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
        {
            var t = s.Bearer(ctx.HttpContext);
            return t == null || !s.IsApi(t.Resource) || t.Expires <= DateTime.UtcNow ? Results.Unauthorized() : await next(ctx);
        });

        api.MapGet("EvaluationCriterias", () => s.Seed.Criteria);

        api.MapGet("Users/{id}", (string id) =>
        {
            lock (s) { var u = s.ApiUser(id); return u == null ? Results.NotFound() : Results.Ok(u); }
        });

        api.MapPost("Users", (UserRequest u) =>
        {
            lock (s)
            {
                if (string.IsNullOrEmpty(u?.UserId)) return Fail("Falta el id del usuario");
                if (s.ApiUser(u.UserId) != null) return Fail("El usuario ya está registrado");
                return Ok(Register(s, u));
            }
        });

        api.MapGet("Scores/GetGoalPerUsers/{id}", (string id) =>
        {
            lock (s) return s.Scores.Count(x => State.Eq(x.ScorerId, id));
        });

        api.MapGet("PhraseForDays/GetPhraseForDayRandom", () =>
            new[] { new { Description = s.Seed.Phrases[Random.Shared.Next(s.Seed.Phrases.Count)] } });

        api.MapGet("Scores/GetLastScores/{userId}", (string userId) =>
        {
            lock (s)
                return s.Scores.Where(x => State.Eq(x.ScorerId, userId)).Reverse().OrderByDescending(x => x.CreationDatetime)
                    .Select(x => new { Assistant = s.Name(x.AssistantId), Comment = x.Reason, DateScore = x.CreationDatetime }).ToList();
        });

        api.MapGet("Scores/GetTempScores", () =>
        {
            var now = DateTime.Now;
            lock (s)
                return s.Scores.Where(x => InMonth(x, now.Month, now.Year)).Select(x => x.ScorerId).Distinct()
                    .Select(id => new { FullName = s.Name(id), Id = id }).ToList();
        });

        api.MapGet("Scores/GetMonthScorer/{month:int}/{year:int}/{kind}", (int month, int year, string kind) =>
        {
            kind = kind.ToUpperInvariant();
            if (kind != "NHSM" && kind != "NHAUSM") return Results.BadRequest("kind must be NHSM or NHAUSM");
            lock (s)
            {
                var all = s.Scores.Where(x => InMonth(x, month, year)).GroupBy(x => x.ScorerId)
                    .Select(g => new { UserId = g.Key, FullName = s.Name(g.Key), Goals = g.Count() }).ToList();
                var top = all.Where(g => g.Goals == all.Max(m => m.Goals)).ToList();
                if (top.Count == 0) return Results.Ok(top);
                var names = string.Join(" y ", top.Select(t => t.FullName));
                var to = kind == "NHSM" ? top.Select(t => (t.UserId, t.FullName)) : s.ApiUsers.Select(u => (u.UserId, u.DisplayName));
                foreach (var (id, name) in to.ToList())
                {
                    var n = new Notification(id, name, kind, kind == "NHSM"
                        ? $"¡Felicitaciones {name}! Eres el goleador de {month:00}/{year} con {top[0].Goals} goles."
                        : $"Hola {name}: el goleador de {month:00}/{year} es {names} con {top[0].Goals} goles.");
                    s.Notifications.Add(n);
                    Console.WriteLine($"[notificación {kind}] para {name} ({id}): {n.Message}");
                }
                return Results.Ok(top);
            }
        });

        api.MapGet("Scores/GetScorePerDay/{scorerId}/{assistantId}", (string scorerId, string assistantId) =>
        {
            lock (s) { var x = PairGoal(s, scorerId, assistantId); return x == null ? Results.NotFound() : Results.Ok(x); }
        });

        api.MapPost("Scores/PostScoreAdmin", (ScoreAdminRequest r) => PostGoal(s, r));
        api.MapPost("Scores", (ScoreAdminRequest r) => PostGoal(s, r));
    }

    static IResult PostGoal(State s, ScoreAdminRequest r)
    {
        var g = r?.Score;
        lock (s)
        {
            var error = g == null || string.IsNullOrEmpty(g.ScorerId) || string.IsNullOrEmpty(g.AssistantId) ? "Faltan el anotador o el asistente"
                : State.Eq(g.ScorerId, g.AssistantId) ? "El usuario anotador no puede ser el mismo asistente"
                : !s.Seed.Criteria.Any(c => State.Eq(c.CriteriaId, g.CriteriaId)) ? "Criterio de evaluación desconocido"
                : string.IsNullOrWhiteSpace(g.Reason) ? "Falta el argumento de la calificación"
                : !Known(s, g.ScorerId, r.UserScorer) || !Known(s, g.AssistantId, r.UserAssistant) ? "Usuario desconocido"
                : PairGoal(s, g.ScorerId, g.AssistantId) != null ? "Solo se puede registrar un gol por usuario cada 24 horas"
                : null;
            if (error != null) return Fail(error);
            if (s.ApiUser(g.ScorerId) == null) Register(s, r.UserScorer);
            if (s.ApiUser(g.AssistantId) == null) Register(s, r.UserAssistant);
            g.ScoreId = string.IsNullOrEmpty(g.ScoreId) ? Guid.NewGuid().ToString().ToUpperInvariant() : g.ScoreId.ToUpperInvariant();
            g.ScorerId = g.ScorerId.ToUpperInvariant();
            g.AssistantId = g.AssistantId.ToUpperInvariant();
            g.CriteriaId = g.CriteriaId.ToUpperInvariant();
            g.CreationDatetime = g.CreationDatetime == default ? DateTime.UtcNow : Utc(g.CreationDatetime);
            s.Scores.Add(g);
            return Ok(g);
        }
    }

    static bool Known(State s, string id, UserRequest u) => s.ApiUser(id) != null || State.Eq(u?.UserId, id);

    static UserRequest Register(State s, UserRequest u)
    {
        u.UserId = u.UserId.ToUpperInvariant();
        if (string.IsNullOrEmpty(u.RolType)) u.RolType = "guest_account";
        u.RegistrationDatetime = u.RegistrationDatetime == default ? DateTime.UtcNow : Utc(u.RegistrationDatetime);
        s.ApiUsers.Add(u);
        return u;
    }

    static ScoreRequest PairGoal(State s, string scorerId, string assistantId) =>
        s.Scores.Where(x => State.Eq(x.ScorerId, scorerId) && State.Eq(x.AssistantId, assistantId) && x.CreationDatetime > DateTime.UtcNow.AddHours(-24))
            .OrderByDescending(x => x.CreationDatetime).FirstOrDefault();

    static bool InMonth(ScoreRequest x, int month, int year)
    {
        var t = x.CreationDatetime.ToLocalTime();
        return t.Month == month && t.Year == year;
    }

    static DateTime Utc(DateTime d) => d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d.ToUniversalTime();

    static IResult Ok(object result) => Results.Ok(new Response(true, null, result));

    static IResult Fail(string message) => Results.BadRequest(new Response(false, message, null));
}
