/*
 * Runs DesignerService against the real database that the shared WeDatabase fixture creates once
 * for the whole class. Each test opens its own scope and builds the service from that scope's
 * repository manager and report generator. It seeds areas, users, sections, documents, questions
 * and files straight through the repositories, then checks what the service returns or stores. All
 * tests share one database, so each test starts the names it creates with its own prefix ("s ", "p
 * ", "q ", "d ", "r ", "c ") and filters results by it, which keeps seed rows and other tests'
 * rows out of the comparisons.
 */
using Microsoft.Extensions.DependencyInjection;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services;
using WE.Services.Contracts;
using WE.Services.Interfaces.Reports;
using Xunit;

namespace WE.Tests;

/// <summary>
/// The rules the designer jobs (library, public programmes, study, random questions) rest on,
/// through DesignerService built from the program's own registrations.
/// </summary>
public class DesignerServiceTests : IClassFixture<WeDatabase>
{
    /// <summary>
    /// One fixture instance serves every test in the class, so rows a test adds stay in the
    /// database for the tests that run after it.
    /// </summary>
    private readonly WeDatabase _db;

    public DesignerServiceTests(WeDatabase db) => _db = db;

    private static readonly Guid Ia = ReferenceKeys.DataArea.Ia;

    /// <summary>
    /// The service and the returned manager are the same repository manager instance from one
    /// scope, so what a test seeds through repos is what the service reads.
    /// </summary>
    private static (IRepositoryManager, DesignerService) Build(AsyncServiceScope scope)
    {
        var repos = scope.ServiceProvider.GetRequiredService<IRepositoryManager>();
        return (repos, new DesignerService(repos, scope.ServiceProvider.GetRequiredService<IReportGenerator>()));
    }

    /// <summary>Another area with a user of it, and a user with no area.</summary>
    private static async Task<Guid> OtherAreaAsync(IRepositoryManager repos, string tag)
    {
        // The new area sits under the root area. The tag keeps names and logins distinct per test:
        // with tag "s" the logins are "others" and "nobodys", which the section test signs in as.
        var other = new Filial(90, "other " + tag, "city", ReferenceKeys.DataArea.Root, null, false, "tester");
        await repos.FilialRepository.AddAsync(other);
        // The first user belongs to the new area and the second has no area (null), so tests can
        // compare a member of a non-root area with a user tied to none.
        await repos.UserRepository.AddAsync(new[] { new User(91, "Other", "other" + tag, null, null, Roles.Listener, other.Id, null, false, null, "tester"),
            new User(92, "Nobody", "nobody" + tag, null, null, Roles.Listener, null, null, false, null, "tester") });
        return other.Id;
    }

    private static async Task<Section> SectionAsync(IRepositoryManager repos, string name, bool @internal, Guid area)
    {
        var section = new Section(1, name, @internal, null, area, "tester");
        await repos.SectionRepository.AddAsync(section);
        return section;
    }

    private static async Task<Document> DocumentAsync(IRepositoryManager repos, string name, bool @internal, Section section)
    {
        var document = new Document(1, name, section.Id, null, null, "", "", @internal, null, "tester");
        await repos.DocumentRepository.AddAsync(document);
        return document;
    }

    [Fact]
    public async Task SectionsAreSeenByAreaAndInternalFlag()
    {
        await using var scope = _db.Scope();
        var (repos, designer) = Build(scope);
        var other = await OtherAreaAsync(repos, "s");
        // Four sections, one internal and one public in each of the two areas, so every
        // combination of area and flag is covered.
        foreach (var (name, @internal, area) in new[] { ("s ia int", true, Ia), ("s ia pub", false, Ia), ("s other int", true, other), ("s other pub", false, other) })
            await SectionAsync(repos, name, @internal, area);

        // Keeps only this test's sections by their "s " prefix and sorts them, so the result
        // doesn't depend on seed sections or on the order the service returns.
        async Task<string[]> Seen(Guid? filialId, string user) =>
            (await designer.GetSectionsAsync(filialId, user)).Data.Select(m => m.Text).Where(m => m.StartsWith("s ")).Order().ToArray();

        // Asking for area Ia as admin gives both Ia sections, internal and public, and nothing
        // from the other area.
        Assert.Equal(new[] { "s ia int", "s ia pub" }, await Seen(Ia, "admin"));
        // For the other area, admin gets only its public section; its internal one stays hidden.
        Assert.Equal(new[] { "s other pub" }, await Seen(other, "admin"));
        // "others" is a member of the other area, so that area's internal section shows for that
        // user as well.
        Assert.Equal(new[] { "s other int", "s other pub" }, await Seen(other, "others"));
        // With no area given, admin gets everything except the other area's internal section.
        Assert.Equal(new[] { "s ia int", "s ia pub", "s other pub" }, await Seen(null, "admin"));
        // "nobodys" has no area, so with no area given that user sees only public sections.
        Assert.Equal(new[] { "s ia pub", "s other pub" }, await Seen(null, "nobodys"));
    }

    [Fact]
    public async Task PublicDocumentsAndProgrammesKeepToTheAreas()
    {
        await using var scope = _db.Scope();
        var (repos, designer) = Build(scope);
        var other = await OtherAreaAsync(repos, "p");
        var iaPublic = await SectionAsync(repos, "p ia pub", false, Ia);
        var iaInternal = await SectionAsync(repos, "p ia int", true, Ia);
        var otherPublic = await SectionAsync(repos, "p other pub", false, other);
        await DocumentAsync(repos, "p ia doc", false, iaPublic);
        await DocumentAsync(repos, "p ia internal doc", true, iaPublic);
        await DocumentAsync(repos, "p doc of internal section", false, iaInternal);
        await DocumentAsync(repos, "p other doc", false, otherPublic);
        // Two internal programmes in different areas, one unavailable Ia programme ("p ia closed")
        // and one public, available programme in the other area; the closed one never appears in
        // the lists below.
        foreach (var (name, @internal, available, area) in new[] { ("p ia int", true, true, Ia), ("p ia closed", false, false, Ia), ("p other int", true, true, other), ("p other pub", false, true, other) })
            await repos.CourseRepository.AddAsync(new WE.Domain.Core.Entities.Program(1, name, null, @internal, false, available, false, ControlComponents.None, ControlComponents.None, 0, area, null, "tester"));
        var search = new SearchTableDto { page = 1, rows = 50, sidx = "name", sord = "asc" };

        // Only public documents in public sections are listed: the internal document and the
        // public document inside an internal section are left out. Sorting by name ascending puts
        // "p ia doc" before "p other doc".
        Assert.Equal(new[] { "p ia doc", "p other doc" }, (await designer.GetPublicDocumentsAsync(search, null, "admin")).Rows.Select(m => m.Name).Where(m => m.StartsWith("p ")));
        // Filtering by the other area needs no prefix filter, because that area was just created
        // and holds only this one document.
        Assert.Equal(new[] { "p other doc" }, (await designer.GetPublicDocumentsAsync(new SearchTableDto { page = 1, rows = 50, filialid = other }, null, "admin")).Rows.Select(m => m.Name));
        // Admin gets Ia's internal programme and the other area's public one, but not the other
        // area's internal programme.
        Assert.Equal(new[] { "p ia int", "p other pub" }, (await designer.GetPublicProgramsAsync(search, "admin")).Rows.Select(m => m.Name).Where(m => m.StartsWith("p ")));
        // "otherp" is the member of the other area made with tag "p", so that area's internal
        // programme shows too, while Ia's internal one does not.
        Assert.Equal(new[] { "p other int", "p other pub" }, (await designer.GetPublicProgramsAsync(search, "otherp")).Rows.Select(m => m.Name).Where(m => m.StartsWith("p ")));
    }

    [Fact]
    public async Task RandomQuestionIsDrawnFromTheModulesDocumentOnly()
    {
        await using var scope = _db.Scope();
        var (repos, designer) = Build(scope);
        var section = await SectionAsync(repos, "q section", false, Ia);
        var studied = await DocumentAsync(repos, "q studied", false, section);
        var otherDocument = await DocumentAsync(repos, "q other", false, section);
        var module = new Module(1, "q module", false, false, false, false, false, ComponentType.Theory, Ia, "tester");
        await repos.ModuleRepository.AddAsync(module);
        Question Ask(string name, Document document) => new(1, name, QuestionType.MultipleChoice, "chapter 1", false, 1, document.Id, Ia, "tester");
        // One question on the studied document linked to the module, one linked to the module
        // through the other document, and one on the studied document with no link to the module.
        var (inModule, otherDocumentQuestion, notInModule) = (Ask("q in module", studied), Ask("q other document", otherDocument), Ask("q not in module", studied));
        await repos.QuestionRepository.AddAsync(new[] { inModule, otherDocumentQuestion, notInModule });
        await repos.ModuleQuestionRepository.AddAsync(new[] { new ModuleQuestion(module.Id, studied.Id, inModule.Id, "tester"), new ModuleQuestion(module.Id, otherDocument.Id, otherDocumentQuestion.Id, "tester") });

        // The draw is random, so ten draws that all return the same question show the other two
        // can never be picked for this module, document and chapter.
        for (var i = 0; i < 10; i++)
            Assert.Equal(inModule.Id, (await designer.GetRandomQuestionAsync(module.Id, studied.Id, "chapter 1")).Data!.Id);
        // No question has "chapter 2", and the call then throws rather than returning an empty
        // result; any exception type satisfies the test.
        await Assert.ThrowsAnyAsync<Exception>(() => designer.GetRandomQuestionAsync(module.Id, studied.Id, "chapter 2"));
    }

    [Fact]
    public async Task BulkDeleteRefusesRootAreaQuestionsEvenToTheDocumentsArea()
    {
        await using var scope = _db.Scope();
        var (repos, designer) = Build(scope);
        var document = await DocumentAsync(repos, "d document", false, await SectionAsync(repos, "d section", false, Ia));
        // Both questions share one document in area Ia and differ only in the area the question
        // itself belongs to.
        Question Ask(string name, Guid area) => new(1, name, QuestionType.MultipleChoice, "", false, 1, document.Id, area, "tester");
        var (own, root) = (Ask("d own", Ia), Ask("d root", ReferenceKeys.DataArea.Root));
        await repos.QuestionRepository.AddAsync(new[] { own, root });

        // One deletable question and one root-area question in a single batch make the whole call
        // fail.
        await Assert.ThrowsAnyAsync<Exception>(() => designer.DeleteQuestionsAsync([own.Id, root.Id], "admin"));
        // Both questions are still there afterwards, so the refusal deleted nothing, not even the
        // Ia question.
        Assert.Equal(2, (await repos.QuestionRepository.GetQuestionsAsync([own.Id, root.Id])).Count);
    }

    [Fact]
    public async Task RegulationUpdateStoresTheExamRecordingType()
    {
        await using var scope = _db.Scope();
        var (repos, designer) = Build(scope);
        var regulation = new TestingRegulationDto { Num = 1, Name = "r regulation", TestTime = 30, FilialId = Ia };
        await designer.AddTestingRegulationAsync(regulation, "admin");
        // Adding returns no id, so the regulation is found by its name and the same DTO is then
        // reused for the update.
        regulation.Id = await repos.TestingRegulationRepository.GetIdAsync("r regulation");
        regulation.ExamRecording = ControlRecordingType.Screen;

        await designer.UpdateTestingRegulationAsync(regulation, "admin");

        // The value is read through a fresh scope, so the check sees what reached the database
        // rather than what the first scope holds.
        await using var read = _db.Scope();
        Assert.Equal(ControlRecordingType.Screen, (await read.ServiceProvider.GetRequiredService<IRepositoryManager>().TestingRegulationRepository.GetAsync(regulation.Id)).ExamRecording);
    }

    [Fact]
    public async Task DocumentIsCachedToTheTempFolderBeforeOpening()
    {
        await using var scope = _db.Scope();
        var (repos, designer) = Build(scope);
        var document = await DocumentAsync(repos, "c document", false, await SectionAsync(repos, "c section", false, Ia));
        var primary = new DocumentFile(1, "primary", document.Id, new byte[] { 1, 2, 3 }, ".pdf", "tester");
        // Two files on one document; the one numbered 1 is added second and is the one expected in
        // the cache.
        await repos.DocumentFileRepository.AddAsync(new[] { new DocumentFile(2, "second", document.Id, new byte[] { 4 }, ".pdf", "tester"), primary });
        // A unique temporary folder per run, removed at the end of the test.
        var temp = Directory.CreateTempSubdirectory().FullName;

        var cached = (await designer.CacheDocumentBeforeOpenAsync(null, document.Id, temp, "admin")).Data;

        // The cached file is named after the chosen file's id plus its extension, for example
        // "{id}.pdf", and holds that file's bytes.
        Assert.Equal($"{primary.Id}.pdf", cached.Name);
        Assert.Equal(new byte[] { 1, 2, 3 }, await File.ReadAllBytesAsync(Path.Combine(temp, cached.Name)));
        Directory.Delete(temp, true);
    }
}
