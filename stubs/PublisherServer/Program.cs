// Stands in for the publisher's server: its API (publisher.example:53294, called by eduReader.RestService) and the
// files its web and media hosts serve (covers, books, assessment zips, media, the download test image). Serves the
// routes the app requests and nothing else, from seed.json; notes and voucher claims change in memory.
// Options: --seed=FILE, --cert=PEM --key=PEM (https on 443), --http=80,53294, --https=443.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using PublisherServer;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(config["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")),
    new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });

builder.WebHost.ConfigureKestrel(kestrel =>
{
    foreach (var port in (config["http"] ?? "80,53294").Split(','))
        kestrel.Listen(IPAddress.Loopback, int.Parse(port));
    if (config["cert"] != null)
        kestrel.Listen(IPAddress.Loopback, int.Parse(config["https"] ?? "443"),
            listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(config["cert"], config["key"])));
});
builder.Services.ConfigureHttpJsonOptions(json => json.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var files = MadeFiles.All(seed);

Product ProductOf(string stockCode) => seed.Products.First(p => p.StockCode == stockCode);
User Me(HttpContext http) => (User)http.Items["user"];
List<Licence> LicencesOf(User user) { lock (seed) return seed.Licences.Where(l => l.UserId == user.Id).ToList(); }
bool Owns(User user, string stockCode) => LicencesOf(user).Any(l => l.StockCode == stockCode)
    || seed.ResourceLicences.Any(l => l.UserId == user.Id && l.StockCode == stockCode);
IEnumerable<Link> LinksOfBooks(User user) => seed.Links.Where(k => LicencesOf(user).Any(l => l.StockCode == k.StockCode));
IEnumerable<Media> MediaOf(IEnumerable<Link> links)
{
    var media = links.Select(k => seed.Media.First(m => m.Id == k.MediaId)).Distinct().ToList();
    var gallery = media.Where(m => m.FileType == "gallery").SelectMany(m => m.GalleryItems.Split(','))
        .Select(id => seed.Media.First(m => m.Id == int.Parse(id)));
    return media.Concat(gallery).Distinct();
}
IEnumerable<object> Splits(User user) => seed.Assessments.Where(a => Owns(user, a.StockCode)).SelectMany(a => a.Splits.Select(s => new
{
    AssessmentId = a.Id, s.UnitNumber, s.PageNumber, ContentId = a.StockCode, ProductName = ProductOf(a.StockCode).Name, AssessmentName = a.Name
}));
object LicenceJson(Licence l)
{
    var p = ProductOf(l.StockCode);
    return new
    {
        l.Id, Fk_UserId = l.UserId, p.ProductId, FK_LiscenceId = l.Id, ProductName = p.Name, IsPhysicalProduct = false, l.IsInfinite,
        DurationOfLiscence = l.Duration, l.ExpiryDate, l.PurchaseDate, FK_ProductContentStockCode = p.StockCode, imageNameLocation = p.Image,
        p.PageOffset, ProductType = p.Type
    };
}
object LinkJson(Link k) => new { k.ID, ContentName = ProductOf(k.StockCode).Name, FK_ProdStockCode = k.StockCode, FK_MediaId = k.MediaId, k.MediaType, k.PageNumber };
object Message(string content, bool isError) => new { Content = content, IsError = isError };

// The API: every call carries the user's credentials (HTTP Basic); a wrong user name or password gets 401.
var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
{
    var header = context.HttpContext.Request.Headers.Authorization.ToString();
    string[] credentials = null;
    try { credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Replace("Basic ", ""))).Split(':', 2); }
    catch (FormatException) { }
    var user = seed.Users.FirstOrDefault(u => credentials?.Length == 2
        && u.UserName.Equals(credentials[0], StringComparison.OrdinalIgnoreCase) && u.Password == credentials[1]);
    if (user == null)
        return Results.Unauthorized();
    context.HttpContext.Items["user"] = user;
    return await next(context);
});

api.MapPost("/login", (HttpContext http) => new { Me(http).UserName });

api.MapGet("/licences", (HttpContext http) => LicencesOf(Me(http)).Select(LicenceJson));
api.MapGet("/licences/count", (HttpContext http) => LicencesOf(Me(http)).Count);
api.MapGet("/licences/{id:int}/download", (HttpContext http, int id) =>
    LicencesOf(Me(http)).FirstOrDefault(l => l.Id == id) is { } licence
        ? Results.Ok(new[] { new { Location = ProductOf(licence.StockCode).File, ProductOf(licence.StockCode).Password } })
        : Results.NotFound());
api.MapGet("/resourcelicences", (HttpContext http) => seed.ResourceLicences.Where(l => l.UserId == Me(http).Id).Select(l => new
{
    l.Id, ProductName = ProductOf(l.StockCode).Name, FK_ProductContentStockCode = l.StockCode, imageNameLocation = ProductOf(l.StockCode).Image, l.ExpiryDate
}));
api.MapPost("/vouchers/{code}", (HttpContext http, string code) =>
{
    lock (seed)
    {
        var voucher = seed.Vouchers.FirstOrDefault(v => v.Code.Equals(code.Trim(), StringComparison.OrdinalIgnoreCase) && !v.Used);
        if (voucher == null)
            return Results.BadRequest(Message("Invalid Voucher Code", true));
        voucher.Used = true;
        seed.Licences.Add(new Licence
        {
            Id = seed.Licences.Max(l => l.Id) + 1, UserId = Me(http).Id, StockCode = voucher.StockCode, Duration = voucher.Days,
            PurchaseDate = DateTime.Today, ExpiryDate = DateTime.Today.AddDays(voucher.Days)
        });
        return Results.Ok(Message("Voucher Claimed", false));
    }
});

api.MapGet("/notes", (HttpContext http) => { lock (seed) return seed.Notes.Where(n => n.FK_UserId == Me(http).Id).ToList(); });
api.MapGet("/notes/count", (HttpContext http) => { lock (seed) return seed.Notes.Count(n => n.FK_UserId == Me(http).Id); });
api.MapPost("/notes", (HttpContext http, Note note) =>
{
    if (string.IsNullOrWhiteSpace(note.NoteContent))
        return Results.BadRequest(new { Status = 0 });
    lock (seed)
    {
        note.NoteID = seed.Notes.Select(n => n.NoteID).DefaultIfEmpty().Max() + 1;
        note.FK_UserId = Me(http).Id;
        note.DateCreated = note.DateLastModified = DateTime.Now;
        seed.Notes.Add(note);
        return Results.Ok(new { Status = 1, note.NoteID });
    }
});
api.MapPut("/notes/{id:int}", (HttpContext http, int id, Note change) =>
{
    lock (seed)
    {
        var note = seed.Notes.FirstOrDefault(n => n.NoteID == id && n.FK_UserId == Me(http).Id);
        if (note == null || string.IsNullOrWhiteSpace(change.NoteContent))
            return Results.BadRequest(Message(note == null ? "Note Not Found" : "Note Content Is Empty", true));
        note.NoteContent = change.NoteContent;
        note.DateLastModified = DateTime.Now;
        note.Version++;
        return Results.Ok(Message("Note Updated", false));
    }
});
api.MapDelete("/notes/{id:int}", (HttpContext http, int id) =>
{
    lock (seed)
        return seed.Notes.RemoveAll(n => n.NoteID == id && n.FK_UserId == Me(http).Id) > 0
            ? Results.Ok(Message("Note Deleted", false))
            : Results.NotFound(Message("Note Not Found", true));
});

api.MapGet("/media/links", (HttpContext http) => LinksOfBooks(Me(http)).Select(LinkJson));
api.MapGet("/media/items", (HttpContext http) => MediaOf(LinksOfBooks(Me(http))));
api.MapGet("/media/items/count", (HttpContext http) => MediaOf(LinksOfBooks(Me(http))).Count());
api.MapGet("/media/product/{stockCode}", (HttpContext http, string stockCode) =>
    Owns(Me(http), stockCode) ? Results.Ok(seed.Links.Where(k => k.StockCode == stockCode).Select(k => seed.Media.First(m => m.Id == k.MediaId))) : Results.NotFound());
api.MapGet("/media/product/{stockCode}/links", (HttpContext http, string stockCode) =>
    Owns(Me(http), stockCode) ? Results.Ok(seed.Links.Where(k => k.StockCode == stockCode).Select(LinkJson)) : Results.NotFound());
api.MapGet("/media/{id:int}", (int id) => seed.Media.FirstOrDefault(m => m.Id == id) is { } media ? Results.Ok(media) : Results.NotFound());

api.MapGet("/assessments/splits", (HttpContext http) => Splits(Me(http)));
api.MapGet("/assessments/splits/count", (HttpContext http) => Splits(Me(http)).Count());
api.MapGet("/assessments/{id:int}/location", (HttpContext http, int id) =>
    seed.Assessments.FirstOrDefault(a => a.Id == id && Owns(Me(http), a.StockCode)) is { } assessment ? Results.Ok(assessment.FileName) : Results.NotFound());

// Match case: the word must equal the term exactly; otherwise any word holding the term, in any case.
api.MapGet("/dictionary", (string term, bool matchCase) => seed.Dictionary.Where(d =>
    matchCase ? d.Word == term : d.Word.Contains(term, StringComparison.OrdinalIgnoreCase)).Select(d => new
    {
        d.ID, FK_DictionaryID = 1, d.Word, d.Description, d.Language, FlagCount = 0, SALanguages = d.Language, d.TypeOfWord
    }));

// Files of the web host and the media host, made at start. Sent 4 KB a second, as over a slow mobile network, so
// a file larger than 4 KB takes a while and its download shows progress; smaller files go at once.
app.MapGet("/{**path}", async (HttpContext http) =>
{
    if (!files.TryGetValue(http.Request.Path.Value, out var file))
        return Results.NotFound();
    http.Response.ContentType = file.ContentType;
    http.Response.ContentLength = file.Data.Length;
    for (var sent = 0; sent < file.Data.Length; sent += 4096)
    {
        if (sent > 0)
            await Task.Delay(1000, http.RequestAborted);
        await http.Response.Body.WriteAsync(file.Data.AsMemory(sent, Math.Min(4096, file.Data.Length - sent)), http.RequestAborted);
        await http.Response.Body.FlushAsync(http.RequestAborted);
    }
    return Results.Empty;
});

app.Run();
