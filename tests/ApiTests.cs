/*
 * End-to-end tests that call the running web API over HTTP as a client would. Where the API does
 * not expose a value, they read the PostgreSQL database directly. Most tests log in as the seeded
 * administrator through Token's defaults and send its bearer token on each protected call. Tests
 * that create users, divisions or sliders pick random ids with NewId, so repeated runs against the
 * same database don't collide. Uploads are sent as multipart forms: a JSON list under one field,
 * and each image under the id of the item it belongs to.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Npgsql;
using Xunit;

/// <summary>Tries each job through the running program, as a client would.</summary>
public class ApiTests
{
    /// <summary>
    /// A shared client; relative paths below resolve under the WebApi application path, so api/...
    /// means /WebApi/api/....
    /// </summary>
    static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5080/WebApi/") };
    /// <summary>
    /// Points from the test build output back to the web project's folder, where the usage log and
    /// the Uploads files are checked on disk.
    /// </summary>
    static readonly string WebRoot = Path.Combine(AppContext.BaseDirectory, "../../../../src/PrilaVik.Web.Api/");
    /// <summary>
    /// The connection that Scalar uses to check rows the API doesn't return.
    /// </summary>
    const string Database = "Host=127.0.0.1;Database=prilavik;Username=prilavik;Password=prilavik";

    /// <summary>
    /// Asserts 200 even for a wrong password, because a failed login still answers OK, with
    /// errorMessage in the body instead of accessToken.
    /// </summary>
    static async Task<JsonElement> Login(string learnerId, string password)
    {
        var response = await Http.PostAsync("api/public/login", Json(new { LearnerId = learnerId, Password = password }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// The defaults log in as the seeded administrator; callers pass another learner id and
    /// password for users they have created.
    /// </summary>
    static async Task<string> Token(string learnerId = "1", string password = "admin")
    {
        return (await Login(learnerId, password)).GetProperty("accessToken").GetString();
    }

    /// <summary>
    /// A null token sends no Authorization header, which the protected API must refuse.
    /// </summary>
    static async Task<HttpResponseMessage> Send(HttpMethod method, string path, string token, HttpContent content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await Http.SendAsync(request);
    }

    static async Task<JsonElement> List(string path, string token)
    {
        var response = await Send(HttpMethod.Get, path, token);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Opens a fresh connection for each query; PostgreSQL COUNT(*) comes back as a long, hence the
    /// 1L comparisons below.
    /// </summary>
    static object Scalar(string sql)
    {
        using var connection = new NpgsqlConnection(Database);
        connection.Open();
        return new NpgsqlCommand(sql, connection).ExecuteScalar();
    }

    static StringContent Json(object value)
    {
        return new StringContent(JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// Four fixed leading bytes followed by a fresh 16-byte GUID, 20 bytes in all, so each image is
    /// distinct and a download can be matched byte for byte.
    /// </summary>
    static byte[] Image()
    {
        return new byte[] { 0x89, 0x50, 0x4E, 0x47 }.Concat(Guid.NewGuid().ToByteArray()).ToArray();
    }

    /// <summary>A multipart upload: the items under field, and each image under the id it belongs to.</summary>
    static async Task<HttpResponseMessage> Upload(string path, string field, object items, Dictionary<int, byte[]> images)
    {
        // The items travel as JSON text in a form field whose name is given by field.
        var content = new MultipartFormDataContent { { new StringContent(JsonSerializer.Serialize(items)), field } };
        foreach (var image in images)
        {
            var part = new ByteArrayContent(image.Value);
            part.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            // Each image part is named by its item's id as text, which is how these tests expect
            // the server to pair a file with its item.
            content.Add(part, image.Key.ToString(), "image.png");
        }
        // Always sent with the administrator's token.
        return await Send(HttpMethod.Post, path, await Token(), content);
    }

    /// <summary>
    /// Single throws unless exactly one entry has the id, so a missing or duplicated item fails the
    /// test.
    /// </summary>
    static JsonElement Item(JsonElement list, string idName, int id)
    {
        return list.EnumerateArray().Single(x => x.GetProperty(idName).GetInt32() == id);
    }

    static JsonElement UserOf(JsonElement users, string learnerId)
    {
        return users.EnumerateArray().Single(x => x.GetProperty("LearnerId").GetString() == learnerId);
    }

    static async Task<byte[]> Download(string path)
    {
        // Takes the server-relative path that the API returns, such as /WebApi/Uploads/..., so
        // only the scheme and host are added here.
        return await Http.GetByteArrayAsync("http://127.0.0.1:5080" + path);
    }

    static int NewId()
    {
        // Next excludes its upper bound, so ids run from 100000 to int.MaxValue minus one; this
        // keeps them clear of low ids such as learner 1 and makes clashes between runs unlikely.
        return Random.Shared.Next(100000, int.MaxValue);
    }

    [Fact]
    public async Task Login_AnswersATokenOnlyForTheRightPassword()
    {
        Assert.False(string.IsNullOrEmpty(await Token()));
        Assert.Equal("Username or Password is incorrect", (await Login("1", "wrong")).GetProperty("errorMessage").GetString());
        // An unknown learner id gets the same message as a wrong password, so the reply does not
        // reveal which part was wrong.
        Assert.Equal("Username or Password is incorrect", (await Login("no-such-learner", "admin")).GetProperty("errorMessage").GetString());
        // An empty body must fail with the same message too; its status code is not checked.
        var empty = await Http.PostAsync("api/public/login", new StringContent("", Encoding.UTF8, "application/json"));
        Assert.Contains("Username or Password is incorrect", await empty.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ProtectedApi_AcceptsOnlyAValidBearerToken()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "api/protected/division", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "api/protected/division", "x")).StatusCode);
        // Keeps the header and payload of a real token but swaps the signature, so only a
        // signature check can reject it.
        var forged = string.Join(".", (await Token()).Split('.').Take(2)) + ".c2lnbmF0dXJl";
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "api/protected/division", forged)).StatusCode);
        // A valid token sent under the Basic scheme must also be refused, because only Bearer
        // counts.
        var basic = new HttpRequestMessage(HttpMethod.Get, "api/protected/division");
        basic.Headers.Authorization = new AuthenticationHeaderValue("Basic", await Token());
        Assert.Equal(HttpStatusCode.Unauthorized, (await Http.SendAsync(basic)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "api/protected/division", await Token())).StatusCode);
    }

    [Fact]
    public async Task UsageLog_HoldsNonGetCallsWithTheTokenMasked()
    {
        // The probe makes this run's requests findable in a log that other tests and runs also
        // write to.
        string log = Path.Combine(WebRoot, "logs/usage.log"), probe = Guid.NewGuid().ToString(), line = null;
        await Send(HttpMethod.Get, "api/protected/division?get=" + probe, await Token());
        await Http.PostAsync("api/public/login?post=" + probe, Json(new { LearnerId = "1", Password = "admin" }));
        // The entry may appear late, so the log is polled up to 100 times, 100 ms apart, which is
        // about ten seconds.
        for (int i = 0; i < 100 && line == null; i++)
        {
            await Task.Delay(100);
            line = File.ReadLines(log).FirstOrDefault(x => x.Contains("post=" + probe));
        }
        Assert.Contains("| POST |", line);
        // Each line ends with the response body, with the access token replaced by ***.
        Assert.EndsWith("| { \"accessToken\": \"***\"}", line);
        // The earlier GET must be absent, because only non-GET calls are logged.
        Assert.DoesNotContain(File.ReadLines(log), x => x.Contains("get=" + probe));
    }

    [Fact]
    public async Task Seed_AddsTheAdministratorOnce()
    {
        var admin = (await List("api/protected/users", await Token())).EnumerateArray().Single(x => x.GetProperty("LearnerId").GetString() == "1");
        Assert.Equal("admin", admin.GetProperty("Username").GetString());
        Assert.Equal(new[] { "Administrator" }, admin.GetProperty("Roles").EnumerateArray().Select(x => x.GetString()));
        // Counts taken straight from the tables show that the seed left exactly one admin user and
        // one Administrator role.
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM dbo.\"Users\" WHERE \"Username\" = 'admin'"));
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM dbo.\"Roles\" WHERE \"RoleName\" = 'Administrator'"));
    }

    [Fact]
    public async Task AddUser_TakesKnownRolesInAnyCaseAndOnlyAdministratorsManageUsers()
    {
        string id = NewId().ToString();
        // Role names match in any case and are stored as ModuleOwner; Gardener, an unknown name,
        // is dropped without failing the request.
        var response = await Send(HttpMethod.Post, "api/protected/users", await Token(), Json(new { Username = "owner", LearnerId = id, Password = "secret", Roles = new[] { "moduleOWNER", "Gardener" } }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var user = UserOf(await List("api/protected/users", await Token()), id);
        Assert.Equal(new[] { "ModuleOwner" }, user.GetProperty("Roles").EnumerateArray().Select(x => x.GetString()));

        string token = await Token(id, "secret");
        // The new ModuleOwner may read divisions but not the users list, which only administrators
        // may read.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "api/protected/users", token)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "api/protected/division", token)).StatusCode);
    }

    [Fact]
    public async Task UpdateUser_ChangesPasswordAndRoles()
    {
        string id = NewId().ToString();
        await Send(HttpMethod.Post, "api/protected/users", await Token(), Json(new { Username = "old", LearnerId = id, Password = "first", Roles = new[] { "ModuleOwner" } }));
        // The PUT finds the user by LearnerId and replaces the username, password and roles
        // together.
        var response = await Send(HttpMethod.Put, "api/protected/users", await Token(), Json(new { Username = "new", LearnerId = id, Password = "second", Roles = new[] { "Administrator" } }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The old password must now fail; since Login still answers OK, the failure shows as an
        // errorMessage property.
        Assert.True((await Login(id, "first")).TryGetProperty("errorMessage", out _));
        // Reading the users list with the new login proves that the Administrator role took
        // effect, not just the new password.
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "api/protected/users", await Token(id, "second"))).StatusCode);
        var user = UserOf(await List("api/protected/users", await Token()), id);
        Assert.Equal("new", user.GetProperty("Username").GetString());
        Assert.Equal(new[] { "Administrator" }, user.GetProperty("Roles").EnumerateArray().Select(x => x.GetString()));
    }

    [Fact]
    public async Task DeleteUser_RemovesTheUser()
    {
        string id = NewId().ToString();
        // An empty Roles list is accepted.
        await Send(HttpMethod.Post, "api/protected/users", await Token(), Json(new { Username = "gone", LearnerId = id, Password = "pw", Roles = new string[0] }));
        // Users are deleted by the learner id in the path, not by UserId.
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Delete, "api/protected/users/" + id, await Token())).StatusCode);
        Assert.True((await Login(id, "pw")).TryGetProperty("errorMessage", out _));
        Assert.DoesNotContain((await List("api/protected/users", await Token())).EnumerateArray(), x => x.GetProperty("LearnerId").GetString() == id);
    }

    [Fact]
    public async Task Divisions_UploadListAndDownloadTheirImages()
    {
        int first = NewId(), second = NewId();
        byte[] firstImage = Image(), secondImage = Image();
        var response = await Upload("api/protected/division", "divisions",
            new[] { new { DivisionId = first, DivisionName = "North" }, new { DivisionId = second, DivisionName = "South" } },
            new Dictionary<int, byte[]> { { first, firstImage }, { second, secondImage } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var divisions = await List("api/protected/division", await Token());
        Assert.Equal("North", Item(divisions, "DivisionId", first).GetProperty("DivisionName").GetString());
        // FileName holds a downloadable server path; comparing the bytes proves that each image
        // landed under its own division.
        Assert.Equal(firstImage, await Download(Item(divisions, "DivisionId", first).GetProperty("FileName").GetString()));
        Assert.Equal(secondImage, await Download(Item(divisions, "DivisionId", second).GetProperty("FileName").GetString()));
    }

    [Fact]
    public async Task Sliders_UploadListAndDownloadTheirImages()
    {
        int first = NewId(), second = NewId();
        byte[] firstImage = Image(), secondImage = Image();
        var response = await Upload("api/protected/slider", "sliders", new[] { new { SliderId = first }, new { SliderId = second } },
            new Dictionary<int, byte[]> { { first, firstImage }, { second, secondImage } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var sliders = await List("api/protected/slider", await Token());
        string path = Item(sliders, "SliderId", first).GetProperty("FilePath").GetString();
        // Slider images are served from the Uploads folder under the WebApi application.
        Assert.StartsWith("/WebApi/Uploads/", path);
        Assert.Equal(firstImage, await Download(path));
        Assert.Equal(secondImage, await Download(Item(sliders, "SliderId", second).GetProperty("FilePath").GetString()));

        // Re-posting a slider without an image part must keep its existing path and file.
        await Upload("api/protected/slider", "sliders", new[] { new { SliderId = first } }, new Dictionary<int, byte[]>());
        Assert.Equal(path, Item(await List("api/protected/slider", await Token()), "SliderId", first).GetProperty("FilePath").GetString());
        Assert.Equal(firstImage, await Download(path));
    }

    [Fact]
    public async Task Download_AnswersNotFoundForAnUnknownFile()
    {
        // This is relative to the base address, so it asks for /WebApi/Uploads/ plus a new GUID, a
        // file that cannot exist.
        Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync("Uploads/" + Guid.NewGuid() + ".png")).StatusCode);
    }

    [Fact]
    public async Task DivisionUpdate_KeepsTheImageWithoutAFileAndDeletesAReplacedOne()
    {
        int id = NewId();
        byte[] newImage = Image();
        await Upload("api/protected/division", "divisions", new[] { new { DivisionId = id, DivisionName = "Old" } }, new Dictionary<int, byte[]> { { id, Image() } });
        string oldPath = Item(await List("api/protected/division", await Token()), "DivisionId", id).GetProperty("FileName").GetString();

        // An update without an image part changes the name but keeps the old file name.
        await Upload("api/protected/division", "divisions", new[] { new { DivisionId = id, DivisionName = "Renamed" } }, new Dictionary<int, byte[]>());
        var renamed = Item(await List("api/protected/division", await Token()), "DivisionId", id);
        Assert.Equal("Renamed", renamed.GetProperty("DivisionName").GetString());
        Assert.Equal(oldPath, renamed.GetProperty("FileName").GetString());

        // DivisionName is left out entirely here, and the stored name must survive, so a missing
        // field must not overwrite the existing value.
        await Upload("api/protected/division", "divisions", new[] { new { DivisionId = id } }, new Dictionary<int, byte[]> { { id, newImage } });
        var replaced = Item(await List("api/protected/division", await Token()), "DivisionId", id);
        Assert.Equal("Renamed", replaced.GetProperty("DivisionName").GetString());
        Assert.Equal(newImage, await Download(replaced.GetProperty("FileName").GetString()));
        // The replaced file must be gone from disk; it is found by the file-name part of its old
        // path.
        Assert.False(File.Exists(Path.Combine(WebRoot, "Uploads", Path.GetFileName(oldPath))));
    }

    [Fact]
    public async Task Upload_RefusesAnythingButMultipart()
    {
        // A JSON body must get 415 Unsupported Media Type, even with a valid token.
        var response = await Send(HttpMethod.Post, "api/protected/division", await Token(), Json(new[] { new { DivisionId = 1 } }));
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, response.StatusCode);
    }

    [Fact]
    public async Task Divisions_AreStampedWhenCreatedAndModified()
    {
        int id = NewId();
        await Upload("api/protected/division", "divisions", new[] { new { DivisionId = id, DivisionName = "Stamped" } }, new Dictionary<int, byte[]>());
        // The division is matched on the Identifier column, and the stamps are read straight from
        // the table.
        var created = (DateTime)Scalar($"SELECT \"createdAt\" FROM dbo.\"Divisions\" WHERE \"Identifier\" = {id}");
        // On creation the two stamps are equal, and they must be recent, within five minutes of
        // the test's clock.
        Assert.Equal(created, (DateTime)Scalar($"SELECT \"lastModifiedAt\" FROM dbo.\"Divisions\" WHERE \"Identifier\" = {id}"));
        Assert.True(created > DateTime.Now.AddMinutes(-5));
        await Upload("api/protected/division", "divisions", new[] { new { DivisionId = id, DivisionName = "Restamped" } }, new Dictionary<int, byte[]>());
        Assert.Equal(created, (DateTime)Scalar($"SELECT \"createdAt\" FROM dbo.\"Divisions\" WHERE \"Identifier\" = {id}"));
        // A later update must leave createdAt alone and move lastModifiedAt past it.
        Assert.True((DateTime)Scalar($"SELECT \"lastModifiedAt\" FROM dbo.\"Divisions\" WHERE \"Identifier\" = {id}") > created);
    }
}
