/*
 * Declares synchronous builders that turn DTO row lists into report file bytes, plus import
 * templates and parsers that read a MemoryStream back into rows. Report builders take the rows,
 * then any title, names or flags, and last a format string and a template folder. The import
 * template builders and BuildQuestionSpecializedReport take no format or folder.
 */
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Contracts.Logging;
using WE.Services.Contracts.Settings;

namespace WE.Services.Interfaces.Reports
{
    /// <summary>
    /// Builds the report files (in the format asked for, from the templates in the template folder)
    /// and the CSV import templates, and reads the CSV imports back.
    /// </summary>
    public interface IReportGenerator
    {
        byte[] BuildAdditionalMenuElementReport(IReadOnlyList<TrainingAdditionalMenuDto> rows, string reportTitle, string format, string templateFolder);
        byte[] BuildDebConfigReport(IReadOnlyList<DebConfigDto> rows, string format, string templateFolder);
        byte[] BuildDepartmentReport(IReadOnlyList<DepartmentTableDto> rows, string format, string templateFolder);
        byte[] BuildDocumentReport(IReadOnlyList<DocumentTableDto> rows, string format, string templateFolder);
        byte[] BuildDocumentWithQuestionOnUpdateReport(IReadOnlyList<DocumentWithQuestionOnUpdateDto> rows, string format, string templateFolder);
        /// <summary>
        /// printProgs and printTiCount are independent flags given before the format and folder.
        /// </summary>
        byte[] BuildModulesUseDocumentsReportReport(IReadOnlyList<DocumentUsedInModulesDto> rows, bool printProgs, bool printTiCount, string format, string templateFolder);
        /// <summary>
        /// Takes SystemLogDto rows; ISystemLogService.GetReportAsync receives the same format and
        /// template pair.
        /// </summary>
        byte[] BuildSystemLogConfigReport(IReadOnlyList<SystemLogDto> rows, string format, string templateFolder);
        /// <summary>
        /// The member and course builders for a group take a title, while BuildGroupReport takes
        /// only the rows.
        /// </summary>
        byte[] BuildGroupMemberReport(IReadOnlyList<GroupMemberTableDto> rows, string title, string format, string templateFolder);
        byte[] BuildGroupProgramReport(IReadOnlyList<GroupCourseTableDto> rows, string title, string format, string templateFolder);
        byte[] BuildGroupReport(IReadOnlyList<GroupTableDto> rows, string format, string templateFolder);
        byte[] BuildCourseGradeStatisticReport(IReadOnlyList<CourseGradeStatisticReportDto> rows, string title, string format, string templateFolder);
        /// <summary>
        /// Takes the module and document names as plain strings; the parameter is spelled
        /// moduleNane, so named arguments must use that spelling.
        /// </summary>
        byte[] BuildIncludedInModuleDocumentQuestionReport(IReadOnlyList<QuestionTableDto> rows, string moduleNane, string documentName, string format, string templateFolder);
        byte[] BuildModuleReport(IReadOnlyList<ModuleTableDto> rows, string format, string templateFolder);
        byte[] BuildModuleUnitReport(IReadOnlyList<ModuleComponentDto> rows, string title, string format, string templateFolder);
        byte[] BuildModuleCoursesReport(IReadOnlyList<CourseTableDto> rows, string reportTitle, string format, string templateFolder);
        byte[] BuildPostReport(IReadOnlyList<PostTableDto> rows, string format, string templateFolder);
        byte[] BuildProgrammableOptionReport(IReadOnlyList<ProgrammableOptionTableDto> rows, string name, string format, string templateFolder);
        byte[] BuildProgrammableTaskReport(IReadOnlyList<ProgrammableTaskTableDto> rows, string format, string templateFolder);
        byte[] BuildProgrammableTaskAlgorithmReport(IReadOnlyList<NameDto> rows, string name, string format, string templateFolder);
        byte[] BuildProgramModuleReport(IReadOnlyList<CourseModuleTableDto> rows, string title, string format, string templateFolder);
        byte[] BuildProgramReport(IReadOnlyList<CourseTableDto> rows, string format, string templateFolder);
        /// <summary>
        /// Takes ProtocolTableDto rows, the same type that ITestingService.GetProtocolsAsync lists,
        /// as opposed to the single detailed row below.
        /// </summary>
        byte[] BuildProtocolReport(IReadOnlyList<ProtocolTableDto> rows, string format, string templateFolder);
        /// <summary>
        /// Takes a single ProtocolDetailedDto rather than a list, with the same
        /// printOnlyIncorrectAnswers flag and ushort printDocName that
        /// ITestingService.GetProtocolExtendedReportAsync receives.
        /// </summary>
        byte[] BuildProtocolExtendedReport(ProtocolDetailedDto row, bool printOnlyIncorrectAnswers, ushort printDocName, string format, string templateFolder);
        byte[] BuildQuestionReport(IReadOnlyList<QuestionTableDto> rows, string title, string format, string templateFolder);
        /// <summary>
        /// Returns a mutable List of QuestionImportDto rather than a read-only list, so callers may
        /// change the parsed rows.
        /// </summary>
        List<QuestionImportDto> ParseQuestionImportTemplate(MemoryStream ms);
        /// <summary>
        /// Both arguments are nullable, and unlike the report builders this call takes no format or
        /// template folder.
        /// </summary>
        byte[] BuildQuestionImportTemplate(Guid? documentId, string? documentName);
        /// <summary>
        /// Takes QmQuestionReport rows from WE.Domain.Core.QueryModels instead of a service DTO,
        /// and no format or folder.
        /// </summary>
        byte[] BuildQuestionSpecializedReport(IReadOnlyList<QmQuestionReport> rows);
        byte[] BuildSectionReport(IReadOnlyList<SectionTableDto> rows, string format, string templateFolder);
        byte[] BuildSectionsWithDocumentsReport(IReadOnlyList<SectionWithDocumentsDto> rows, string format, string templateFolder);
        byte[] BuildSequenceOptionReport(IReadOnlyList<SequenceOptionDto> rows, string reportTitle, string format, string templateFolder);
        byte[] BuildSequenceTaskReport(IReadOnlyList<SequenceTaskTableDto> rows, string format, string templateFolder);
        byte[] BuildSequenceTestItemReport(IReadOnlyList<SequenceTestItemTableDto> rows, string name, string format, string templateFolder);
        /// <summary>
        /// Takes SessionLogDto rows, the type ISessionLogService.GetRecordsAsync returns in its
        /// grid.
        /// </summary>
        byte[] BuildSessionLogConfigReport(IReadOnlyList<SessionLogDto> rows, string format, string templateFolder);
        byte[] BuildFilialReport(IReadOnlyList<FilialDto> rows, string format, string templateFolder);
        /// <summary>
        /// Builds from InteractionLogDto rows; the System prefix in its name matches the
        /// SystemInteractionLogService property of IServiceManager.
        /// </summary>
        byte[] BuildSystemInteractionLogConfigReport(IReadOnlyList<InteractionLogDto> rows, string format, string templateFolder);
        byte[] BuildTestingRegulationReport(IReadOnlyList<TestingRegulationTableDto> rows, string format, string templateFolder);
        /// <summary>
        /// ticketNum is a nullable int, so a null ticket number can be passed along with the
        /// program name.
        /// </summary>
        byte[] BuildTicketQuestionReport(IReadOnlyList<TicketQuestionTableDto> rows, int? ticketNum, string programName, string format, string templateFolder);
        byte[] BuildTicketReport(IReadOnlyList<TicketTableDto> rows, string reportTitle, string format, string templateFolder);
        byte[] BuildTrainingOptionReport(IReadOnlyList<TrainingOptionTableDto> rows, string reportTitle, string format, string templateFolder);
        byte[] BuildTrainingReport(IReadOnlyList<TrainingTableDto> rows, string format, string templateFolder);
        byte[] BuildTrainingGraphReport(IReadOnlyList<TrainingGraphDto> rows, string title, string format, string templateFolder);
        byte[] BuildUserReport(IReadOnlyList<UserProfileDto> rows, string format, string templateFolder);
        /// <summary>
        /// The user, post and department import templates take no input at all.
        /// </summary>
        byte[] BuildUserImportTemplate();
        byte[] BuildPostImportTemplate();
        byte[] BuildDepartmentImportTemplate();
        /// <summary>
        /// Post and department imports come back as plain string lists, while the user import below
        /// comes back as UserImportDto rows.
        /// </summary>
        List<string> ParsePostImportTemplate(MemoryStream ms);
        List<string> ParseDepartImportTemplate(MemoryStream ms);
        List<UserImportDto> ParseUserImportTemplate(MemoryStream ms);
        /// <summary>
        /// Pairs with IApiSettingService.GetReportAsync, which receives the same format and
        /// template strings.
        /// </summary>
        byte[] BuildApiSettingReport(IReadOnlyList<AssemblyGlobalConfigDto> rows, string format, string templateFolder);
    }
}
