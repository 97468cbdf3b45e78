/*
 * Integration tests that check the testing and tutoring services against a real database. The
 * shared `WeDatabase` fixture gives each test a service scope, a `WeContext` and services resolved
 * from the program's registrations. A seeding helper writes a regulation, a program and one module
 * per requested component type. Each test then drives a service call and checks the rows it leaves
 * behind. The fixture lives for the whole class, so rows pile up between tests, and each test
 * filters by the ids it created.
 */
using Microsoft.Extensions.DependencyInjection;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Services;
using WE.Services.Contracts;
using WE.Services.Interfaces.Reports;
using WE.Services.IProtocolStorageInteraction;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The rules the testing and tutoring jobs rest on (J10–J22, J36), through TestingService and
/// TutoringService built from the program's own registrations.
/// </summary>
public class TestingServiceTests : IClassFixture<WeDatabase>
{
    /// <summary>
    /// One database serves all tests in the class, so queries below filter by the test's own
    /// program or protocol ids rather than counting whole tables.
    /// </summary>
    private readonly WeDatabase _db;

    public TestingServiceTests(WeDatabase db) => _db = db;

    /// <summary>
    /// Builds the service from the provider it is given, so a test passes its scope's provider and
    /// gets the same registrations the program uses.
    /// </summary>
    private static TestingService Testing(IServiceProvider sp) => new(sp.GetRequiredService<IRepositoryManager>(),
        sp.GetRequiredService<IReportGenerator>(), sp.GetRequiredService<IProtocolStorageInteractionService>());

    /// <summary>
    /// A program under a regulation, with one module of each given type; each module puts two items
    /// (two questions or two options) into a test.
    /// </summary>
    private static async Task<Guid> SeedProgramAsync(WeContext ctx, EvaluationSystem evaluation, double satisfactorily, params ComponentType[] types)
    {
        // The 30 is the test time the first test expects on every protocol. `satisfactorily` is
        // the pass threshold that the session-continuation theory varies around.
        var regulation = new TestingRegulation(1, "regulation", false, evaluation, AssessmentType.CreditFail, 30, 1, null, false,
            90, 75, satisfactorily, false, false, true, false, false, RspControlType.NotSet, ControlRecordingType.None, ReferenceKeys.DataArea.Ia, "tester");
        var program = new Domain.Core.Entities.Program(1, "program", regulation.Id, false, false, true, true, 0, 0, 0, ReferenceKeys.DataArea.Ia, null, "tester");
        ctx.AddRange(regulation, program);
        // With no types given, the program has no modules; the first test uses this to get a
        // program with no test template.
        foreach (var type in types)
        {
            var module = new Module(1, $"module {type}", false, false, true, false, false, type, ReferenceKeys.DataArea.Ia, "tester");
            ctx.AddRange(module, new ProgramModule(program.Id, module.Id, true, 1, "tester"));
            switch (type)
            {
                // Theory yields two questions, each with one right and one wrong answer, hung
                // under a single document.
                case ComponentType.Theory:
                    var document = new Document(1, "document", null, null, null, null, null, false, null, "tester");
                    ctx.AddRange(document, new ModuleDocument(module.Id, document.Id, null, 2, false, false, "tester"));
                    foreach (var n in new[] { 1, 2 })
                    {
                        var question = new Question(n, $"question {n}", QuestionType.MultipleChoice, null, false, 1, document.Id, ReferenceKeys.DataArea.Ia, "tester");
                        ctx.AddRange(question, new Answer(1, "right", null, true, null, null, question.Id, "tester"),
                            new Answer(2, "wrong", null, false, null, null, question.Id, "tester"), new ModuleQuestion(module.Id, document.Id, question.Id, "tester"));
                    }
                    break;
                // The other three component types each add one task with two options; the first
                // test expects one protocol theme per option.
                case ComponentType.Training:
                    var training = new Training(1, "training", false, ReferenceKeys.DataArea.Ia, "tester");
                    ctx.AddRange(training, new TrainingOption(1, 10, 1, training.Id, null, null, "tester"),
                        new TrainingOption(2, 10, 1, training.Id, null, null, "tester"), new ModuleTraining(module.Id, training.Id, null, 2, "tester"));
                    break;
                case ComponentType.SequenceTask:
                    var sequence = new SequenceTask(1, "sequence", false, ReferenceKeys.DataArea.Ia, "tester");
                    ctx.AddRange(sequence, new SequenceOption(1, 5, 10, sequence.Id, null, null, null, "tester"),
                        new SequenceOption(2, 5, 10, sequence.Id, null, null, null, "tester"), new ModuleSequenceTask(module.Id, sequence.Id, null, 2, "tester"));
                    break;
                case ComponentType.CalculationTask:
                    var task = new ProgrammableTask(1, "calculation", false, ReferenceKeys.DataArea.Ia, "tester");
                    ctx.AddRange(task, new ProgrammableOption(1, 10, task.Id, null, null, "tester"),
                        new ProgrammableOption(2, 10, task.Id, null, null, "tester"), new ModuleProgrammableTask(module.Id, task.Id, null, 2, "tester"));
                    break;
            }
        }
        await ctx.SaveChangesAsync();
        return program.Id;
    }

    [Fact]
    public async Task ControlSessionHasThemesOfTheChosenComponentTypeAndNeedsATemplate()
    {
        await using var scope = _db.Scope();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        var testing = Testing(scope.ServiceProvider);
        var programId = await SeedProgramAsync(ctx, EvaluationSystem.FourPointSystem, 60,
            ComponentType.Theory, ComponentType.Training, ComponentType.SequenceTask, ComponentType.CalculationTask);

        // The offered control method is the union of the flags for all four seeded component
        // types.
        var info = (await testing.GetTestingDataAsync(programId, (int)ControlType.SelfTesting, "admin"))!.Data;
        Assert.Equal(ControlComponents.TestTask | ControlComponents.Training | ControlComponents.SequenceTask | ControlComponents.CalculationTask, info.ControlMethod);

        // Each pass picks one component type and creates a separate protocol for it.
        foreach (var (method, type) in new[] { (ControlComponents.TestTask, ComponentType.Theory), (ControlComponents.Training, ComponentType.Training),
                     (ControlComponents.SequenceTask, ComponentType.SequenceTask), (ControlComponents.CalculationTask, ComponentType.CalculationTask) })
        {
            info.ControlMethod = method;
            var first = (await testing.CreateProtocolAsync(info, "admin")).Data;
            var themes = ctx.Set<ProtocolTheme>().Where(t => t.ProtocolId == first.ProtocolId).ToList();
            Assert.Equal(type, first.ComponentType);
            Assert.All(themes, t => Assert.Equal(type, t.ComponentType));
            // Theory puts both questions into one theme, while each option of the other types
            // becomes its own theme. So Theory gives 1 theme and the rest give 2.
            Assert.Equal(type == ComponentType.Theory ? 1 : 2, themes.Count);
            Assert.Equal(30, ctx.Set<Protocol>().Single(p => p.Id == first.ProtocolId).TestTime);
        }
        // Only the Theory protocol holds questions: two, one per seeded question.
        Assert.Equal(2, ctx.Set<ProtocolQuestion>().Count(q => q.ProtocolTheme!.ComponentType == ComponentType.Theory && q.ProtocolTheme.Protocol.ProgramId == programId));

        info.ProgramId = await SeedProgramAsync(ctx, EvaluationSystem.FourPointSystem, 60);
        info.ControlMethod = ControlComponents.TestTask;
        // A program with no modules makes creation throw; the message is checked for the service's
        // fixed refusal text.
        var refusal = await Assert.ThrowsAsync<Exception>(() => testing.CreateProtocolAsync(info, "admin"));
        Assert.Contains("не настроен шаблон теста", refusal.Message);
    }

    [Theory]
    [InlineData(EvaluationSystem.FourPointSystem, 4.0, false, true)]  // 60 % at the threshold of 60: the next task follows
    [InlineData(EvaluationSystem.FourPointSystem, 5.0, false, false)] // 50 % below it: the session ends
    [InlineData(EvaluationSystem.PointSystem, 9.0, false, true)] // points: no threshold stops the session
    [InlineData(EvaluationSystem.FourPointSystem, 0.0, true, false)]  // time is off: the session ends
    public async Task TaskMarkAgainstThePassThresholdDecidesWhetherTheSessionGoesOn(EvaluationSystem evaluation, double fine, bool timeOff, bool goesOn)
    {
        await using var scope = _db.Scope();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        var testing = Testing(scope.ServiceProvider);
        // Only a Training module is seeded, so the protocol has two themes, one per training
        // option.
        var info = (await testing.GetTestingDataAsync(await SeedProgramAsync(ctx, evaluation, 60, ComponentType.Training), (int)ControlType.SelfTesting, "admin"))!.Data;
        var first = (await testing.CreateProtocolAsync(info, "admin")).Data;

        await testing.GetTrainingTestingDataAsync(first.ProtocolId, first.Id, Path.GetTempPath());
        // The test's `fine` value goes into this call, and the first theme's mark is expected to
        // come out as 10 − fine, scaled ×10 under the four-point system.
        await testing.SaveProtocolTrainingAnswersAsync(first.ProtocolId, first.Id, 1000, 1, "done", fine, 0, 1);
        // Traces for the four-point system with a threshold of 60: fine 4 gives 60, at the
        // threshold, so the second theme is returned. Fine 5 gives 50, below it, so an empty id
        // comes back. With timeOff true the session ends whatever the mark.
        var next = (await testing.CalculateProtocolByThemeAsync(first.ProtocolId, first.Id, timeOff, false)).Data;

        // `AsEnumerable` moves the filter and ordering into memory, and ordering by `Num` makes
        // themes[0] the answered theme and themes[1] the next one.
        var themes = ctx.Set<ProtocolTheme>().AsEnumerable().Where(t => t.ProtocolId == first.ProtocolId).OrderBy(t => t.Num).ToList();
        // Under the point system, fine 9 gives a mark of 1, yet the session still goes on.
        Assert.Equal(evaluation == EvaluationSystem.PointSystem ? 10 - fine : 10 * (10 - fine), themes[0].Mark);
        Assert.Equal(goesOn ? themes[1].Id : Guid.Empty, next.Id);
        // When the session goes on, the next theme is returned but has no start date yet; when it
        // ends, that theme carries a start date.
        Assert.Equal(goesOn, themes[1].StartTestingDate == null);
    }

    [Fact]
    public async Task ProtocolsAreClearedByAgeUnfinishedOnesAfterFiveHoursAndSelfChecksAlways()
    {
        await using var scope = _db.Scope();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        // Builds a protocol whose next-testing date lies the given number of days back. Its mark
        // is null for an unfinished one, and its last change lies the given number of hours back.
        Protocol Make(int nextTestingDaysAgo, double? mark, int changedHoursAgo, ControlType kind = ControlType.Examination) =>
            new(DateTime.UtcNow, DateTime.UtcNow.AddDays(-nextTestingDaysAgo), kind, ControlComponents.TestTask, 0, "learner", "learner",
                null, null, null, Guid.NewGuid(), "program", null, EvaluationSystem.FourPointSystem, AssessmentType.CreditFail, 30, null, 90, 75, 60,
                false, false, false, false, false, false, RspControlType.NotSet, ReferenceKeys.DataArea.Ia, "tester")
            { Mark = mark, DateOfChange = DateTime.UtcNow.AddHours(-changedHoursAgo) };
        // With a 30-day age limit, 31 days is past it and 29 is within it. The two unmarked
        // protocols sit either side of the five-hour cutoff, at 6 and 4 hours since their last
        // change.
        var (expired, kept, unfinished, running) = (Make(31, 80, 0), Make(29, 80, 10), Make(0, null, 6), Make(0, null, 4));
        // Both self-check kinds are finished and fresh, yet they are expected to be removed
        // anyway.
        var (selfTest, moduleSelfTest) = (Make(0, 80, 0, ControlType.SelfTesting), Make(0, 80, 0, ControlType.SpecialTraining));
        ctx.AddRange(expired, kept, unfinished, running, selfTest, moduleSelfTest);
        await ctx.SaveChangesAsync();

        await Testing(scope.ServiceProvider).ClearProtocolsAsync(30);

        var ids = new[] { expired.Id, kept.Id, unfinished.Id, running.Id, selfTest.Id, moduleSelfTest.Id };
        // Of the six protocols only the one 29 days old and the unfinished one changed 4 hours ago
        // remain. Both sides are sorted so that row order does not matter.
        Assert.Equal(new[] { kept.Id, running.Id }.OrderBy(x => x), ctx.Set<Protocol>().Where(p => ids.Contains(p.Id)).Select(p => p.Id).AsEnumerable().OrderBy(x => x));
    }

    [Fact]
    public async Task GroupCopyAndMemberInclusionNeedEditRightsOnTheFilial()
    {
        await using var scope = _db.Scope();
        var ctx = scope.ServiceProvider.GetRequiredService<WeContext>();
        var tutoring = new TutoringService(scope.ServiceProvider.GetRequiredService<IRepositoryManager>(), scope.ServiceProvider.GetRequiredService<IReportGenerator>());
        var programId = await SeedProgramAsync(ctx, EvaluationSystem.FourPointSystem, 60);
        // The stranger is a tutor in another filial, so it has no edit rights on the group's
        // filial; the learner belongs to the group's own filial.
        var other = new Filial(50, "other", "city", ReferenceKeys.DataArea.Root, null, false, "tester");
        var stranger = new User(50, "stranger", "stranger", null, null, Roles.Tutor, other.Id, null, false, null, "tester");
        var learner = new User(51, "learner", "learner", null, null, Roles.Listener, ReferenceKeys.DataArea.Ia, null, false, null, "tester");
        var group = new Group(1, "group", 5, ReferenceKeys.DataArea.Ia, "tester");
        group.Programs.Add(new GroupProgram(programId, group.Id, DateTime.UtcNow, DateTime.UtcNow.AddDays(10), CourseAssignment.Remote, "tester"));
        group.Members.Add(new GroupMember(learner.Id, group.Id, true, "tester"));
        ctx.AddRange(other, stranger, learner, group);
        await ctx.SaveChangesAsync();

        await tutoring.CopyGroupAsync(new GroupDto { Id = group.Id, Num = 2, Name = "copy", FilialId = ReferenceKeys.DataArea.Ia }, "admin");
        // The copy is found by its new name and projected with its program and member links for
        // comparison.
        var copy = ctx.Set<Group>().Where(g => g.Name == "copy").Select(g => new { g.Id, g.FilialId, Programs = g.Programs.Select(p => p.ProgramId).ToList(), Members = g.Members.Select(m => new { m.UserId, m.Represent }).ToList() }).Single();
        Assert.NotEqual(group.Id, copy.Id);
        Assert.Equal(new[] { programId }, copy.Programs);
        // The member link is copied along with its `Represent` flag.
        Assert.Equal(new[] { new { UserId = learner.Id, Represent = true } }, copy.Members);

        // Copying into the root filial is refused for the admin as well.
        await Assert.ThrowsAsync<Exception>(() => tutoring.CopyGroupAsync(new GroupDto { Id = group.Id, Name = "root copy", FilialId = ReferenceKeys.DataArea.Root }, "admin"));
        var denied = await Assert.ThrowsAsync<Exception>(() => tutoring.CopyGroupAsync(new GroupDto { Id = group.Id, Name = "foreign copy", FilialId = ReferenceKeys.DataArea.Ia }, "stranger"));
        // Only the type and message text of the refusal are checked.
        Assert.Contains("недостаточно прав", denied.Message);

        // The stranger cannot add members to a group in a filial it cannot edit; the admin then
        // succeeds with the same call.
        await Assert.ThrowsAsync<Exception>(() => tutoring.IncludeMembersToGroupAsync(new[] { stranger.Id }, copy.Id, "stranger"));
        var included = await tutoring.IncludeMembersToGroupAsync(new[] { stranger.Id }, copy.Id, "admin");
        Assert.Single(included);
        // The copied learner plus the newly included stranger make two members.
        Assert.Equal(2, ctx.Set<GroupMember>().Count(m => m.GroupId == copy.Id));
    }
}
