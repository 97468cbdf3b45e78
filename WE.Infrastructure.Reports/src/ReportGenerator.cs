/*
 * Turns lists of DTOs into report files and reads and writes semicolon-delimited CSV import files.
 * Most public Build...Report methods build an optional list of named string parameters, pick a
 * .frx template in the caller's folder and a data source name, and pass them to CreateReport.
 * CreateReport loads the template with FastReport, binds the rows, prepares the report and exports
 * it in the format chosen by file extension; each caller copies the returned MemoryStream into a
 * byte array. Section and filial lists are first reordered into depth-first order with dotted
 * numbers. On the CSV side, sample objects become downloadable import templates, and uploaded
 * files are read back through CsvHelper; the question file is walked row by row by a small state
 * machine that mirrors the writer's layout.
 */
namespace WE.Infrastructure.Reports;

using CsvHelper;
using CsvHelper.Configuration;
using FastReport;
using FastReport.Export.Odf;
using FastReport.Export.OoXML;
using FastReport.Export.Pdf;
using FastReport.Utils;
using WE.Infrastructure.Reports.Models;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts.Settings;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Contracts.Logging;
using WE.Services.Interfaces.Reports;
using System.Linq;
using System;
using WE.Domain.Core.Keys;
using System.Collections.Generic;

/// <inheritdoc />
public sealed partial class ReportGenerator : IReportGenerator
{
    /// <summary>
    /// Создать отчет на основе набора сущностей
    /// </summary>
    /// <typeparam name="T">Тип объекта в списке, использованного для генерации отчета</typeparam>
    /// <param name="rows">Набор исходных данных в виде списка объекта типа T</param>
    /// <param name="dataSourceName">Имя набора данных во внутреннем формате fastreports</param>
    /// <param name="templateFileName">Имя шаблона отчета</param>
    /// <param name="format">Имя формата файла согласно fastreports</param>
    /// <param name="parameters">Параметры, используемые для построения файла отчета согласно fastreports</param>
    /// <returns>Поток, содержащий файл отчета</returns>
    private MemoryStream CreateReport<T>(IEnumerable<T> rows, string dataSourceName, string templateFileName, string format, IEnumerable<FastReportParam>? parameters = null)
    {
        // The bare throw rethrows any exception unchanged with its original stack trace; most
        // methods below use the same try/catch shape, so callers see FastReport, CsvHelper or IO
        // exceptions as they were raised.
        try
        {
            // The template is checked before any FastReport object is created, so a missing file
            // shows up as a plain Exception naming the full path instead of a failure inside
            // Report.Load.
            if (!File.Exists(templateFileName))
            {
                throw new Exception($"Шаблон отчёта {templateFileName} не найден");
            }

            // Config is FastReport's static settings class, so this assignment applies to every
            // report in the process, not only to the one built here.
            Config.WebMode = true;
            // The stream is not disposed here; ownership passes to the caller, and every caller in
            // this class only calls ToArray on it.
            var stream = new MemoryStream();

            // The using declaration disposes the Report when the method exits, after the export
            // has written into the stream, which outlives it.
            using var report = new Report();

            report.Load(templateFileName);
            // The name given here must match the data source name in the .frx file. Callers pass
            // either typeof(...).Name or a fixed string, so renaming a DTO class changes the name
            // the template has to bind to.
            report.RegisterData(rows, dataSourceName);

            if (parameters != null)
            {
                // Keys must match parameter names declared in the template; every caller converts
                // its values to strings before they reach this loop.
                foreach (var p in parameters)
                {
                    report.SetParameterValue(p.Key, p.Value);
                }
            }

            // If Prepare returns false, the export switch is skipped and an empty stream is
            // returned without an error, so an unknown format is only reported when preparation
            // succeeds.
            if (report.Prepare())
            {
                // The match is exact, including the leading dot and lower case: ".pdf" works,
                // while "pdf" or ".PDF" falls to the default branch and throws.
                switch (format)
                {
                    case ".pdf":
                        report.Export(new PDFExport(), stream);
                        break;
                    case ".docx":
                        report.Export(new Word2007Export(), stream);
                        break;
                    case ".xlsx":
                        report.Export(new Excel2007Export(), stream);
                        break;
                    case ".odt":
                        report.Export(new ODTExport(), stream);
                        break;
                    case ".ods":
                        report.Export(new ODSExport(), stream);
                        break;
                    default:
                        throw new Exception($"Неподдерживаемый формат отчета {format}");
                }
            }

            // Rewinds the stream so a caller that reads it starts at the first byte; ToArray
            // copies the whole buffer whatever the position.
            stream.Position = 0;

            return stream;
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildAdditionalMenuElementReport(IReadOnlyList<TrainingAdditionalMenuDto> rows, string reportTitle, string format, string templateFolder)
    {
        try
        {
            // The caller's title reaches the template's "reportTitle" parameter.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = reportTitle },
                                 };

            // The data source is registered as "TrainingAdditionalMenuDto", taken from the class
            // name at runtime.
            return CreateReport(
                rows,
                typeof(TrainingAdditionalMenuDto).Name,
                Path.Combine(templateFolder, "_trainingadditionalmenu.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildDebConfigReport(IReadOnlyList<DebConfigDto> rows, string format, string templateFolder)
    {
        try
        {
            // No parameters are passed, so CreateReport's null default skips the parameter loop.
            return CreateReport(
                rows,
                typeof(DebConfigDto).Name,
                Path.Combine(templateFolder, "_debconfig.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildDepartmentReport(IReadOnlyList<DepartmentTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The rows are bound under their own class name, "DepartmentTableDto", for
            // _department.frx.
            return CreateReport(
                rows,
                typeof(DepartmentTableDto).Name,
                Path.Combine(templateFolder, "_department.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildDocumentReport(IReadOnlyList<DocumentTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The source name is "DocumentTableDto"; the same name is reused by the next method
            // for a different row type.
            return CreateReport(
                rows,
                typeof(DocumentTableDto).Name,
                Path.Combine(templateFolder, "_document.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildDocumentWithQuestionOnUpdateReport(IReadOnlyList<DocumentWithQuestionOnUpdateDto> rows, string format, string templateFolder)
    {
        try
        {
            // nameof yields the simple name "DocumentTableDto", so _documentoncheck.frx binds
            // DocumentWithQuestionOnUpdateDto rows under that name rather than under their own
            // type name.
            return CreateReport(
                rows,
                nameof(DocumentTableDto),
                Path.Combine(templateFolder, "_documentoncheck.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildModulesUseDocumentsReportReport(
        IReadOnlyList<DocumentUsedInModulesDto> rows,
        bool printProgs,
        bool printTiCount,
        string format,
        string templateFolder)
    {
        try
        {
            // bool.ToString gives "True" or "False", and those strings are what the template
            // receives for both flags.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "printProgs", Value = printProgs.ToString() },
                                     new() { Key = "printTiCount", Value = printTiCount.ToString() },
                                 };

            // The rows are DocumentUsedInModulesDto, but they are registered under
            // "ModuleTableDto", the name _modulesusedocuments.frx binds to.
            return CreateReport(
                rows,
                typeof(ModuleTableDto).Name,
                Path.Combine(templateFolder, "_modulesusedocuments.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildSystemLogConfigReport(IReadOnlyList<SystemLogDto> rows, string format, string templateFolder)
    {
        try
        {
            // The system log rows are bound as "SystemLogDto" for _systemlog.frx, with no
            // parameters.
            return CreateReport(
                rows,
                typeof(SystemLogDto).Name,
                Path.Combine(templateFolder, "_systemlog.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildGroupMemberReport(IReadOnlyList<GroupMemberTableDto> rows, string title, string format, string templateFolder)
    {
        try
        {
            // The group title is passed as "reportTitle", the same key several other templates
            // use.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = title },
                                 };

            return CreateReport(
                rows,
                typeof(GroupMemberTableDto).Name,
                Path.Combine(templateFolder, "_groupmember.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildGroupProgramReport(IReadOnlyList<GroupCourseTableDto> rows, string title, string format, string templateFolder)
    {
        try
        {
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = title },
                                 };

            // The source name is a fixed string, "GroupProgramTableDto", that differs from the
            // GroupCourseTableDto row type.
            return CreateReport(
                rows,
                "GroupProgramTableDto",
                Path.Combine(templateFolder, "_groupcourse.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildGroupReport(IReadOnlyList<GroupTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The group rows are bound under their own class name, with no parameters.
            return CreateReport(
                rows,
                typeof(GroupTableDto).Name,
                Path.Combine(templateFolder, "_group.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildCourseGradeStatisticReport(
        IReadOnlyList<CourseGradeStatisticReportDto> rows,
        string title,
        string format,
        string templateFolder)
    {
        try
        {
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = title },
                                 };

            // The statistic rows are bound under the fixed name "CourseStatistics" rather than a
            // type name.
            return CreateReport(
                rows,
                "CourseStatistics",
                Path.Combine(templateFolder, "_gradestatistic.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildIncludedInModuleDocumentQuestionReport(
        IReadOnlyList<QuestionTableDto> rows,
        string moduleNane,
        string documentName,
        string format,
        string templateFolder)
    {
        try
        {
            // The parameter keys differ from the usual "reportTitle": the template expects the
            // document and module names separately.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportDocName", Value = documentName },
                                     new() { Key = "reportModName", Value = moduleNane },
                                 };

            // QuestionTableDto rows are also used by BuildQuestionReport, but with another
            // template and another parameter key.
            return CreateReport(
                rows,
                typeof(QuestionTableDto).Name,
                Path.Combine(templateFolder, "_modulequestion.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildModuleReport(IReadOnlyList<ModuleTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The module rows are bound as "ModuleTableDto", the same name the
            // documents-in-modules report uses.
            return CreateReport(
                rows,
                typeof(ModuleTableDto).Name,
                Path.Combine(templateFolder, "_module.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildModuleUnitReport(IReadOnlyList<ModuleComponentDto> rows, string title, string format, string templateFolder)
    {
        try
        {
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = title },
                                 };

            // ModuleComponentDto rows are registered under the fixed name "ModuleUnitDto".
            return CreateReport(
                rows,
                "ModuleUnitDto",
                Path.Combine(templateFolder, "_moduleunit.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildModuleCoursesReport(IReadOnlyList<CourseTableDto> rows, string reportTitle, string format, string templateFolder)
    {
        try
        {
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = reportTitle },
                                 };

            // CourseTableDto rows are bound under their class name here; BuildProgramReport binds
            // the same type under another name.
            return CreateReport(
                rows,
                typeof(CourseTableDto).Name,
                Path.Combine(templateFolder, "_modulecourses.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildPostReport(IReadOnlyList<PostTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The post rows are bound as "PostTableDto" for _post.frx.
            return CreateReport(
                rows,
                typeof(PostTableDto).Name,
                Path.Combine(templateFolder, "_post.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProgrammableOptionReport(
        IReadOnlyList<ProgrammableOptionTableDto> rows,
        string name,
        string format,
        string templateFolder)
    {
        try
        {
            // The name argument becomes the "reportTitle" parameter.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = name },
                                 };

            return CreateReport(
                rows,
                typeof(ProgrammableOptionTableDto).Name,
                Path.Combine(templateFolder, "_programmableoption.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProgrammableTaskReport(IReadOnlyList<ProgrammableTaskTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The task rows are bound under their own class name, with no parameters.
            return CreateReport(
                rows,
                typeof(ProgrammableTaskTableDto).Name,
                Path.Combine(templateFolder, "_programmabletask.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProgrammableTaskAlgorithmReport(IReadOnlyList<NameDto> rows, string name, string format, string templateFolder)
    {
        try
        {
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = name },
                                 };

            // NameDto rows are registered as "AlgorithmDto", the name _programmablealgorithm.frx
            // expects.
            return CreateReport(
                rows,
                "AlgorithmDto",
                Path.Combine(templateFolder, "_programmablealgorithm.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProgrammableVariableReport(
        IReadOnlyList<ProgrammableVariableDto> rows,
        int? optionNum,
        string progName,
        string format,
        string templateFolder)
    {
        try
        {
            // optionNum is an int?; ToString on an empty nullable returns an empty string, so the
            // template gets "" when there is no number, and "3" for a value of 3.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitleNum", Value = optionNum.ToString() },
                                     new() { Key = "reportTitleName", Value = progName },
                                 };

            return CreateReport(
                rows,
                typeof(ProgrammableVariableDto).Name,
                Path.Combine(templateFolder, "_programmablevariable.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProgramModuleReport(IReadOnlyList<CourseModuleTableDto> rows, string title, string format, string templateFolder)
    {
        try
        {
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = title },
                                 };

            // CourseModuleTableDto rows are bound under the fixed name "ProgramModuleTableDto".
            return CreateReport(
                rows,
                "ProgramModuleTableDto",
                Path.Combine(templateFolder, "_programmodule.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProgramReport(IReadOnlyList<CourseTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The same CourseTableDto type as BuildModuleCoursesReport is bound here as
            // "ProgramTableDto" with the _course.frx template.
            return CreateReport(
                rows,
                "ProgramTableDto",
                Path.Combine(templateFolder, "_course.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProtocolReport(IReadOnlyList<ProtocolTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The protocol rows are bound as "ProtocolTableDto", with no parameters.
            return CreateReport(
                rows,
                typeof(ProtocolTableDto).Name,
                Path.Combine(templateFolder, "_protocol.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildProtocolExtendedReport(ProtocolDetailedDto row, bool printOnlyIncorrectAnswers, ushort printDocName, string format, string templateFolder)
    {
        try
        {
            // printDocName is a ushort written as a decimal string, so a value of 2 reaches the
            // template as "2"; the flag becomes "True" or "False".
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "printOnlyIncorrectAnswers", Value = printOnlyIncorrectAnswers.ToString() },
                                     new() { Key = "printDocName", Value = printDocName.ToString() },
                                 };

            // The single detailed protocol is wrapped in a one-element list because the data
            // source has to be enumerable; the template iterates over that one row.
            return CreateReport(
                new List<ProtocolDetailedDto> { row },
                typeof(ProtocolDetailedDto).Name,
                Path.Combine(templateFolder, "_protocoldetailed.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildQuestionReport(IReadOnlyList<QuestionTableDto> rows, string title, string format, string templateFolder)
    {
        try
        {
            // This template takes its title under the key "title", not "reportTitle".
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "title", Value = title },
                                 };

            return CreateReport(
                rows,
                typeof(QuestionTableDto).Name,
                Path.Combine(templateFolder, "_question.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Нужно ли удалить этот вопрос из документа
    /// </summary>
    /// <param name="msg">Содержимое примечания</param>
    /// <returns><c> true </c> если удалить, в противном случае <c> false</c>.</returns>
    private bool _markForDeletion(string? msg)
    {
        // A null, empty or whitespace-only note never marks a question for deletion.
        if (string.IsNullOrWhiteSpace(msg)) return false;

        // The note is trimmed and upper-cased with the current culture before the comparison, so "
        // удалить " matches while any other word, such as a deletion word followed by more text,
        // does not.
        return (msg.Trim().ToUpper() == "УДАЛИТЬ");
    }

    /// <inheritdoc />
    public List<QuestionImportDto> ParseQuestionImportTemplate(MemoryStream ms)
    {
        // Walks the rows in file order. A type-header row arms a pending question type, the next
        // data row becomes the question, and the data rows after it become that question's answers
        // until another header arrives. The method returns the collected questions.
        try
        {
            // True only after a question row has been created; it gates whether data rows are read
            // as answers.
            var parseAnswer = false;
            // Set by a type header and consumed by the next data row, which becomes the question.
            QuestionType? nextQuestionType = null;
            // Taken from the header row's third column and carried over to the question created on
            // the next data row.
            bool markForDeletion = false;
            // The question most recently created; every later answer row is attached to it.
            QuestionImportDto? question = null;
            var result = new List<QuestionImportDto>();

            // The reader is called with quoting on and no header record, matching
            // BuildQuestionSpecializedReport, so the first line is read as data. The reader
            // rewinds ms and closes it when it is done.
            var template = CsvMemoryToObjectReader<QuestionCsv>(ms, true, false).ToList();
            foreach (var item in template)
            {
                // The end marker stops the walk; rows after it are ignored, even if they hold
                // data.
                if (item.ColumnA == "Конец документа") break;
                // Rows with an empty first column are skipped everywhere, so a numerical answer
                // whose value cell is blank produces no answer.
                if (string.IsNullOrWhiteSpace(item.ColumnA)) continue;

                // Document and answer-label rows carry no data. If a header is still pending, its
                // type and deletion flag are dropped, so a header followed directly by such a row
                // yields no question. parseAnswer is left as it is, which lets the answers after a
                // question's "Ответ" row still attach to it.
                if (item.ColumnA == "Документ" || item.ColumnA == "Ответ")
                {
                    if (nextQuestionType.HasValue)
                    {
                        nextQuestionType = null;
                        markForDeletion = false;
                    }
                    continue;
                }

                // Each type header clears answer mode, so data rows between the header and the
                // question row are not taken as answers to the previous question.
                if (item.ColumnA == "Вопрос типа 1 (выбор из списка)")
                {
                    parseAnswer = false;
                    nextQuestionType = QuestionType.MultipleChoice;
                    markForDeletion = _markForDeletion(item.ColumnC);
                    continue;
                }

                if (item.ColumnA == "Вопрос типа 2 (последовательность)")
                {
                    parseAnswer = false;
                    nextQuestionType = QuestionType.SequenceDefinition;
                    markForDeletion = _markForDeletion(item.ColumnC);
                    continue;
                }

                if (item.ColumnA == "Вопрос типа 3 (соответствие)")
                {
                    parseAnswer = false;
                    nextQuestionType = QuestionType.EstablishmentConformity;
                    markForDeletion = _markForDeletion(item.ColumnC);
                    continue;
                }

                if (item.ColumnA == "Вопрос типа 4 (числовой ответ)")
                {
                    parseAnswer = false;
                    nextQuestionType = QuestionType.NumericalAnswer;
                    markForDeletion = _markForDeletion(item.ColumnC);
                    continue;
                }

                // The third column is parsed as a Guid; if it is empty or unparseable, TryParse
                // leaves Guid.Empty, which then becomes the Id of the question or answer built
                // from this row.
                var guid = Guid.Empty;
                Guid.TryParse(item.ColumnC, out guid);

                // A pending type means this row is the question: its name comes from the first
                // column, its bookmark from the second and its Id from the third.
                if (nextQuestionType != null)
                {
                    // ShowHint and Weight are fixed at true and 1 for every imported question,
                    // because the file has no columns for them.
                    question = new QuestionImportDto()
                               {
                                   Id = guid,
                                   Name = item.ColumnA,
                                   BookMark = item.ColumnB,
                                   QuestType = nextQuestionType.Value,
                                   ShowHint = true,
                                   Weight = 1,
                                   MarkForDeletion = markForDeletion
                    };
                    result.Add(question);
                    // Clearing the pending state makes the following data rows answers instead of
                    // further questions.
                    nextQuestionType = null;
                    markForDeletion = false;

                    parseAnswer = true;
                    continue;
                }

                // Data rows that come before any question has been created are dropped.
                if (!parseAnswer) continue;

                if (question == null)
                {
                    parseAnswer = false;
                    continue;
                }

                // парсинг строки с ответом
                var numeric = 0d;
                // Defaults for fields a question type does not use: sequence answers keep only
                // name and Id, and their order is the row order of the file.
                double prec = 0d;
                bool correct = false;
                string? conformity = null;
                // The first column holds the answer text for every type except numerical answers.
                var answerName = item.ColumnA;

                switch (question.QuestType)
                {
                    case QuestionType.MultipleChoice:
                        // Correct only for "ДА" after trim and upper-casing, or for exactly "1".
                        // "НЕТ", an empty cell and " 1" (with a space) all leave it false.
                        if (!string.IsNullOrEmpty(item.ColumnB))
                            if (item.ColumnB.Trim().ToUpper() == "ДА" || item.ColumnB == "1")
                                correct = true;
                        break;
                    case QuestionType.EstablishmentConformity:
                        // The matching text is taken raw from the second column, without trimming.
                        conformity = item.ColumnB;
                        break;
                    case QuestionType.NumericalAnswer:
                        // For numerical answers the first column holds the value and the second
                        // the precision, both parsed with the current culture; a row "5;0" gives
                        // Numeric 5 and Prec 0, and unparseable text leaves 0. The name is
                        // cleared, so the answer has no text.
                        double.TryParse(item.ColumnB, out prec);
                        double.TryParse(answerName, out numeric);
                        answerName = null;
                        break;
                }

                // The answer reuses the Guid parsed from this row's third column.
                question.Answers.Add(new AnswerDto()
                                     {
                                         Id = guid,
                                         Conformity = conformity,
                                         Correct = correct,
                                         Name = answerName,
                                         Numeric = numeric,
                                         Prec = prec
                });
            }

            // The questions come back in file order; ones flagged for deletion are still included
            // and carry MarkForDeletion.
            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildQuestionImportTemplate(Guid? documentId, string? documentName)
    {
        try
        {
            // There is one sample question for each of the four types, all with Guid.Empty Ids, so
            // the written template leaves every Id cell empty. The document Id and name are taken
            // from the caller.
            var exampledata = new List<QmQuestionReport>()
                {
                    new QmQuestionReport(
                        id: Guid.Empty,
                        num: 1,
                        name: "Какие инструкции должны быть разработаны на каждой АГЗС?",
                        questType: QuestionType.MultipleChoice,
                        bookMark: "Document.htm#b1_4",
                        showHint: true,
                        documentId: documentId,
                        documentName: documentName,
                        publisherId: ReferenceKeys.DataArea.Ia,
                        answers: new List<QmAnswerReport>()
                                     {
                                         new QmAnswerReport(Guid.Empty, 1, "Инструкции по охране труда для каждой профессии и вида работ", conformity: "", numeric: null, prec: null, correct: false
                                                            ),
                                         new QmAnswerReport(Guid.Empty, 2, "Должностные инструкции", conformity: "", numeric: null, prec: null,
                                                            correct: true
                                                            ),
                                         new QmAnswerReport(Guid.Empty, 3, "Производственные инструкции", conformity: "", numeric: null, prec: null,
                                                            correct: true
                                                            ),
                                     }
                    ),
                    new QmQuestionReport(
                        id: Guid.Empty,
                        num: 2,
                        name: "Остановка компрессора должна выполняться в следующем порядке:",
                        questType: QuestionType.SequenceDefinition,
                        bookMark: "Document.htm#b12_6",
                        showHint: true,
                        documentId: documentId,
                        documentName: documentName,
                        publisherId: ReferenceKeys.DataArea.Ia,
                        answers: new List<QmAnswerReport>()
                                     {
                                         new QmAnswerReport(Guid.Empty, 1, "Закрыть запорный вентиль на всасывающем патрубке компрессора", null, null, null, false),
                                         new QmAnswerReport(Guid.Empty, 2, "Остановить электродвигатель компрессора", null, null, null, false),
                                         new QmAnswerReport(Guid.Empty, 3, "После прекращения вращения вала закрыть запорный вентиль на нагнетательном патрубке компрессора", null, null, null, false),
                                         new QmAnswerReport(Guid.Empty, 4, "Прекратить подачу воды", null, null, null, false),
                                         new QmAnswerReport(Guid.Empty, 5, "Закрыть линейные запорные вентили на магистральном всасывающем коллекторе", null, null, null, false),
                                         new QmAnswerReport(Guid.Empty, 6, "При длительной остановке компрессоров обязательно выпустить воду из охлаждающих рубашек", null, null, null, false),
                                     }
                    ),
                    new QmQuestionReport(
                        id: Guid.Empty,
                        num: 3,
                        name: "Укажите, какие из приведенных работ для газопроводов входят в:",
                        questType: QuestionType.EstablishmentConformity,
                        bookMark: "Document.htm#b4",
                        showHint: true,
                        documentId: documentId,
                        documentName: documentName,
                        publisherId: ReferenceKeys.DataArea.Ia,
                        answers: new List<QmAnswerReport>()
                                     {
                                         new QmAnswerReport(Guid.Empty, 1, "Техническое обслуживание", conformity: string.Concat("Осмотр и мелкий ремонт арматуры, очистка арматуры и приводного устройства от загрязнения, наледи и определение их технической безопасности"), numeric: null, prec: null, correct: false),
                                         new QmAnswerReport(Guid.Empty, 2, "Текущий ремонт", "Ремонт запорной арматуры", null, null, false),
                                         new QmAnswerReport(Guid.Empty, 3, "Капитальный ремонт", conformity: "Замена неисправных задвижек, вентилей, кранов", numeric: null, prec: null, correct: false),
                                     }
                    ),
                    new QmQuestionReport(
                        id: Guid.Empty,
                        num: 4,
                        name: "За сколько дней заказчик (владелец) обязан сообщить в территориальный орган Госгортехнадзора России о дате и месте работы приемочной комиссии?",
                        questType: QuestionType.NumericalAnswer,
                        bookMark: "Document.htm#b3_2",
                        showHint: true,
                        documentId: documentId,
                        documentName: documentName,
                        publisherId: ReferenceKeys.DataArea.Ia,
                        answers: new List<QmAnswerReport>()
                                     {
                                         new QmAnswerReport(Guid.Empty, 1, name: null, conformity: null, numeric: 5, prec: 0, correct: false),
                                     }
                    ),
                };

            // The template goes through the same writer as exported questions, so it has exactly
            // the layout ParseQuestionImportTemplate reads.
            return BuildQuestionSpecializedReport(exampledata);
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildQuestionSpecializedReport(IReadOnlyList<QmQuestionReport> rows)
    {
        // Writes the layout ParseQuestionImportTemplate reads back: a document row, then for each
        // question its type header, the question row (name, bookmark, id), an "Ответ" row and the
        // answer rows, then the end marker. Empty identifiers (the template's examples) stay empty.
        string? Key(Guid id) => id == Guid.Empty ? null : id.ToString();
        // The document row takes the document name of the first question. For an empty list the
        // name is null, and the file holds only this row and the end marker.
        var csv = new List<QuestionCsv> { new("Документ", rows.FirstOrDefault()?.DocumentName) };
        foreach (var question in rows)
        {
            // Any question type other than the first three named arms is written with the
            // numerical-answer header.
            csv.Add(new QuestionCsv(question.QuestType switch
            {
                QuestionType.MultipleChoice => "Вопрос типа 1 (выбор из списка)",
                QuestionType.SequenceDefinition => "Вопрос типа 2 (последовательность)",
                QuestionType.EstablishmentConformity => "Вопрос типа 3 (соответствие)",
                _ => "Вопрос типа 4 (числовой ответ)",
            }));
            // The column order name, bookmark, Id matches what the parser reads from the first,
            // second and third columns of a question row.
            csv.Add(new QuestionCsv(question.Name, question.BookMark, Key(question.Id)));
            csv.Add(new QuestionCsv("Ответ"));
            // Each answer row mirrors the parser: a choice gives "ДА" or "НЕТ", a match gives the
            // conformity text, a numerical answer gives value and precision formatted with the
            // current culture (5 and 0 become "5;0"), and a sequence gives the name only.
            foreach (var answer in question.Answers)
                csv.Add(question.QuestType switch
                {
                    QuestionType.MultipleChoice => new QuestionCsv(answer.Name, answer.Correct ? "ДА" : "НЕТ", Key(answer.Id)),
                    QuestionType.EstablishmentConformity => new QuestionCsv(answer.Name, answer.Conformity, Key(answer.Id)),
                    QuestionType.NumericalAnswer => new QuestionCsv(answer.Numeric?.ToString(), answer.Prec?.ToString(), Key(answer.Id)),
                    _ => new QuestionCsv(answer.Name, null, Key(answer.Id)),
                });
        }
        // The parser stops at this marker.
        csv.Add(new QuestionCsv("Конец документа"));
        // All fields are quoted and no header row is written, matching the flags the parser reads
        // with.
        return ObjectToCsvMemoryWriter(csv, true, false);
    }

    /// <inheritdoc />
    public byte[] BuildSectionReport(IReadOnlyList<SectionTableDto> rows, string format, string templateFolder)
    {
        // The rows are reordered depth-first from the roots (ParentId null). Rows whose parent
        // chain does not reach a root are not reachable and are left out of the report.
        var collection = new List<SectionTableDto>();
        SectionListToTree(rows, null, "", collection);

        // The ordered list, with FullNum filled in, is bound as "SectionDto".
        return CreateReport(
            collection,
            "SectionDto",
            Path.Combine(templateFolder, "_section.frx"),
            format).ToArray();
    }

    /// <summary>
    /// Добавить нумерацию к строкам разделов
    /// </summary>
    /// <param name="rows">Подмножество строк для вычисления нумерации</param>
    /// <param name="parentId">Родительский раздел этого подмножества</param>
    /// <param name="path">Путь к предыдущему уровню</param>
    /// <param name="tree">Возвращаемый список строк</param>
    /// <typeparam name="T">Тип, реализующий информацию о древовидной структуре</typeparam>
    private void SectionListToTree<T>(IReadOnlyList<T> rows, Guid? parentId, string path, IList<T> tree)
        where T : IHierarchy
    {
        try
        {
            // The children of parentId are taken in input order. Where scans the whole list on
            // every call, so each level rescans all the rows.
            foreach (var item in rows.Where(m => m.ParentId == parentId))
            {
                // Builds the dotted number from the parent's path: a root with Num 2 gives "2",
                // its child with Num 3 gives "2.3" and that child's child with Num 1 gives
                // "2.3.1". The value is written onto the row object itself.
                item.FullNum = string.IsNullOrEmpty(path) ? $"{item.Num}" : $"{path}.{item.Num}";
                // A parent is added before its descendants, so the list comes out in pre-order.
                tree.Add(item);
                // The recursion depth equals the depth of the tree.
                SectionListToTree(rows, item.Id, item.FullNum, tree);
            }
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildSectionsWithDocumentsReport(IReadOnlyList<SectionWithDocumentsDto> rows, string format, string templateFolder)
    {
        var collection = new List<SectionWithDocumentsDto>();
        // Uses the same tree walk as sections, so rows not reachable from a root are left out.
        SectionListToTree(rows, null, "", collection);

        return CreateReport(
            collection,
            typeof(SectionWithDocumentsDto).Name,
            Path.Combine(templateFolder, "_sectionswithdocuments.frx"),
            format).ToArray();
    }

    /// <inheritdoc />
    public byte[] BuildSequenceOptionReport(IReadOnlyList<SequenceOptionDto> rows, string reportTitle, string format, string templateFolder)
    {
        try
        {
            // The title becomes "reportTitle" for _sequenceoption.frx.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = reportTitle },
                                 };

            return CreateReport(
                rows,
                typeof(SequenceOptionDto).Name,
                Path.Combine(templateFolder, "_sequenceoption.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildSequenceTaskReport(IReadOnlyList<SequenceTaskTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The sequence task rows are bound under their class name, with no parameters.
            return CreateReport(
                rows,
                typeof(SequenceTaskTableDto).Name,
                Path.Combine(templateFolder, "_sequencetask.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildSequenceTestItemReport(IReadOnlyList<SequenceTestItemTableDto> rows, string name, string format, string templateFolder)
    {
        try
        {
            // The name argument reaches the template as "reportTitle".
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = name },
                                 };

            return CreateReport(
                rows,
                typeof(SequenceTestItemTableDto).Name,
                Path.Combine(templateFolder, "_sequencetestitem.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildSessionLogConfigReport(IReadOnlyList<SessionLogDto> rows, string format, string templateFolder)
    {
        try
        {
            // The session log rows are bound as "SessionLogDto".
            return CreateReport(
                rows,
                typeof(SessionLogDto).Name,
                Path.Combine(templateFolder, "_sessionlog.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildFilialReport(IReadOnlyList<FilialDto> rows, string format, string templateFolder)
    {
        try
        {
            // Filials are flattened into tree order with dotted numbers before reporting, as
            // sections are.
            var collection = new List<FilialDto>();
            FilialListToTree(rows, null, "", collection);

            return CreateReport(
                collection,
                typeof(FilialDto).Name,
                Path.Combine(templateFolder, "_filial.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Works the same way as SectionListToTree but is specific to FilialDto, and it follows
    /// FilialId as the parent link.
    /// </summary>
    private void FilialListToTree(IReadOnlyList<FilialDto> rows, Guid? parentId, string path, IList<FilialDto> tree)
    {
        try
        {
            // Roots are the filials whose FilialId is null; each recursive call then picks the
            // rows whose FilialId equals the current item's Id.
            foreach (var item in rows.Where(m => m.FilialId == parentId))
            {
                // This gives the same dotted numbering as sections: root 1, child 4, grandchild 2
                // become "1", "1.4" and "1.4.2".
                item.FullNum = string.IsNullOrEmpty(path) ? $"{item.Num}" : $"{path}.{item.Num}";
                tree.Add(item);
                FilialListToTree(rows, item.Id, item.FullNum, tree);
            }
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildSystemInteractionLogConfigReport(IReadOnlyList<InteractionLogDto> rows, string format, string templateFolder)
    {
        try
        {
            // The interaction log rows are bound as "InteractionLogDto".
            return CreateReport(
                rows,
                typeof(InteractionLogDto).Name,
                Path.Combine(templateFolder, "_interactionlog.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildTestingRegulationReport(IReadOnlyList<TestingRegulationTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The testing regulation rows are bound under their class name.
            return CreateReport(
                rows,
                typeof(TestingRegulationTableDto).Name,
                Path.Combine(templateFolder, "_testingregulation.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildTicketQuestionReport(IReadOnlyList<TicketQuestionTableDto> rows, int? ticketNum, string programName, string format, string templateFolder)
    {
        try
        {
            // A null ticketNum becomes an empty string in the "reportTitleNum" parameter, the same
            // way the programmable variable report handles it.
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitleNum", Value = ticketNum.ToString() },
                                     new() { Key = "reportTitleName", Value = programName },
                                 };

            return CreateReport(
                rows,
                typeof(TicketQuestionTableDto).Name,
                Path.Combine(templateFolder, "_ticketquestion.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildTicketReport(IReadOnlyList<TicketTableDto> rows, string reportTitle, string format, string templateFolder)
    {
        try
        {
            // The title is passed as "reportTitle".
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = reportTitle },
                                 };

            return CreateReport(
                rows,
                typeof(TicketTableDto).Name,
                Path.Combine(templateFolder, "_ticket.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildTrainingOptionReport(IReadOnlyList<TrainingOptionTableDto> rows, string reportTitle, string format, string templateFolder)
    {
        try
        {
            // The title reaches _trainingoption.frx as "reportTitle".
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "reportTitle", Value = reportTitle },
                                 };

            return CreateReport(
                rows,
                typeof(TrainingOptionTableDto).Name,
                Path.Combine(templateFolder, "_trainingoption.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildTrainingReport(IReadOnlyList<TrainingTableDto> rows, string format, string templateFolder)
    {
        try
        {
            // The training rows are bound under their class name, with no parameters.
            return CreateReport(
                rows,
                typeof(TrainingTableDto).Name,
                Path.Combine(templateFolder, "_training.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildTrainingGraphReport(IReadOnlyList<TrainingGraphDto> rows, string title, string format, string templateFolder)
    {
        try
        {
            // Like the question report, this template takes its title under the key "title".
            var parameters = new List<FastReportParam>
                                 {
                                     new() { Key = "title", Value = title },
                                 };

            return CreateReport(
                rows,
                typeof(TrainingGraphDto).Name,
                Path.Combine(templateFolder, "_traininggraph.frx"),
                format,
                parameters).ToArray();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildUserReport(IReadOnlyList<UserProfileDto> rows, string format, string templateFolder)
    {
        try
        {
            // The user profile rows are bound as "UserProfileDto" for _user.frx.
            return CreateReport(
                rows,
                typeof(UserProfileDto).Name,
                Path.Combine(templateFolder, "_user.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }

    #region конвертация объектов в csv-файлы

    /// <summary>
    /// Создать CSV-файл в памяти, на основе любого объекта, наследуемого от CsvBase
    /// </summary>
    /// <typeparam name="T">Тип, наследуемый от CsvBase</typeparam>
    /// <param name="rows">Список объектов</param>
    /// <param name="shouldQuote">Использовать ли кавычки для обернутия каждого из полей</param>
    /// <returns>Файл CSV в памяти, а возвращаемый массив -- его содержимое</returns>
    private byte[] ObjectToCsvMemoryWriter<T>(IEnumerable<T> rows, bool shouldQuote = false, bool hasHeaderRecord = true)
        where T : CsvBase
    {
        try
        {
            // The current culture controls how numbers and dates in cells are written, while the
            // delimiter is always ";". The quoting flag is applied to every field alike.
            var config = new CsvConfiguration(CultureInfo.CurrentCulture)
                             {
                                 Encoding = Encoding.UTF8,
                                 Delimiter = ";",
                                 HasHeaderRecord = hasHeaderRecord,
                                 ShouldQuote = args => shouldQuote
                             };
            // The writer chain is disposed from the inside out before ToArray, which flushes the
            // buffered text into the stream. MemoryStream.ToArray still works after the
            // StreamWriter has closed the stream.
            using (var stream = new MemoryStream())
            {
                // Encoding.UTF8 carries a byte order mark, so the output starts with the UTF-8
                // BOM.
                using (var streamWriter = new StreamWriter(stream, Encoding.UTF8))
                {
                    using (var csv = new CsvWriter(streamWriter, config, false))
                    {
                        csv.WriteRecords(rows);
                    }
                }
                return stream.ToArray();
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Преобразовать CSV-файл в памяти к набору объектов, наследуемых от CsvBase
    /// </summary>
    /// <typeparam name="T">Тип, наследуемый от CsvBase</typeparam>
    /// <param name="ms">Экземпляр MemoryStream, содержащий CSV-файл</param>
    /// <param name="shouldQuote">Использовать ли кавычки для обернутия каждого из полей</param>
    /// <returns>Список объектов</returns>
    private List<T> CsvMemoryToObjectReader<T>(MemoryStream ms, bool shouldQuote = false, bool hasHeaderRecord = true)
        where T : CsvBase
    {
        try
        {
            // The configuration matches the writer's, so files written by this class can be read
            // back with the same flags.
            var config = new CsvConfiguration(CultureInfo.CurrentCulture)
                             {
                                 Encoding = Encoding.UTF8,
                                 Delimiter = ";",
                                 HasHeaderRecord = hasHeaderRecord,
                                 ShouldQuote = args => shouldQuote
                             };

            // Rewinds the stream, because a caller that has just filled it leaves the position at
            // the end.
            ms.Seek(0, SeekOrigin.Begin);

            // Disposing the StreamReader also closes ms, so the caller's stream cannot be read
            // again after parsing. A leading BOM is detected and skipped.
            using (var streamReader = new StreamReader(ms, Encoding.UTF8))
            {
                using (var csvReader = new CsvReader(streamReader, config, false))
                {
                    // ToList reads all the records before the reader is disposed, because
                    // GetRecords is evaluated lazily.
                    return csvReader.GetRecords<T>().ToList();
                }
            }
        }
        catch
        {
            throw;
        }
    }

    #endregion

    #region пользователи

    /// <summary>
    /// Создать CSV-файл с примером структуры файла-загрузки пользователей
    /// </summary>
    /// <returns>CSV-файл с описанием загрузки пользователей</returns>
    public byte[] BuildUserImportTemplate()
    {
        try
        {
            // There are three sample user rows; the last column holds "ДА" or "НЕТ" and is later
            // passed unchanged into UserImportDto as DepartmentCurator.
            var exampledata = new List<UserCsv>()
                                  {
                                      new UserCsv(
                                          "Иванов Иван Иванович", 
                                          "ivanov", 
                                          "ivanov@company.example", 
                                          "Директор", 
                                          "Центр подготовки персонала", 
                                          "НЕТ"),
                                      new UserCsv(
                                          "Петров Петр Петрович",
                                          "petrov",
                                          "petrov@company.example",
                                          "Главный инженер",
                                          "Служба программно-аппаратных комплексов",
                                          "НЕТ"),
                                      new UserCsv(
                                          "Сидоров Сергей Сергеевич",
                                          "sidorov",
                                          "sidorov@company.example",
                                          "Начальник отдела",
                                          "Служба информационной безопасности",
                                          "ДА")
                                  };
            // The default flags write a header row and no quotes, which is what
            // ParseUserImportTemplate expects when it reads with its defaults.
            return ObjectToCsvMemoryWriter(exampledata);
        }
        catch
        {
            throw;
        }
    }

    #endregion

    #region Должности

    /// <summary>
    /// Создать CSV-файл с примером структуры файла-загрузки должностей
    /// </summary>
    /// <returns>CSV-файл с описанием загрузки должностей</returns>
    public byte[] BuildPostImportTemplate()
    {
        try
        {
            // Sample post names, one per row, under the header the writer emits.
            var exampledata = new List<PostCsv>()
                                  {
                                      new PostCsv("Директор"),
                                      new PostCsv("Мастер"),
                                      new PostCsv("Главный инженер"),
                                      new PostCsv("Начальник отдела"),
                                      new PostCsv("Ведущий специалист по охране труда"),
                                  };
            // With the default flags the output has a header row and no quoting, matching
            // ParsePostImportTemplate.
            return ObjectToCsvMemoryWriter(exampledata);
        }
        catch
        {
            throw;
        }
    }

    #endregion

    #region Подразделения

    /// <summary>
    /// Создать CSV-файл с примером структуры файла-загрузки подразделений
    /// </summary>
    /// <returns>CSV-файл с описанием загрузки подразделений</returns>
    public byte[] BuildDepartmentImportTemplate()
    {
        try
        {
            // Sample department names, one per row.
            var exampledata = new List<DepartmentCsv>()
                                  {
                                      new DepartmentCsv("Департамент экономики и финансов"),
                                      new DepartmentCsv("Отдел обеспечения режима секретности"),
                                      new DepartmentCsv("Служба информационной безопасности"),
                                      new DepartmentCsv("Служба программно-аппаратных комплексов"),
                                      new DepartmentCsv("Центр подготовки персонала"),
                                  };
            return ObjectToCsvMemoryWriter(exampledata);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Импортировать CSV-файл с список Должностей
    /// </summary>
    /// <param name="ms">Файл в памяти, содержащий отчет о должностях</param>
    /// <returns>Список Должностей</returns>
    public List<string> ParsePostImportTemplate(MemoryStream ms)
    {
        try
        {
            // Reads with a header row expected and returns each row's Name in file order;
            // duplicates and blank names are kept as they are.
            return CsvMemoryToObjectReader<PostCsv>(ms).Select(x => x.Name).ToList();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Импортировать CSV файл со списком Подразделений
    /// </summary>
    /// <param name="ms">Файл в памяти, содержащий отчет о Подразделениях</param>
    /// <returns> Список Подразделений</returns>
    public List<string> ParseDepartImportTemplate(MemoryStream ms)
    {
        try
        {
            // Returns the department names in file order, with no filtering of duplicates or
            // blanks.
            return CsvMemoryToObjectReader<DepartmentCsv>(ms).Select(x => x.Name).ToList();
        }
        catch
        {
            throw;
        }
    }
    #endregion

    /// <summary>
    /// Импортировать CSV-файл со списком пользователей
    /// </summary>
    /// <param name="ms">Файл в памяти, содержащий отчет о пользователях</param>
    /// <returns>Список пользователей</returns>
    public List<UserImportDto> ParseUserImportTemplate(MemoryStream ms)
    {
        try
        {
            // Each CSV row is copied field by field into a UserImportDto as strings; nothing is
            // validated here.
            return CsvMemoryToObjectReader<UserCsv>(ms)
                .Select(x =>
                            new UserImportDto(x.Name, x.Login, x.Email, x.PostName, x.DepartmentName, x.DepartmentCurator))
                .ToList();
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public byte[] BuildApiSettingReport(IReadOnlyList<AssemblyGlobalConfigDto> rows, string format, string templateFolder)
    {
        try
        {
            // AssemblyGlobalConfigDto rows are registered under the fixed name "ApiSettingDto".
            return CreateReport(
                rows,
                "ApiSettingDto",
                Path.Combine(templateFolder, "_apisetting.frx"),
                format).ToArray();
        }
        catch
        {
            throw;
        }
    }
}
