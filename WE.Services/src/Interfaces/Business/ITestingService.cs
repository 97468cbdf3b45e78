/*
 * Declares testing and protocol work: protocol grids of themes, questions and answers with
 * autocomplete, report files, deletion and clearing, sending to RSP, and the testing calls
 * themselves. Most testing calls are keyed by a protocol id and a theme id, and the getter and
 * saver for each test kind (theory, programmable, training, sequence) are declared side by side.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts;

namespace WE.Services.Interfaces.Business
{
    public interface ITestingService
    {
        /// <summary>
        /// The theme id comes before the search here, the reverse of the parameter order in
        /// GetProtocolThemesAsync and the answer grids.
        /// </summary>
        Task<DataTableResponseDto<ProtocolQuestionTableDto>> GetProtocolQuestionTables(Guid themeId, SearchTableDto search);
        /// <summary>
        /// Takes only a day count, like IAlertService.ClearUserAlertsAsync, and returns no data.
        /// </summary>
        Task ClearProtocolsAsync(int days);
        Task<DataTableResponseDto<ProtocolTableDto>> GetProtocolsAsync(SearchTableDto search, string userName);
        Task<DataTableResponseDto<ProtocolThemeTableDto>> GetProtocolThemesAsync(SearchTableDto search, Guid protocolId);
        Task<DataTableResponseDto<ProtocolAnswerDto>> GetProtocolAllAnswersAsync(SearchTableDto search, Guid questionId);
        /// <summary>
        /// Unlike GetProtocolAllAnswersAsync, this call also needs the QuestionType of the
        /// question.
        /// </summary>
        Task<DataTableResponseDto<ProtocolAnswerDto>> GetProtocolSelectedAnswersAsync(SearchTableDto search, Guid questionId, QuestionType questType);
        Task<EntityResponseDto<IReadOnlyList<string>>> GetProtocolAutocompleteRecordsAsync(SearchTableDto search, string userName);
        Task DeleteProtocolsAsync(Guid[] ids, string userName);
        /// <summary>
        /// printOnlyIncorrectAnswers and the ushort printDocName are the same pair that
        /// IReportGenerator.BuildProtocolExtendedReport receives; checkShowProtocolProrerty is an
        /// extra flag with no counterpart there.
        /// </summary>
        Task<FileDto> GetProtocolExtendedReportAsync(Guid id, bool printOnlyIncorrectAnswers, ushort printDocName, bool checkShowProtocolProrerty, string format, string template);
        Task<FileDto> GetProtocolReportAsync(SearchTableDto search, string userName, string format, string template);
        Task SendProtocolToRspAsync(Guid protocolId, string template, string userName);
        /// <summary>
        /// Both the wrapped task result and the response itself are nullable, and every argument is
        /// optional.
        /// </summary>
        Task<EntityResponseDto<TestingDataDto>?> GetTestingDataAsync(Guid? programId, int? controlType, string? userName);
        Task<EntityResponseDto<CourseTestingDataDto>?> GetProgramTestingDataAsync(Guid? programId);
        /// <summary>
        /// Two overloads: this one starts from a program id and a module id, and the next takes the
        /// TestingDataDto type that GetTestingDataAsync wraps.
        /// </summary>
        Task<EntityResponseDto<ProtocolThemeDto>> CreateProtocolAsync(Guid programId, Guid moduleId, string currentUserLogin);
        Task<EntityResponseDto<ProtocolThemeDto>> CreateProtocolAsync(TestingDataDto testSelectionDetail, string currentUserLogin);
        /// <summary>
        /// isTimeOff and isEnd are independent flags, so callers pass each separately for the
        /// theme.
        /// </summary>
        Task<EntityResponseDto<ProtocolThemeDto>> CalculateProtocolByThemeAsync(Guid protocolId, Guid themeId, bool isTimeOff, bool isEnd);
        Task<EntityResponseDto<ProtocolTheoryTestingDataDto>> GetTheoryTestingDataAsync(Guid protocolId, Guid themeId);
        /// <summary>
        /// Takes the current question id and an optional next question id, with a mutable list of
        /// answers, and returns a ProtocolQuestionDto.
        /// </summary>
        Task<EntityResponseDto<ProtocolQuestionDto>> SaveProtocolTheoryAnswersAsync(Guid protocolId, Guid questionId, Guid? nextQuestionId, int testTime, List<ProtocolAnswerDto> answers);
        /// <summary>
        /// This getter and the training and sequence getters take a path string beside the ids,
        /// which GetTheoryTestingDataAsync does not.
        /// </summary>
        Task<EntityResponseDto<ProtocolProgrammableTestingDataDto>> GetProgrammableTestingDataAsync(Guid protocolId, Guid themeId, string path);
        Task<EntityResponseDto<string>> SaveProtocolProgrammableAnswersAsync(Guid protocolId, Guid themeId, int testTime, int numLine, string textLine, double currentFine, int actionType);
        Task<EntityResponseDto<ProtocolTrainingTestingDataDto>> GetTrainingTestingDataAsync(Guid protocolId, Guid themeId, string path);
        /// <summary>
        /// Differs from SaveProtocolProgrammableAnswersAsync only by the extra operationPenalty
        /// argument; both send a line number, line text, current fine and an int action type.
        /// </summary>
        Task<EntityResponseDto<string>> SaveProtocolTrainingAnswersAsync(Guid protocolId, Guid themeId, int testTime, int numLine, string textLine, double currentFine, double operationPenalty, int actionType);
        Task<EntityResponseDto<ProtocolSequenceTestingDataDto>> GetSequenceTestingDataAsync(Guid protocolId, Guid themeId, string path);
        /// <summary>
        /// Sequence answers are a single answer id with a double value and the current item number,
        /// not the line-based arguments of the programmable and training savers.
        /// </summary>
        Task<EntityResponseDto<ProtocolSequenceTestItemDto>> SaveProtocolSequenceAnswersAsync(Guid protocolId, Guid themeId, int testTime, Guid answerId, double answer, int currentTestItemNum);
        Task<EntityResponseDto<ProtocolHeaderDto>> GetProtocolHeaderAsync(Guid protocolId, string template, string currentUserLogin);
        /// <summary>
        /// Has the same signature as IDesignerService.CacheQuestImageFileBeforeOpenAsync.
        /// </summary>
        Task<EntityResponseDto<string>> CacheQuestImageFileBeforeOpenAsync(Guid questionId, string path, string userName);
    }
}
