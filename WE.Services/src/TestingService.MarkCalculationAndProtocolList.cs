/*
 * Computes, stores and reports marks for test protocols, and builds the filtered, sorted and paged
 * protocol list for a table view. Sequence-block scores come from summing answer points and
 * penalties for one theme. Protocol marks come from the stored per-theme marks, are written back
 * to the protocol and, for special training, feed the user's grade statistics. Reading a header
 * whose mark is still unset triggers that calculation, and for examinations it also sends a PDF
 * report to the external protocol storage. The list query combines a filial access filter, a text
 * and date filter and a column sort, then counts and pages the result.
 */
using System.Linq.Expressions;
using WE.Common;
using WE.Common.Extensions;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.Mapper;

namespace WE.Services
{
    internal sealed partial class TestingService : ITestingService
    {

        /// <summary>
        /// Расчет оценки по блоку последовательностей
        /// </summary>
        /// <param name="themeId"></param>
        /// <param name="allowablePenalty">допустимый штраф</param>
        /// <param name="maxBall"></param>
        /// <param name="evalSystem"></param>
        /// <param name="setMaxPoint"></param>
        /// <returns></returns>
        private async Task<double> CalcSequenceTaskMark(Guid themeId, double allowablePenalty, double maxBall, EvaluationSystem evalSystem, bool setMaxPoint)
        {
            try
            {
                // Guards the inputs: a non-positive penalty limit or maximum, or a penalty limit
                // above the maximum, gives a score of 0 before any answers are read.
                if (allowablePenalty <= 0 || maxBall <= 0 || allowablePenalty > maxBall)
                    return 0;

                // Суммарный штраф / балл
                double totalBall = 0, totalFine = 0;
                var isTaskCalc = false;

                // Получение ответов на этот блок, чтобы определить - пройден / нет (суммарный штраф <= допустимому штрафу)
                var sequenceUserAnswers = await _repositoryManager.ProtocolSequenceAnswerRepository.GetUserAnswersByThemeAsync(themeId);
                foreach (var itemAnswer in sequenceUserAnswers)
                {
                    // A negative answer score counts as a penalty of its absolute size. For
                    // example, answers of 10, -3 and 5 give totalBall 15 and totalFine 3.
                    if (itemAnswer.Ball < 0)
                        totalFine += -itemAnswer.Ball;
                    else
                        totalBall += itemAnswer.Ball;

                    // Any answer with no next item marks the block as finished. It does not matter
                    // where that answer falls in the sequence.
                    if (!isTaskCalc && !itemAnswer.NextTestItemId.HasValue)
                        isTaskCalc = true;
                }
                
                // A block scores only when it was finished, the penalty does not exceed the allowable
                // limit and is smaller than the points earned. So any nonzero result here is
                // always positive.
                if (!isTaskCalc || totalFine > allowablePenalty || totalFine >= totalBall)
                    return 0;

                // The net score is points minus penalties. In the example, 15 - 3 = 12, provided
                // the penalty limit is at least 3.
                var result = totalBall - totalFine;
                var ballMax = maxBall;
                // Every system other than the point system rescales the net score so that maxBall
                // maps to 100. With maxBall 20, the net 12 becomes 12 * (100 / 20) = 60.
                if (evalSystem != EvaluationSystem.PointSystem)
                {
                    // Процентная система (перевод максимального балла в 100 процентов)
                    result *= 100 / ballMax;
                    ballMax = 100;
                }

                // Only a block that passed the checks above gets here, so a forced maximum is
                // never given to a failed or unfinished block. The maximum is maxBall in the point
                // system and 100 otherwise.
                if (setMaxPoint) // запись максимального балла
                    result = ballMax;

                return result;
            }
            catch
            {
                throw;
            }
        }

        public async Task<EntityResponseDto<ProtocolHeaderDto>> GetProtocolHeaderAsync(Guid protocolId, string template, string currentUserLogin)
        {
            // Stays empty unless the storage transfer branch has started. The catch block uses
            // this to decide whether there is an interaction log entry to move into the exception
            // state.
            var taskId = Guid.Empty;

            try
            {
                var protocol = await _repositoryManager.ProtocolRepository.GetProtocolHeaderAsync(protocolId);
                if (protocol is null)
                    throw new Exception("Протокол не найден");

                // The DTO is mapped from the stored header first, so an existing mark is returned
                // as stored. Only an unset mark is computed below.
                var protocolHeader = ServiceMapper.Mapper.Map<ProtocolHeaderDto>(protocol);

                // Расчет итоговой оценки по этому модулю
                if (!protocol.Mark.HasValue)
                {
                    // Расчет итоговой оценки по этому модулю
                    protocolHeader.Mark = await CalculateProtocolMark(protocolId, protocol.EvaluationType, protocol.Satisfactorily.GetValueOrDefault(), protocol.FinishIfUnsatisfactory);

                    // отправка на RSP
                    if (protocol.RspControlType != RspControlType.NotSet)
                    {
                        // Only examinations are sent. Other control types with a storage control
                        // type get their mark computed but are not transferred.
                        if (protocol.ControlType == ControlType.Examination)
                        {
                            taskId = Guid.NewGuid();
                            // The log entry is written as successful before the transfer is
                            // attempted. It is moved to Completed after sending, or to the
                            // exception state if anything later fails.
                            await _repositoryManager.InteractionLogRepository.AddAsync(new Domain.Core.Entities.Logging.InteractionLog(taskId, ExternalSystemType.RSP.Description(), InteractionResultType.Completed.Description(), 
                                $"Протокол: {protocol.Id}; {protocol.Name}; {protocol.ProgramName}; {protocol.DateTesting} (UTC); {protocolHeader.Mark}; {protocol.FilialName}; {protocolHeader.TestTime}; {protocol.SpecStudyDate}", 
                                "Отправка протокола контроля в хранилище протоколов", currentUserLogin));

                            // параметры подключения к хранилищу протоколов
                            var connectionSettings = await _repositoryManager.InteractionSettingRepository.GetBySystemTypeAsync(ExternalSystemType.RSP);
                            if (connectionSettings is null)
                                throw new Exception("Не заданы параметры подключения к внешнему хранилищу протоколов");
                            var connection = ServiceMapper.Mapper.Map<RspConfigDto>(connectionSettings);

                            // The extended report is rendered as a PDF using the caller's
                            // template. That file's data and extension are what get sent to the
                            // storage.
                            var file = await GetProtocolExtendedReportAsync(protocolId, false, 0, false, ".pdf", template);
                            // The protocol is reloaded so that the transfer carries the mark
                            // CalculateProtocolMark saved, as read from the repository, not the
                            // formatted string in the header.
                            var markedProtocol = await _repositoryManager.ProtocolRepository.GetAsync(protocolId);
                            await _protocolStorageInteractionService.SendProtocolAsync(new ProtocolInteractionDto(protocol.Id, protocol.Name, protocol.Login, protocol.ProgramName, protocol.DateTesting, 
                                protocol.SpecStudyDate, protocolHeader.TestTime, (int)protocol.RspControlType, markedProtocol?.Mark, (int)protocol.EvaluationType, protocol.FilialName, file.Data, file.Extension), connection);

                            await _repositoryManager.InteractionLogRepository.UpdateStateAsync(taskId, InteractionResultType.Completed);
                        }
                    }
                }

                return new EntityResponseDto<ProtocolHeaderDto>(protocolHeader);
            }
            catch (Exception exp)
            {
                // Every failure is written to the system log and rethrown, including a missing
                // protocol, missing connection settings or a failed transfer.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Room, OperationType.Read, DebugLevel.ERROR, "Получение информации по протоколу контроля", exp);
                if (taskId != Guid.Empty)
                {
                    await _repositoryManager.InteractionLogRepository.ExceptionStateAsync(taskId, exp);
                }
                throw;
            }
        }

        public async Task<string> CalculateProtocolMark(Guid protocolId, EvaluationSystem evaluationType, double? satisfactorily, bool finishIfUnsatisfactory)
        {
            try
            {
                var mark = 0.0;
                
                // One nullable mark per theme of the protocol. A null entry means that theme has
                // not been marked yet.
                var marks = await _repositoryManager.ProtocolThemeRepository.GetProtocolThemeMarksAsync(protocolId);
                
                var markSum = 0.0;
                int totalTheme = 0, totalThemeWithMark = 0, totalThemeWithSatisfactorilyMark = 0;
                foreach (var item in marks)
                {
                    totalTheme++;
                    
                    if (item.HasValue)
                    {
                        markSum += item.Value;
                        totalThemeWithMark++;

                        // The comparison is strict, and when satisfactorily is null it is false
                        // for every theme. In that case no theme counts as satisfactory.
                        if (item.Value > satisfactorily) 
                            totalThemeWithSatisfactorilyMark++;
                    }
                }

                // The mark stays 0 unless there is at least one theme and every theme has a mark.
                // A single unmarked theme gives 0.
                if (totalTheme > 0 &&           // Есть общее кол-во тем
                    totalTheme == totalThemeWithMark)     // Оценена каждая тема
                {
                    // The point system always sums the theme marks. Other systems average them.
                    // When finishIfUnsatisfactory is set, the average counts only if every theme
                    // is above the threshold. Example: themes 80, 60, 90 with threshold 70. With
                    // the flag set, the result is 0 because 60 fails. Without it, the result is
                    // 230 / 3 ≈ 76.67.
                    if ((evaluationType == EvaluationSystem.PointSystem) ||
                        (!finishIfUnsatisfactory) ||
                        (totalThemeWithSatisfactorilyMark == totalTheme))       // У каждой темы > unsatisfactory
                    {
                        mark = markSum;
                        if (evaluationType != EvaluationSystem.PointSystem)
                            mark /= totalTheme;
                    }
                }

                // запись значения результирующей оценки
                var dbProtocol = await _repositoryManager.ProtocolRepository.GetAsync(protocolId);
                if (dbProtocol is null)
                    throw new Exception("Протокол не найден");
                // The computed mark, including a 0 for an incomplete or failed protocol, is
                // written to the entity. It is saved by the UpdateAsync call below.
                dbProtocol.Mark = mark;

                // запись статистики обучения
                if (dbProtocol.ControlType == ControlType.SpecialTraining)
                {
                    // Special training is switched to the point system with only the top threshold
                    // set to 1. This also changes how MarkCast formats the result below.
                    dbProtocol.Excellent = 1;
                    dbProtocol.Good = dbProtocol.Satisfactorily = null;
                    dbProtocol.EvaluationType = EvaluationSystem.PointSystem;

                    // The program id is passed as the module id. If this statistics update throws,
                    // the protocol update below is skipped and the mark is not saved.
                    await UpdateGradeStatisticAsync(dbProtocol.ProgramId, dbProtocol.Login, mark, dbProtocol.SaveMaximumRating);
                }

                await _repositoryManager.ProtocolRepository.UpdateAsync(dbProtocol);

                // The formatted mark uses the thresholds as saved, after the special-training
                // override. Null thresholds are passed as 0.
                return ProtocolMarkDto.MarkCast(dbProtocol.EvaluationType, dbProtocol.AssessmentType, dbProtocol.Mark, dbProtocol.Excellent ?? 0, dbProtocol.Good ?? 0, dbProtocol.Satisfactorily ?? 0);
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Room, OperationType.Read, DebugLevel.ERROR, $"Ошибка расчета оценки по протоколу {protocolId}", exp);
                throw;
            }
        }

        /// <summary>
        /// Обновление результатов обучения пользователя
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="currentUserLogin"></param>
        /// <param name="rating"></param>
        /// <param name="saveMaximumRating"></param>
        /// <returns></returns>
        public async Task UpdateGradeStatisticAsync(Guid moduleId, string currentUserLogin, double rating, bool saveMaximumRating)
        {
            try
            {
                // An empty id means the login has no user record. The statistics update is then
                // skipped without an error.
                var userId = await _repositoryManager.UserRepository.GetIdByLoginAsync(currentUserLogin);
                if (userId == Guid.Empty) // учетки нет
                    return;

                var gradeStatistic = await _repositoryManager.GradeStatisticRepository.GetAsync(userId, moduleId);
                // The first result for a user and module creates the statistic with this rating.
                // Later results go through the entity's Update with the saveMaximumRating flag.
                if (gradeStatistic is null)
                {
                    gradeStatistic = new GradeStatistic(userId, moduleId, rating);
                    await _repositoryManager.GradeStatisticRepository.AddAsync(gradeStatistic);
                }
                else
                {
                    gradeStatistic.Update(rating, saveMaximumRating);
                    await _repositoryManager.GradeStatisticRepository.UpdateAsync(gradeStatistic);
                }
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Room, OperationType.Read, DebugLevel.ERROR, $"Ошибка обновления статистики обучения пользователя", exp);
                throw;
            }
        }

        public async Task<EntityResponseDto<string>> CacheQuestImageFileBeforeOpenAsync(Guid questionId, string path, string userName)
        {
            try
            {
                // The question file is read synchronously. A missing record and an empty payload
                // raise separate errors, and both are logged and rethrown below.
                var binaryData = _repositoryManager.ProtocolQuestionRepository.GetQuestionFileData(questionId);
                if (binaryData is null)
                    throw new Exception("Запись не найдена");

                if (binaryData.Data is null || binaryData.Data.Length == 0)
                    throw new Exception("Файл поврежден или имеет неизвестный формат");

                // The file is named by the question id with the stored extension appended
                // directly, with no separator. The same question always maps to the same name.
                var fileName = $"{questionId}{binaryData.Extension}";
                // FileMode.Create replaces any file already cached under that name in the target
                // directory.
                using (var sourceStream = new FileStream(Path.Combine(path, fileName), FileMode.Create))
                {
                    sourceStream.Write(binaryData.Data, 0, binaryData.Data.Length);
                    sourceStream.Close();
                }

                // Only the bare file name is returned, without the directory. The caller has to
                // combine it with the same path.
                return new EntityResponseDto<string>(fileName);
            }
            catch (Exception exp)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Room, OperationType.Read, DebugLevel.ERROR, $"Кэширование файла тестового задания во время контроля", exp, userName);
                throw;
            }
        }

        /// <summary>
        /// Условие выборки протоколов с учетом прав пользователя на просмотр данных подразделений.
        /// Если подразделение не задано и пользователю разрешен просмотр - выбираются все подразделения,
        /// иначе - только подразделение пользователя или заданное подразделение, если оно доступно пользователю
        /// </summary>
        /// <param name="filialId"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        private Expression<Func<Protocol, bool>> GetProtocolViewRightPredicate(Guid? filialId, QmUserRights user)
        {
            try
            {
                // An always-true base expression that the cases below extend with one filial
                // condition, or return unchanged.
                Expression<Func<Protocol, bool>> baseQuery = x => true;
                if (user != null)
                {
                    // No filial requested and a user with the view right: every filial is visible.
                    if (!filialId.HasValue && user.Allowed)
                        return baseQuery; // показать все подразделения

                    // No filial requested and a user without the right: only the user's own filial
                    // is visible, if the user has one.
                    if (!filialId.HasValue && !user.Allowed && user.FilialId.HasValue)
                        return baseQuery.And(m =>
                            m.FilialId == user.FilialId.Value); // подразделение пользователя

                    // A requested filial is used when it is the user's own or the user has the
                    // view right. Example: a user without the right, from filial A, asking for
                    // filial B matches none of the cases and falls through to the default.
                    if (filialId.HasValue && (filialId == user.FilialId || user.Allowed))
                        return baseQuery.And(m =>
                            m.FilialId == filialId.Value); // подразделение пользователя или разрешенное подразделение из запроса
                }

                // default query
                return baseQuery.And(m =>
                    m.FilialId == Guid.Empty);
            }
            catch
            {
                throw;
            }
        }

        private Expression<Func<Protocol, bool>> GetProtocolSearchPredicate(SearchTableDto search, QmUserRights user)
        {
            try
            {
                // The access filter is applied first, and every later condition is combined onto
                // it.
                var predicate = GetProtocolViewRightPredicate(search.filialid, user);

                // исключение протоколов, не отображаемых в списке
                predicate = predicate.And(m => m.ControlType != ControlType.SpecialTraining && m.ControlType != ControlType.DebugTesting);

                if (!string.IsNullOrEmpty(search.search_data))
                {
                    // This overwrites search_data on the caller's object. The filters below are
                    // built from this lowercased, trimmed value.
                    search.search_data = search.search_data.ToLower().Trim();

                    // Any search_param outside 0 to 4 adds no text filter. The access, control
                    // type and date conditions still apply.
                    switch (search.search_param)
                    {
                        case 0: // протокол
                            // Unlike the other fields, Name is not checked for null or empty
                            // before matching.
                            predicate = predicate.And(m => m.Name.ToLower().Contains(search.search_data));
                            break;
                        case 1: // программа
                            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.ProgramName) && m.ProgramName.ToLower().Contains(search.search_data)));
                            break;
                        case 2: // подразделение
                            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.FilialName) && m.FilialName.ToLower().Contains(search.search_data)));
                            break;
                        case 3: // отдел
                            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.DepartmentName) && m.DepartmentName.ToLower().Contains(search.search_data)));
                            break;
                        case 4: // должность
                            predicate = predicate.And(m => (!string.IsNullOrEmpty(m.PostName) && m.PostName.ToLower().Contains(search.search_data)));
                            break;
                    }
                }

                // Дата тестирования
                predicate = predicate.WhereDateBetween(x => x.DateTesting, search.dt_start, search.dt_end);

                return predicate;
            }
            catch
            {
                throw;
            }
        }

        private Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> GetProtocolOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> orderBy = null;

                // Only the exact lowercase "asc" sorts ascending. Any other value, including null
                // or "ASC", sorts descending.
                if (search.sord == "asc")
                {
                    // Column keys are matched exactly and case-sensitively. "dateNextTesting"
                    // sorts by SpecStudyDate.
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderBy(s => s.Num);
                            break;

                        case "name":
                            orderBy = x => x.OrderBy(s => s.Name);
                            break;

                        case "dateTesting":
                            orderBy = x => x.OrderBy(s => s.DateTesting);
                            break;

                        case "dateNextTesting":
                            orderBy = x => x.OrderBy(s => s.SpecStudyDate);
                            break;

                        case "filialName":
                            orderBy = x => x.OrderBy(s => s.FilialName);
                            break;

                        case "postName":
                            orderBy = x => x.OrderBy(s => s.PostName);
                            break;

                        case "departmentName":
                            orderBy = x => x.OrderBy(s => s.DepartmentName);
                            break;

                        case "programName":
                            orderBy = x => x.OrderBy(s => s.ProgramName);
                            break;

                        case "controlTypeName":
                            orderBy = x => x.OrderBy(s => s.ControlType);
                            break;

                        case "controlMethodsName":
                            orderBy = x => x.OrderBy(s => s.ControlMethod);
                            break;

                        case "mark":
                            orderBy = x => x.OrderBy(s => s.Mark);
                            break;

                        case "testTime":
                            orderBy = x => x.OrderBy(s => s.TestTime);
                            break;

                        // An unknown column key sorts by Id descending, even when ascending order
                        // was asked for.
                        default:
                            orderBy = x => x.OrderByDescending(s => s.Id);
                            break;
                    }
                }
                else
                {
                    switch (search.sidx)
                    {
                        case "num":
                            orderBy = x => x.OrderByDescending(s => s.Num);
                            break;

                        case "name":
                            orderBy = x => x.OrderByDescending(s => s.Name);
                            break;

                        case "dateTesting":
                            orderBy = x => x.OrderByDescending(s => s.DateTesting);
                            break;

                        case "dateNextTesting":
                            orderBy = x => x.OrderByDescending(s => s.SpecStudyDate);
                            break;

                        case "filialName":
                            orderBy = x => x.OrderByDescending(s => s.FilialName);
                            break;

                        case "postName":
                            orderBy = x => x.OrderByDescending(s => s.PostName);
                            break;

                        case "departmentName":
                            orderBy = x => x.OrderByDescending(s => s.DepartmentName);
                            break;

                        case "programName":
                            orderBy = x => x.OrderByDescending(s => s.ProgramName);
                            break;

                        case "controlTypeName":
                            orderBy = x => x.OrderByDescending(s => s.ControlType);
                            break;

                        case "controlMethodsName":
                            orderBy = x => x.OrderByDescending(s => s.ControlMethod);
                            break;

                        case "mark":
                            orderBy = x => x.OrderByDescending(s => s.Mark);
                            break;

                        case "testTime":
                            orderBy = x => x.OrderByDescending(s => s.TestTime);
                            break;

                        // The descending branch has the same column mapping and the same
                        // Id-descending fallback.
                        default:
                            orderBy = x => x.OrderByDescending(s => s.Id);
                            break;
                    }
                }

                return orderBy;
            }
            catch
            {
                throw;
            }
        }

        public async Task<DataTableResponseDto<ProtocolTableDto>> GetProtocolsAsync(SearchTableDto search, string userName)
        {
            try
            {
                // The user's rights decide which filials' protocols the access filter lets
                // through.
                var user = await _repositoryManager.UserRepository.GetRightsToEditSystemDataAsync(userName);
                var predicate = GetProtocolSearchPredicate(search, user);
                var orderBy = GetProtocolOrderPredicate(search);

                // The count uses the same predicate as the page query, so the totals match the
                // rows that can be paged.
                var totalRecords = await _repositoryManager.ProtocolRepository.CountAsync(predicate);
                // Pages are rounded up. For example, 45 records with 20 rows per page give
                // Math.Ceiling(2.25) = 3 pages.
                var totalPages = totalRecords != 0 ?
                                    (int)Math.Ceiling(totalRecords / (double)search.rows) : 0;

                // page is 1-based: page 3 with 20 rows skips (3 - 1) * 20 = 40 records and takes
                // up to 20.
                var collection = await _repositoryManager.ProtocolRepository.GetProtocolsAsync(predicate, orderBy, (search.page - 1) * search.rows, search.rows);

                return new DataTableResponseDto<ProtocolTableDto>(totalPages, search.page, totalRecords,
                    ServiceMapper.Mapper.Map<IReadOnlyList<ProtocolTableDto>>(collection));
            }
            catch (Exception exp)
            {
                // Query failures are written to the system log and rethrown to the caller.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Room, OperationType.Read, DebugLevel.ERROR, "Получение списка протоколов контроля", exp);
                throw;
            }
        }
    }
}
