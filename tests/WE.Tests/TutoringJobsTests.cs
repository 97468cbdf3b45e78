/*
 * Drives the tutor's jobs end to end over HTTP on the shared JobsSite fixture, signed in as
 * "tutor", and checks the results both in the JSON replies and in the database rows the fixture
 * reads back. Lists, autocomplete and reports are posted as JSON bodies, and edits are posted as
 * forms. Every reply goes through Json, which fails the test on any non-success status. Several
 * tests build on records the fixture exposes (site.GroupId, ProgramId, LearnerId, TutorId) and on
 * its helpers that make the learner train and take tests. Because the site is shared, mail and
 * alert checks compare against counts read just before the action.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using RspServer;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The tutor's jobs J15–J22 over HTTP (Tutoring as a tutor), on what the learner did through
/// Training and Testing.
/// </summary>
public class TutoringJobsTests(JobsSite site) : IClassFixture<JobsSite>
{
    /// <summary>
    /// Made from the fixture's client for the login "tutor"; every request in this class runs as
    /// that user.
    /// </summary>
    private readonly HttpClient _tutor = site.Client("tutor");

    /// <summary>
    /// Posts the body as JSON to the named Tutoring action and returns the parsed reply; used for
    /// lists, autocomplete and reports.
    /// </summary>
    private Task<JsonElement> Records(string action, object body) => _tutor.PostAsJsonAsync($"/Tutoring/{action}", body).Json();

    private async Task<Guid> CreateGroupAsync(string name)
    {
        // CreateGroup replies with result 1 on success but returns no id, so the group is looked
        // up by name. Single only works because each test gives its group a name no other test
        // uses.
        Assert.Equal(1, (await _tutor.PostAsync("/Tutoring/CreateGroup", JobsSite.Form(("Num", 9), ("Name", name), ("FilialId", ReferenceKeys.DataArea.Ia))).Json()).GetProperty("result").GetInt32());
        return site.Rows<Group>(g => g.Name == name).Single().Id;
    }

    /// <summary>
    /// One endpoint deletes every kind of record; pageid selects the kind and ids holds the record
    /// to remove.
    /// </summary>
    private Task<JsonElement> DeleteAsync(string page, Guid id) => _tutor.PostAsync("/Tutoring/DeleteReferenceRecords", JobsSite.Form(("pageid", page), ("ids", id))).Json();

    /// <summary>
    /// SaveReport returns only a file name; the file lies in the site's temp folder and is read
    /// back as text.
    /// </summary>
    private string Report(string name) => File.ReadAllText(Path.Combine(site.Temp, name));

    [Fact]
    public async Task J15_CertificationProgrammesAreMadeChangedCopiedAndDeleted()
    {
        // The next free number is the highest Num among Ia's groups plus one; if the highest is 9,
        // the reply is 10.
        var next = (await _tutor.GetAsync($"/Tutoring/GetNextRecordNumber?pageid=group&filialid={ReferenceKeys.DataArea.Ia}").Json()).GetProperty("data").GetInt32();
        Assert.Equal(site.Rows<Group>(g => g.FilialId == ReferenceKeys.DataArea.Ia).Max(g => g.Num) + 1, next);

        var id = await CreateGroupAsync("Новая");
        await _tutor.PostAsync("/Tutoring/UpdateGroup", JobsSite.Form(("Id", id), ("Num", 9), ("Name", "Изменённая"), ("FilialId", ReferenceKeys.DataArea.Ia), ("AlertAboutEnd", 3))).Json();
        // UpdateGroup changes both the name and AlertAboutEnd, and both are checked in the stored
        // row.
        Assert.Equal(("Изменённая", 3), (site.Rows<Group>(g => g.Id == id).Single().Name, site.Rows<Group>(g => g.Id == id).Single().AlertAboutEnd));
        Assert.Equal("Изменённая", (await _tutor.GetAsync($"/Tutoring/GetRecord?pageid=group&id={id}").Json()).GetProperty("data").GetProperty("name").GetString());
        Assert.Contains("Изменённая", (await Records("GetRecords", new { pageid = "group", page = 1, rows = 50 })).GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("name").GetString()));
        // The lowercase search "измен" finds "Изменённая" and nothing else, so the match ignores
        // case and no other group in the shared site contains that text.
        Assert.Equal(["Изменённая"], (await Records("GetAutocompleteRecords", new { pageid = "group", search_data = "измен" })).GetProperty("data").EnumerateArray().Select(x => x.GetString()));

        // Copying the fixture's group is expected to carry over exactly its one programme and its
        // one member, the learner.
        await _tutor.PostAsync("/Tutoring/CopyGroup", JobsSite.Form(("Id", site.GroupId), ("Num", 10), ("Name", "Копия"), ("FilialId", ReferenceKeys.DataArea.Ia))).Json();
        var copy = site.Rows<Group>(g => g.Name == "Копия").Single().Id;
        Assert.Equal([site.ProgramId], site.Rows<GroupProgram>(p => p.GroupId == copy).Select(p => p.ProgramId));
        Assert.Equal([site.LearnerId], site.Rows<GroupMember>(m => m.GroupId == copy).Select(m => m.UserId));

        await DeleteAsync("group", id);
        Assert.Empty(site.Rows<Group>(g => g.Id == id));
    }

    [Fact]
    public async Task J16_CoursesOfAProgrammeAreAddedChangedAndRemoved()
    {
        var group = await CreateGroupAsync("С курсом");
        // Dates go as form strings and the training form as the enum's integer value.
        await _tutor.PostAsync("/Tutoring/CreateGroupProgram", JobsSite.Form(("GroupId", group), ("ProgramId", site.ProgramId), ("StartDate", "2030-01-10"),
            ("EndDate", "2030-02-10"), ("TrainingForm", (int)CourseAssignment.FullTime))).Json();
        var row = (await Records("GetRecords", new { pageid = "groupprogram", page = 1, rows = 10, groupid = group })).GetProperty("rows").EnumerateArray().Single();
        var id = row.GetProperty("id").GetGuid();
        // The list row also gives the programme's name and its regulation's name, neither of which
        // was sent in the request.
        Assert.Equal(("Курс", "Регламент"), (row.GetProperty("programName").GetString(), row.GetProperty("testingRegulationName").GetString()));
        Assert.Equal(["Курс"], (await Records("GetAutocompleteRecords", new { pageid = "groupprogram", search_data = "кур", groupid = group })).GetProperty("data").EnumerateArray().Select(x => x.GetString()));

        await _tutor.PostAsync("/Tutoring/UpdateGroupProgram", JobsSite.Form(("Id", id), ("GroupId", group), ("ProgramId", site.ProgramId), ("StartDate", "2030-01-10"),
            ("EndDate", "2030-03-10"), ("TrainingForm", (int)CourseAssignment.Competition))).Json();
        Assert.Equal((int)CourseAssignment.Competition, (await _tutor.GetAsync($"/Tutoring/GetRecord?pageid=groupprogram&id={id}").Json()).GetProperty("data").GetProperty("trainingForm").GetInt32());
        // Converted back with ToLocalTime, the stored end date equals the local date sent in the
        // update.
        Assert.Equal(new DateTime(2030, 3, 10), site.Rows<GroupProgram>(p => p.Id == id).Single().EndDate.ToLocalTime());

        await DeleteAsync("groupprogram", id);
        Assert.Empty(site.Rows<GroupProgram>(p => p.GroupId == group));
    }

    [Fact]
    public async Task J17_MembersAreIncludedMadeTutorsAndExcludedWithMail()
    {
        var group = await CreateGroupAsync("С участником");
        // The tutor is not yet in the new group, so it is listed among the candidates to include.
        var candidates = (await Records("GetRecords", new { pageid = "includemember", page = 1, rows = 50, groupid = group })).GetProperty("rows");
        Assert.Contains("tutor", candidates.EnumerateArray().Select(r => r.GetProperty("login").GetString()));
        Assert.Contains("tutor name", (await Records("GetAutocompleteRecords", new { pageid = "includemember", search_data = "tutor", groupid = group })).GetProperty("data").EnumerateArray().Select(x => x.GetString()));

        // Baseline mail count for the tutor's address; later checks expect one and then two mails
        // more than this.
        var mails = JobsSite.Mails(site.Email("tutor"));
        // Including a member both stores an inclusion alert for that user and sends one mail.
        await _tutor.PostAsync("/Tutoring/IncludeMembersToGroup", JobsSite.Form(("ids", site.TutorId), ("groupid", group))).Json();
        Assert.Contains(NotificationEvent.InclusionTrainingProgram, site.Rows<UserAlert>(a => a.UserId == site.TutorId).Select(a => a.Event));
        Assert.Equal(mails + 1, JobsSite.Mails(site.Email("tutor"), mails));
        // The membership row's own id, not the user id, is what MakeATutor and the delete take.
        var member = (await Records("GetRecords", new { pageid = "groupmember", page = 1, rows = 10, groupid = group })).GetProperty("rows").EnumerateArray().Single();
        Assert.Equal(site.TutorId, member.GetProperty("userId").GetGuid());
        Assert.Equal(["tutor name"], (await Records("GetAutocompleteRecords", new { pageid = "groupmember", search_data = "tut", groupid = group })).GetProperty("data").EnumerateArray().Select(x => x.GetString()));

        var id = member.GetProperty("id").GetGuid();
        await _tutor.PostAsync("/Tutoring/MakeATutor", JobsSite.Form(("ids", id), ("represent", true))).Json();
        Assert.True(site.Rows<GroupMember>(m => m.Id == id).Single().Represent);

        // Removing the membership stores an exclusion alert and sends a second mail.
        await DeleteAsync("groupmember", id);
        Assert.Empty(site.Rows<GroupMember>(m => m.GroupId == group));
        Assert.Contains(NotificationEvent.ExclusionTrainingProgram, site.Rows<UserAlert>(a => a.UserId == site.TutorId).Select(a => a.Event));
        Assert.Equal(mails + 2, JobsSite.Mails(site.Email("tutor"), mails + 1));
    }

    [Fact]
    public async Task J18_MembersAreToldThatTrainingStarts()
    {
        var mails = JobsSite.Mails(site.Email("learner"));
        // The fixture's group has the learner as a member, so the learner gets a start alert and
        // one mail.
        await _tutor.PostAsync($"/Tutoring/SendAlertUserInGroup?groupId={site.GroupId}", null).Json();
        Assert.Contains(NotificationEvent.ClassStartNotifications, site.Rows<UserAlert>(a => a.UserId == site.LearnerId).Select(a => a.Event));
        Assert.Equal(mails + 1, JobsSite.Mails(site.Email("learner"), mails));

        // In a list of groups, one with no members is passed over and the next is still told.
        var empty = await CreateGroupAsync("Без участников");
        await using (var scope = site.Scope())
        {
            var sm = scope.ServiceProvider.GetRequiredService<IServiceManager>();
            // The service is called directly with the empty group first in the list. The learner's
            // second extra mail shows the empty group is skipped and the next group is still
            // handled.
            await sm.AlertService.AddNotifyUserInGroupAboutTrainingStart([(await sm.TutoringService.GetGroupAsync(empty)).Data, (await sm.TutoringService.GetGroupAsync(site.GroupId)).Data], "tutor");
        }
        Assert.Equal(mails + 2, JobsSite.Mails(site.Email("learner"), mails + 1));
    }

    [Fact]
    public async Task J19_SelfTestingStatisticsAreListedReportedAndDeleted()
    {
        // The helper has the learner take a module test that is marked; the learner's grade for
        // the theory module is then 50.
        await site.MarkedModuleTestAsync();
        Assert.Equal(50, site.Rows<GradeStatistic>(g => g.UserId == site.LearnerId && g.ModuleId == site.TheoryModuleId).Single().Rating);
        Assert.Contains("Курс", (await Records("GetRecords", new { pageid = "selftesting", page = 1, rows = 10 })).GetProperty("rows").EnumerateArray().Select(r => r.GetProperty("name").GetString()));
        Assert.Equal(["Курс"], (await Records("GetAutocompleteRecords", new { pageid = "selftesting", search_data = "кур" })).GetProperty("data").EnumerateArray().Select(x => x.GetString()));
        // The report for the programme row, saved as .xlsx, is read back as text to find the
        // programme's statistics line.
        var report = (await Records("SaveReport", new { pageid = "selftesting", rowid = site.ProgramId, format = ".xlsx" })).GetProperty("data").GetString()!;
        Assert.Contains("CourseStatistics: Name=Курс", Report(report));

        // Deleting the programme's self-testing statistics leaves the learner with no grade rows
        // at all.
        await DeleteAsync("selftesting", site.ProgramId);
        Assert.Empty(site.Rows<GradeStatistic>(g => g.UserId == site.LearnerId));
    }

    [Fact]
    public async Task J20_ProtocolsAreReviewedDownToTheChosenAnswers()
    {
        // Starts a test on the test-task component, gets back its protocol and theme, and answers
        // the first question with its right answer.
        var (protocol, theme) = await site.StartAsync(ControlComponents.TestTask);
        await site.AnswerFirstRightlyAsync(protocol, theme);
        // A legacy protocol still under way (no score) is listed with the others.
        await using (var scope = site.Scope())
        {
            var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
            // The protocol gets a legacy file extension while it still has no score; Single below
            // fails if the list leaves it out.
            ctx.Set<Protocol>().Single(p => p.Id == protocol).LegacyFileExtension = ".pdf";
            await ctx.SaveChangesAsync();
        }
        var row = (await Records("GetRecords", new { pageid = "protocol", page = 1, rows = 50 })).GetProperty("rows").EnumerateArray().Single(r => r.GetProperty("id").GetGuid() == protocol);
        Assert.Equal("learner name", row.GetProperty("name").GetString());
        Assert.Contains("learner name", (await Records("GetAutocompleteRecords", new { pageid = "protocol", search_data = "learn" })).GetProperty("data").EnumerateArray().Select(x => x.GetString()));
        var themeRow = (await Records("GetRecords", new { pageid = "themes", page = 1, rows = 10, protocolid = protocol })).GetProperty("rows").EnumerateArray().Single();
        // The theme holds two questions, and only one of them was answered.
        Assert.Equal((theme, 2), (themeRow.GetProperty("id").GetGuid(), themeRow.GetProperty("questionCount").GetInt32()));
        var questions = (await Records("GetRecords", new { pageid = "theoryprotocol", page = 1, rows = 10, themeid = theme })).GetProperty("rows").EnumerateArray()
            .ToDictionary(q => q.GetProperty("id").GetGuid(), q => q.GetProperty("selectedCount").GetInt32());
        // Exactly one question has one chosen answer; that is the answered one.
        var answered = questions.Single(q => q.Value == 1).Key;
        // The answered question has two answers in all, and only the chosen one comes back in the
        // next list.
        Assert.Equal(2, (await Records("GetRecords", new { pageid = "protocolallanswer", page = 1, rows = 10, questionid = answered })).GetProperty("rows").GetArrayLength());
        var chosen = (await Records("GetRecords", new { pageid = "protocolselectedanswer", page = 1, rows = 10, questionid = answered, questType = 0 })).GetProperty("rows").EnumerateArray().Single();
        // The chosen answer is the one marked correct.
        Assert.Equal(("верно", true), (chosen.GetProperty("name").GetString(), chosen.GetProperty("correct").GetBoolean()));

        await DeleteAsync("protocol", protocol);
        Assert.Empty(site.Rows<Protocol>(p => p.Id == protocol));
    }

    [Fact]
    public async Task J21_TutoringReportsHoldTheSelectedRows()
    {
        var (moduleTest, _) = await site.MarkedModuleTestAsync();
        var (protocol, theme) = await site.StartAsync(ControlComponents.TestTask);
        await site.AnswerFirstRightlyAsync(protocol, theme);
        // Each pair is a request and a text the report must contain. Without rowid a report covers
        // the page's rows; with rowid it covers that one record.
        foreach (var (body, expected) in new (object, string)[] {
                     (new { pageid = "group" }, "Name=Аттестация"),
                     (new { pageid = "group", rowid = site.GroupId }, "CourseStatistics: Name=Курс"),
                     (new { pageid = "groupprogram", groupid = site.GroupId }, "ProgramName=Курс"),
                     (new { pageid = "groupmember", groupid = site.GroupId }, "Login=learner"),
                     (new { pageid = "protocol" }, "Name=learner name"),
                     (new { pageid = "protocol", rowid = protocol }, "ProgramName=Курс"),
                     (new { pageid = "testprotocol", rowid = moduleTest }, "ProgramName=Курс") })
        {
            // The anonymous body is turned into a dictionary through JSON, so "format" can be
            // added to whatever properties it has. The values stay JsonElements and are written
            // back unchanged.
            var request = JsonSerializer.SerializeToElement(body).EnumerateObject().ToDictionary(p => p.Name, p => (object)p.Value);
            request["format"] = ".docx";
            var name = (await Records("SaveReport", request)).GetProperty("data").GetString()!;
            Assert.Contains(expected, Report(name));
        }
    }

    [Fact]
    public async Task J22_ProtocolIsSentToTheRspStore()
    {
        var store = Directory.CreateTempSubdirectory("rsp").FullName;
        // Port 0 lets the system pick a free port; the real address is read from rsp.Urls once the
        // server has started.
        await using var rsp = RspServerApp.Build(["--urls", "http://127.0.0.1:0", "--Store", store]);
        await rsp.StartAsync();
        // The site's RSP settings are pointed at this server's rsp.asmx endpoint before anything
        // is sent.
        await using (var scope = site.Scope())
            await scope.ServiceProvider.GetRequiredService<IServiceManager>().SettingService
                .UpdateRspConfigAsync(new RspConfigDto { Endpoint = rsp.Urls.First() + "/rsp.asmx", UserName = "we" }, "admin");
        var (protocol, _) = await site.MarkedModuleTestAsync();

        // Result 1 means the send succeeded; the server keeps the protocol as "{protocol}.json" in
        // its store folder.
        Assert.Equal(1, (await _tutor.PostAsync($"/Tutoring/SendToRsp?protocolId={protocol}", null).Json()).GetProperty("result").GetInt32());
        var kept = JsonDocument.Parse(File.ReadAllText(Path.Combine(store, $"{protocol}.json"))).RootElement;
        // The stored record carries the learner's name, the programme and the mark of 50 from the
        // marked test.
        Assert.Equal(("learner name", "Курс", 50.0), (kept.GetProperty("FIO").GetString(), kept.GetProperty("ProgramName").GetString(), kept.GetProperty("Mark").GetDouble()));
        // FileBytes holds the report as base64; decoded as UTF-8 text, it names the programme.
        Assert.Contains("ProgramName=Курс", System.Text.Encoding.UTF8.GetString(kept.GetProperty("FileBytes").GetBytesFromBase64()));
        Directory.Delete(store, true);
    }
}
