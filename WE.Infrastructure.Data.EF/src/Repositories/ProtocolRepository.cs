/*
 * Reads test protocols from the EF Core context and shapes them into query models. It can also
 * batch-delete old protocols. Most reads pass a filter, and sometimes an ordering, to the
 * inherited BuildQuery. They then use Select so only the listed columns and child collections are
 * fetched, and take the first match or the whole list. The mark lookups match logins without
 * regard to case and pick the newest protocol by DateTesting. The only shared state is the
 * database context given to the constructor.
 */
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Репозиторий для работы с выполненными тестирований. 
    /// </summary>
    internal sealed class ProtocolRepository : ReferenceFilialRepository<Protocol>, IProtocolRepository
    {
        /// <summary>
        /// The context goes to the base repository, whose _dbContext field is what the existence
        /// check and ClearAsync query directly.
        /// </summary>
        public ProtocolRepository(WeContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Отметка для просмотра курса: последняя оценка сотрудника по курсу из протоколов, которые
        /// ему показываются (без оценки, если таких нет); null - курс не найден.
        /// </summary>
        public async Task<QmProtocolMark?> GetProgramShowMarkAsync(Guid programId, string login)
        {
            // This check separates the two empty outcomes. An unknown program returns null, while
            // a known program with no visible protocols falls through to the empty mark below.
            if (!await _dbContext.Programs.AnyAsync(m => m.Id == programId)) return null;
            // The login is trimmed and lowercased so it can be compared with the lowercased stored
            // login in the filter. For example, " Ivanov " and "ivanov" match the same rows.
            login = login?.Trim().ToLower();
            // Only protocols marked for showing count. Sorting by DateTesting descending and
            // taking the first row gives the latest one. If none exists, the fallback mark carries
            // the program id in the id slot (not a protocol id), default evaluation and assessment
            // types, and null mark and thresholds.
            return await BuildQuery(m => m.ProgramId == programId && m.ShowProtocol && m.Login.ToLower() == login, x => x.OrderByDescending(d => d.DateTesting))
                .Select(m => new QmProtocolMark(m.Id, m.EvaluationType, m.AssessmentType, m.Mark, m.Excellent, m.Good, m.Satisfactorily)).FirstOrDefaultAsync()
                ?? new QmProtocolMark(programId, default, default, null, null, null, null);
        }

        /// <summary>
        /// Протокол по программе.
        /// </summary>
        /// <param name="programId">ИД программы.</param>
        /// <param name="controlType">Тип контроля.</param>
        /// <param name="login">Логин сотрудника.</param>
        public async Task<QmProtocolMark?> GetLastTestMarkByProgramAsync(Guid programId, ControlType controlType, string login)
        {
            // An empty or null login returns null at once, so no query is run for it.
            if (string.IsNullOrEmpty(login)) return null;

            // Trimming and lowercasing here matches the lowercased stored login in the query
            // below, so case and surrounding spaces don't affect the lookup.
            login = login.Trim().ToLower();

            // Both enum values are cast to int, so the filter compares their underlying numbers.
            // The newest protocol by DateTesting for that program, control type and login is
            // returned. Unlike the show-mark lookup, there is no fallback, so no match gives null.
            return await BuildQuery(m => m.ProgramId == programId && (int)m.ControlType == (int)controlType && m.Login.ToLower() == login, x => x.OrderByDescending(d => d.DateTesting))
                .Select(m => new QmProtocolMark(m.Id, m.EvaluationType, m.AssessmentType, m.Mark, m.Excellent, m.Good, m.Satisfactorily)).FirstOrDefaultAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Получить порядок тестирования.
        /// </summary>
        /// <param name="protocolId">Идентификатор протокола.</param>
        public async Task<QmProtocolTestingRegulation> GetProtocolTestingRegulationAsync(Guid protocolId) =>
            await BuildQuery(m => m.Id == protocolId).Select(m => new QmProtocolTestingRegulation(m.Id,
                m.EvaluationType,
                m.AssessmentType,
                m.Mark,
                m.Excellent,
                m.Good,
                m.Satisfactorily,
                m.BoostFactor,
                m.NotFullAnswer,
                m.FinishIfUnsatisfactory,
                m.SetMaxPoint)).FirstOrDefaultAsync().ConfigureAwait(false);

        /// <summary>
        /// Получить данные тестирования по теме.
        /// </summary>
        /// <param name="protocolId">Идентификатор протокола.</param>
        /// <param name="themeId">Идентификатор темы.</param>
        public async Task<QmProtocolThemeTestingData> GetProtocolThemeTestingDataAsync(Guid protocolId, Guid themeId) =>
            await BuildQuery2(x => x.Id == protocolId).Select(x => new QmProtocolThemeTestingData(x.Id,
                x.LeftTime,
                x.ControlType,
                x.Themes.Count(),
                x.Themes
                .Where(m=>m.Id == themeId)
                .Select(m => new QmProtocolTheme(m.Id,
                    m.ProtocolId,
                    m.Num,
                    m.Name,
                    m.ComponentType,
                    m.StartTestingDate,
                    m.OptionOriginId)).FirstOrDefault())).FirstOrDefaultAsync().ConfigureAwait(false);

        /// <summary>
        /// Получить заголовок протокола.
        /// </summary>
        /// <param name="protocolId">Идентификатор протокола.</param>
        public async Task<QmProtocolHeader?> GetProtocolHeaderAsync(Guid protocolId) =>
            await BuildQuery(m => m.Id == protocolId).Select(m => new QmProtocolHeader(m.Id,
                m.DateTesting,
                m.DateNextTesting,
                m.Name,
                m.Login,
                m.PostName,
                m.DepartmentName,
                m.FilialName,
                m.ProgramName,
                m.Themes.OrderBy(x => x.Num).Select(x=> x.Name).ToList(),
                m.ControlType,
                m.EvaluationType,
                m.AssessmentType,
                m.Mark,
                m.Excellent,
                m.Good,
                m.Satisfactorily,
                m.TestTime,
                m.LeftTime,
                m.ShowProtocol,
                m.FinishIfUnsatisfactory,
                m.Filial.Name,
                m.RspType,
                m.SpecStudyDate)).FirstOrDefaultAsync().ConfigureAwait(false);

        /// <summary>
        /// The caller supplies the filter and ordering. Skip and take are passed through to
        /// BuildQuery for paging. Each row is projected into a flat table model, with the filial
        /// name read both from the stored column and through the Filial navigation, and the whole
        /// page is loaded into a list.
        /// </summary>
        public async Task<IReadOnlyList<QmProtocolTable>> GetProtocolsAsync(Expression<Func<Protocol, bool>> predicate, Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> orderBy, int? skip = null, int? take = null) =>
            await BuildQuery(predicate, orderBy, null, true, skip, take)
                .Select(m => new QmProtocolTable(
                    m.Id,
                    m.Name,
                    m.DateTesting,
                    m.DateNextTesting,
                    m.ControlType,
                    m.ControlMethod,
                    m.PostName,
                    m.DepartmentName,
                    m.FilialName,
                    m.ProgramName,
                    m.EvaluationType,
                    m.AssessmentType,
                    m.RspType,
                    m.Mark,
                    m.Excellent,
                    m.Good,
                    m.Satisfactorily,
                    m.TestTime,
                    m.LeftTime,
                    m.LegacyFileExtension,
                    m.Filial.Name))
                .ToListAsync().ConfigureAwait(false);

        /// <summary>
        /// One projection loads the full protocol tree: themes, their questions with answers,
        /// programmable tasks, trainings and sequence items with their answers. Every level is
        /// sorted by Num so the order is stable. Each nested collection becomes a list. If no
        /// protocol has the id, FirstOrDefaultAsync yields null.
        /// </summary>
        public async Task<QmProtocolExtended> GetProtocolExtendedAsync(Guid id) =>
            await BuildQuery(m => m.Id == id).Select(m => new QmProtocolExtended(
                    m.Id,
                    m.Name,
                    m.DateTesting,
                    m.DateNextTesting,
                    m.ControlType,
                    m.ControlMethod,
                    m.FilialName,
                    m.DepartmentName,
                    m.PostName,
                    m.ProgramName,
                    m.EvaluationType,
                    m.AssessmentType,
                    m.RspType,
                    m.Mark,
                    m.Excellent,
                    m.Good,
                    m.Satisfactorily,
                    m.TestTime,
                    m.LeftTime,
                    m.ShowProtocol,
                    m.FinishIfUnsatisfactory,
                    m.NotFullAnswer,
                    m.Commission,
                    m.LegacyFileExtension,
                    m.Filial.Name,
                    m.Themes.OrderBy(t => t.Num).Select(t => new QmProtocolThemeExtended(
                            t.Id,
                            t.ProtocolId,
                            t.Num,
                            t.Name,
                            t.ComponentType,
                            t.Mark,
                            t.MaximumScore,
                            t.AllowablePenalty,
                            t.StartTestingDate,
                            t.OptionOriginId,
                            t.Questions.OrderBy(q => q.Num).Select(q => new QmProtocolQuestionExtended(
                                    q.Id,
                                    q.Num,
                                    q.Name,
                                    q.QuestType,
                                    q.DocumentId,
                                    q.DocumentName,
                                    q.BookMark,
                                    q.ShowHint,
                                    q.FileExtension,
                                    q.Correct,
                                    q.Ball,
                                    q.Answers.OrderBy(a => a.Num).Select(a => new QmProtocolAnswer(
                                            a.Id,
                                            a.Num,
                                            a.Name,
                                            a.Conformity,
                                            a.Numeric,
                                            a.Prec,
                                            a.Correct,
                                            a.Answer))
                                        .ToList()))
                                .ToList(),
                            t.ProgrammableTasks.OrderBy(p => p.Num).Select(p => new QmProtocolProgrammableTask(
                                    p.Id,
                                    p.ActionType,
                                    p.Num,
                                    p.CurrentFine,
                                    p.Name))
                                .ToList(),
                            t.Trainings.OrderBy(p => p.Num).Select(p => new QmProtocolTraining(
                                    p.Id,
                                    p.ActionType,
                                    p.Num,
                                    p.CurrentFine,
                                    p.Name,
                                    p.OperationPenalty))
                                .ToList(),
                            t.SequenceItems.OrderBy(s => s.Num).Select(s => new QmProtocolSequenceItem(
                                    s.Id,
                                    s.Num,
                                    s.Name,
                                    s.TestItemType,
                                    s.SequenceAnswers.OrderBy(x => x.Num).Select(sa => new QmProtocolSequenceAnswer(
                                            sa.Id,
                                            sa.Num,
                                            sa.Name,
                                            sa.Answer,
                                            sa.Ball,
                                            sa.Operand,
                                            sa.Numeric,
                                            sa.NextTestItemId))
                                        .ToList()))
                                .ToList()))
                        .ToList()))
                .FirstOrDefaultAsync().ConfigureAwait(false);

        /// <summary>
        /// Получить бинарные данные протокола.
        /// </summary>
        /// <param name="id">Идентификатор протокола.</param>
        public QmFile? GetLegacyProtocolData(Guid id)
        {
            try
            {
                // This runs synchronously and fetches only the id, the legacy binary data and its
                // extension. It gives null when the id matches no protocol.
                return BuildQuery(m => m.Id == id).Select(m => new QmFile(m.Id, m.LegacyFileData, m.LegacyFileExtension)).FirstOrDefault();
            }
            catch
            {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see query failures unchanged.
                throw;
            }
        }

        /// <summary>
        /// Deletes protocols in one set-based statement run by the database, without loading
        /// entities. Every self-check result (SelfTesting, SpecialTraining) is removed no
        /// matter its age, along with the two time-based groups below.
        /// </summary>
        public async Task ClearAsync(int days)
        {
            try
            {
                // Days below one are raised to one. For example, 0 or -7 becomes 1, so the
                // next-testing cutoff is always at least a day in the past.
                days = days < 1 ? 1 : days;
                // Both cutoffs come from this single reading of the clock, so they refer to the
                // same moment.
                var now = DateTime.UtcNow;
                // With days = 30, a run at UtcNow removes protocols whose DateNextTesting is more
                // than 30 days before that moment.
                var cutoffDate = now.AddDays(-days);
                // Protocols that still have no mark and haven't changed for over five hours are
                // treated as hung tests. For example, a run at 12:00 UTC removes unmarked
                // protocols last changed before 07:00 UTC.
                var cutoffHungDate = now.AddHours(-5);

                // In C#, && binds tighter than ||, so the missing-mark test and the hung cutoff
                // form one group. A protocol is deleted if it matches any one of the four tests:
                // self-testing type, special-training type, past next-testing cutoff, or unmarked
                // and hung.
                await _dbContext.Protocols.Where(x => x.ControlType == ControlType.SelfTesting || x.ControlType == ControlType.SpecialTraining 
                    || x.DateNextTesting < cutoffDate || !x.Mark.HasValue && x.DateOfChange < cutoffHungDate).DeleteAsync().ConfigureAwait(false);
            }
            catch
            {
                // Deletion failures are rethrown unchanged, with their original stack trace, to
                // the caller.
                throw;
            }
        }
    }
}
