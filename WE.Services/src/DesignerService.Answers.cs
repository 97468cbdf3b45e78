/*
 * Builds filter predicates and sort delegates, and serves reading, creating, copying, updating and
 * deleting the answers of a test question as one part of a partial service class. A paged read
 * combines a search predicate with a sort delegate chosen from the table's sort column and
 * direction. It counts the matches to derive the page totals, then fetches one page and maps it to
 * DTOs. Create, copy and update share one order: validate the model, load the owning question,
 * refuse the root data area, check type-specific fields, check edit rights on the question's
 * filial and then on its section's filial, write the answer, then stamp and save the question.
 * Delete follows the same order but takes a key list instead of a model. Each public method logs
 * failures to the system log and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;

namespace WE.Services
{
    /// <summary>
    /// Сервис для работы с конструктором тестовых заданий
    /// </summary>
    internal sealed partial class DesignerService : IDesignerService
    {
        //тестовые задания

        #region Тестовые задания

        /// <summary>
        /// Дополнительный предикат для поиска тестового задания
        /// </summary>
        /// <param name="filialId">Ключ филиала</param>
        /// <param name="userFilialId">Ключ филиала пользователя</param>
        /// <returns></returns>
        private Expression<Func<SequenceTask, bool>> GetSequenceTaskViewRightPredicate(Guid? filialId, Guid? userFilialId)
        {
            try
            {
                // Starts from an always-true seed, so each branch below only narrows it with And.
                // The four branches cover a requested filial with or without a matching user
                // filial, a user filial alone, and neither key.
                var predicate = PredicateBuilder.True<SequenceTask>();
                if (filialId.HasValue)
                {
                    // With an explicit filial, tasks are limited to it. Internal ones stay visible
                    // only when the user belongs to that same filial. Example: filialId A with
                    // userFilialId A passes every task of A. filialId A with userFilialId B, or
                    // with no user filial, passes only A's non-internal tasks.
                    predicate = predicate.And(m => m.FilialId == filialId.Value);
                    if (!userFilialId.HasValue || (userFilialId.Value != filialId.Value))
                    {
                        predicate = predicate.And(m => !m.Internal);
                    }
                }
                else if (userFilialId.HasValue)
                {
                    // Without a requested filial, a user with a filial sees every task of their
                    // own filial plus the non-internal tasks of any filial.
                    predicate = predicate.And(m => (m.FilialId == userFilialId.Value) || !m.Internal);
                }
                else
                {
                    // With neither key known, only non-internal tasks pass, whichever filial they
                    // belong to.
                    predicate = predicate.And(m => !m.Internal);
                }
                return predicate;
            }
            catch
            {
                throw;
            }
        }

        #endregion Тестовые задания

        //ответы тестового задания

        #region Ответы тестового задания

        #region Операции получения данных

        /// <summary>
        /// Получение предиката сортировки для ответов тестового задания
        /// </summary>
        /// <param name="search">Параметры поиска</param>
        /// <returns></returns>
        private Func<IQueryable<Answer>, IOrderedQueryable<Answer>> GetAnswerOrderPredicate(SearchTableDto search)
        {
            try
            {
                Func<IQueryable<Answer>, IOrderedQueryable<Answer>> orderBy;
                // Only the exact string "asc" selects the ascending table. Any other sord value,
                // including null or "ASC", falls into the descending branch. The result is a
                // delegate that applies one OrderBy or OrderByDescending to a query, and the
                // repository receives it together with the predicate.
                if (search.sord == "asc")
                {
                    // An unmatched or null sidx falls back to DateOfChange in the direction
                    // opposite to sord, so with "asc" the most recently changed answers come
                    // first. The questionName key sorts by the name of the related question.
                    orderBy = search.sidx switch
                    {
                        "num" => q => q.OrderBy(m => m.Num),
                        "name" => q => q.OrderBy(m => m.Name),
                        "сonformity" => q => q.OrderBy(m => m.Conformity),
                        "numeric" => q => q.OrderBy(m => m.Numeric),
                        "prec" => q => q.OrderBy(m => m.Prec),
                        "questionName" => q => q.OrderBy(m => m.Question!.Name),
                        "userHasChanged" => q => q.OrderBy(m => m.UserHasChanged),
                        _ => q => q.OrderByDescending(m => m.DateOfChange),
                    };
                }
                else
                {
                    // Mirrors the ascending table. Here the fallback sorts DateOfChange ascending,
                    // so the oldest changes come first.
                    orderBy = search.sidx switch
                    {
                        "num" => q => q.OrderByDescending(m => m.Num),
                        "name" => q => q.OrderByDescending(m => m.Name),
                        "сonformity" => q => q.OrderByDescending(m => m.Conformity),
                        "numeric" => q => q.OrderByDescending(m => m.Numeric),
                        "prec" => q => q.OrderByDescending(m => m.Prec),
                        "questionName" => q => q.OrderByDescending(m => m.Question!.Name),
                        "userHasChanged" => q => q.OrderByDescending(m => m.UserHasChanged),
                        _ => q => q.OrderBy(m => m.DateOfChange),
                    };
                }
                return orderBy;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Постраничное получение ответов тестового задания
        /// </summary>
        /// <param name="search">Параметры поиска</param>
        /// <param name="questionId">Ключ тестового задания</param>
        public async Task<DataTableResponseDto<AnswerDto>> GetAnswersAsync(SearchTableDto search, Guid questionId)
        {
            try
            {
                // The same predicate feeds both the count and the page query, so the totals
                // describe exactly the set being paged.
                var predicate = GetAnswerSearchPredicate(search, questionId);
                var orderBy = GetAnswerOrderPredicate(search);
                int totalRecords = await _repositoryManager.AnswerRepository.CountAsync(predicate);
                // The page count is rounded up: 45 records with rows 10 gives 4.5, so 5 pages.
                // Zero records yields zero pages without performing the division.
                int totalPages = totalRecords != 0 ? (int)Math.Ceiling((double)totalRecords / search.rows) : 0;
                // Page numbers are one-based. Page 1 skips nothing, and page 3 with rows 10 skips
                // 20 records and takes the next 10.
                IReadOnlyList<Answer> answers = await _repositoryManager.AnswerRepository.GetAnswersAsync(predicate, orderBy, ((search.page - 1) * search.rows), search.rows);
                // The requested page number is echoed back as given rather than adjusted to the
                // page count.
                return new DataTableResponseDto<AnswerDto>(totalPages, search.page, totalRecords, ServiceMapper.Mapper!.Map<IReadOnlyList<AnswerDto>>(answers));
            }
            catch (Exception ex)
            {
                // Logs under the Employee subsystem as a read, then rethrows with throw; so the
                // caller still receives the original exception and its stack trace.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Read, DebugLevel.ERROR, "Получение списка ответов тестового задания", ex);
                throw;
            }
        }

        /// <summary>
        /// Получение ответа тестового задания по ключу
        /// </summary>
        /// <param name="id">Ключ ответа тестового задания</param>
        public async Task<EntityResponseDto<AnswerDto>> GetAnswerAsync(Guid id)
        {
            try
            {
                // A missing answer is turned into an exception here, so the caller gets it through
                // the log-and-rethrow path instead of a null result.
                var answer = await _repositoryManager.AnswerRepository.GetAsync(id) ?? throw new Exception("Запись не найдена");
                return new EntityResponseDto<AnswerDto>(ServiceMapper.Mapper!.Map<AnswerDto>(answer));
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Read, DebugLevel.ERROR, $"Получение ответа {id}", ex);
                throw;
            }
        }

        /// <summary>
        /// Получение номера следующего создаваемого ответа тестового задания
        /// </summary>
        /// <param name="questionid">Ключ тестового задания</param>
        public async Task<SimpleResponseDto<int>> GetNextAnswerNumberAsync(Guid questionid)
        {
            try
            {
                // The number comes from the repository for the given question and is wrapped
                // unchanged. This method stores nothing.
                var nextNumber = await _repositoryManager.AnswerRepository.GetNextNumberAsync(questionid);
                return new SimpleResponseDto<int>(nextNumber);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Read, DebugLevel.ERROR, $"Получение следующего номера ответа", ex);
                throw;
            }
        }

        #endregion Операции получения данных

        #region Операции создания и удаления

        /// <summary>
        /// Создание ответа тестового задания
        /// </summary>
        /// <param name="answer">Модель ответа тестового задания</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<QuestionDto> AddAnswerAsync(AnswerDto answer, string userName)
        {
            try
            {
                // A null model or an empty question key is rejected before any repository call.
                if ((answer == null) || (answer.QuestionId == Guid.Empty))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                //Получаем тестовое задание
                var dbQuestion = _repositoryManager.QuestionRepository.Get(answer.QuestionId) ?? throw new Exception("Запись не найдена");
                // The question is loaded with a synchronous Get, and a missing one becomes an
                // exception. Questions of the root data area never receive new answers, whatever
                // the user's rights.
                if (dbQuestion.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового ответа к тестовому заданию корневой области данных запрещено");
                }
                // Required fields depend on the question type. MultipleChoice needs Name.
                // SequenceDefinition needs Name or Num. EstablishmentConformity needs Name or
                // Conformity. NumericalAnswer needs Prec or Numeric.
                if (((dbQuestion.QuestType == QuestionType.MultipleChoice) && string.IsNullOrEmpty(answer.Name))
                    || ((dbQuestion.QuestType == QuestionType.SequenceDefinition) && string.IsNullOrEmpty(answer.Name) && answer.Num == null)
                    || ((dbQuestion.QuestType == QuestionType.EstablishmentConformity) && string.IsNullOrEmpty(answer.Name) && string.IsNullOrEmpty(answer.Conformity))
                    || ((dbQuestion.QuestType == QuestionType.NumericalAnswer) && (answer.Prec == null) && (answer.Numeric == null)))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                // A NumericalAnswer question may hold at most one answer, so adding a second one is
                // refused.
                if ((dbQuestion.QuestType == QuestionType.NumericalAnswer) && (await _repositoryManager.AnswerRepository.CountAsync(answer.QuestionId) >= 1))
                {
                    throw new Exception($"Невозможно добавить множество ответов к тестовому заданию типа «{QuestionType.NumericalAnswer.Description()}»");
                }

                //Проверка прав
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbQuestion.FilialId);
                // Rights are first checked against the question's filial. The filial of the
                // question's section is tried only when that check returns no user or a denial.
                // Either check allowing is enough, and after this block user is non-null and
                // allowed.
                if ((user == null) || !user.Allowed)
                {
                    user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, await _repositoryManager.QuestionRepository.GetSectionFilialIdAsync(answer.QuestionId));
                    if ((user == null) || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                //добавление ответа тестового задания в хранилище данных
                await _repositoryManager.AnswerRepository.AddAsync(new Answer(answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec, answer.QuestionId, user.ProfileName));

                //присваивание тестовому заданию признаков и даты последнего изменения
                dbQuestion.Update(user.ProfileName);
                // The question is saved after the answer row is written. Adding an answer
                // therefore also marks its question as changed by this profile.
                await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestion);

                // The caller receives the updated question, not the new answer or its key.
                return ServiceMapper.Mapper!.Map<QuestionDto>(dbQuestion);
            }
            catch (Exception ex)
            {
                // Unlike the read operations, this log entry includes the user name. The exception
                // is then rethrown unchanged.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Create, DebugLevel.ERROR, "Создание ответа тестового задания", ex, userName);
                throw;
            }
        }

        /// <summary>
        /// Создание копии ответа тестового задания
        /// </summary>
        /// <param name="answer">Модель ответа тестового задания</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<QuestionDto> CopyAnswerAsync(AnswerDto answer, string userName)
        {
            try
            {
                // Copy builds the new answer entirely from the incoming model instead of loading a
                // stored answer. The model's Id is never read, so the copy is whatever the model
                // holds.
                if ((answer == null) || (answer.QuestionId == Guid.Empty))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                //Получаем тестовое задание
                Question? dbQuestion = _repositoryManager.QuestionRepository.Get(answer.QuestionId) ?? throw new Exception("Запись не найдена");
                if (dbQuestion.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Создание нового ответа к тестовому заданию корневой области данных запрещено");
                }
                // The same type-specific required-field rules as for adding apply here. They run
                // before the copy refusal below, so an empty NumericalAnswer model reports missing
                // fields rather than the copy restriction.
                if (((dbQuestion.QuestType == QuestionType.MultipleChoice) && string.IsNullOrEmpty(answer.Name))
                    || ((dbQuestion.QuestType == QuestionType.SequenceDefinition) && string.IsNullOrEmpty(answer.Name) && (answer.Num == null))
                    || ((dbQuestion.QuestType == QuestionType.EstablishmentConformity) && string.IsNullOrEmpty(answer.Name) && string.IsNullOrEmpty(answer.Conformity))
                    || ((dbQuestion.QuestType == QuestionType.NumericalAnswer) && (answer.Prec == null) && (answer.Numeric == null)))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }
                // Copying is never allowed for NumericalAnswer questions, whatever the answer's contents,
                // because such a question may hold only one answer.
                if (dbQuestion.QuestType == QuestionType.NumericalAnswer)
                {
                    throw new Exception($"Операция копирования ответа недоступна для тестовых заданий типа «{QuestionType.NumericalAnswer.Description()}»");
                }

                //Проверка прав
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbQuestion.FilialId);
                // Same two-step rights check as for adding: the question's filial first, then the
                // section's filial as a fallback.
                if ((user == null) || !user.Allowed)
                {
                    user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, await _repositoryManager.QuestionRepository.GetSectionFilialIdAsync(answer.QuestionId));
                    if ((user == null) || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                #region Создание ответа тестового задания

                //добавление копии ответа тестового задания в хранилище данных
                await _repositoryManager.AnswerRepository.AddAsync(new Answer(answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec, answer.QuestionId, user.ProfileName));

                #endregion Создание ответа тестового задания

                //присваивание тестовому заданию признаков и даты последнего изменения
                dbQuestion.Update(user.ProfileName);
                // As when adding, a new answer row is inserted first, and the question is stamped
                // and saved afterwards.
                await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestion);

                return ServiceMapper.Mapper!.Map<QuestionDto>(dbQuestion);
            }
            catch (Exception ex)
            {
                // Logged as a Copy operation, which keeps copy failures distinct from plain
                // creation in the system log.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Copy, DebugLevel.ERROR, "Создание копии ответа тестового задания", ex, userName);
                throw;
            }
        }

        #endregion Операции создания

        #region Операции редактирования

        /// <summary>
        /// Обновление ответа тестового задания
        /// </summary>
        /// <param name="answer">Модель ответа тестового задания</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<QuestionDto> UpdateAnswerAsync(AnswerDto answer, string userName)
        {
            try
            {
                if ((answer == null) || (answer.QuestionId == Guid.Empty))
                {
                    throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                //Получаем тестовое задание
                var dbQuestion = _repositoryManager.QuestionRepository.Get(answer.QuestionId) ?? throw new Exception("Запись не найдена");
                if (dbQuestion.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Редактирование ответа тестового задания корневой области данных запрещено");
                }
                // No single-answer limit is checked here, because an update changes an existing
                // row instead of adding one.
                if (((dbQuestion.QuestType == QuestionType.MultipleChoice) && string.IsNullOrEmpty(answer.Name))
                    || ((dbQuestion.QuestType == QuestionType.SequenceDefinition) && string.IsNullOrEmpty(answer.Name) && answer.Num == null)
                    || ((dbQuestion.QuestType == QuestionType.EstablishmentConformity) && string.IsNullOrEmpty(answer.Name) && string.IsNullOrEmpty(answer.Conformity))
                    || ((dbQuestion.QuestType == QuestionType.NumericalAnswer) && (answer.Prec == null) && (answer.Numeric == null)))
                {
                    throw new Exception("Полученная модель пуста или некорректно заданы обязательные поля");
                }

                //Проверка прав
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbQuestion.FilialId);
                // Rights are checked on the question named in the model, with the section's filial
                // as a fallback.
                if ((user == null) || !user.Allowed)
                {
                    user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, await _repositoryManager.QuestionRepository.GetSectionFilialIdAsync(answer.QuestionId));
                    if ((user == null) || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                //Получаем ответ тестового задания
                var dbAnswer = await _repositoryManager.AnswerRepository.GetAsync(answer.Id) ?? throw new Exception("Запись не найдена");
                // The stored answer must belong to the question named in the model. Otherwise
                // rights checked on one question would allow editing another question's answer. A
                // mismatch is reported the same way as a missing record.
                if (dbAnswer.QuestionId != dbQuestion.Id)
                {
                    throw new Exception("Запись не найдена");
                }
                // All editable fields from the model are passed to the entity's Update, along with
                // the editor's profile name.
                dbAnswer.Update(answer.Num, answer.Name, answer.Conformity, answer.Correct, answer.Numeric, answer.Prec, user.ProfileName);

                //обновление данных ответа тестового задания в хранилище данных
                await _repositoryManager.AnswerRepository.UpdateAsync(dbAnswer);

                //присваивание тестовому заданию признаков и даты последнего изменения
                dbQuestion.Update(user.ProfileName);
                // As in the create paths, the owning question is stamped and saved after the
                // answer.
                await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestion);

                return ServiceMapper.Mapper!.Map<QuestionDto>(dbQuestion);
            }
            catch (Exception ex)
            {
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Update, DebugLevel.ERROR, "Обновление ответа тестового задания", ex, userName);
                throw;
            }
        }

        #endregion Операции редактирования

        #region Операции удаления

        /// <summary>
        /// Удаление ответов тестового задания
        /// </summary>
        /// <param name="ids">Ключи ответов тестового задания для удаления</param>
        /// <param name="userName">Имя пользователя</param>
        public async Task<QuestionDto> DeleteAnswersAsync(Guid[] ids, string userName)
        {
            try
            {
                // An empty array is rejected. The first key is then used to find the question that
                // all keys must share.
                if (ids.Length == 0)
                {
                    throw new ArgumentException("Полученный список ключей пуст");
                }

                //Получаем тестовое задание
                var dbQuestion = _repositoryManager.AnswerRepository.GetQuestionByAnswerId(ids[0]) ?? throw new Exception("Запись не найдена");
                // The question is derived from the first answer's key, since this call receives no
                // question key, and root-area questions refuse deletion.
                if (dbQuestion.FilialId == ReferenceKeys.DataArea.Root)
                {
                    throw new Exception("Удаление ответов тестового задания корневой области данных запрещено");
                }
                var questionId = dbQuestion.Id;
                // Duplicate keys are removed before counting, so the check compares unique keys.
                // For ids {a, a, b} the count of matching answers must be 2.
                var distinctIds = ids.Distinct().ToArray();
                // The count must equal the number of unique keys. One unknown key, or one
                // belonging to another question, fails the whole call before anything is deleted.
                if (await _repositoryManager.AnswerRepository.CountAsync(m => distinctIds.Contains(m.Id) && m.QuestionId == questionId) != distinctIds.Length)
                {
                    throw new Exception("Запись не найдена");
                }

                //Проверка прав
                var user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, dbQuestion.FilialId);
                // Rights are checked on the question found above, with its section's filial tried
                // as a fallback.
                if ((user == null) || !user.Allowed)
                {
                    user = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, await _repositoryManager.QuestionRepository.GetSectionFilialIdAsync(dbQuestion.Id));
                    if ((user == null) || !user.Allowed)
                    {
                        throw new Exception("У вас недостаточно прав для выполнения данной операции");
                    }
                }

                //удаляем ответы тестового задания из хранилища данных
                await _repositoryManager.AnswerRepository.DeleteAsync(ids);

                //присваивание тестовому заданию признаков и даты последнего изменения
                dbQuestion.Update(user.ProfileName);
                // The question is stamped and saved only after the deletion call has returned.
                await _repositoryManager.QuestionRepository.UpdateAsync(dbQuestion);

                // As with the other write operations, the result is the mapped question rather
                // than the deleted answers.
                return ServiceMapper.Mapper!.Map<QuestionDto>(dbQuestion);
            }
            catch (Exception ex)
            {
                // Logged as a Delete operation with the user name, then rethrown unchanged.
                await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.Employee, OperationType.Delete, DebugLevel.ERROR, "Удаление ответов тестового задания", ex, userName);
                throw;
            }
        }

        #endregion Операции удаления

        #endregion Ответы тестового задания
    }
}
