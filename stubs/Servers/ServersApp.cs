// Stand-in for the servers the app talks to: the registration/licence server under /register
// (refuses every call), the labour registry under /ergani (logs a Yeka user in, issues and checks
// tokens, validates work cards and gives protocol numbers) and the punch-record server under /punch
// (keeps the punch records and heartbeats it receives). Everything is kept in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Servers;

public static class ServersApp
{
    private static readonly string[] RegisterCalls =
        ["SendRegisterRequest", "LogIn", "LogOut", "ResetPassword", "DeleteRegisterRequest", "IsLogOut", "AccountingConnection"];

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The request lines below are the only log.
        builder.Logging.ClearProviders();
        var app = builder.Build();

        var yekaUser = app.Configuration["Yeka:User"] ?? "demo";
        var yekaPassword = app.Configuration["Yeka:Password"] ?? "demo";
        var tokenLifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("Yeka:TokenSeconds", 1800));

        // Access token -> its pair; refresh token -> its pair.
        var accessTokens = new ConcurrentDictionary<string, TokenPair>();
        var refreshTokens = new ConcurrentDictionary<string, TokenPair>();
        var protocolCounter = 0;
        var punchRecords = new ConcurrentQueue<JsonElement>();
        var heartbeats = new ConcurrentQueue<JsonElement>();

        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Servers listening on {string.Join(", ", app.Urls)}"));
        app.Use(async (context, next) =>
        {
            await next();
            var request = context.Request;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.Method} {request.Path}{request.QueryString} -> {context.Response.StatusCode}");
        });

        // Registration/licence server: grants nothing.
        foreach (var call in RegisterCalls)
        {
            app.MapPost($"/register/Register/{call}", () =>
                Results.Text($"Refused: this licence server stand-in grants no licence ({call}).", statusCode: StatusCodes.Status403Forbidden));
        }

        // Labour registry.
        TokenPair NewPair()
        {
            var pair = new TokenPair(NewToken(), NewToken(), DateTime.UtcNow + tokenLifetime);
            accessTokens[pair.AccessToken] = pair;
            refreshTokens[pair.RefreshToken] = pair;
            return pair;
        }

        app.MapPost("/ergani/Authentication", (LoginRequest login) =>
        {
            if (login?.Username != yekaUser || login?.Password != yekaPassword)
                return Results.Text("The user name or password is wrong.", statusCode: StatusCodes.Status401Unauthorized);
            var pair = NewPair();
            return Results.Json(new { accessToken = pair.AccessToken, refreshToken = pair.RefreshToken });
        });

        app.MapPost("/ergani/Authentication/Refresh", (RefreshRequest refresh) =>
        {
            if (refresh?.RefreshToken == null || !refreshTokens.TryRemove(refresh.RefreshToken, out var old))
                return Results.Text("The refresh token is not known.", statusCode: StatusCodes.Status401Unauthorized);
            accessTokens.TryRemove(old.AccessToken, out _);
            var pair = NewPair();
            return Results.Json(new { accessToken = pair.AccessToken, refreshToken = pair.RefreshToken });
        });

        app.MapPost("/ergani/Documents/WRKCardSE", async (HttpRequest request, string? recordId) =>
        {
            var authorization = request.Headers.Authorization.ToString();
            var token = authorization.StartsWith("Bearer ") ? authorization["Bearer ".Length..].Trim() : null;
            if (token == null || !accessTokens.TryGetValue(token, out var pair) || pair.Expires <= DateTime.UtcNow)
                return Results.Text("The access token is missing or expired.", statusCode: StatusCodes.Status401Unauthorized);

            WorkCardDocument document;
            try
            {
                document = await JsonSerializer.DeserializeAsync<WorkCardDocument>(request.Body);
            }
            catch (JsonException ex)
            {
                return Results.Text($"The body is not a work-card document: {ex.Message}", statusCode: StatusCodes.Status400BadRequest);
            }

            var errors = Validate(document);
            if (errors.Count > 0)
                return Results.Text(string.Join(Environment.NewLine, errors), statusCode: StatusCodes.Status400BadRequest);

            var submitDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            var answer = document.Cards.Card.SelectMany(card => card.Details.CardDetails).Select(_ => new
            {
                id = recordId ?? "",
                protocol = $"WRK-{Interlocked.Increment(ref protocolCounter):D6}",
                submitDate
            }).ToList();
            return Results.Json(answer);
        });

        // Punch-record server.
        app.MapPost("/punch/PunchRecords", (JsonElement record) => { punchRecords.Enqueue(record); return Results.Ok(); });
        app.MapPost("/punch/Heartbeat", (JsonElement heartbeat) => { heartbeats.Enqueue(heartbeat); return Results.Ok(); });
        app.MapGet("/punch/PunchRecords", () => Results.Json(punchRecords.ToArray()));
        app.MapGet("/punch/Heartbeats", () => Results.Json(heartbeats.ToArray()));

        return app;
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    private static List<string> Validate(WorkCardDocument document)
    {
        var errors = new List<string>();
        var cards = document?.Cards?.Card;
        if (cards == null || cards.Count == 0)
        {
            errors.Add("The document has no card (Cards.Card is missing or empty).");
            return errors;
        }
        for (var i = 0; i < cards.Count; i++)
        {
            var card = cards[i];
            var where = $"Card {i + 1}";
            if (card == null)
            {
                errors.Add($"{where} is empty.");
                continue;
            }
            if (!IsAfm(card.EmployerAfm))
                errors.Add($"{where}: f_afm_ergodoti '{card.EmployerAfm}' is not 9 digits.");
            var details = card.Details?.CardDetails;
            if (details == null || details.Count == 0)
            {
                errors.Add($"{where} has no detail (Details.CardDetails is missing or empty).");
                continue;
            }
            for (var j = 0; j < details.Count; j++)
            {
                var detail = details[j];
                var at = $"{where} detail {j + 1}";
                if (detail == null)
                {
                    errors.Add($"{at} is empty.");
                    continue;
                }
                if (!IsAfm(detail.Afm))
                    errors.Add($"{at}: f_afm '{detail.Afm}' is not 9 digits.");
                if (string.IsNullOrWhiteSpace(detail.Surname))
                    errors.Add($"{at}: f_eponymo is empty.");
                if (string.IsNullOrWhiteSpace(detail.Name))
                    errors.Add($"{at}: f_onoma is empty.");
                if (detail.Type is not (0 or 1))
                    errors.Add($"{at}: f_type '{detail.Type}' is not 0 or 1.");
                if (!DateTime.TryParseExact(detail.ReferenceDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                    errors.Add($"{at}: f_reference_date '{detail.ReferenceDate}' is not a yyyy-MM-dd date.");
                if (!DateTime.TryParseExact(detail.Date, ["yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm"], CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                    errors.Add($"{at}: f_date '{detail.Date}' is not a yyyy-MM-ddTHH:mm:ss date-time.");
            }
        }
        return errors;
    }

    private static bool IsAfm(string afm) => afm?.Length == 9 && afm.All(char.IsAsciiDigit);

    private record TokenPair(string AccessToken, string RefreshToken, DateTime Expires);

    private class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string UserType { get; set; }
    }

    private class RefreshRequest
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    // The work-card document with the field names the app sends.
    private class WorkCardDocument
    {
        public CardList Cards { get; set; }
    }

    private class CardList
    {
        public List<WorkCard> Card { get; set; }
    }

    private class WorkCard
    {
        [JsonPropertyName("f_afm_ergodoti")] public string EmployerAfm { get; set; }
        [JsonPropertyName("f_aa")] public int? Branch { get; set; }
        [JsonPropertyName("f_comments")] public string Comments { get; set; }
        public DetailList Details { get; set; }
    }

    private class DetailList
    {
        public List<CardDetail> CardDetails { get; set; }
    }

    private class CardDetail
    {
        [JsonPropertyName("f_afm")] public string Afm { get; set; }
        [JsonPropertyName("f_eponymo")] public string Surname { get; set; }
        [JsonPropertyName("f_onoma")] public string Name { get; set; }
        [JsonPropertyName("f_type")] public int? Type { get; set; }
        [JsonPropertyName("f_reference_date")] public string ReferenceDate { get; set; }
        [JsonPropertyName("f_date")] public string Date { get; set; }
        [JsonPropertyName("f_aitiologia")] public string LateReason { get; set; }
    }
}
