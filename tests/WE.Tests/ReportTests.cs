/*
 * Checks the report generator the program registers, resolved from a WebApplicationFactory
 * together with the template folder under the web root. The filial report is decoded as UTF-8
 * lines: the first line names the exporter for the format and each later line is a row. The import
 * templates are built and then parsed back through the matching parsers, so their sample rows must
 * survive the round trip. Every generator method that takes a template folder is invoked by
 * reflection with placeholder arguments, and a bad format or a missing folder must throw.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Reports;
using Xunit;

namespace WE.Tests;

/// <summary>
/// Report and CSV import rules (005) that the report and import jobs rest on, through the
/// ReportGenerator the program registers and the templates it ships in wwwroot/template.
/// </summary>
public class ReportTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly IReportGenerator reports;
    private readonly string templates;

    /// <summary>
    /// One factory serves the whole class, so the generator and the template path are resolved once
    /// per test instance from the same host.
    /// </summary>
    public ReportTests(WebApplicationFactory<Program> factory)
    {
        reports = factory.Services.GetRequiredService<IReportGenerator>();
        templates = Path.Combine(factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "template");
    }

    /// <summary>
    /// Builds a filial with fixed city and author and only the id, number, name and parent varying.
    /// </summary>
    private static FilialDto Filial(Guid id, int num, string name, Guid? parent) =>
        new(id, num, name, "Город", parent, null, null, false, "admin", DateTime.UtcNow);

    [Theory]
    [InlineData(".pdf", "PDFExport")]
    [InlineData(".docx", "Word2007Export")]
    [InlineData(".xlsx", "Excel2007Export")]
    [InlineData(".odt", "ODTExport")]
    [InlineData(".ods", "ODSExport")]
    public void FilialReportListsTheNumberedTreeInEachFormat(string format, string exporter)
    {
        // The child is listed before its root, yet the output must put the root first, so the
        // report orders the tree itself.
        Guid root = Guid.NewGuid(), child = Guid.NewGuid();
        // The bytes are read as UTF-8 text, split into lines with empty lines dropped.
        var lines = Encoding.UTF8.GetString(reports.BuildFilialReport(
                new[] { Filial(child, 3, "Цех", root), Filial(root, 2, "Управление", null) }, format, templates))
            .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // One exporter line plus one line per filial.
        Assert.Equal(3, lines.Length);
        Assert.Equal(exporter, lines[0]);
        Assert.Contains("FullNum=2;", lines[1]);
        Assert.Contains("Name=Управление;", lines[1]);
        // The child's full number joins its parent's number and its own: 2 and 3 give "2.3".
        Assert.Contains("FullNum=2.3;", lines[2]);
        Assert.Contains("Name=Цех;", lines[2]);
    }

    [Fact]
    public void ImportTemplatesReadBackThroughTheImportParsers()
    {
        // The generated user template is read straight back; its three sample users must keep
        // their logins and curator flags.
        var users = reports.ParseUserImportTemplate(new MemoryStream(reports.BuildUserImportTemplate()));
        Assert.Equal(new[] { "ivanov", "petrov", "sidorov" }, users.Select(u => u.Login));
        Assert.Equal(new[] { false, false, true }, users.Select(u => u.DepartmentCurator));
        Assert.Equal("Главный инженер", users[1].PostName);
        // Distinct: the post template must yield five different posts.
        Assert.Equal(5, reports.ParsePostImportTemplate(new MemoryStream(reports.BuildPostImportTemplate())).Distinct().Count());
        Assert.Contains("Центр подготовки персонала",
            reports.ParseDepartImportTemplate(new MemoryStream(reports.BuildDepartmentImportTemplate())));

        // The question template's four sample questions must come back with these four types in
        // this order.
        var questions = reports.ParseQuestionImportTemplate(
            new MemoryStream(reports.BuildQuestionImportTemplate(Guid.NewGuid(), "ПБ-01")));
        Assert.Equal(new[] { QuestionType.MultipleChoice, QuestionType.SequenceDefinition,
            QuestionType.EstablishmentConformity, QuestionType.NumericalAnswer }, questions.Select(q => q.QuestType));
        // The first question has three answers, of which only the last two are correct.
        Assert.Equal(new[] { false, true, true }, questions[0].Answers.Select(a => a.Correct));
        Assert.Equal(6, questions[1].Answers.Count);
        Assert.Equal("Ремонт запорной арматуры", questions[2].Answers[1].Conformity);
        Assert.Equal(5, questions[3].Answers.Single().Numeric);
    }

    [Fact]
    public void EveryReportFindsItsTemplateAndBadFormatsOrFoldersFail()
    {
        // Each method with a templateFolder parameter is called with ".pdf", the real template
        // folder, null for value types and strings, an empty array of the first type argument for
        // generic types, and an uninitialised instance for anything else. An exception from any
        // call fails the test.
        foreach (var m in typeof(IReportGenerator).GetMethods().Where(m => m.GetParameters().Any(p => p.Name == "templateFolder")))
            m.Invoke(reports, m.GetParameters().Select(p => p.Name switch
            {
                "format" => ".pdf",
                "templateFolder" => templates,
                _ when p.ParameterType.IsValueType || p.ParameterType == typeof(string) => null,
                _ when p.ParameterType.IsGenericType => Array.CreateInstance(p.ParameterType.GetGenericArguments()[0], 0),
                _ => RuntimeHelpers.GetUninitializedObject(p.ParameterType),
            }).ToArray());

        // A single top-level filial is enough to reach the format and folder checks.
        var rows = new[] { Filial(Guid.NewGuid(), 1, "Управление", null) };
        // "pdf" without the leading dot is not a supported format.
        Assert.Contains("Неподдерживаемый формат", Assert.ThrowsAny<Exception>(() => reports.BuildFilialReport(rows, "pdf", templates)).Message);
        // A folder that does not exist must make the template lookup fail with a "не найден"
        // message.
        Assert.Contains("не найден", Assert.ThrowsAny<Exception>(() => reports.BuildFilialReport(rows, ".pdf", Path.Combine(templates, "none"))).Message);
    }
}
