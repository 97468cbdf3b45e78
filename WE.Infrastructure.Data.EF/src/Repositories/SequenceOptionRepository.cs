/*
 * Reads sequence options from an Entity Framework context and turns them into ids, numbers, file
 * data, task entities and QmSequenceOption cards. Every query starts from the inherited
 * BuildQuery, which is given a filter and, in one method, ordering, paging or includes. The card
 * queries join each option to the SequenceTestItem named by FirstTestItemId, so a card can show
 * that item's name next to the option's own fields. The file keeps no state of its own beyond the
 * context passed to the base class, and its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Repository for SequenceOption, exposed to other code through ISequenceOptionRepository and
    /// sealed inside this assembly.
    /// </summary>
    internal sealed class SequenceOptionRepository : BaseRepository<SequenceOption>, ISequenceOptionRepository
    {
        /// <summary>
        /// The context goes to the base class, whose _dbContext later supplies the SequenceTestItem
        /// set for the joins.
        /// </summary>
        public SequenceOptionRepository(WeContext dbContext)
            : base(dbContext)
        {
        }

        /// <summary>
        /// Получает Id филиала по Id варианта последовательности
        /// </summary>
        /// <param name="optionId">Id варианта последовательности</param>
        public async Task<Guid?> GetFilialIdAsync(Guid optionId)
        {
            // Returns the FilialId of the option's SequenceTask, or the default of the projected
            // value when no option has this Id.
            try
            {
                return await BuildQuery(m => m.Id == optionId)
                    .Select(m => m.SequenceTask.FilialId)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Порядковый номер нового варианта последовательности по последней созданной
        /// </summary>
        /// <param name="sequenceTaskId">Id задания из последовательности</param>
        public async Task<int> GetNextNumberAsync(Guid sequenceTaskId)
        {
            try
            {
                // Only the options of the given sequence task take part, so numbering restarts for
                // each task.
                var res = await BuildQuery(m =>
                        m.SequenceTaskId == sequenceTaskId)
                    .MaxAsync(x => (int?)x.Num);

                // An empty set gives null, then 0, then 1; existing numbers 1, 2 and 5 give 5 + 1
                // = 6, so gaps are never reused.
                return res.GetValueOrDefault() + 1;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить вариант последовательности с данными для скачивания файла и типа файла
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>DTO варианта последовательности с данными и типом файла</returns>
        public QmFile GetSequenceOptionFileData(Guid id)
        {
            // Synchronous, unlike most members here; only Id, FileData and FileExtension are
            // projected into the QmFile, and the result is null when no option matches.
            try
            {
                return BuildQuery(m =>
                        m.Id == id)
                    .Select(m => new QmFile(m.Id, m.FileData, m.FileExtension))
                    .FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить варианты последовательности с учетом предиката и сортировки
        /// </summary> 
        /// <param name="predicate">Предикат для фильтрации</param>
        /// <param name="orderBy">Функция сортировки</param>
        /// <param name="skip">Кол-во объектов, которые нужно пропустить для пагинации</param>
        /// <param name="take">Кол-во объектов, которые необходимо вернуть на каждой итерации</param>
        /// <returns>Варианты последовательности</returns>
        public async Task<IReadOnlyList<QmSequenceOption>> GetSequenceOptionsAsync(
            Expression<Func<SequenceOption, bool>> predicate,
            Func<IQueryable<SequenceOption>, IOrderedQueryable<SequenceOption>> orderBy,
            int skip,
            int take)
        {
            try
            {
                // Predicate, ordering, skip and take are all given to BuildQuery before the join,
                // so the page is counted in options rather than in joined rows.
                var query = BuildQuery(predicate: predicate, 
                    orderBy: orderBy, skip: skip, take: take)
                    .GroupJoin(_dbContext.Set<SequenceTestItem>(),
                        task => task.FirstTestItemId,
                        testitem => testitem.Id,
                        (task, testitem) => new { task, testitem })
                    .SelectMany(t => t.testitem.DefaultIfEmpty(),
                        (res, ti) => new QmSequenceOption(res.task.Id,
                            res.task.Num, 
                            res.task.AllowablePenalty,
                            res.task.MaximumScore,
                            res.task.SequenceTaskId,
                            res.task.SequenceTask.Name,
                            res.task.FirstTestItemId,
                            ti.Name,
                            res.task.FileExtension,
                            res.task.UserHasChanged,
                            res.task.DateOfChange));

                // The whole page is read into a list here; before this call nothing has run
                // against the database.
                return await query.ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить вариант последовательности
        /// </summary>
        /// <param name="id">Ид варианта последовательности</param>
        /// <returns>Вариант последовательности</returns>
        public async Task<QmSequenceOption> GetSequenceOptionAsync(Guid id)
        {
            try
            {
                // Builds the same left-joined card as the paged query above, for a single option
                // Id.
                var query = BuildQuery(m =>
                        m.Id == id)
                    .GroupJoin(_dbContext.Set<SequenceTestItem>(),
                        task => task.FirstTestItemId,
                        testitem => testitem.Id,
                        (task, testitem) => new { task, testitem })
                    .SelectMany(t => t.testitem.DefaultIfEmpty(),
                        (res, ti) => new QmSequenceOption(res.task.Id,
                            res.task.Num, 
                            res.task.AllowablePenalty,
                            res.task.MaximumScore,
                            res.task.SequenceTaskId,
                            res.task.SequenceTask.Name,
                            res.task.FirstTestItemId,
                            ti.Name,
                            res.task.FileExtension,
                            res.task.UserHasChanged,
                            res.task.DateOfChange));

                // Returns null when no option has this Id.
                return await query.FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить варианты последовательности по идентификаторам
        /// </summary> 
        /// <param name="Ids">Ид вариантов последовательностей</param>
        /// <returns>Карточки вариантов</returns>
        public async Task<IReadOnlyList<QmSequenceOption>> GetSequenceOptionsAsync(IEnumerable<Guid> Ids)
        {
            try
            {
                // Ids.Contains is part of the query expression, so the whole id list is matched in
                // one query; an empty list gives an empty result, and ids with no option are left
                // out.
                var query = BuildQuery(
                        x => Ids.Contains(x.Id))
                    .GroupJoin(_dbContext.Set<SequenceTestItem>(),
                        task => task.FirstTestItemId,
                        testitem => testitem.Id,
                        (task, testitem) => new { task, testitem })
                    .SelectMany(t => t.testitem.DefaultIfEmpty(),
                        (res, ti) => new QmSequenceOption(res.task.Id,
                            res.task.Num,
                            res.task.AllowablePenalty,
                            res.task.MaximumScore,
                            res.task.SequenceTaskId,
                            res.task.SequenceTask.Name,
                            res.task.FirstTestItemId,
                            ti.Name,
                            res.task.FileExtension,
                            res.task.UserHasChanged,
                            res.task.DateOfChange));

                // The result has no guaranteed order, so callers should not expect it to follow
                // the order of Ids.
                return await query.ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить задание последовательности по ИД варианта
        /// </summary>
        /// <param name="optionId">Ид варианта</param>
        /// <returns>Задание</returns>
        public async Task<SequenceTask> GetSequenceTaskByOptionIdAsync(Guid optionId)
        {
            try
            {
                // Returns the SequenceTask entity linked to the option, or null when the option is
                // not found.
                return await BuildQuery(m =>
                        m.Id == optionId)
                    .Select(m => m.SequenceTask)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить сущности, включая навигационные свойства
        /// </summary>
        /// <param name="ids">Идентификаторы</param>
        /// <returns>Варианты последовательностей</returns>
        public IReadOnlyList<SequenceOption> GetSequenceOptionsFullDataSet(IEnumerable<Guid> ids)
        {
            try
            {
                // Graphs is the only navigation listed for eager loading, so other navigations of
                // the returned entities are not filled by this query.
                var include = new List<Expression<Func<SequenceOption, object>>>
                {
                    m => m.Graphs
                };

                // Returns whole SequenceOption entities rather than cards, read synchronously.
                return BuildQuery(
                        m => ids.Contains(m.Id),
                        includes: include)
                    .ToList();
            }
            catch
            {
                throw;
            }
        }
    }
}
