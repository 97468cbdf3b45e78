/*
 * Exercises the site's own jobs on one WeDatabase fixture shared by the class. Seed writes rows
 * through a scoped context and saves them; RunBackground finds a registered hosted service and
 * awaits its non-public DoWork once, so a background pass runs on demand rather than on its
 * schedule. Clients made by login stand for signed-in users, and a bare factory client stands for
 * a caller with no identity. Each test reads its results back in a new scope after the call or the
 * pass.
 */
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Services.Contracts.Settings;
using WE.Services.Interfaces.Business.Manager;
using WE.Site.Backgrounds;
using Xunit;

namespace WE.Tests;

/// <summary>
/// J1–J5 and J35–J38: the site's own jobs, through the program as it starts.
/// </summary>
public class SiteJobsTests : IClassFixture<WeDatabase>
{
    private readonly WeDatabase _db;

    public SiteJobsTests(WeDatabase db) => _db = db;

    /// <summary>
    /// Runs add on a fresh context and saves once afterwards; add may also save earlier itself, as
    /// J38 does, and whatever it returns is passed back.
    /// </summary>
    private async Task<T> Seed<T>(Func<WeContext, T> add)
    {
        await using var scope = _db.Scope();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        var result = add(ctx);
        await ctx.SaveChangesAsync();
        return result;
    }

    /// <summary>
    /// Runs one pass of a background service without waiting for its timer.
    /// </summary>
    private async Task RunBackground<T>() where T : IHostedService
    {
        // Single throws unless exactly one hosted service of that type is registered.
        var service = _db.Factory.Services.GetServices<IHostedService>().OfType<T>().Single();
        // DoWork must be a parameterless instance method returning a Task; if it is not found, the
        // null-forgiving operator lets the call throw instead of skipping the pass.
        await (Task)typeof(T).GetMethod("DoWork", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(service, null)!;
    }

    [Fact]
    public async Task J1_HomeForAProfileRegistrationForAnUnknownLogin()
    {
        // The home page for a known profile shows its login and the role choice.
        var home = await _db.Client("admin").GetStringAsync("/Home/Index");
        Assert.Contains("<span id=\"user-login\">admin</span>", home);
        Assert.Contains("name='roleValues'", home);

        // An unknown login gets the registration form instead; a client with no identity is
        // refused with 401.
        Assert.Contains("id=\"registration\"", await _db.Client("we\\nobody").GetStringAsync("/Home/Index"));
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await _db.Factory.CreateClient().GetAsync("/Home/Index")).StatusCode);
    }

    [Fact]
    public async Task J2_EnumListsForTheForms()
    {
        // Role value 16 must be listed with the text "Администратор".
        var roles = await _db.Client("admin").GetAsync("/Home/GetEnums?name=roles").Json();
        Assert.Equal("Администратор", roles.GetProperty("data").EnumerateArray().Single(m => m.GetProperty("id").GetInt32() == 16).GetProperty("text").GetString());
        // An unknown enum name gives result 0 rather than an empty list.
        Assert.Equal(0, (await _db.Client("admin").GetAsync("/Home/GetEnums?name=nothing").Json()).GetProperty("result").GetInt32());
    }

    [Fact]
    public async Task J3_UpdateNotesAreTheLinesOfWeInfo()
    {
        // The update notes must equal the lines of we.info in the content root, in the same order.
        var lines = File.ReadAllLines(Path.Combine(_db.Factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "we.info"));
        var info = await _db.Client("admin").GetAsync("/Home/GetWhatNewInfo").Json();
        Assert.Equal(lines, info.GetProperty("data").EnumerateArray().Select(m => m.GetString()));
    }

    [Fact]
    public async Task J4_NewsFeedShowsTheUsersAlertsOfTheWeek()
    {
        // Two alerts for admin: one current, one dated 30 days back.
        await Seed(ctx =>
        {
            var admin = ctx.Set<User>().Single(u => u.Login == "admin");
            ctx.Add(new UserAlert(NotificationCategory.SectionUpdate, NotificationEvent.SectionAdd, "раздел «Нормативы» создан", admin.Id, ReferenceKeys.DataArea.Ia, "tester"));
            var old = new UserAlert(NotificationCategory.SectionUpdate, NotificationEvent.SectionAdd, "давнее", admin.Id, ReferenceKeys.DataArea.Ia, "tester");
            old.DateOfChange = DateTime.UtcNow.AddDays(-30);
            return ctx.Add(old);
        });

        // search_data "норматив" must match the lowercase form inside "Нормативы".
        var news = await _db.Client("admin").PostAsJsonAsync("/Home/GetNews", new { search_param = 0, search_data = "норматив" }).Json();
        // Alerts are grouped under several data entries, so they are flattened before counting.
        var alerts = news.GetProperty("data").EnumerateArray().SelectMany(d => d.GetProperty("alerts").EnumerateArray()).ToList();
        Assert.Equal("раздел «Нормативы» создан", Assert.Single(alerts).GetProperty("message").GetString());
    }

    [Fact]
    public async Task J5_PublicLibraryShowsOnlyPublicSectionsAndDocuments()
    {
        // The open section holds one public document and one flagged with true; the closed section
        // holds one more document.
        var sectionId = await Seed(ctx =>
        {
            var open = new Section(1, "Открытый раздел", false, null, ReferenceKeys.DataArea.Ia, "tester");
            var closed = new Section(2, "Закрытый раздел", true, null, ReferenceKeys.DataArea.Ia, "tester");
            ctx.AddRange(open, closed,
                new Document(1, "Инструкция по охране труда", open.Id, null, null, null, null, false, null, "tester"),
                new Document(2, "Служебный документ", open.Id, null, null, null, null, true, null, "tester"),
                new Document(3, "Документ закрытого раздела", closed.Id, null, null, null, null, false, null, "tester"));
            return open.Id;
        });
        // A reader who is not in the seeded users makes these calls.
        var client = _db.Client("we\\reader");

        // Only the open section appears in the public tree.
        var tree = await client.GetAsync("/Library/GetPublicSectionTree").Json();
        Assert.Equal(new[] { "Открытый раздел" }, tree.GetProperty("rows").EnumerateArray().Select(m => m.GetProperty("name").GetString()));

        var documents = await client.PostAsJsonAsync("/Library/GetPublicDocuments", new { pageid = "catalog", sectionid = sectionId, page = 1, rows = 10 }).Json();
        // Of the open section's two documents, only the one not flagged is counted.
        Assert.Equal(1, documents.GetProperty("records").GetInt32());
        Assert.Equal("Инструкция по охране труда", documents.GetProperty("rows")[0].GetProperty("name").GetString());

        // "документ" occurs only in the names of the two hidden documents, so the search must
        // return nothing.
        var names = await client.PostAsJsonAsync("/Library/GetAutocompleteRecords", new { pageid = "gsearch", search_data = "документ", page = 1, rows = 10 }).Json();
        Assert.Empty(names.GetProperty("data").EnumerateArray());
    }

    [Fact]
    public async Task J35_ExternalApiAnswersOnlyToAKnownKey()
    {
        // The API setting is created through the service, and the scope is disposed before any
        // request.
        await using (var scope = _db.Scope())
            await scope.ServiceProvider.GetRequiredService<IServiceManager>().ApiSettingService
                .CreateAsync(new AssemblyGlobalConfigDto { Name = "ДЭБ", SecretKey = "k-35" }, "admin");
        // The API client carries no login identity; only the header identifies it.
        var client = _db.Factory.CreateClient();
        var task = Guid.NewGuid();

        client.DefaultRequestHeaders.Add("clientSecret", "k-35");
        // The taskId sent is echoed back, and the filials list must contain the named one.
        var filials = await client.PostAsJsonAsync("/api/v1.0/getfilials", new { taskId = task }).Json();
        Assert.Equal(task, filials.GetProperty("taskId").GetGuid());
        Assert.Contains("Исполнительный аппарат", filials.GetProperty("data").EnumerateArray().Select(m => m.GetProperty("name").GetString()));

        // The header is removed before the wrong value is added, so only one value is sent.
        client.DefaultRequestHeaders.Remove("clientSecret");
        client.DefaultRequestHeaders.Add("clientSecret", "wrong");
        // A wrong key gives result 0.
        Assert.Equal(0, (await client.PostAsJsonAsync("/api/v1.0/test", new { taskId = Guid.NewGuid() }).Json()).GetProperty("result").GetInt32());
    }

    [Fact]
    public async Task J36_NightlyCleanUpRemovesOnlyWhatIsPastItsStorageTime()
    {
        // One log is backdated ten years and one is left current; only the old one may be removed.
        var (old, recent) = await Seed(ctx =>
        {
            var o = new SystemLog("test", "test", "INFO", "old", "", "tester") { DateOfChange = DateTime.UtcNow.AddYears(-10) };
            var r = new SystemLog("test", "test", "INFO", "recent", "", "tester");
            ctx.AddRange(o, r);
            return (o.Id, r.Id);
        });
        // A file in wwwroot/temp with a creation time ten years back is also placed there before
        // the pass.
        var temp = Path.Combine(_db.Factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "temp", $"{Guid.NewGuid()}.txt");
        File.WriteAllText(temp, "old");
        File.SetCreationTimeUtc(temp, DateTime.UtcNow.AddYears(-10));

        await RunBackground<ClearBackgroundService>();

        await using var scope = _db.Scope();
        var logs = scope.ServiceProvider.GetRequiredService<WeContext>().Set<SystemLog>();
        // After the pass, the old log is gone and the recent one is kept.
        Assert.False(logs.Any(m => m.Id == old));
        Assert.True(logs.Any(m => m.Id == recent));
    }

    [Fact]
    public async Task J37_WithoutALicenceEveryStoredTicketIsRemoved()
    {
        // A ticket is stored on the admin user before the ping pass.
        await Seed(ctx => ctx.Set<User>().Single(u => u.Login == "admin").Ticket = new byte[] { 1, 2, 3 });

        await RunBackground<PingBackgroundService>();

        await using var scope = _db.Scope();
        // The pass must leave the admin's ticket null.
        Assert.Null(scope.ServiceProvider.GetRequiredService<WeContext>().Set<User>().Single(u => u.Login == "admin").Ticket);
    }

    [Fact]
    public async Task J38_MembersAreToldThatTheirTrainingEnds()
    {
        // Two groups share one programme whose assignment ends three days from today; only one of
        // them has a member.
        var learner = await Seed(ctx =>
        {
            var regulation = new TestingRegulation(1, "regulation", false, EvaluationSystem.FourPointSystem, AssessmentType.CreditFail, 30, 1, null, false,
                90, 75, 60, false, false, true, false, false, RspControlType.NotSet, ControlRecordingType.None, ReferenceKeys.DataArea.Ia, "tester");
            var program = new Domain.Core.Entities.Program(1, "program", regulation.Id, false, false, true, true, 0, 0, 0, ReferenceKeys.DataArea.Ia, null, "tester");
            var user = new User(70, "Слушатель", "we\\learner", null, null, Roles.Listener, ReferenceKeys.DataArea.Ia, null, false, null, "tester");
            var empty = new Group(2, "Без участников", 3, ReferenceKeys.DataArea.Ia, "tester");
            var group = new Group(1, "Аттестация", 3, ReferenceKeys.DataArea.Ia, "tester");
            foreach (var due in new[] { empty, group })
                due.Programs.Add(new GroupProgram(program.Id, due.Id, DateTime.UtcNow.AddDays(-10), DateTime.UtcNow.Date.AddDays(3), CourseAssignment.Remote, "tester"));
            group.Members.Add(new GroupMember(user.Id, group.Id, "tester"));
            // the due group with no members is stored, and so read, first
            ctx.AddRange(regulation, program, empty);
            // This first save writes the memberless group before the other, as the existing note
            // requires; Seed's own save then writes the user and the member group.
            ctx.SaveChanges();
            ctx.AddRange(user, group);
            return user.Id;
        });

        // One alert pass over the groups whose training is about to end.
        await RunBackground<AlertBackgroundService>();

        await using var scope = _db.Scope();
        // Single: the learner must get exactly one alert, and the memberless group adds none.
        var alert = scope.ServiceProvider.GetRequiredService<WeContext>().Set<UserAlert>().Single(a => a.UserId == learner);
        Assert.Equal(NotificationEvent.CompletionTrainingTime, alert.Event);
        // The message must name the member's group.
        Assert.Contains("Аттестация", alert.Message);
    }
}
