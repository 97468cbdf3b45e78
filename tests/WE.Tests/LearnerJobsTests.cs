/*
 * Builds one shared site and drives the learner's training and testing endpoints over HTTP against
 * it. JobsSite seeds the database once in InitializeAsync through the service layer, the
 * repository, the data context and the Tutoring HTTP actions, and keeps the resulting ids in
 * public fields. LearnerJobsTests receives that single fixture for the whole class, so every test
 * sees the same programme, group, learner and questions. Tests that start testing each open a
 * fresh protocol through StartAsync and then call the per-component endpoints on it. Results are
 * checked through the JSON bodies and through Rows, which reads the stored entities back.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Services;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business.Manager;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The site (edition NORVELOR, for J22) with what the learner and tutoring jobs work on, made as
/// the administrator through the program's services and actions: the SMTP setting, a learner
/// (Methodist, Attestable) and a tutor, a document with its file and two questions with images and
/// answers, a regulation, and a programme of four modules: the document (two questions a test), a
/// training (two options a test), a sequence and a calculation task; a group with the programme
/// and the learner, made through the Tutoring actions.
/// </summary>
public sealed class JobsSite() : WeDatabase("NORVELOR"), IAsyncLifetime
{
    /// <summary>
    /// The first eight hex digits of a new Guid, put into every address Email builds, so the users
    /// of one fixture instance get addresses no other instance shares.
    /// </summary>
    private readonly string _tag = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// All stay Guid.Empty until InitializeAsync has run; the tests read them only after xUnit has
    /// awaited it.
    /// </summary>
    public Guid ProgramId, TheoryModuleId, DocumentId, GroupId, LearnerId, TutorId;
    /// <summary>
    /// Grows in question order during seeding, so index 0 is "Вопрос 1" and index 1 is "Вопрос 2"
    /// (J8 reads index 1).
    /// </summary>
    public Guid[] QuestionIds = [];
    /// <summary>
    /// The folder under the content root where cached documents, question images and reports
    /// appear; the tests join it with the file name an endpoint returns.
    /// </summary>
    public string Temp => Path.Combine(Factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "wwwroot", "temp");
    /// <summary>
    /// Gives each user login its own address by adding the fixture's tag.
    /// </summary>
    public string Email(string login) => $"{login}.{_tag}@example.org";

    /// <summary>
    /// Every value goes through Convert.ToString with the invariant culture, so ints, doubles and
    /// Guids are formatted the same on any machine; enums are cast to int by the callers so they
    /// are posted as numbers.
    /// </summary>
    public static FormUrlEncodedContent Form(params (string, object)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Item1, Convert.ToString(f.Item2, System.Globalization.CultureInfo.InvariantCulture)!)));

    /// <summary>
    /// Reads committed rows of any entity type in a fresh scope, untracked, so the result shows
    /// what the HTTP calls stored rather than a cached copy.
    /// </summary>
    public List<T> Rows<T>(Func<T, bool> match) where T : class
    {
        // A separate scope per call keeps these reads apart from the contexts the site uses for
        // its requests.
        using var scope = Scope();
        // AsEnumerable moves the filter into memory, so match may be any delegate, but the whole
        // table is loaded on each call.
        return scope.ServiceProvider.GetRequiredService<WeContext>().Set<T>().AsNoTracking().AsEnumerable().Where(match).ToList();
    }

    /// <summary>The number of mails to the address in the SMTP sink, once it is above the given one (waits up to 10 s).</summary>
    public static int Mails(string address, int above = -1)
    {
        // Polls every 200 ms until the deadline. Because above defaults to -1, the first count (at
        // least 0) already exceeds it and returns at once; with above = 2, the loop keeps waiting
        // until a third mail arrives or 10 s pass, and then returns the last count.
        for (var deadline = DateTime.UtcNow.AddSeconds(10); ; Thread.Sleep(200))
        {
            // Each pass reads every file in the sink folder and counts those whose text contains
            // the address.
            var count = Directory.EnumerateFiles("/var/tmp/we-mail/new").Count(f => File.ReadAllText(f).Contains(address));
            // Past the deadline the count is returned even when it is not above the given one, so
            // callers must compare it themselves.
            if (count > above || DateTime.UtcNow > deadline) return count;
        }
    }

    /// <summary>Starts Testing/StartTest for the programme with one control method; the protocol and its first theme.</summary>
    public async Task<(Guid Protocol, Guid Theme)> StartAsync(ControlComponents method)
    {
        // Posts as the learner with the self-testing control type and a single control method, so
        // the themes of the new protocol come only from the modules of that method.
        var data = (await Client("learner").PostAsync("/Testing/StartTest", Form(("ProgramId", ProgramId), ("Login", "learner"),
            ("ControlType", (int)ControlType.SelfTesting), ("ControlMethod", (int)method))).Json()).GetProperty("data");
        // "protocolId" names the new protocol and "id" names the theme the session opens on.
        return (data.GetProperty("protocolId").GetGuid(), data.GetProperty("id").GetGuid());
    }

    /// <summary>Opens a theory theme and answers its first question rightly (the second stays unanswered); the theory data.</summary>
    public async Task<JsonElement> AnswerFirstRightlyAsync(Guid protocol, Guid theme)
    {
        // Expects a theory theme with at least two questions: the save call names questionIds[1]
        // as the next question.
        var client = Client("learner");
        // The theory data lists every question id of the theme and carries the full first question
        // with its answers.
        var theory = (await client.GetAsync($"/Testing/GetTheoryTestingData?protocolId={protocol}&themeId={theme}").Json()).GetProperty("data");
        var first = theory.GetProperty("firstQuestion");
        // Single throws unless exactly one answer is flagged correct, which holds for the seeded
        // questions (one "верно", one "неверно").
        var right = first.GetProperty("answers").EnumerateArray().Single(a => a.GetProperty("correct").GetBoolean()).GetProperty("id").GetGuid();
        // testTime 1700 is sent as the time left; answers[0].Answer = 1 marks the right answer as
        // chosen.
        await client.PostAsync("/Testing/SaveProtocolTheoryAnswers", Form(("protocolId", protocol), ("questionId", first.GetProperty("id").GetGuid()),
            ("nextQuestionId", theory.GetProperty("questionIds")[1].GetGuid()), ("testTime", 1700), ("answers[0].Id", right), ("answers[0].Answer", 1))).Json();
        return theory;
    }

    /// <summary>The learner's module self-test (J10), its first question answered rightly, finished and marked; protocol and theme.</summary>
    public async Task<(Guid Protocol, Guid Theme)> MarkedModuleTestAsync()
    {
        // Training/StartTest needs both programid and moduleid (J10 shows the refusal without
        // programid); it opens a protocol for the theory module only.
        var client = Client("learner");
        var data = (await client.PostAsync($"/Training/StartTest?programid={ProgramId}&moduleid={TheoryModuleId}", null).Json()).GetProperty("data");
        var (protocol, theme) = (data.GetProperty("protocolId").GetGuid(), data.GetProperty("id").GetGuid());
        // Only the first of the two questions gets an answer before the finish.
        await AnswerFirstRightlyAsync(protocol, theme);
        // isEnd=true ends the whole protocol after this theme rather than asking for a next one.
        await client.PostAsync($"/Testing/FinishTestingByTask?protocolId={protocol}&themeId={theme}&isTimeOff=false&isEnd=true", null).Json();
        // The header is requested after the finish; its body is not kept.
        await client.GetAsync($"/Testing/GetProtocolHeader?protocolId={protocol}").Json();
        return (protocol, theme);
    }

    /// <summary>
    /// Seeds in dependency order, because each step looks up by name the rows the step before it
    /// made: users, then section, document, questions and answers, regulation, programme, practical
    /// tasks, modules, test sizes, and finally the group through HTTP.
    /// </summary>
    public async Task InitializeAsync()
    {
        // One scope for the whole seeding, so the services, the repository manager and ctx used
        // below come from the same scope.
        await using var scope = Scope();
        var sm = scope.ServiceProvider.GetRequiredService<IServiceManager>();
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        var designer = (DesignerService)sm.DesignerService;
        const string admin = "admin";
        // Reads the whole table and takes the single row that matches, so each name given below
        // must be unique in its table; none or two matches throw.
        Guid Id<T>(Func<T, bool> match) where T : BaseEntity => ctx.Set<T>().AsEnumerable().Single(match).Id;

        // The SMTP setting is stored first, before any user is added.
        await sm.SettingService.UpdateSmtpConfigAsync(new SmtpConfigDto { Host = "127.0.0.1", Port = 2525, From = "we@localhost" }, admin);
        // Roles are combined as flags, so the learner gets Methodist and Attestable together in
        // one int.
        foreach (var (login, roles) in new[] { ("learner", Roles.Methodist | Roles.Attestable), ("tutor", Roles.Tutor) })
        {
            var id = Guid.NewGuid();
            // The Guid is made here and reused for the role update, because UpdateUsersRolesAsync
            // takes ids.
            await sm.AdminService.AddUserAsync(new UserProfileSecurityDto { Id = id, Name = login + " name", Login = login, Password = "pw", FilialId = ReferenceKeys.DataArea.Ia, Email = Email(login) }, admin);
            // The roles are set after the user exists; AddUserAsync itself is given none.
            await sm.AdminService.UpdateUsersRolesAsync([id], [(int)roles], admin);
        }
        (LearnerId, TutorId) = (Id<User>(u => u.Login == "learner"), Id<User>(u => u.Login == "tutor"));

        // The section must exist before the document, which takes its id by name.
        await designer.AddSectionAsync(new SectionDto { Name = "Охрана труда", FilialId = ReferenceKeys.DataArea.Ia }, admin);
        // The four file bytes passed here are what J7 expects back both as base64 and in the
        // cached file under Temp.
        await designer.AddDocumentAsync(new DocumentDto { Num = 1, Name = "Инструкция", SectionId = Id<Section>(s => s.Name == "Охрана труда"),
            MainFile = new DocumentFileDto { Num = 1, Name = "Инструкция", Extension = ".pdf", Data = [37, 80, 68, 70] } }, Temp, admin);
        DocumentId = Id<Document>(d => d.Name == "Инструкция");
        // Two questions are made so a theory test has a first and a next question; their bookmarks
        // become "p1" and "p2".
        foreach (var n in new[] { 1, 2 })
        {
            // The last image byte is the question number, so the two images differ and J8 can tell
            // image 2 apart by its final byte.
            await designer.AddQuestionAsync(new QuestionDto { Num = n, Name = $"Вопрос {n}", QuestType = QuestionType.MultipleChoice, Weight = 1, DocumentId = DocumentId,
                BookMark = "p" + n, FilialId = ReferenceKeys.DataArea.Ia, FileData = [137, 80, 78, 71, (byte)n], Extension = ".png" }, admin);
            var questionId = Id<Question>(q => q.Name == $"Вопрос {n}");
            // Each question gets one correct answer at Num 1 and one wrong answer at Num 2; J12
            // relies on that order when it sorts by Num.
            await designer.AddAnswerAsync(new AnswerDto { Num = 1, Name = "верно", Correct = true, QuestionId = questionId }, admin);
            await designer.AddAnswerAsync(new AnswerDto { Num = 2, Name = "неверно", QuestionId = questionId }, admin);
            // The array is rebuilt with the new id appended, which keeps the order of creation.
            QuestionIds = [.. QuestionIds, questionId];
        }

        // TestTime 30 becomes the protocol's TestTime (J11). The thresholds 90/75/60 frame J14,
        // where a protocol mark of 65, between Satisfactorily and Good, must be shown as "3".
        await designer.AddTestingRegulationAsync(new TestingRegulationDto { Num = 1, Name = "Регламент", EvaluationType = EvaluationSystem.FourPointSystem, TestTime = 30,
            NextTesting = 1, Excellent = 90, Good = 75, Satisfactorily = 60, RspType = RspControlType.AttestStudy, FilialId = ReferenceKeys.DataArea.Ia }, admin);
        // The regulation is found by name, so it must be saved before the programme is built.
        var program = new Domain.Core.Entities.Program(1, "Курс", Id<TestingRegulation>(r => r.Name == "Регламент"), false, false, true, true, 0, 0, 0, ReferenceKeys.DataArea.Ia, null, admin);
        await repos.CourseRepository.AddAsync(program); // no service of this system makes a programme
        ProgramId = program.Id;
        // Returns the training, sequence and calculation components in that order; they follow the
        // theory document.
        var components = await SeedPracticalTasksAsync(ctx);
        var num = 1;
        // Four modules in all: theory first, then the three practical ones, which is the order J7
        // expects in the course tree.
        foreach (var (type, component) in new[] { (ComponentType.Theory, DocumentId) }.Concat(components))
        {
            // Num reads num before NumInCourse increments it, so both get the same value: 1, 2, 3,
            // 4 in turn.
            await designer.CreateModuleAndIncludeToProgrammAsync(new CourseModuleDto { Num = num, NumInCourse = num++, Name = type.ToString(), ComponentType = type, ShowProtocol = true }, ProgramId, admin);
            // Modules are named after their ComponentType, so each is looked up by that name and
            // the tree shows "Theory", "Training" and so on.
            await designer.AddComponentsToModuleAsync(admin, Id<Module>(m => m.Name == type.ToString()), [component]);
        }
        // Saved for the module endpoints and for the module self-test.
        TheoryModuleId = Id<Module>(m => m.Name == "Theory");
        // What a test takes of each component (the theory module takes the document's two questions).
        ctx.Set<ModuleTraining>().Single().ItemInTest = 2;
        (ctx.Set<ModuleSequenceTask>().Single().ItemInTest, ctx.Set<ModuleProgrammableTask>().Single().ItemInTest) = (1, 1);
        // The three ItemInTest edits are on tracked rows, and this save writes them. With 2 for
        // the training, J11 and J14 get two training themes; each Single assumes exactly one link
        // row of that type.
        await ctx.SaveChangesAsync();

        // The group is made through the Tutoring actions as admin, so the controller path is used
        // rather than the services.
        var tutoring = Client(admin);
        await tutoring.PostAsync("/Tutoring/CreateGroup", Form(("Num", 1), ("Name", "Аттестация"), ("FilialId", ReferenceKeys.DataArea.Ia), ("AlertAboutEnd", 5))).Json();
        GroupId = Id<Group>(g => g.Name == "Аттестация");
        // The dates use the sortable "s" format; the assignment runs from today to ten days ahead
        // with the remote form.
        await tutoring.PostAsync("/Tutoring/CreateGroupProgram", Form(("GroupId", GroupId), ("ProgramId", ProgramId), ("StartDate", DateTime.Today.ToString("s")),
            ("EndDate", DateTime.Today.AddDays(10).ToString("s")), ("TrainingForm", (int)CourseAssignment.Remote))).Json();
        // The learner is included only after the programme is linked, so J6 sees one programme and
        // one member in the group.
        await tutoring.PostAsync("/Tutoring/IncludeMembersToGroup", Form(("ids", LearnerId), ("groupid", GroupId))).Json();
    }

    /// <summary>
    /// A training of two options, a sequence of one step ("да" ends it with 10 points) and a
    /// calculation task; their ids by module type.
    /// </summary>
    private static async Task<(ComponentType, Guid)[]> SeedPracticalTasksAsync(WeContext ctx)
    {
        // The entities are built in memory and saved in one batch. Their ids are read before any
        // save to link step, answers, option and graphs, so the constructors must assign them.
        const string admin = "admin";
        // The training is saved with two options, matching the ItemInTest of 2 set for its module.
        var training = new Training(1, "Тренировка", false, ReferenceKeys.DataArea.Ia, admin);
        var sequence = new SequenceTask(1, "Последовательность", false, ReferenceKeys.DataArea.Ia, admin);
        // A sequence with one step; the two answers "да" and "нет" below both belong to it.
        var step = new SequenceTestItem(1, "Шаг", SequenceTestItemType.None, sequence.Id, admin);
        var (yes, no) = (new SequenceAnswer(1, "да", null, null, step.Id, admin), new SequenceAnswer(2, "нет", null, null, step.Id, admin));
        // The sequence option starts at the one step; the graphs below tie each answer to an
        // outcome.
        var sequenceOption = new SequenceOption(1, 5, 10, sequence.Id, step.Id, null, null, admin);
        var task = new ProgrammableTask(1, "Расчёт", false, ReferenceKeys.DataArea.Ia, "FN0 = 0", admin);
        // "да" leads to the EQ 10 graph and "нет" to the EQ 0 graph. The calculation task's
        // algorithm "FN0 = 0" and its option value 10 are what J13 reads back.
        ctx.AddRange(training, new TrainingOption(1, 10, 1, training.Id, null, null, admin), new TrainingOption(2, 10, 1, training.Id, null, null, admin),
            sequence, step, yes, no, sequenceOption, new SequenceGraph(sequenceOption.Id, yes.Id, null, OperandType.EQ, 10, "верно", admin),
            new SequenceGraph(sequenceOption.Id, no.Id, null, OperandType.EQ, 0, "неверно", admin), task, new ProgrammableOption(1, 10, task.Id, null, null, admin));
        // One save writes all the rows, so a failure leaves none of the practical tasks stored.
        await ctx.SaveChangesAsync();
        // The order of this array sets the module order after the theory module.
        return [(ComponentType.Training, training.Id), (ComponentType.SequenceTask, sequence.Id), (ComponentType.CalculationTask, task.Id)];
    }

    /// <summary>
    /// Nothing is released here.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;
}

/// <summary>
/// The learner's jobs J6–J14 over HTTP: Training as a methodist, Testing as an attestable user.
/// </summary>
public class LearnerJobsTests(JobsSite site) : IClassFixture<JobsSite>
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own learner client on the
    /// shared site.
    /// </summary>
    private readonly HttpClient _learner = site.Client("learner");

    /// <summary>
    /// The "name" of each row in order; GetProperty throws on a row without that property.
    /// </summary>
    private static IEnumerable<string?> Names(JsonElement rows) => rows.EnumerateArray().Select(r => r.GetProperty("name").GetString());

    [Fact]
    public async Task J6_CoursesAndCertificationGroupsOfTheLearner()
    {
        // The "learning" page lists the learner's programmes; the only one is "Курс", through the
        // group.
        Assert.Equal(["Курс"], Names((await _learner.PostAsJsonAsync("/Training/GetRecords", new { pageid = "learning", page = 1, rows = 10 }).Json()).GetProperty("rows")));
        // The "attestable" page lists groups; Single fails unless the learner is in exactly one.
        var group = (await _learner.PostAsJsonAsync("/Training/GetRecords", new { pageid = "attestable", page = 1, rows = 10 }).Json()).GetProperty("rows").EnumerateArray().Single();
        Assert.Equal(("Аттестация", 1, 1), (group.GetProperty("name").GetString(), group.GetProperty("courseCount").GetInt32(), group.GetProperty("userCount").GetInt32()));
        // The group page, filtered by groupid, must list the seeded programme and no other.
        var programs = await _learner.PostAsJsonAsync("/Training/GetRecords", new { pageid = "programsgroup", page = 1, rows = 10, groupid = site.GroupId }).Json();
        Assert.Equal(site.ProgramId, programs.GetProperty("rows").EnumerateArray().Single().GetProperty("programId").GetGuid());
        // The lowercase fragments "ку" and "атт" must find "Курс" and "Аттестация", so
        // autocomplete matching ignores letter case.
        Assert.Equal("Курс", (await _learner.PostAsJsonAsync("/Training/GetAutocompleteRecords", new { pageid = "learning", search_data = "ку" }).Json()).GetProperty("data")[0].GetString());
        Assert.Equal("Аттестация", (await _learner.PostAsJsonAsync("/Training/GetAutocompleteRecords", new { pageid = "attestable", search_data = "атт" }).Json()).GetProperty("data")[0].GetString());
    }

    [Fact]
    public async Task J7_CourseTreeAndDocumentCachedForStudy()
    {
        // Tree rows alternate: each module name followed by its component's name, in module order.
        var tree = Names((await _learner.GetAsync($"/Training/GetStudyProgramTree?programId={site.ProgramId}").Json()).GetProperty("rows"));
        // The module names are the enum names given in seeding; the component names come from the
        // seeded entities.
        Assert.Equal(["Theory", "Инструкция", "Training", "Тренировка", "SequenceTask", "Последовательность", "CalculationTask", "Расчёт"], tree);
        Assert.True((await _learner.GetAsync($"/Training/GetProgramTraining?programId={site.ProgramId}").Json()).GetProperty("data").GetProperty("availableForLearning").GetBoolean());

        // The document data is read through the theory module that contains it.
        var document = (await _learner.GetAsync($"/Training/GetDocumentTrainingData?moduleId={site.TheoryModuleId}&documentId={site.DocumentId}").Json()).GetProperty("data");
        Assert.Equal(["p1", "p2"], document.GetProperty("bookMarks").EnumerateArray().Select(b => b.GetString()));
        var file = document.GetProperty("file");
        // The bytes come back both inline as base64 and as a file in Temp under the returned name,
        // and both must match the seeded four bytes.
        Assert.Equal([37, 80, 68, 70], file.GetProperty("data").GetBytesFromBase64());
        Assert.Equal([37, 80, 68, 70], File.ReadAllBytes(Path.Combine(site.Temp, file.GetProperty("name").GetString()!)));
    }

    [Fact]
    public async Task J8_RandomQuestionAndItsImage()
    {
        // Only question 2 has bookmark "p2", so the random pick is fixed and must return that
        // question with its two answers.
        var question = (await _learner.GetAsync($"/Training/GetRandomQuestion?moduleId={site.TheoryModuleId}&documentId={site.DocumentId}&bookMark=p2").Json()).GetProperty("data");
        Assert.Equal(("Вопрос 2", 2), (question.GetProperty("name").GetString(), question.GetProperty("answers").GetArrayLength()));
        // The endpoint writes the image into Temp and returns its file name; the file must hold
        // question 2's five bytes.
        var image = (await _learner.GetAsync($"/Training/CacheQuestImageFileBeforeOpen?questionId={site.QuestionIds[1]}").Json()).GetProperty("data").GetString()!;
        Assert.Equal([137, 80, 78, 71, 2], File.ReadAllBytes(Path.Combine(site.Temp, image)));
    }

    [Fact]
    public async Task J9_TrainingStatisticsReportOfTheCourseAndOfTheGroup()
    {
        // One report for the course and one for the group; the title fragment differs by page,
        // while the course statistics line appears in both.
        foreach (var (page, row, title) in new[] { ("learning", site.ProgramId, "по учебному курсу"), ("attestable", site.GroupId, "«Аттестация»") })
        {
            // The report is saved into Temp, and only its name comes back in "data".
            var name = (await _learner.PostAsJsonAsync("/Training/SaveReport", new { pageid = page, rowid = row, format = ".pdf" }).Json()).GetProperty("data").GetString()!;
            var report = File.ReadAllText(Path.Combine(site.Temp, name));
            Assert.Contains(title, report);
            Assert.Contains("CourseStatistics: Name=Курс", report);
        }
    }

    [Fact]
    public async Task J10_ModuleSelfTestStartsWithTheModulesQuestions()
    {
        // Without programid the start is refused with result 0 and the shown message, before any
        // protocol is made.
        var refusal = await _learner.PostAsync($"/Training/StartTest?moduleid={site.TheoryModuleId}", null).Json();
        Assert.Equal((0, "Не задан код учебного курса"), (refusal.GetProperty("result").GetInt32(), refusal.GetProperty("message").GetString()));

        // A valid start returns the protocol id and its single theme.
        var data = (await _learner.PostAsync($"/Training/StartTest?programid={site.ProgramId}&moduleid={site.TheoryModuleId}", null).Json()).GetProperty("data");
        var protocol = site.Rows<Protocol>(p => p.Id == data.GetProperty("protocolId").GetGuid()).Single();
        // The protocol's ProgramId holds the module id, while ProgramName holds the programme's
        // name.
        Assert.Equal((ControlType.SpecialTraining, site.TheoryModuleId, "Курс"), (protocol.ControlType, protocol.ProgramId, protocol.ProgramName));
        var theme = site.Rows<ProtocolTheme>(t => t.ProtocolId == protocol.Id).Single();
        Assert.Equal((theme.Id, ComponentType.Theory), (data.GetProperty("id").GetGuid(), (ComponentType)data.GetProperty("componentType").GetInt32()));
        // Two protocol questions, the document's two questions as set for the theory module.
        Assert.Equal(2, site.Rows<ProtocolQuestion>(q => q.ProtocolThemeId == theme.Id).Count);
    }

    [Fact]
    public async Task J11_ControlSessionStartsFromTheProgrammesComponents()
    {
        // The info for self-testing names the login, the programme and its regulation.
        var info = (await _learner.GetAsync($"/Testing/GetTestingInfo?programid={site.ProgramId}&controlType={(int)ControlType.SelfTesting}").Json()).GetProperty("data");
        Assert.Equal(("learner", "Курс", "Регламент"), (info.GetProperty("login").GetString(), info.GetProperty("programName").GetString(), info.GetProperty("testingRegulationName").GetString()));
        // The four control method values are flags: 1 + 4 + 8 + 16 = 29, the programme's
        // controlMethod checked next.
        Assert.Equal([1, 4, 8, 16], info.GetProperty("controlMethodValues").EnumerateArray().Select(v => v.GetInt32()));
        Assert.Equal(29, (await _learner.GetAsync($"/Testing/GetProgramInfo?programid={site.ProgramId}").Json()).GetProperty("data").GetProperty("controlMethod").GetInt32());

        // Choosing only the Training method leaves one module, whose ItemInTest of 2 gives two
        // themes.
        var (protocol, first) = await site.StartAsync(ControlComponents.Training);
        var themes = site.Rows<ProtocolTheme>(t => t.ProtocolId == protocol).OrderBy(t => t.Num).ToList();
        // The theme returned by the start is the first by Num.
        Assert.Equal((2, first), (themes.Count, themes[0].Id));
        Assert.All(themes, t => Assert.Equal(ComponentType.Training, t.ComponentType));
        // TestTime comes from the regulation's 30.
        Assert.Equal(30, site.Rows<Protocol>(p => p.Id == protocol).Single().TestTime);

        // A timestamp two hours old must give the error page saying the page is out of date; a
        // current one must not.
        foreach (var (hoursAgo, outOfDate) in new[] { (2, true), (0, false) })
        {
            // HtmlDecode is needed because the page text is compared in plain form.
            var body = WebUtility.HtmlDecode(await _learner.GetStringAsync($"/Testing/Index?tstamp={DateTimeOffset.UtcNow.AddHours(-hoursAgo).ToUnixTimeMilliseconds()}"));
            Assert.Equal((outOfDate, outOfDate), (body.Contains("<title>WE: ошибка"), body.Contains("Запрашиваемая страница устарела")));
        }
    }

    [Fact]
    public async Task J12_TheoryQuestionsAreAnsweredOneAfterAnother()
    {
        // TestTask selects the theory module; AnswerFirstRightlyAsync answers its first question
        // and points to the second.
        var (protocol, theme) = await site.StartAsync(ControlComponents.TestTask);
        var theory = await site.AnswerFirstRightlyAsync(protocol, theme);
        // The order of questionIds decides which question is "first" and which "second" here.
        var (first, second) = (theory.GetProperty("questionIds")[0].GetGuid(), theory.GetProperty("questionIds")[1].GetGuid());
        var image = (await _learner.GetAsync($"/Testing/CacheQuestImageFileBeforeOpen?questionId={second}").Json()).GetProperty("data").GetString()!;
        Assert.Equal(137, File.ReadAllBytes(Path.Combine(site.Temp, image))[0]);

        // The wrong answer's id is taken from the protocol's stored answers of the second
        // question, not from the seeded answer ids.
        var wrong = site.Rows<ProtocolAnswer>(a => a.ProtocolQuestionId == second && !a.Correct).Single().Id;
        // No nextQuestionId is sent, so this is the last answer of the theme.
        var end = await _learner.PostAsync("/Testing/SaveProtocolTheoryAnswers", JobsSite.Form(("protocolId", protocol), ("questionId", second), ("testTime", 1600),
            ("answers[0].Id", wrong), ("answers[0].Answer", 1))).Json();
        // Guid.Empty as the next id means no question remains.
        Assert.Equal(Guid.Empty, end.GetProperty("data").GetProperty("id").GetGuid());
        // Unchosen answers may have a null Answer, counted as 0, so the first question reads
        // (right, 1) and (wrong, 0) in Num order.
        Assert.Equal([(true, 1.0), (false, 0.0)], site.Rows<ProtocolAnswer>(a => a.ProtocolQuestionId == first).OrderBy(a => a.Num).Select(a => (a.Correct, a.Answer ?? 0)));
        Assert.Equal(1.0, site.Rows<ProtocolAnswer>(a => a.Id == wrong).Single().Answer);
        // LeftTime keeps the last testTime sent: 1600, not the earlier 1700.
        Assert.Equal(1600, site.Rows<Protocol>(p => p.Id == protocol).Single().LeftTime);
    }

    [Fact]
    public async Task J13_PracticalTasksAreSolved()
    {
        // Each practical task gets its own protocol through its control method.
        var (training, trainingTheme) = await site.StartAsync(ControlComponents.Training);
        Assert.Equal([1.0, 10.0], (await _learner.GetAsync($"/Testing/GetTrainingTestingData?protocolId={training}&themeId={trainingTheme}").Json())
            .GetProperty("data").GetProperty("fines").EnumerateArray().Select(f => f.GetDouble()));
        // testTime 1700 comes back as minutes and seconds: 1700 s = 28 × 60 + 20, so "28:20".
        Assert.Equal("28:20", (await _learner.PostAsync("/Testing/SaveProtocolTrainingAnswers", JobsSite.Form(("protocolId", training), ("themeId", trainingTheme),
            ("testTime", 1700), ("numLine", 1), ("textLine", "Включить"), ("currentFine", 2), ("operationPenalty", 2), ("actionType", 1))).Json()).GetProperty("data").GetString());
        Assert.Equal("Включить", site.Rows<ProtocolTraining>(t => t.ProtocolThemeId == trainingTheme).Single().Name);

        // The sequence's current step carries the two seeded answers; "да" is found by name.
        var (sequence, sequenceTheme) = await site.StartAsync(ControlComponents.SequenceTask);
        var step = (await _learner.GetAsync($"/Testing/GetSequenceTestingData?protocolId={sequence}&themeId={sequenceTheme}").Json()).GetProperty("data").GetProperty("currentTestItem");
        var yes = step.GetProperty("answers").EnumerateArray().Single(a => a.GetProperty("name").GetString() == "да").GetProperty("id").GetGuid();
        // Choosing "да" on the one-step sequence ends it, so the next id is Guid.Empty.
        Assert.Equal(Guid.Empty, (await _learner.PostAsync("/Testing/SaveProtocolSequenceAnswers", JobsSite.Form(("protocolId", sequence), ("themeId", sequenceTheme),
            ("testTime", 1700), ("answerId", yes), ("answer", 1), ("currentTestItemNum", 1))).Json()).GetProperty("data").GetProperty("id").GetGuid());
        Assert.Equal(1.0, site.Rows<ProtocolSequenceAnswer>(a => a.Id == yes).Single().Answer);

        // The calculation data shows the seeded algorithm and the option value 10 in the first
        // interactive-table cell.
        var (calculation, calculationTheme) = await site.StartAsync(ControlComponents.CalculationTask);
        var task = (await _learner.GetAsync($"/Testing/GetProgrammableTestingData?protocolId={calculation}&themeId={calculationTheme}").Json()).GetProperty("data");
        // The interactive table value is compared as the string "10".
        Assert.Equal(("FN0 = 0", "10"), (task.GetProperty("algorithm").GetString(), task.GetProperty("interactiveTable")[0].GetProperty("value").GetString()));
        await _learner.PostAsync("/Testing/SaveProtocolProgrammableAnswers", JobsSite.Form(("protocolId", calculation), ("themeId", calculationTheme),
            ("testTime", 1700), ("numLine", 1), ("textLine", "FN0 = 3"), ("currentFine", 3), ("actionType", 1))).Json();
        // The fine posted with the line, 3, is stored as the task's CurrentFine.
        Assert.Equal(3.0, site.Rows<ProtocolProgrammableTask>(t => t.ProtocolThemeId == calculationTheme).Single().CurrentFine);
    }

    [Fact]
    public async Task J14_FinishedTasksGiveTheNextTaskAndThenTheMark()
    {
        // Training with an ItemInTest of 2 gives two themes to finish one after the other.
        var (protocol, theme) = await site.StartAsync(ControlComponents.Training);
        // The first pass posts fine 2 and is not the end; the second posts fine 5 with isEnd=true.
        foreach (var fine in new[] { 2, 5 })
        {
            await _learner.GetAsync($"/Testing/GetTrainingTestingData?protocolId={protocol}&themeId={theme}").Json();
            await _learner.PostAsync("/Testing/SaveProtocolTrainingAnswers", JobsSite.Form(("protocolId", protocol), ("themeId", theme),
                ("testTime", 1000), ("numLine", 1), ("textLine", "Готово"), ("currentFine", fine), ("operationPenalty", 0), ("actionType", 1))).Json();
            // The data of the finish call names the next theme, whose id the loop then carries on.
            var next = (await _learner.PostAsync($"/Testing/FinishTestingByTask?protocolId={protocol}&themeId={theme}&isTimeOff=false&isEnd={fine == 5}", null).Json()).GetProperty("data");
            // Each theme's mark is 100 less ten per fine point: fine 2 gives 80, fine 5 gives 50.
            Assert.Equal(100.0 - 10 * fine, site.Rows<ProtocolTheme>(t => t.Id == theme).Single().Mark);
            theme = next.GetProperty("id").GetGuid();
        }
        // After the last theme the finish returns Guid.Empty as the next id.
        Assert.Equal(Guid.Empty, theme);
        var header = (await _learner.GetAsync($"/Testing/GetProtocolHeader?protocolId={protocol}").Json()).GetProperty("data");
        // The header shows the mark on the regulation's four-point system.
        Assert.Equal(("3", "Курс"), (header.GetProperty("mark").GetString(), header.GetProperty("programName").GetString()));
        // The protocol mark is the mean of the two theme marks: (80 + 50) / 2 = 65.
        Assert.Equal(65, site.Rows<Protocol>(p => p.Id == protocol).Single().Mark);
    }
}
