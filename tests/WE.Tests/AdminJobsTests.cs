/*
 * Drives the site's Admin controller over HTTP as the seeded administrator and checks each answer,
 * both in JSON and, through a repository scope, in the database. Form, Body and Get post or fetch
 * /Admin actions and parse the JSON; Ok insists on result 1 and hands the element back so calls
 * can chain. NewFilial and NewUser create records and read their ids from the repositories, and
 * NewUser first points mail at the local sink, so each user's notice mails land as files that
 * MailsTo polls. One SoUpsSite fixture is shared by every test in the class, so each test makes
 * its own names with Unique and looks its rows up by them.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using RspServer;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.ValueObjects;
using WE.Domain.Interfaces.Repositories.Manager;
using Xunit;

namespace WE.Tests;

/// <summary>The site in the edition whose corporate data sync the Admin controller allows.</summary>
public sealed class SoUpsSite : WeDatabase
{
    /// <summary>
    /// The edition name passed to the shared database fixture; J29's CorporateDataSync calls run
    /// against this edition.
    /// </summary>
    public SoUpsSite() : base("SO UPS") { }
}

/// <summary>
/// Administration jobs J23-J34 over HTTP as the seeded administrator, with the directory (slapd),
/// the SMTP sink, the export file and the RSP stand-in.
/// </summary>
public class AdminJobsTests(SoUpsSite db) : IClassFixture<SoUpsSite>
{
    private const string Mails = "/var/tmp/we-mail/new";
    /// <summary>
    /// Id of the Ia data area as text, used as the default parent filial and as the filial of users
    /// that need no other.
    /// </summary>
    private static readonly string Ia = ReferenceKeys.DataArea.Ia.ToString();
    /// <summary>
    /// XML file beside the test assembly that the corporate sync settings take as their endpoint;
    /// J33 appends ".missing" to get a path that fails.
    /// </summary>
    private static readonly string Export = Path.Combine(AppContext.BaseDirectory, "Data", "cszup.xml");
    /// <summary>
    /// Client whose requests are signed in under the login "admin"; every Admin action below runs
    /// with that user's rights.
    /// </summary>
    private readonly HttpClient _client = db.Client("admin");

    /// <summary>
    /// Sends the pairs as a URL-encoded form; a key may repeat, as "ids" or "StartLoadingDayValues"
    /// do, to post several values under one name.
    /// </summary>
    private Task<JsonElement> Form(string action, params (string Key, string Value)[] fields) =>
        _client.PostAsync("/Admin/" + action, new FormUrlEncodedContent(fields.Select(f => KeyValuePair.Create(f.Key, f.Value)))).Json();

    private Task<JsonElement> Body(string action, object body) => _client.PostAsJsonAsync("/Admin/" + action, body).Json();

    private Task<JsonElement> Get(string actionAndQuery) => _client.GetAsync("/Admin/" + actionAndQuery).Json();

    /// <summary>
    /// Fails the test with the whole response as the message unless result is 1, and returns the
    /// response so the caller can read data or rows from it.
    /// </summary>
    private static JsonElement Ok(JsonElement response)
    {
        Assert.True(response.GetProperty("result").GetInt32() == 1, response.ToString());
        return response;
    }

    /// <summary>
    /// Appends a dash and 32 hex digits, then keeps the first 20 characters: "u" gives "u-" plus 18
    /// hex digits, "Филиал" keeps 13. A name of 19 characters or more keeps no hex digit.
    /// </summary>
    private static string Unique(string name) => $"{name}-{Guid.NewGuid():N}"[..20];

    /// <summary>
    /// Runs the query inside a fresh DI scope from the fixture and awaits it before the scope is
    /// disposed, so the repositories it resolves stay alive for the whole query.
    /// </summary>
    private async Task<T> Repos<T>(Func<IRepositoryManager, Task<T>> query)
    {
        await using var scope = db.Scope();
        return await query(scope.ServiceProvider.GetRequiredService<IRepositoryManager>());
    }

    /// <summary>
    /// Puts the SMTP settings back on the local plain sink; J32 switches on SSL, so calling this
    /// before mailing undoes whatever an earlier test left.
    /// </summary>
    private Task<JsonElement> ToSink() => Form("UpdateSmtpConfig", ("Host", "127.0.0.1"), ("Port", "2525"), ("From", "we@localhost"), ("UserName", "mailer"), ("Password", "smtp-pw"));

    /// <summary>
    /// New filials get Num 7 under the given parent or under Ia; the id is not taken from the
    /// response but looked up by name afterwards.
    /// </summary>
    private async Task<string> NewFilial(string name, string parent = null)
    {
        Ok(await Form("CreateFilial", ("Name", name), ("Num", "7"), ("FilialId", parent ?? Ia)));
        return (await Repos(r => r.FilialRepository.GetIdAsync(name))).ToString();
    }

    private async Task<(string Id, string Login)> NewUser(string filial, string name = "Тестов Тест")
    {
        var login = Unique("u").ToLower();
        Ok(await ToSink());
        Ok(await Form("CreateUser", ("Name", name), ("Login", login), ("Password", "pw"), ("Email", login + "@example.org"), ("FilialId", filial)));
        return ((await Repos(r => r.UserRepository.GetIdByLoginAsync(login))).ToString(), login);
    }

    /// <summary>
    /// User list filtered by search_param 3 with the login as search_data; callers expect the
    /// created user as the first row.
    /// </summary>
    private Task<JsonElement> UserRow(string login) =>
        Body("GetRecords", new { pageid = "user", page = 1, rows = 5, search_param = 3, search_data = login });

    /// <summary>
    /// Polls every 200 ms for up to 20 seconds until at least count files hold a "To:" line for the
    /// address. Each file is split at the first blank line into headers and body, and a body whose
    /// headers mention base64 is decoded as UTF-8. With count 0 the loop ends at once, so it
    /// reports only what is already there.
    /// </summary>
    private static async Task<string[]> MailsTo(string address, int count)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        string[] found;
        while ((found = Directory.EnumerateFiles(Mails).Where(f => File.ReadAllText(f).Contains("To: " + address)).ToArray()).Length < count && DateTime.UtcNow < deadline)
            await Task.Delay(200);
        return found.Select(f => File.ReadAllText(f).Split("\n\n", 2)).Select(m => m[0].Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(m[1])) : m[1].Trim()).ToArray();
    }

    /// <summary>The text of the file an action wrote to wwwroot/temp, which is then removed.</summary>
    private string TempFile(JsonElement saved)
    {
        // The action's data field holds the file name; the path is built under the test host's
        // content root, and Ok checks the action succeeded before the name is read.
        var path = Path.Combine(db.Factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "wwwroot", "temp", Ok(saved).GetProperty("data").GetString()!);
        var text = File.ReadAllText(path);
        // The file is removed once read, so repeated reports do not pile up in wwwroot/temp.
        File.Delete(path);
        return text;
    }

    [Fact]
    public async Task J23_UsersAreCreatedUpdatedGivenRolesAndDeletedWithMailNotices()
    {
        // Creates the user under Ia; this sends the first of the three mails counted at the end.
        var (id, login) = await NewUser(Ia);
        Ok(await Form("UpdateUser", ("Id", id), ("Name", "Тестов Пётр"), ("Login", login), ("Email", login + "@example.org"), ("FilialId", Ia), ("RoleValues", "4")));
        // Roles are posted as two values, 1 and 2; the check below expects exactly Listener |
        // Attestable, so the 4 set by UpdateUser is no longer there.
        Ok(await Form("UpdateUsersRoles", ("ids", id), ("roles", "1"), ("roles", "2")));

        var user = Ok(await Get($"GetRecord?pageid=user&id={id}")).GetProperty("data");
        Assert.Equal(("Тестов Пётр", (int)(Roles.Listener | Roles.Attestable)), (user.GetProperty("name").GetString(), user.GetProperty("roles").GetInt32()));
        Assert.Equal(id, Ok(await UserRow(login)).GetProperty("rows")[0].GetProperty("id").GetString());

        Ok(await Form("DeleteRecords?pageid=user", ("ids", id)));
        Assert.Equal(0, Ok(await UserRow(login)).GetProperty("records").GetInt32());
        // Waits for three messages to the user's address by the end of create, update and delete;
        // fewer after 20 seconds fails the count.
        Assert.Equal(3, (await MailsTo(login + "@example.org", 3)).Length);
    }

    [Fact]
    public async Task J24_SessionsOfTheChosenUsersEndButNotTheCallers()
    {
        var (id, login) = await NewUser(Ia);
        // One ticket valid for an hour is stored below under two keys, one for the new user and
        // one for admin, so both have an open session to end.
        var ticket = AuthenticationTicket.Serialize(new AuthenticationTicket(DateTime.UtcNow.AddHours(1), [1]));
        // The lambda returns 0 only because Repos needs a result type.
        await Repos(async r => { await r.UserRepository.UpdateTicketByLoginAsync(login, "user-key", ticket); await r.UserRepository.UpdateTicketByLoginAsync("admin", "admin-key", ticket); return 0; });
        var adminId = await Repos(r => r.UserRepository.GetIdByLoginAsync("admin"));

        // Asks to end the sessions of both the new user and the caller; the checks expect the
        // user's ticket gone and admin's, the caller's own, kept.
        Ok(await Form("LogonUsersSessions", ("ids", id), ("ids", adminId.ToString())));

        Assert.Null(await Repos(r => r.UserRepository.GetTicketByKeyAsync("user-key")));
        Assert.NotNull(await Repos(r => r.UserRepository.GetTicketByKeyAsync("admin-key")));
    }

    [Fact]
    public async Task J25_DirectoryUsersAreFoundAndTakeTheFilialOfTheirCompany()
    {
        var filial = await NewFilial("Head office");

        // Directory search by login part with search_param 2, sorted by winLogin ascending;
        // "petrov" matches both accounts, in that order.
        var found = Ok(await Body("GetRecords", new { pageid = "adsearch", page = 1, rows = 10, sidx = "winLogin", sord = "asc", search_param = 2, search_data = "petrov" }));
        Assert.Equal([@"we\petrov", @"we\petrovsky"], found.GetProperty("rows").EnumerateArray().Select(u => u.GetProperty("winLogin").GetString()));

        var petrov = Ok(await Get("GetUserFromAD?userName=petrov")).GetProperty("data");
        // Petrov's company is expected to resolve to the filial just created under that name,
        // while sidorova below falls back to Ia.
        Assert.Equal(("Petrov Petr", "petrov@we.local", filial), (petrov.GetProperty("name").GetString(), petrov.GetProperty("email").GetString(), petrov.GetProperty("filialId").GetString()));
        Assert.Equal(Ia, Ok(await Get("GetUserFromAD?userName=sidorova")).GetProperty("data").GetProperty("filialId").GetString());
    }

    [Fact]
    public async Task J26_FilialsFormANumberedTreeAndAreUpdatedReportedAndDeleted()
    {
        var parent = await NewFilial(Unique("Филиал"));
        // The child hangs under the new parent; the update then renumbers it to 3 while keeping
        // that parent.
        var child = await NewFilial(Unique("Участок"), parent);
        Ok(await Form("UpdateFilial", ("Id", child), ("Name", "Участок 2"), ("Num", "3"), ("City", "Псков"), ("FilialId", parent)));

        var tree = Ok(await Get("GetFilialTree")).GetProperty("rows").EnumerateArray().ToList();
        var ids = tree.Select(n => n.GetProperty("id").GetString()).ToList();
        var node = tree[ids.IndexOf(child)];
        // The child's full number joins the numbers down the tree, "1.7.3" at level 2 with the
        // parent numbered 7, and the tree lists the child right after its parent.
        Assert.Equal((parent, 2, "1.7.3", "Участок 2"), (node.GetProperty("parent").GetString(), node.GetProperty("level").GetInt32(), node.GetProperty("fullNum").GetString(), node.GetProperty("name").GetString()));
        Assert.Equal(ids.IndexOf(parent) + 1, ids.IndexOf(child));
        Assert.Equal("Псков", Ok(await Get($"GetRecord?pageid=filial&id={child}")).GetProperty("data").GetProperty("city").GetString());
        Assert.Contains("Участок 2", TempFile(await Body("SaveReport", new { pageid = "filial", format = ".xlsx" })));
        // With Num 7 the highest among these filials, the next number offered is 8.
        Assert.Equal(8, Ok(await Get("GetNextRecordNumber?pageid=filial")).GetProperty("data").GetInt32());

        // Both ids are posted; afterwards the child cannot be fetched (result 0) while the parent
        // still can.
        Ok(await Form("DeleteFilial", ("ids", child), ("ids", parent)));
        Assert.Equal(0, (await Get($"GetRecord?pageid=filial&id={child}")).GetProperty("result").GetInt32());
        Ok(await Get($"GetRecord?pageid=filial&id={parent}"));
    }

    [Fact]
    public async Task J27_PostsAndDepartmentsOfAFilialAreCreatedUpdatedListedAndDeleted()
    {
        var filial = await NewFilial(Unique("Отделение"));
        foreach (var (page, kind) in new[] { ("post", "Post"), ("department", "Department") })
        {
            // A first record numbered 1 makes the next offered number 2 within this filial.
            Ok(await Form("Create" + kind, ("Name", "Первое " + page), ("Num", "1"), ("FilialId", filial)));
            Assert.Equal(2, Ok(await Get($"GetNextRecordNumber?pageid={page}&filialid={filial}")).GetProperty("data").GetInt32());
            // GetRecordsKeyText lists the filial's records as key and text; the only one is the
            // record just created.
            var id = Ok(await Body("GetRecordsKeyText", new { pageid = page, filialid = filial })).GetProperty("data")[0].GetProperty("id").GetString();
            Ok(await Form("Update" + kind, ("Id", id), ("Name", "Второе " + page), ("Num", "5"), ("FilialId", filial)));

            var rows = Ok(await Body("GetRecords", new { pageid = page, page = 1, rows = 5, filialid = filial })).GetProperty("rows");
            Assert.Equal(("Второе " + page, 5), (rows[0].GetProperty("name").GetString(), rows[0].GetProperty("num").GetInt32()));
            // The saved report takes the same paging and filial filter as the list, and its text
            // must contain the renamed record.
            Assert.Contains("Второе " + page, TempFile(await Body("SaveReport", new { pageid = page, format = ".xlsx", page = 1, rows = 5, filialid = filial })));
            Ok(await Form($"DeleteRecords?pageid={page}", ("ids", id)));
            Assert.Equal(0, Ok(await Body("GetRecords", new { pageid = page, page = 1, rows = 5, filialid = filial })).GetProperty("records").GetInt32());
        }
    }

    [Fact]
    public async Task J28_FilledImportTemplatesCreateUsersPostsAndDepartmentsInTheFilial()
    {
        var filial = await NewFilial(Unique("Импорт"));
        var login = Unique("imp").ToLower();
        // Post and department files repeat one name with different case; the user row holds name,
        // login, e-mail, post in lower case, department and "ДА" for curator, separated by
        // semicolons.
        foreach (var (page, row) in new[] { ("post", "Оператор\r\nОператор"), ("department", "Служба связи\r\nслужба связи"), ("user", $"Импортов Иван;{login};{login}@example.org;оператор;Служба связи;ДА") })
        {
            // Only the template's first line, the column header, is kept, and the test row is
            // appended under it with CRLF endings.
            var header = TempFile(await Get($"DownloadImportTemplate?pageid={page}")).Split("\r\n")[0];
            var file = new ByteArrayContent(Encoding.UTF8.GetBytes($"{header}\r\n{row}\r\n"));
            // The multipart form names the page, the target filial and the CSV file, the three
            // parts ImportData reads here.
            Ok(await _client.PostAsync("/Admin/ImportData", new MultipartFormDataContent { { new StringContent(page), "pageid" }, { new StringContent(filial), "filialid" }, { file, "file", page + ".csv" } }).Json());
        }
        // A name repeated in the file makes one record.
        foreach (var page in new[] { "post", "department" })
            Assert.Equal(1, Ok(await Body("GetRecords", new { pageid = page, page = 1, rows = 5, sidx = "num", sord = "asc", filialid = filial })).GetProperty("rows").GetArrayLength());

        var user = Ok(await UserRow(login)).GetProperty("rows")[0];
        // The lower-case post from the file is expected to match the imported "Оператор", and "ДА"
        // to set departmentCurator true.
        Assert.Equal(("Импортов Иван", filial, "Оператор", "Служба связи", true), (user.GetProperty("name").GetString(), user.GetProperty("filialId").GetString(),
            user.GetProperty("postName").GetString(), user.GetProperty("departmentName").GetString(), user.GetProperty("departmentCurator").GetBoolean()));
        // The imported account's password is not its login.
        Assert.NotEqual(login, Ok(await Get($"GetRecord?pageid=user&id={user.GetProperty("id").GetString()}")).GetProperty("data").GetProperty("password").GetString());
    }

    [Fact]
    public async Task J29_CorporateSyncLinksTheFilialItsPostsDepartmentsAndUsers()
    {
        // Points the corporate sync at the local XML export, so the four sync calls below read
        // that file.
        Ok(await Form("UpdateCsZupConfig", ("Endpoint", Export), ("UserName", "zup"), ("Password", "zup-pw")));
        var filial = await NewFilial("северный филиал");
        Ok(await Form("CreatePost", ("Name", "инженер"), ("Num", "1"), ("FilialId", filial)));
        Ok(await Form("CreateDepartment", ("Name", "Отдел релейной защиты"), ("FilialId", filial)));
        // Two users in the filial; the first is expected to gain usr-0001 and the second usr-0003
        // after the sync.
        var (_, login) = await NewUser(filial, "Петрова Иванова Анна Сергеевна");
        var (_, newcomer) = await NewUser(filial, "Кузнецов Илья Андреевич");

        // Runs the filial, post, department and user syncs in this order for the one filial.
        foreach (var page in new[] { "filial", "post", "department", "user" })
            Ok(await Form("CorporateDataSync", ("pageId", page), ("filialId", filial)));

        var record = Ok(await Get($"GetRecord?pageid=filial&id={filial}")).GetProperty("data");
        // The sync fixes the filial's name to a capital first letter and gives it the global id
        // found in the export.
        Assert.Equal(("Северный филиал", "fil-0002"), (record.GetProperty("name").GetString(), record.GetProperty("globalId").GetString()));
        var posts = Ok(await Body("GetRecords", new { pageid = "post", page = 1, rows = 5, sidx = "num", sord = "asc", filialid = filial })).GetProperty("rows");
        // Posts are sorted here by global id, since the list is ordered by num; the existing
        // "инженер" is renamed and two more posts are added.
        Assert.Equal([("Инженер", "post-0001"), ("Диспетчер", "post-0002"), ("Электромонтёр", "post-0003")], posts.EnumerateArray().Select(p => (p.GetProperty("name").GetString(), p.GetProperty("globalId").GetString())).OrderBy(p => p.Item2));
        var user = Ok(await UserRow(login)).GetProperty("rows")[0];
        Assert.Equal(("usr-0001", "Диспетчер", "Отдел релейной защиты"), (user.GetProperty("globalId").GetString(), user.GetProperty("postName").GetString(), user.GetProperty("departmentName").GetString()));
        user = Ok(await UserRow(newcomer)).GetProperty("rows")[0];
        Assert.Equal(("usr-0003", "Электромонтёр", "Служба подстанций"), (user.GetProperty("globalId").GetString(), user.GetProperty("postName").GetString(), user.GetProperty("departmentName").GetString()));
    }

    [Fact]
    public async Task J30_ApiKeysAreCreatedUpdatedAndDeleted()
    {
        var name = Unique("key");
        Ok(await Form("CreateWebExpConfig", ("Name", name), ("SecretKey", "s1")));
        // Keys are found by their unique name among up to 100 rows; Single fails if that name
        // appears twice or not at all.
        var key = Ok(await Body("GetRecords", new { pageid = "webexpconfig", page = 1, rows = 100 })).GetProperty("rows").EnumerateArray().Single(k => k.GetProperty("name").GetString() == name).GetProperty("id").GetString();
        Ok(await Form("UpdateWebExpConfig", ("Id", key), ("Name", name + "2"), ("SecretKey", "s2")));
        var updated = Ok(await Get($"GetRecord?pageid=webexpconfig&id={key}")).GetProperty("data");
        Assert.Equal((name + "2", "s2"), (updated.GetProperty("name").GetString(), updated.GetProperty("secretKey").GetString()));
        Ok(await Form("DeleteRecords?pageid=webexpconfig", ("ids", key)));
        // After deletion the record lookup answers result 0 rather than an empty record.
        Assert.Equal(0, (await Get($"GetRecord?pageid=webexpconfig&id={key}")).GetProperty("result").GetInt32());
    }

    [Fact]
    public async Task J31_DebConfigurationsAreCreatedUpdatedAndDeleted()
    {
        // A unique host keeps the endpoint distinct, so the lookup below finds exactly this
        // configuration.
        var endpoint = $"http://{Unique("deb")}/api";
        Ok(await Form("CreateDebConfig", ("Endpoint", endpoint), ("Parameters", "a=1"), ("UserName", "deb"), ("Password", "p1"), ("SynchroTime", "05:00"), ("StartLoadingDayValues", "2"), ("FilialId", Ia)));
        var deb = Ok(await Body("GetRecords", new { pageid = "debconfig", page = 1, rows = 100 })).GetProperty("rows").EnumerateArray().Single(k => k.GetProperty("endpoint").GetString() == endpoint).GetProperty("id").GetString();
        // Two values under StartLoadingDayValues, 1 and 4, are saved as one number: 1 + 4 = 5, as
        // checked below; J34 gets 65 from 1 and 64 the same way.
        Ok(await Form("UpdateDebConfig", ("Id", deb), ("Endpoint", endpoint), ("Parameters", "b=2"), ("UserName", "deb"), ("Password", "p2"), ("SynchroTime", "06:00"), ("StartLoadingDayValues", "1"), ("StartLoadingDayValues", "4"), ("FilialId", Ia)));
        var config = Ok(await Get($"GetRecord?pageid=debconfig&id={deb}")).GetProperty("data");
        Assert.Equal(("b=2", "p2", 5), (config.GetProperty("parameters").GetString(), config.GetProperty("password").GetString(), config.GetProperty("startLoadingDays").GetInt32()));
        Ok(await Form("DeleteRecords?pageid=debconfig", ("ids", deb)));
        Assert.Equal(0, (await Get($"GetRecord?pageid=debconfig&id={deb}")).GetProperty("result").GetInt32());
    }

    [Fact]
    public async Task J32_AlertTemplateShapesTheNoticeAndTheMailTestReachesTheSink()
    {
        // Takes the first template whose name matches the search with search_param 1.
        var template = Ok(await Body("GetRecords", new { pageid = "alerttemplate", page = 1, rows = 5, search_param = 1, search_data = "регистрация" })).GetProperty("rows")[0].GetProperty("id").GetString();
        Ok(await Form("UpdateAlertTemplate", ("Id", template), ("UserTemplate", "Привет, #fio! Ваш филиал: #filial.")));
        Assert.Equal("Привет, #fio! Ваш филиал: #filial.", Ok(await Get($"GetRecord?pageid=alerttemplate&id={template}")).GetProperty("data").GetProperty("userTemplate").GetString());

        var (_, login) = await NewUser(Ia, "Шаблонов Олег");
        // #fio expands to the user's name followed by the login in brackets, and #filial to the
        // name of Ia.
        Assert.Contains($"Привет, Шаблонов Олег ({login})! Ваш филиал: Исполнительный аппарат.", await MailsTo(login + "@example.org", 1));
        // With SSL asked for, a sink that offers none gets no mail in plain text.
        var secure = Unique("ssl").ToLower() + "@example.org";
        // Without UserName and Password, with EnableSsl set, the test mail is still reported as
        // success, yet the sink should get nothing for this address.
        Ok(await Form("UpdateSmtpConfig", ("Host", "127.0.0.1"), ("Port", "2525"), ("From", "we@localhost"), ("EnableSsl", "true")));
        Ok(await Get($"MailTesting?EmailTo={secure}"));
        // The sink settings come back before the second test mail, which must arrive.
        Ok(await ToSink());
        var address = Unique("test").ToLower() + "@example.org";
        Ok(await Get($"MailTesting?EmailTo={address}"));
        Assert.Equal(["Hello, world!!!"], await MailsTo(address, 1));
        // Runs after the wait for the second address, so a mail to the SSL address sent before it
        // would already be in the folder.
        Assert.Empty(await MailsTo(secure, 0));
    }

    [Fact]
    public async Task J33_LogsAreListedSuggestedReportedDeletedAndCleared()
    {
        // Writes a session row for admin so the log is not empty before the listing.
        await Repos(r => r.SessionLogRepository.UpdateAsync("admin", "Администратор ИА", "::1"));
        Assert.Contains("admin", Ok(await Body("GetAutocompleteRecords", new { pageid = "session", search_param = 1, search_data = "adm" })).GetProperty("data").EnumerateArray().Select(s => s.GetString()));
        var sessions = Ok(await Body("GetRecords", new { pageid = "session", page = 1, rows = 100 })).GetProperty("rows");
        // The PDF export writes the registered rows as text lines, so the report file can be
        // searched for the login.
        Assert.Contains("admin", TempFile(await Body("SaveReport", new { pageid = "session", format = ".pdf", page = 1, rows = 100 })));
        Ok(await Form("DeleteRecords?pageid=session", ("ids", sessions[0].GetProperty("id").GetString())));
        // Removing one row leaves the total one less than the count read before.
        Assert.Equal(sessions.GetArrayLength() - 1, Ok(await Body("GetRecords", new { pageid = "session", page = 1, rows = 100 })).GetProperty("records").GetInt32());

        // A path that does not exist makes the next connection test fail with result 0 and leave
        // an error in the interaction and system logs.
        Ok(await Form("UpdateCsZupConfig", ("Endpoint", Export + ".missing")));
        Assert.Equal(0, (await Get("TestZupApiSettings")).GetProperty("result").GetInt32());
        Assert.Equal("Ошибка", Ok(await Body("GetRecords", new { pageid = "interaction", page = 1, rows = 1 })).GetProperty("rows")[0].GetProperty("interactionResult").GetString());
        Assert.NotEqual(0, Ok(await Body("GetRecords", new { pageid = "systemlog", page = 1, rows = 1, search_param = 3, search_data = "ЗУП" })).GetProperty("records").GetInt32());
        foreach (var log in new[] { "session", "systemlog", "interaction" })
        {
            // Each log is cleared in turn and must then list no records.
            Ok(await Form($"ClearLog?pageid={log}"));
            Assert.Equal(0, Ok(await Body("GetRecords", new { pageid = log, page = 1, rows = 1 })).GetProperty("records").GetInt32());
        }
    }

    [Fact]
    public async Task J34_SettingsAnswerWhatWasLastSavedAndTheConnectionsAreTested()
    {
        // The RSP server is started in process on a free port (port 0) with its own store folder;
        // Urls gives the address it really bound.
        var store = Directory.CreateTempSubdirectory("rsp").FullName;
        await using var rsp = RspServerApp.Build(["--urls", "http://127.0.0.1:0", "--Store", store]);
        await rsp.StartAsync();
        // Each row holds the save action, the GetSettings actid, the fields to post, and one
        // property with the value it must come back with.
        var saved = new (string Action, string Actid, (string, string)[] Fields, string Property, string Value)[]
        {
            ("UpdateGeneralSettings", "general", [("SoftwareName", "Учебный центр"), ("SoftwareShortName", "УЦ"), ("Announcement", "Новости"), ("AnnouncementSpeed", "5")], "softwareName", "Учебный центр"),
            ("UpdateStorageSettings", "storage", [("SystemLogStorageTime", "61"), ("InteractionLogStorageTime", "16"), ("SessionLogStorageTime", "31"), ("TempFilesStorageTime", "11"),
                ("NotificationStorageTime", "32"), ("ProtocolStorageTime", "91"), ("RemoveContentStorageTime", "2")], "protocolStorageTime", "91"),
            ("UpdateQuestionOnUpdatingAlertSettings", "question", [("RemindAboutNeedUpdateQuestion", "7"), ("DeadlineForUpdatingQuestion", "8"), ("QuestionOnUpdateAutoReportDay", "5")], "questionOnUpdateAutoReportDay", "5"),
            ("UpdateRspConfig", "rsp", [("Endpoint", rsp.Urls.First() + "/rsp.asmx"), ("UserName", "rsp"), ("Password", "rsp-pw"), ("SynchroTime", "02:00")], "password", "rsp-pw"),
            ("UpdateCsZupConfig", "cszup", [("Endpoint", Export), ("UserName", "zup"), ("Password", "zup-pw"), ("StartLoadingDayValues", "1"), ("StartLoadingDayValues", "64")], "startLoadingDays", "65"),
            ("UpdateDirectoryServiceSettings", "directoryservice", [("UserName", "dir"), ("Password", "dir-pw"), ("SynchroTime", "04:00")], "synchroTime", "04:00"),
            ("UpdateSmtpConfig", "email", [("Host", "127.0.0.1"), ("Port", "2525"), ("From", "we@localhost"), ("UserName", "mailer"), ("Password", "smtp-pw")], "port", "2525"),
        };
        foreach (var (action, actid, fields, property, value) in saved)
        {
            Ok(await Form(action, fields));
            // ToString turns numbers and strings alike into text, so "91" and "2525" compare with
            // numeric properties.
            Assert.Equal(value, Ok(await Get($"GetSettings?actid={actid}")).GetProperty("data").GetProperty(property).ToString());
        }
        var licence = await Get("GetSettings?actid=license");
        // The licence look-up finds no licence here, so this section answers result 0 with that
        // message.
        Assert.Equal((0, "Лицензионный файл отсутствует или имеет недопустимый формат"), (licence.GetProperty("result").GetInt32(), licence.GetProperty("message").GetString()));

        var stored = await Repos(r => r.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.RSP));
        // The RSP password is not stored as its plain UTF-8 bytes, but the DES helper turns it
        // back into the value posted.
        Assert.NotEqual(Encoding.UTF8.GetBytes("rsp-pw"), stored!.Password);
        Assert.Equal("rsp-pw", WE.Common.Security.DES.Decrypt(stored.Password));
        Ok(await Get("TestZupApiSettings"));
        // The RSP test calls the server started above through the endpoint saved in the table.
        Ok(await Get("TestRspApiSettings"));
        // The server stops and its store folder is removed once every check has passed.
        await rsp.StopAsync();
        Directory.Delete(store, true);
    }

    [Fact]
    public async Task MistakesTheCodeChecksForComeBackAsErrors()
    {
        // A one-character search term is refused before any directory search, with result 0 and
        // the message checked here.
        var shortSearch = await Body("GetRecords", new { pageid = "adsearch", page = 1, rows = 10, search_data = "p" });
        Assert.Equal((0, "Поисковый запрос должен содержать минимум 2 символа"), (shortSearch.GetProperty("result").GetInt32(), shortSearch.GetProperty("message").GetString()));
        // An empty login makes the model count as incomplete, and CreateUser answers result 0.
        var noLogin = await Form("CreateUser", ("Name", "Без логина"), ("Login", ""), ("FilialId", Ia));
        Assert.Equal((0, "Полученная модель пуста или некорректно заданы обязательные поля"), (noLogin.GetProperty("result").GetInt32(), noLogin.GetProperty("message").GetString()));
    }
}
