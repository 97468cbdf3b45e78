using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// Репозиторий сущности "Тренинг в программе".
    /// </summary>
    internal sealed class ModuleTrainingRepository : BaseRepository<ModuleTraining>, IModuleTrainingRepository
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ModuleTrainingRepository"/>.
        /// </summary>
        /// <param name="dbContext">Контекст базы данных.</param>
        public ModuleTrainingRepository(WeContext dbContext) : base(dbContext) { }

        /// <inheritdoc/>
        public async Task<Guid?> GetFilialIdAsync(Guid moduleTrainingId)
        {
            try
            {
                // Returns null both when no link has this id and when the module has no branch.
                return await BuildQuery(m => m.Id == moduleTrainingId)
                    .Select(m => m.Module.FilialId)
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Удаляет связанные с модулем тренировки.
        /// </summary>
        /// <param name="moduleId">Идентификатор модуля.</param>
        public async Task DeleteByModuleIdAsync(Guid moduleId)
        {
            try
            {
                // The EF Plus batch DeleteAsync sends one DELETE straight to the database without
                // loading the rows or calling SaveChanges. Entities already tracked by the context
                // are not marked as deleted. Deleting nothing is not an error.
                await _dbContext.ModuleTrainings
                    .Where(x => x.ModuleId == moduleId)
                    .DeleteAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с модулем тренировки, соответствующие указанному предикату.
        /// </summary>
        /// <param name="predicate">Логическое выражение для возврата результата.</param>
        /// <param name="orderBy">Функция, устанавливающая порядок элементов.</param>
        /// <param name="skip">Количество пропущенных элементов.</param>
        /// <param name="take">Количество возвращаемых элементов.</param>
        /// <returns>Связанные с модулем тренировки, соответствующие указанному предикату.</returns>
        public async Task<IReadOnlyList<QmModuleComponent>> GetModuleTrainingsAsync(
            Expression<Func<ModuleTraining, bool>> predicate,
            Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>> orderBy,
            int skip,
            int take
        ) => await BuildQuery(predicate, orderBy, null, true, skip, take)
            .Select(m => new QmModuleComponent(
                m.Id, m.TrainingId, m.Training.Num, m.Training.Name,
                m.Training.Internal, m.Training.FilialId, m.Training.Filial.Name,
                m.Grp, m.ItemInTest, m.Training.Options.Count, m.UserHasChanged, m.DateOfChange))
            .ToListAsync();

        /// <summary>
        /// Выполняет поиск модуля с учётом идентификатора тренинга по критерию.
        /// </summary>
        /// <param name="moduleId">Идентификатор модуля.</param>
        /// <param name="trainingId">Идентификатор тренинга.</param>
        /// <returns><see cref="QmModuleComponent"/>.</returns>
        public async Task<QmModuleComponent> GetModuleTrainingAsync(Guid moduleId, Guid trainingId)
        {
            try
            {
                // FirstOrDefaultAsync yields null when the module has no link to this training,
                // even though the return type is not marked nullable.
                var result = await BuildQuery(x => x.ModuleId == moduleId && x.TrainingId == trainingId)
                    .Select(m => new QmModuleComponent(
                        m.Id, m.TrainingId, m.Training.Num, m.Training.Name,
                        m.Training.Internal, m.Training.FilialId, m.Training.Filial.Name,
                        m.Grp, m.ItemInTest, m.Training.Options.Count, m.UserHasChanged, m.DateOfChange))
                    .FirstOrDefaultAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с модулем тренинги.
        /// </summary>
        /// <param name="moduleid">Идентификатор модуля.</param>
        /// <returns>Связанные с модулем тренинги.</returns>
        public async Task<IList<QmModuleComponent>> GetModuleTrainingsAsync(Guid moduleid)
        {
            try
            {
                // Options.Count is computed in the query, so the option rows themselves are not
                // loaded.
                var result = await BuildQuery(m => m.ModuleId == moduleid)
                    .Select(m => new QmModuleComponent(
                        m.Id, m.TrainingId, m.Training.Num, m.Training.Name,
                        m.Training.Internal, m.Training.FilialId, m.Training.Filial.Name,
                        m.Grp, m.ItemInTest, m.Training.Options.Count, m.UserHasChanged, m.DateOfChange))
                    .ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с модулем тренинги соответствующие группе.
        /// </summary>
        /// <param name="moduleid">Идентификатор модуля.</param>
        /// <param name="grpName">Имя группы.</param>
        /// <returns>Связанные с модулем тренинги.</returns>
        public async Task<IReadOnlyList<QmModuleComponent>> GetModuleTrainingsInGroupAsync(Guid moduleid, string grpName)
        {
            try
            {
                // Group names are compared by plain equality in the database. A null grpName does
                // not match links with a null group this way.
                var result = await BuildQuery(m => m.ModuleId == moduleid && m.Grp == grpName)
                    .Select(m => new QmModuleComponent(
                        m.Id, m.TrainingId, m.Training.Num, m.Training.Name,
                        m.Training.Internal, m.Training.FilialId, m.Training.Filial.Name,
                        m.Grp, m.ItemInTest, m.Training.Options.Count, m.UserHasChanged, m.DateOfChange))
                    .ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с модулем тренинги.
        /// </summary>
        /// <param name="id">Искомый идентификатор тренинга.</param>
        /// <param name="moduleid">Идентификатор модуля.</param>
        /// <param name="grp">Группа.</param>
        /// <returns>Тренинг.</returns>
        public async Task<IReadOnlyList<ModuleTraining>> GetModuleTrainingsAsync(Guid id, Guid moduleid, string grp)
        {
            try
            {
                // Starts from an always-true predicate so the conditions below can be chained onto
                // it; the And leaves only the id match.
                var predicate = PredicateBuilder.True<ModuleTraining>();
                predicate = predicate.And(m => m.Id == id);
                if (!string.IsNullOrWhiteSpace(grp))
                {
                    // Or is applied to the whole predicate, so the result is links with this id
                    // plus every link of the module in the group. When grp is null, empty or
                    // whitespace, only the link with this id is returned.
                    predicate = predicate.Or(m => m.ModuleId == moduleid && m.Grp == grp);
                }
                return await BuildQuery(predicate)
                    .ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с модулем тренинги.
        /// </summary>
        /// <param name="moduleid">Идентификатор модуля.</param>
        /// <param name="ids">Список идентификаторов тренингов.</param>
        /// <param name="grps">Список названий групп.</param>
        /// <returns>Тренинг.</returns>
        public async Task<IReadOnlyList<ModuleTraining>> GetModuleTrainingsAsync(
            Guid moduleid,
            IEnumerable<Guid> ids,
            IEnumerable<string> grps
        )
        {
            try
            {
                // Returns links whose id is in ids, plus the module's links whose group is in
                // grps. Links with a null or empty group never match through grps, even if grps
                // holds an empty string. An empty grps leaves only the id matches, and an empty
                // ids leaves only the group matches.
                return await BuildQuery(m => ids.Contains(m.Id) ||
                    (!string.IsNullOrEmpty(m.Grp) && m.ModuleId == moduleid && grps.Contains(m.Grp))
                    ).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с программой и названием модуля тренинги.
        /// </summary>
        /// <param name="programId">Идентификатор программы.</param>
        /// <param name="moduleName">Название модуля.</param>
        /// <returns>Связанные с программой тренинги.</returns>
        public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleTrainingTestDataAsync(Guid programId, string moduleName)
        {
            try
            {
                var predicate = PredicateBuilder.True<ModuleTraining>();
                // Count(...) != 0 keeps modules linked to the given program at least once.
                // ComponentType is compared as its underlying int, so this depends on that enum
                // value staying 1.
                predicate = predicate.And(x => x.Module.Programs.Count(pr => pr.ProgramId == programId) != 0 && (int)x.Module.ComponentType == 1);

                if (!string.IsNullOrEmpty(moduleName))
                {
                    // The name is normalized once here and the column in the same way below, so
                    // the match ignores case and surrounding spaces. A whitespace-only name passes
                    // the check above and becomes empty, so it matches only modules whose trimmed
                    // name is empty. A null or empty name skips the filter and returns all
                    // matching links of the program.
                    moduleName = moduleName.Trim().ToLower();
                    predicate = predicate.And(x => x.Module.Name.Trim().ToLower() == moduleName);
                }
                // Option ids are collected into a list for each training. A training without
                // options gets an empty list.
                var result = await BuildQuery(predicate)
                    .Select(m => new QmModuleComponentExtended(
                        m.TrainingId, m.Grp, m.ItemInTest,
                        m.Training.Options.Select(x => x.Id).ToList()
                        )).ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает связанные с модулем тренинги.
        /// </summary>
        /// <param name="moduleId">Идентификатор модуля.</param>
        /// <returns>Связанные с модулем тренинги.</returns>
        public async Task<IReadOnlyList<QmModuleComponentExtended>> GetModuleTrainingTestDataAsync(Guid moduleId)
        {
            try
            {
                // Unlike the overload above, this one does not filter by component type or
                // program.
                var result = await BuildQuery(m => m.ModuleId == moduleId).Select(m =>
                    new QmModuleComponentExtended(
                        m.TrainingId, m.Grp, m.ItemInTest,
                        m.Training.Options.Select(x => x.Id).ToList()
                        )).ToListAsync();
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Удаляет связь модуля и тренинга по указанным идентификаторам.
        /// </summary>
        /// <param name="moduleId">Идентификатор модуля.</param>
        /// <param name="trainingId">Идентификатор тренинга.</param>
        public async Task DeleteAsync(Guid moduleId, Guid trainingId)
        {
            try
            {
                // Only the first matching link is loaded and removed. If there is no link for this
                // pair, the method does nothing.
                var item = await BuildQuery(x => x.ModuleId == moduleId && x.TrainingId == trainingId).FirstOrDefaultAsync();
                if (item != null)
                {
                    await DeleteAsync(item);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
