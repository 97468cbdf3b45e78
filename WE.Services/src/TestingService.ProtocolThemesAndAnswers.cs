/*
 * Serves paged lists of a control protocol's themes and answers, deletes old protocols, and sends
 * a finished protocol to the external RSP protocol storage. Each list method builds a predicate,
 * counts the matches, works out the page count, loads one page through the repository and maps it
 * to DTOs. Each method writes any exception to the system log and rethrows it unchanged. Sending
 * adds an interaction log entry in the Run state before any work with the storage, then marks that
 * entry completed or failed.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services;

internal sealed partial class TestingService : ITestingService
{
    #region Методы получения протоколов/тем/заданий

    /// <summary>
    /// Returns one page of the themes that belong to protocolId, sorted by the column and direction
    /// the table asks for.
    /// </summary>
    public async Task<DataTableResponseDto<ProtocolThemeTableDto>> GetProtocolThemesAsync(
        SearchTableDto search, Guid protocolId)
    {
        try
        {
            var predicate = PredicateBuilder.True<ProtocolTheme>();
            predicate = predicate.And(x => x.ProtocolId.Equals(protocolId));

            // Only sord "asc" sorts ascending; any other value, null included, sorts descending.
            // The "name" column sorts by Num, and an unknown sidx falls back to ComponentType.
            Func<IQueryable<ProtocolTheme>, IOrderedQueryable<ProtocolTheme>> orderBy = search.sord switch
            {
                "asc" => search.sidx switch
                {
                    "name" => (x => x.OrderBy(m => m.Num)),
                    "componentName" => (x => x.OrderBy(m => m.ComponentType)),
                    "mark" => (x => x.OrderBy(m => m.Mark)),
                    "questionCount" => (x => x.OrderBy(m => m.Questions.Count)),
                    _ => (x => x.OrderBy(m => m.ComponentType))
                },
                _ => search.sidx switch
                {
                    "name" => (x => x.OrderByDescending(m => m.Num)),
                    "componentName" => (x => x.OrderByDescending(m => m.ComponentType)),
                    "mark" => (x => x.OrderByDescending(m => m.Mark)),
                    "questionCount" => (x => x.OrderByDescending(m => m.Questions.Count)),
                    _ => (x => x.OrderByDescending(m => m.ComponentType))
                }
            };

            var totalRecords = await _repositoryManager.ProtocolThemeRepository.CountAsync(predicate);
            // The page count rounds up, so 25 records with 10 rows give Ceiling(2.5) = 3 pages; no
            // records give 0 pages.
            var totalPages = totalRecords == 0
                ? 0
                : (int)Math.Ceiling((double)totalRecords / search.rows);

            // Pages are 1-based: page 3 with 10 rows skips 20 records and takes 10.
            var response = await _repositoryManager.ProtocolThemeRepository.GetProtocolThemesAsync(predicate,
                orderBy, (search.page - 1) * search.rows, search.rows);
            return new DataTableResponseDto<ProtocolThemeTableDto>(totalPages, search.page,
                totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ProtocolThemeTableDto>>(response));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Private, OperationType.Read,
                DebugLevel.ERROR, "Получение списка список тем протокола контроля", exp);

            // A bare throw keeps the original stack trace after the failure has been logged.
            throw;
        }
    }

    /// <summary>
    /// Returns a page of every answer row of the question, ordered by Num, whether or not the
    /// tester gave a value.
    /// </summary>
    public async Task<DataTableResponseDto<ProtocolAnswerDto>> GetProtocolAllAnswersAsync(
        SearchTableDto search, Guid questionId)
    {
        try
        {
            var predicate = PredicateBuilder.True<ProtocolAnswer>();
            predicate = predicate.And(x => x.ProtocolQuestionId.Equals(questionId));

            var totalRecords = await _repositoryManager.ProtocolAnswerRepository.CountAsync(predicate);
            var totalPages = totalRecords == 0
                ? 0
                : (int)Math.Ceiling((double)totalRecords / search.rows);

            var response = await _repositoryManager.ProtocolAnswerRepository.GetProtocolAnswersAsync(predicate,
                x => x.OrderBy(m => m.Num), (search.page - 1) * search.rows, search.rows);
            return new DataTableResponseDto<ProtocolAnswerDto>(totalPages, search.page,
                totalRecords, ServiceMapper.Mapper.Map<IReadOnlyList<ProtocolAnswerDto>>(response));
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Private, OperationType.Read,
                DebugLevel.ERROR, "Получение списка ответов на тестовое задание протокола контроля", exp);

            throw;
        }
    }

    /// <summary>
    /// Returns a page of only the answers the tester actually gave. Both the count and the page
    /// come from the same filtered predicate, and the shape of each DTO depends on questType.
    /// </summary>
    public async Task<DataTableResponseDto<ProtocolAnswerDto>> GetProtocolSelectedAnswersAsync(
        SearchTableDto search, Guid questionId, QuestionType questType)
    {
        try
        {
            var predicate = PredicateBuilder.True<ProtocolAnswer>();
            // An answer counts as chosen only when it holds a value above zero, so null, zero and
            // negative answers are left out; a numeric question keeps any entered value.
            predicate = predicate.And(x => x.ProtocolQuestionId.Equals(questionId) &&
                                           x.Answer.HasValue &&
                                           (questType == QuestionType.NumericalAnswer || x.Answer.Value > 0));

            var totalRecords = await _repositoryManager.ProtocolAnswerRepository.CountAsync(predicate);
            var totalPages = totalRecords == 0
                ? 0
                : (int)Math.Ceiling((double)totalRecords / search.rows);

            var protocolAnswerDto = new List<ProtocolAnswerDto>();
            var protocolAnswers = await _repositoryManager.ProtocolAnswerRepository.GetProtocolAnswersAsync(predicate,
                x => x.OrderBy(m => m.Num), (search.page - 1) * search.rows, search.rows);

            // For a question type not listed here the page stays empty, while totalRecords and
            // totalPages still report the filtered count.
            switch (questType)
            {
                case QuestionType.MultipleChoice:
                    foreach (var item in protocolAnswers)
                    {
                        protocolAnswerDto.Add(new ProtocolAnswerDto(item.Id, item.Num, item.Name,
                            item.Conformity, item.Numeric, item.Prec, item.Correct, item.Answer));
                    }
                    break;
                case QuestionType.SequenceDefinition:
                    foreach (var item in protocolAnswers)
                    {
                        // The DTO's Num slot carries the position the tester chose, with -1 when
                        // there is none. An answer is correct when its stored Num equals that
                        // position: Num 2 with Answer 2 is correct, Num 2 with Answer 3 is not.
                        protocolAnswerDto.Add(new ProtocolAnswerDto(item.Id, (int?)(item.Answer ?? -1), item.Name,
                            item.Conformity, item.Numeric, item.Prec,
                            item.Num == (item.Answer ?? -1), item.Answer));
                    }
                    break;
                case QuestionType.EstablishmentConformity:
                    foreach (var item in protocolAnswers)
                    {
                        // The conformity shown is looked up only among the answers on the current
                        // page whose Num equals this item's Answer. If no such answer is on the
                        // page, the default value is used.
                        var conformity = protocolAnswers
                            .Where(x => x.Num == item.Answer)
                            .Select(x => x.Conformity)
                            .FirstOrDefault();

                        protocolAnswerDto.Add(new ProtocolAnswerDto(item.Id, item.Num, item.Name, conformity,
                            item.Numeric, item.Prec,
                            item.Num == (item.Answer ?? -1), item.Answer));
                    }
                    break;
                case QuestionType.NumericalAnswer:
                    // Only the first answer on the page is used. It is correct when the entered
                    // value lies within Prec of Numeric, and a missing Prec counts as 0. For
                    // example, Answer 10.2 with Numeric 10 and Prec 0.5 gives a gap of 0.2 ≤ 0.5,
                    // so it is correct. A missing Answer or Numeric leaves it incorrect.
                    var protocolAnswer = protocolAnswers.FirstOrDefault();
                    if (protocolAnswer is not null)
                    {
                        var correct = false;
                        if (protocolAnswer.Answer.HasValue && protocolAnswer.Numeric.HasValue)
                        {
                            correct = Math.Abs(protocolAnswer.Answer.Value - protocolAnswer.Numeric.Value) <=
                                              protocolAnswer.Prec.GetValueOrDefault();
                        }

                        // The entered value is passed as text in the name position, so the table
                        // shows what the tester typed.
                        protocolAnswerDto.Add(new ProtocolAnswerDto(protocolAnswer.Id, protocolAnswer.Num,
                            protocolAnswer.Answer?.ToString(), protocolAnswer.Conformity,
                            protocolAnswer.Numeric, protocolAnswer.Prec, correct, protocolAnswer.Answer));
                    }
                    break;
            }

            return new DataTableResponseDto<ProtocolAnswerDto>(totalPages, search.page, totalRecords, protocolAnswerDto);
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Private, OperationType.Read,
                DebugLevel.ERROR, "Получение списка ответов на тестовое задание протокола контроля", exp);

            throw;
        }
    }

    /// <summary>
    /// Passes days to the repository, which chooses and deletes the old protocols. Failures are
    /// logged as a Delete operation.
    /// </summary>
    public async Task ClearProtocolsAsync(int days)
    {
        try
        {
            await _repositoryManager.ProtocolRepository.ClearAsync(days);
        }
        catch (Exception exp)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Private, OperationType.Delete,
                DebugLevel.ERROR, "Очистка протоколов контроля", exp);

            throw;
        }
    }

    /// <summary>
    /// Sends the protocol's data and a PDF of its extended report to the RSP storage on behalf of
    /// userName. Any unmet condition ends in an exception.
    /// </summary>
    public async Task SendProtocolToRspAsync(Guid protocolId, string template, string userName)
    {
        // taskId stays Guid.Empty until an interaction log entry exists. The catch block therefore
        // marks an interaction as failed only if one was recorded.
        var taskId = Guid.Empty;

        try
        {
            var user = await _repositoryManager.UserRepository.GetUserProfileAsync(userName);
            if (user is null) throw new Exception("Пользователь, выполняющий действие, не найден");

            var protocol = await _repositoryManager.ProtocolRepository.GetAsync(protocolId);
            if (protocol is null) throw new Exception("Протокол не найден");

            // Only protocols that have a mark, have an RSP type set, and are of control type
            // Examination or SpecialTraining are sent. Every other protocol falls through to the
            // exception below.
            if (protocol.Mark.HasValue && protocol.RspType != RspControlType.NotSet)
            {
                if (protocol.ControlType == ControlType.Examination ||
                    protocol.ControlType == ControlType.SpecialTraining)
                {
                    var option = await _repositoryManager.InteractionSettingRepository
                        .GetBySystemTypeAsync(ExternalSystemType.RSP);
                    // The connection settings come from the interaction settings stored for the
                    // RSP system type, mapped to RspConfigDto.
                    if (option is null) throw new Exception("Не заданы параметры подключения к внешнему хранилищу протоколов");
                    var connection = ServiceMapper.Mapper.Map<RspConfigDto>(option);

                    // The Run entry is written before the report is built, so a failure while
                    // building or sending is recorded against this taskId.
                    taskId = Guid.NewGuid();
                    await _repositoryManager.InteractionLogRepository.AddAsync(
                        new InteractionLog(taskId, ExternalSystemType.RSP.Description(),
                            InteractionResultType.Run.Description(),
                            $"Протокол: {protocol.Id}; {protocol.Name}; {protocol.ProgramName}; " +
                            $"{protocol.DateTesting} (UTC); {protocol.Mark}; {protocol.FilialName}; " +
                            $"{protocol.TestTime}; {protocol.SpecStudyDate}", "Отправка протокола контроля в хранилище протоколов",
                            user.ProfileName));

                    // Builds the protocol's extended report as ".pdf" with the given template. Its
                    // bytes and extension are sent along with the protocol fields.
                    var file = await GetProtocolExtendedReportAsync(protocolId, false, 0,
                        false, ".pdf", template);
                    // The time sent is TestTime minus LeftTime divided by 60; for example,
                    // TestTime 60 and LeftTime 900 give 60 − 15 = 45.
                    await _protocolStorageInteractionService.SendProtocolAsync(new ProtocolInteractionDto(
                        protocol.Id, protocol.Name, protocol.Login, protocol.ProgramName, protocol.DateTesting,
                        protocol.SpecStudyDate, protocol.TestTime - protocol.LeftTime / 60,
                        (int)protocol.RspType, protocol.Mark, (int)protocol.EvaluationType, protocol.FilialName,
                            file.Data, file.Extension), connection);

                    // The entry is marked Completed only after the storage call returns without an
                    // exception.
                    await _repositoryManager.InteractionLogRepository.UpdateStateAsync(
                        taskId, InteractionResultType.Completed);

                    return;
                }
            }

            // This line is reached when the user and protocol exist but the protocol fails the
            // send conditions above.
            throw new Exception("Параметры протокола не соответствуют требованиям хранилища. Отправка протокола заблокирована");
        }
        catch (Exception exp)
        {
            // The error is logged with the acting user's name. The interaction entry is marked
            // failed only when it was created.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Private, OperationType.Read,
                DebugLevel.ERROR, "Отправка протокола контроля в хранилище протоколов", exp, userName);

            if (taskId != Guid.Empty) 
                await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, exp);

            throw;
        }
    }

    #endregion Методы получения протоколов/тем/заданий
}
