// Stand-in for CyroTro's backend and for the outside web APIs the app calls (place autocomplete and the social
// sign-in profile), which can't be had here. Users, tokens, appraisal requests and uploaded files live in memory;
// artists, cities, seeded accounts and social profiles come from data.json beside this file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class Backend
{
    const int PageSize = 10;

    class User
    {
        public int Id;
        public string ObjectId, Token, Email, Password, FirstName, LastName, City, Address, Phone, Website, Facebook, Instagram, FacebookId, Cyrotro, Avatar, Curriculum;
        public bool IsArtist, ReceivePush = true;
    }

    class Appraisal
    {
        public int Pk;
        public User Owner;
        public JsonObject Json;
    }

    static readonly Dictionary<string, string> Labels = new Dictionary<string, string>
    {
        ["olio"] = "tecnica ad olio", ["mista_acrilico"] = "misto acrilico", ["acquerello"] = "fatto ad acquerello",
        ["disegno_tempera_altro"] = "è un disegno o una tempera o altro", ["scultura"] = "opera è una scultura",
        ["stampa_fotografica"] = "stampa fotografica", ["ottimo_buono"] = "ottimo/buono", ["daritoccare"] = "da ritoccare",
        ["unico"] = "l’opera è unica", ["atiratura"] = "l’opera ha una tiratura", ["true"] = "catalogata", ["false"] = "non catalogata",
        ["collezioni_famose"] = "collezione famosa", ["gallerie"] = "galleria", ["artisti"] = "artista", ["privati"] = "privato",
        ["fondazione"] = "fondazione", ["galleria"] = "galleria", ["autentica_artista"] = "autentica dell'artista", ["none"] = "nessuna",
    };

    readonly JsonObject data;
    readonly List<JsonObject> artists;
    readonly List<User> users = new List<User>();
    readonly List<Appraisal> appraisals = new List<Appraisal>();
    readonly Dictionary<string, (byte[] Bytes, string Type)> media = new Dictionary<string, (byte[], string)>();
    int nextId;

    Backend(string dataFile)
    {
        data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        artists = data["artists"].AsArray().Select(a => a.AsObject()).ToList();
        foreach (var seed in data["users"].AsArray())
            users.Add(NewUser(seed["email"].GetValue<string>(), seed["password"].GetValue<string>(), seed["first_name"].GetValue<string>(),
                seed["last_name"].GetValue<string>(), seed["city"].GetValue<string>(), seed["phone"].GetValue<string>(),
                seed["is_artist"].GetValue<bool>(), (string)seed["cyrotro"]));
    }

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        new Backend(Path.Combine(AppContext.BaseDirectory, "data.json")).Map(app);
        return app;
    }

    static void Main(string[] args) => Create(args).Run();

    User NewUser(string email, string password, string first, string last, string city, string phone, bool artist, string cyrotro)
    {
        var id = ++nextId;
        return new User
        {
            Id = id, ObjectId = "u" + id, Token = Guid.NewGuid().ToString("N"), Email = email, Password = password, FirstName = first,
            LastName = last, City = city, Phone = phone, IsArtist = artist, Cyrotro = cyrotro
        };
    }

    static IResult Refuse(string field, string message) =>
        Results.Json(new Dictionary<string, string[]> { [field] = new[] { message } }, statusCode: 400);

    User Caller(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Token ") ? users.FirstOrDefault(u => u.Token == header.Substring(6)) : null;
    }

    static string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    async Task<string> Store(HttpRequest request, IFormFile file)
    {
        if (file == null)
            return null;
        using var memory = new MemoryStream();
        await file.CopyToAsync(memory);
        var key = $"{++nextId}/{Path.GetFileName(file.FileName)}";
        media[key] = (memory.ToArray(), file.ContentType ?? "application/octet-stream");
        return $"{Base(request)}/media/{key}";
    }

    static object Page<T>(HttpRequest request, IEnumerable<T> items)
    {
        var list = items.ToList();
        int page = int.TryParse(request.Query["page"], out var p) && p > 0 ? p : 1;
        string Link(int n) => $"{Base(request)}{request.Path}?page={n}";
        return new
        {
            count = list.Count,
            next = page * PageSize < list.Count ? Link(page + 1) : null,
            previous = page > 1 ? Link(page - 1) : null,
            results = list.Skip((page - 1) * PageSize).Take(PageSize).ToList()
        };
    }

    static double Number(JsonNode node) => double.Parse(node.ToString(), CultureInfo.InvariantCulture);

    static object Detail(User u) => new
    {
        email = u.Email, first_name = u.FirstName, last_name = u.LastName, city = u.City, address = u.Address, phone = u.Phone,
        avatar = u.Avatar, artist_avatar = u.Avatar, curriculum_vitae = u.Curriculum, website = u.Website, facebook_page = u.Facebook,
        instagram_page = u.Instagram, facebook_id = u.FacebookId, is_artist = u.IsArtist, receive_push = u.ReceivePush, cyrotro = u.IsArtist ? u.Cyrotro : null
    };

    static object Session(User u) => new { object_id = u.ObjectId, user_id = u.Id.ToString(), token = u.Token, is_artist = u.IsArtist };

    /// <summary>Applies the account fields of a sign-up or update form; returns the refusal, or null.</summary>
    IResult Apply(User user, IFormCollection form, bool signup)
    {
        foreach (var field in new[] { "user.first_name", "user.last_name", "user.email" }.Concat(signup ? new[] { "user.password", "phone", "city" } : new string[0]))
            if (string.IsNullOrWhiteSpace(form[field]))
                return Refuse(field, "Questo campo non può essere vuoto.");
        if (!form["user.email"].ToString().Contains('@'))
            return Refuse("user.email", "Inserisci un indirizzo email valido.");
        if (users.Any(u => u != user && string.Equals(u.Email, form["user.email"], StringComparison.OrdinalIgnoreCase)))
            return Refuse("user.email", "Esiste già un utente con questa email.");
        if (signup && !string.Equals(form["accept_privacy"], "true", StringComparison.OrdinalIgnoreCase))
            return Refuse("accept_privacy", "Devi accettare l'informativa sulla privacy.");
        user.FirstName = form["user.first_name"];
        user.LastName = form["user.last_name"];
        user.Email = form["user.email"];
        user.IsArtist = string.Equals(form["is_artist"], "true", StringComparison.OrdinalIgnoreCase);
        foreach (var (key, set) in new (string, Action<string>)[]
        {
            ("user.password", v => user.Password = v), ("city", v => user.City = v), ("address", v => user.Address = v),
            ("phone", v => user.Phone = v), ("website", v => user.Website = v), ("facebook_page", v => user.Facebook = v),
            ("instagram_page", v => user.Instagram = v), ("facebook_id", v => user.FacebookId = v)
        })
            if (form.ContainsKey(key))
                set(form[key]);
        return null;
    }

    JsonObject Appraise(HttpRequest request, IFormCollection form, int pk, string[] photos)
    {
        string Text(string key) => Labels.TryGetValue(form[key].ToString(), out var text) ? text : null;
        var artist = artists.FirstOrDefault(a => a["pk"].ToString() == form["artist_pk"]);
        double.TryParse(form["base_artwork"], NumberStyles.Float, CultureInfo.InvariantCulture, out var width);
        double.TryParse(form["height_artwork"], NumberStyles.Float, CultureInfo.InvariantCulture, out var height);
        int.TryParse(form["year_artwork"], out var year);
        var rated = artist != null;
        return new JsonObject
        {
            ["url"] = $"{Base(request)}/api/users/requests/detail/{pk}/", ["pk"] = pk,
            ["photo_front"] = photos[0], ["photo_back"] = photos[1], ["photo_signature"] = photos[2],
            ["base_artwork"] = form["base_artwork"].ToString(), ["height_artwork"] = form["height_artwork"].ToString(),
            ["depth_artwork"] = form.ContainsKey("depth_artwork") ? form["depth_artwork"].ToString() : null,
            ["cataloged"] = form["cataloged"] == "true", ["year_artwork"] = year,
            ["artist_name_show"] = rated ? artist["complete_name"].ToString() : form["artist_name"].ToString(),
            ["status_txt"] = rated ? "Valutata" : "In attesa di valutazione",
            ["technique_txt"] = Text("technique"), ["is_sculpture"] = form["technique"] == "scultura",
            ["condition_txt"] = Text("condition"), ["type_artwork_txt"] = Text("type_artwork"), ["cataloged_txt"] = Text("cataloged"),
            ["source_txt"] = string.Join(", ", form["source"].Select(s => Labels.GetValueOrDefault(s, s))),
            ["certification_txt"] = string.Join(", ", form["certification"].Select(s => Labels.GetValueOrDefault(s, s))),
            ["rating_is_calculated"] = rated,
            ["rating_to_display"] = rated ? $"€ {Number(artist["cyrotro"]) * (width + height):0}" : null,
        };
    }

    void Map(WebApplication app)
    {
        // One request at a time: the state is plain in-memory lists.
        var gate = new System.Threading.SemaphoreSlim(1);
        app.Use(async (context, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });

        app.MapPost("/api-token-auth/", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<Dictionary<string, string>>();
            var user = users.FirstOrDefault(u => string.Equals(u.Email, body.GetValueOrDefault("username"), StringComparison.OrdinalIgnoreCase)
                && u.Password == body.GetValueOrDefault("password"));
            return user == null ? Refuse("non_field_errors", "Impossibile accedere con le credenziali fornite.") : Results.Json(Session(user));
        });

        app.MapPost("/api/signin/", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var user = NewUser(null, null, null, null, null, null, false, null);
            var refusal = Apply(user, form, signup: true);
            if (refusal != null)
                return refusal;
            user.Avatar = await Store(request, form.Files["avatar"]);
            user.Curriculum = await Store(request, form.Files["curriculum_vitae"]);
            users.Add(user);
            return Results.Json(Session(user), statusCode: 201);
        });

        app.MapGet("/api/users/detail/{objectId}/", (HttpRequest request, string objectId) =>
        {
            var user = Caller(request);
            return user == null ? Results.Unauthorized() : user.ObjectId != objectId ? Results.NotFound() : Results.Json(Detail(user));
        });

        app.MapPut("/api/users/me/update-detail/", async (HttpRequest request) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            var form = await request.ReadFormAsync();
            var refusal = Apply(user, form, signup: false);
            if (refusal != null)
                return refusal;
            user.Avatar = await Store(request, form.Files["avatar"]) ?? user.Avatar;
            user.Curriculum = await Store(request, form.Files["curriculum"]) ?? user.Curriculum;
            return Results.Json(Session(user));
        });

        app.MapPut("/api/users/me/change-password/", async (HttpRequest request) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            var body = await request.ReadFromJsonAsync<Dictionary<string, string>>();
            if (body.GetValueOrDefault("password") != user.Password)
                return Refuse("password", "La password attuale non è corretta.");
            if (string.IsNullOrEmpty(body.GetValueOrDefault("new_password")))
                return Refuse("new_password", "Questo campo non può essere vuoto.");
            if (body["new_password"] != body.GetValueOrDefault("confirm_password"))
                return Refuse("confirm_password", "Le due password non coincidono.");
            user.Password = body["new_password"];
            return Results.Json(new { });
        });

        app.MapPost("/api/forgot/", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<Dictionary<string, string>>();
            return users.Any(u => string.Equals(u.Email, body.GetValueOrDefault("email"), StringComparison.OrdinalIgnoreCase))
                ? Results.Json(new { })
                : Refuse("email", "Nessun utente registrato con questa email.");
        });

        app.MapPut("/api/users/me/set-push/", async (HttpRequest request) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            var body = await request.ReadFromJsonAsync<Dictionary<string, string>>();
            user.ReceivePush = body.GetValueOrDefault("receive_push") == "1";
            return Results.Json(new { receive_push = user.ReceivePush });
        });

        app.MapDelete("/api/users/{userId}/delete/", (HttpRequest request, string userId) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            if (user.Id.ToString() != userId)
                return Results.StatusCode(403);
            users.Remove(user);
            appraisals.RemoveAll(a => a.Owner == user);
            return Results.NoContent();
        });

        app.MapGet("/api/artists/list/", (HttpRequest request) => Results.Json(Page(request, artists)));
        app.MapGet("/api/artists/list/last/", (HttpRequest request) =>
            Results.Json(Page(request, artists.OrderByDescending(a => Number(a["pk"])))));
        app.MapGet("/api/artists/list/top-rated/", (HttpRequest request) =>
            Results.Json(Page(request, artists.OrderByDescending(a => Number(a["cyrotro"])))));
        app.MapGet("/api/artists/detail/{pk}/", (string pk) =>
            artists.FirstOrDefault(a => a["pk"].ToString() == pk) is JsonObject artist ? Results.Json(artist) : Results.NotFound());

        app.MapPost("/api/artists/search/", async (HttpRequest request) =>
        {
            var text = (await request.ReadFormAsync())["stringa"].ToString().Trim();
            return Results.Json(artists.Where(a => text != "" && a["complete_name"].ToString().Contains(text, StringComparison.OrdinalIgnoreCase)));
        });

        app.MapPost("/api/artists/list/geo/", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            double lat = double.Parse(form["lat"], CultureInfo.InvariantCulture), lng = double.Parse(form["lng"], CultureInfo.InvariantCulture);
            double Km(JsonObject a)
            {
                double Rad(double d) => d * Math.PI / 180;
                double dLat = Rad(Number(a["lat"]) - lat), dLng = Rad(Number(a["lng"]) - lng);
                var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(lat)) * Math.Cos(Rad(Number(a["lat"]))) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
                return 6371 * 2 * Math.Asin(Math.Sqrt(h));
            }
            return Results.Json(Page(request, artists.Where(a => Km(a) <= 50).OrderBy(Km)));
        });

        app.MapPost("/api/users/requests/send/", async (HttpRequest request) =>
        {
            var user = Caller(request);
            if (user == null)
                return Results.Unauthorized();
            var form = await request.ReadFormAsync();
            foreach (var field in new[] { "technique", "base_artwork", "height_artwork", "condition", "type_artwork", "cataloged", "source", "certification" })
                if (string.IsNullOrWhiteSpace(form[field]))
                    return Refuse(field, "Questo campo non può essere vuoto.");
            if (string.IsNullOrWhiteSpace(form["artist_name"]) && string.IsNullOrWhiteSpace(form["artist_pk"]))
                return Refuse("artist_name", "Indica l'artista.");
            var photos = new string[3];
            var names = new[] { "photo_front", "photo_back", "photo_signature" };
            for (var i = 0; i < 3; i++)
                photos[i] = await Store(request, form.Files[names[i]]);
            if (photos.All(p => p == null))
                return Refuse("photo_front", "Carica almeno una foto.");
            var pk = appraisals.Count == 0 ? 1 : appraisals.Max(a => a.Pk) + 1;
            appraisals.Add(new Appraisal { Pk = pk, Owner = user, Json = Appraise(request, form, pk, photos) });
            return Results.Json(appraisals.Last().Json, statusCode: 201);
        });

        IResult Appraisals(HttpRequest request, bool? rated)
        {
            var user = Caller(request);
            return user == null ? Results.Unauthorized() : Results.Json(Page(request, appraisals
                .Where(a => a.Owner == user && (rated == null || (bool)a.Json["rating_is_calculated"] == rated))
                .OrderByDescending(a => a.Pk).Select(a => a.Json)));
        }

        app.MapGet("/api/users/requests/list/", (HttpRequest request) => Appraisals(request, null));
        app.MapGet("/api/users/requests/validated/list/", (HttpRequest request) => Appraisals(request, true));
        app.MapGet("/api/users/requests/queued/list/", (HttpRequest request) => Appraisals(request, false));
        app.MapGet("/api/users/requests/detail/{pk:int}/", (HttpRequest request, int pk) =>
        {
            var user = Caller(request);
            var appraisal = appraisals.FirstOrDefault(a => a.Pk == pk && a.Owner == user);
            return user == null ? Results.Unauthorized() : appraisal == null ? Results.NotFound() : Results.Json(appraisal.Json);
        });

        app.MapGet("/media/{id}/{name}", (string id, string name) =>
            media.TryGetValue($"{id}/{name}", out var file) ? Results.Bytes(file.Bytes, file.Type) : Results.NotFound());

        // Unlike the Places Autocomplete web service, every query parameter but input is ignored
        // here, so no key is needed and filters such as types or components have no effect. Only
        // prefixes of city names from data.json match, and the predictions carry no place_id.
        app.MapGet("/maps/api/place/autocomplete/json", (string input) =>
        {
            var text = (input ?? "").Trim();
            var predictions = data["cities"].AsArray()
                .Where(c => text != "" && c["name"].ToString().StartsWith(text, StringComparison.OrdinalIgnoreCase))
                .Select(c => new
                {
                    description = $"{c["name"]}, {c["province"]}, Italia",
                    structured_formatting = new { main_text = c["name"].ToString(), secondary_text = $"{c["province"]}, Italia" },
                    matched_substrings = new[] { new { offset = 0, length = text.Length } },
                    terms = new[] { new { offset = 0, value = c["name"].ToString() } }
                }).ToList();
            return Results.Json(new { predictions, status = predictions.Count > 0 ? "OK" : "ZERO_RESULTS" });
        });

        // Unlike the Graph API, the fields parameter is ignored here, so the whole seeded profile
        // comes back whatever fields are asked for. A token with no profile gets only an error
        // message, without the type and code that the Graph API's error carries.
        app.MapGet("/v2.7/me/", (string access_token) =>
            data["profiles"][access_token ?? ""] is JsonNode profile
                ? Results.Json(profile)
                : Results.Json(new { error = new { message = "Invalid OAuth access token." } }, statusCode: 400));
    }
}
