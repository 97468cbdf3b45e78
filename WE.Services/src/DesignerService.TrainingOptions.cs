/*
 * Handles training tasks and their options: updating a training, getting its next number,
 * exporting a report, and listing, autocompleting, reading, deleting and adding options. Every
 * public method wraps its work in a try block whose catch writes an error entry through
 * SystemLogRepository and then rethrows, so callers still receive the original exception. Write
 * methods load the stored training, refuse the root data area, and ask UserRepository whether the
 * user may edit that area before any repository change. After an option is added or deleted, the
 * parent training is stamped with the user's profile name, saved and returned as a mapped
 * TrainingDto. List methods build a filter expression and an ordering function with private
 * helpers, then hand them to repositories with skip and take values derived from the page.
 */
using System.Linq.Expressions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Contracts.Base;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Common.Extensions;
using WE.Domain.Core.QueryModels.Base;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Domain.Interfaces.Repositories.Base;
using WE.Services.Mapper;

namespace WE.Services;

/// <inheritdoc cref="IDesignerService" />
internal sealed partial class DesignerService : IDesignerService
{
    /// <inheritdoc />
    public async Task UpdateTrainingAsync(TrainingDto training, string userName)
    {
        try
        {
            // Input is checked before any database access; a null training or an empty Name fails
            // here with an ArgumentException, which the catch block still logs.
            if (training == null || string.IsNullOrEmpty(training.Name))
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

            var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(training.Id);

            if (dbTraining == null)
                throw new Exception("Запись не найдена");

            // The root-area check, the rights check and the saved value all use the stored
            // FilialId; the area of a training is never changed by this method.
            if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                throw new Exception(
                    "Редактирование задания типа «Тренировка» корневой области данных запрещено");

            // Rights are asked for the stored area rather than anything in the DTO, so the caller
            // cannot choose which area is checked.
            var user =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    dbTraining.FilialId);

            if (user == null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // A user with edit rights on another area can save only with Internal false. For
            // example, a user from area A editing a training of area B is rejected when the
            // submitted Internal is true, even if the stored value is already true.
            if (user.FilialId != dbTraining.FilialId && training.Internal)
                throw new Exception("У вас недостаточно прав для редактирования признака «Доступен только внутри области данных»");

            // Num, Name and Internal come from the DTO, the stored FilialId is passed back
            // unchanged, and the user's profile name is recorded as the editor.
            dbTraining.Update(training.Num, training.Name, training.Internal, dbTraining.FilialId, user.ProfileName);

            await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);
        }
        catch (Exception e)
        {
            // The null-conditional training?.Id is needed because this block also runs when the
            // validation above failed on a null model.
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Update, DebugLevel.ERROR, $"Обновление задания типа «Тренировка» {training?.Id}", e,
                userName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<SimpleResponseDto<int>> GetNextTrainingNumberAsync(Guid? filialId)
    {
        try
        {
            // The optional area key is passed to the repository as is; the number is wrapped in a
            // SimpleResponseDto.
            return new SimpleResponseDto<int>(await _repositoryManager.TrainingRepository.GetNextNumberAsync(filialId));
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService, OperationType.Read,
                DebugLevel.ERROR, "Получение следующего номера тренировки", e);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<FileDto> GetTrainingReportAsync(SearchTableDto search, string userName, string format, string template)
    {
        try
        {
            // The area comes from the user's own record, not from the search object, and is handed
            // to the training filter together with the search.
            var filialId = await _repositoryManager.UserRepository.GetFilialIdAsync(userName);

            var filter = GetTrainingSearchPredicate(search, filialId);

            var orderBy = GetTrainingOrderPredicate(search);

            // Only one page is exported: skip is (page - 1) * rows, so page 3 with 20 rows skips
            // 40 records and takes 20.
            var trainings = await _repositoryManager.TrainingRepository.GetTrainingsAsync(filter, orderBy,
                skip: (search.page - 1) * search.rows, take: search.rows);

            // Format and template are forwarded to the report generator; the file name is the
            // fixed title with the requested format.
            var content = _reportGenerator.BuildTrainingReport(ServiceMapper.Mapper.Map<IReadOnlyList<TrainingTableDto>>(trainings), format, template);

            return new FileDto("Задания типа «Тренировка»", format, content);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService, OperationType.Read,
                DebugLevel.ERROR, "Экспорт справочника заданий типа «Тренировка»", e);
            throw;
        }
    }

    /// <summary>
    /// Метод формирования предиката для фильтрации вариантов тренировки
    /// </summary>
    /// <param name="search">Объект, содержащий параметры поиска и пагинации</param>
    /// <param name="trainingId">Ключ тренировки</param>
    /// <returns>Возвращает условие поиска</returns>
    private Expression<Func<TrainingOption, bool>> GetTrainingOptionSeachPredicate(SearchTableDto search, Guid? trainingId)
    {
        try
        {
            // Starting from an always-true expression lets each later And only narrow the result;
            // with no search text, all options of the training within the date range match.
            var predicate = PredicateBuilder.True<TrainingOption>();

            predicate = predicate.And(m => m.TrainingId == trainingId);

            if (!string.IsNullOrEmpty(search.search_data))
            {
                // The search object itself is overwritten with the lower-cased, trimmed text, so
                // the caller sees the changed value afterwards. The editor filter below lowers the
                // column too, making that match case-insensitive.
                search.search_data = search.search_data.ToLower().Trim();

                switch (search.search_param)
                {
                    case (int)TrainingOptionSearchField.Num:
                    {
                        // Text that is not a number adds no condition, so searching the Num field
                        // for "abc" returns every option rather than none.
                        if (int.TryParse(search.search_data, out var num))
                            predicate = predicate.And(m => m.Num.HasValue && m.Num == num);

                        break;
                    }
                    case (int)TrainingOptionSearchField.UserHasChanged:
                    {
                        // Null or empty editor names are excluded before the substring test, so
                        // they never match a non-empty search.
                        predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(search.search_data));

                        break;
                    }
                }
            }

            // The date range on DateOfChange is applied whatever search field was chosen,
            // including when there is no search text.
            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            return predicate;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Метод формирования предиката для сортировки вариантов тренировки
    /// </summary>
    /// <param name="search">Объект, содержащий параметры сортировки и пагинации</param>
    /// <returns>Возвращает условие сортировки</returns>
    private Func<IQueryable<TrainingOption>, IOrderedQueryable<TrainingOption>>? GetTrainingOptionOrderPredicate(SearchTableDto search)
    {
        try
        {
            Func<IQueryable<TrainingOption>, IOrderedQueryable<TrainingOption>>? orderBy = null;

            // Only the exact string "asc" gives ascending order; any other sord value, including
            // null or "ASC", falls into the descending branch.
            if (search.sord == "asc")
            {
                switch (search.sidx)
                {
                    // The sidx values are client column names mapped to entity properties; an
                    // unknown or null sidx sorts by DateOfChange.
                    case "num":
                    {
                        orderBy = x => x.OrderBy(m => m.Num);
                        break;
                    }
                    case "allowablePenalty":
                    {
                        orderBy = x => x.OrderBy(m => m.AllowablePenalty);
                        break;
                    }
                    case "notScriptedPenalty":
                    {
                        orderBy = x => x.OrderBy(m => m.NotScriptedPenalty);
                        break;
                    }
                    case "isHaveFile":
                    {
                        // The "isHaveFile" column sorts by the FileData value itself.
                        orderBy = x => x.OrderBy(m => m.FileData);
                        break;
                    }
                    case "actionCount":
                    {
                        // The "actionCount" column sorts by the number of related Graphs of each
                        // option.
                        orderBy = x => x.OrderBy(m => m.Graphs.Count);
                        break;
                    }
                    case "userHasChanged":
                    {
                        orderBy = x => x.OrderBy(m => m.UserHasChanged);
                        break;
                    }
                    default:
                    {
                        orderBy = x => x.OrderBy(m => m.DateOfChange);
                        break;
                    }
                }
            }
            else
            {
                // This switch mirrors the ascending one; a new sortable column has to be added to
                // both, or it falls to the DateOfChange default in one direction.
                switch (search.sidx)
                {
                    case "num":
                    {
                        orderBy = x => x.OrderByDescending(m => m.Num);
                        break;
                    }
                    case "allowablePenalty":
                    {
                        orderBy = x => x.OrderByDescending(m => m.AllowablePenalty);
                        break;
                    }
                    case "notScriptedPenalty":
                    {
                        orderBy = x => x.OrderByDescending(m => m.NotScriptedPenalty);
                        break;
                    }
                    case "isHaveFile":
                    {
                        orderBy = x => x.OrderByDescending(m => m.FileData);
                        break;
                    }
                    case "actionCount":
                    {
                        orderBy = x => x.OrderByDescending(m => m.Graphs.Count);
                        break;
                    }
                    case "userHasChanged":
                    {
                        orderBy = x => x.OrderByDescending(m => m.UserHasChanged);
                        break;
                    }
                    default:
                    {
                        orderBy = x => x.OrderByDescending(m => m.DateOfChange);
                        break;
                    }
                }
            }

            // Although the type is nullable, every branch assigns a value because both switches
            // have a default case.
            return orderBy;
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<DataTableResponseDto<TrainingOptionTableDto>> GetTrainingOptionsAsync(SearchTableDto search, Guid trainingId)
    {
        try
        {
            var predicate = GetTrainingOptionSeachPredicate(search, trainingId);

            var orderBy = GetTrainingOptionOrderPredicate(search);

            // The count uses the same predicate without paging, so the totals describe all
            // matches, not only the returned page.
            var totalRecords = await _repositoryManager.TrainingOptionRepository.CountAsync(predicate);

            // The page count is rounded up: 45 records with 20 rows per page give
            // Math.Ceiling(2.25) = 3 pages, and zero records give 0 pages.
            var totalPages = totalRecords > 0
                ? (int)Math.Ceiling(totalRecords / (double)search.rows)
                : 0;

            // Page numbers are 1-based; page 1 gives skip 0.
            var trainingOptions = await _repositoryManager.TrainingOptionRepository.GetTrainingOptionsAsync(predicate, orderBy,
                skip: (search.page - 1) * search.rows, take: search.rows);

            return new DataTableResponseDto<TrainingOptionTableDto>(totalPages, search.page, totalRecords,
                ServiceMapper.Mapper.Map<IReadOnlyList<TrainingOptionTableDto>>(trainingOptions));
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService, OperationType.Read,
                DebugLevel.ERROR, "Получение списка вариантов тренировки", e);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<IReadOnlyList<string>>> GetTrainingOptionAutocompleteRecordsAsync(SearchTableDto search, Guid trainingId)
    {
        try
        {
            // The term defaults to an empty string, so with no search text the Contains tests
            // below accept every non-null value.
            var term = "";

            if (!string.IsNullOrWhiteSpace(search.search_data))
                term = search.search_data.ToLower().Trim();

            // By default suggestions are option numbers rendered as text and ordered by Num.
            Expression<Func<TrainingOption, string?>> selector = x => x.Num.ToString();

            var predicate = PredicateBuilder.True<TrainingOption>();

            predicate = predicate.And(m => m.TrainingId == trainingId);

            Func<IQueryable<TrainingOption>, IOrderedQueryable<TrainingOption>>? orderBy = x => x.OrderBy(m => m.Num);

            // Any other search_param value leaves only the training and date filters, with the
            // number selector and ordering.
            switch (search.search_param)
            {
                case (int)TrainingOptionSearchField.Num:
                {
                    // The number is matched as a substring of its text form, so the term "1"
                    // suggests 1, 10 and 21.
                    predicate = predicate.And(m => m.Num.HasValue && m.Num.ToString().Contains(term));

                    break;
                }
                case (int)TrainingOptionSearchField.UserHasChanged:
                {
                    // Searching by editor swaps both the selector and the ordering, so suggestions
                    // are editor names in alphabetical order.
                    selector = x => x.UserHasChanged;
                    orderBy = x => x.OrderBy(m => m.UserHasChanged);

                    predicate = predicate.And(m => !string.IsNullOrEmpty(m.UserHasChanged) && m.UserHasChanged.ToLower().Contains(term));

                    break;
                }
            }

            predicate = predicate.WhereDateBetween(x => x.DateOfChange, search.dt_start, search.dt_end);

            // At most fifteen values are requested from the repository.
            const int maxCount = 15;

            return new EntityResponseDto<IReadOnlyList<string>>(await _repositoryManager.TrainingOptionRepository.GetUniqueElementsAsync(predicate, orderBy, selector, maxCount));
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService, OperationType.Read,
                DebugLevel.ERROR, "Получение записей автозавершения при поиске вариантов тренировки", e);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<EntityResponseDto<TrainingOptionDto>> GetTrainingOptionAsync(Guid id)
    {
        try
        {
            // A missing option becomes a generic exception that the catch block logs with the key
            // and rethrows.
            var trainingOption = await _repositoryManager.TrainingOptionRepository.GetTrainingOptionAsync(id);

            if (trainingOption == null)
                throw new Exception("Запись не найдена");

            return new EntityResponseDto<TrainingOptionDto>(ServiceMapper.Mapper.Map<TrainingOptionDto>(trainingOption));
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService, OperationType.Read,
                DebugLevel.ERROR, $"Получение варианта тренировки {id}", e);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<TrainingDto> DeleteTrainingOptionsAsync(Guid[] ids, string userName)
    {
        try
        {
            // An empty key array is rejected before any lookup.
            if (ids.Length == 0)
                throw new ArgumentException("Полученный список ключей пуст");

            // The area of the whole batch is taken from the training that owns the first option;
            // the other options are compared against it.
            var dbTraining = await _repositoryManager.TrainingOptionRepository.GetTrainingAsync(ids[0]);

            // The area is usable only when the training was found and its FilialId is neither null
            // nor Guid.Empty; otherwise the method stops with the "could not determine" exception.
            if (dbTraining is { FilialId: { } }
                && dbTraining.FilialId != Guid.Empty)
            {
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception(
                        "Удаление вариантов задания типа «Тренировка» корневой области данных запрещено");
            }
            else
            {
                throw new Exception("Не удалось определить принадлежность обобщённой операции к области данных");
            }

            // The loop starts at 1 because the first key was loaded above. A missing option or one
            // from another area aborts before anything is deleted; for keys [a, b] with b in
            // another area, nothing is removed.
            for (var i = 1; i < ids.Length; i++)
            {
                var optionTraining = await _repositoryManager.TrainingOptionRepository.GetTrainingAsync(ids[i]);

                if (optionTraining == null || optionTraining.FilialId != dbTraining.FilialId)
                    throw new Exception("Выбранные варианты относятся к разным областям данных");
            }

            var user =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    dbTraining.FilialId);

            if (user == null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // Graphs and schema states are deleted by option key before the options themselves.
            await _repositoryManager.TrainingGraphRepository.DeleteByOptionIdsAsync(ids);

            await _repositoryManager.TrainingSchemaStateRepository.DeleteByOptionIdsAsync(ids);

            await _repositoryManager.TrainingOptionRepository.DeleteAsync(ids);

            // The parent training is stamped with the user's profile name, saved and returned so
            // the caller gets the updated training.
            dbTraining.Update(user.ProfileName);

            await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

            return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService,
                OperationType.Delete, DebugLevel.ERROR, $"Удаление вариантов задания типа «Тренировка»", e,
                userName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<TrainingDto> AddTrainingOptionAsync(TrainingOptionDto option, string userName)
    {
        try
        {
            // A missing model, an empty TrainingId or a null Num is rejected before any database
            // access.
            if (option == null
                || option.TrainingId == Guid.Empty
                || option.Num == null)
                throw new ArgumentException("Полученная модель пуста или некорректно заданы обязательные поля");

            // Only AllowablePenalty is range-checked here; zero or a negative value is rejected.
            if (option.AllowablePenalty <= 0)
                throw new ArgumentException("Допустимый штраф должен быть больше 0");
            
            // The file checks run only when data is present, so an option without a file (null or
            // empty FileData) is accepted with any Extension.
            if (option.FileData is { Length: > 0 })
            {
                // The limit is 5,000,000 bytes: a file of exactly 5,000,000 bytes passes, and one
                // byte more is rejected.
                if (option.FileData.Length > 5.0e+6)
                    throw new Exception("Превышен максимальный размер файла 5Мб");
                if (string.IsNullOrEmpty(option.Extension))
                    throw new Exception("Не удалось определить расширение файла");
                // Extensions are compared exactly, with the leading dot and case-sensitively, so
                // ".PDF" or "pdf" is rejected.
                if (option.Extension != ".pdf" && option.Extension != ".jpeg" && option.Extension != ".jpg" &&
                    option.Extension != ".png")
                    throw new Exception("Неверное расширение файла " + option.Extension);
            }

            // The area and the rights check come from the parent training named in the DTO.
            var dbTraining = await _repositoryManager.TrainingRepository.GetAsync(option.TrainingId);

            if (dbTraining is { FilialId: { } }
                && dbTraining.FilialId != Guid.Empty)
            {
                if (dbTraining.FilialId == ReferenceKeys.DataArea.Root)
                    throw new Exception(
                        "Создание нового варианта задания типа «Тренировка» корневой области данных запрещено");
            }
            else
            {
                throw new Exception(
                    "Не удалось определить принадлежность варианта тренировки к области данных");
            }

            var user =
                await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName,
                    dbTraining.FilialId);

            if (user == null || !user.Allowed)
                throw new Exception("У вас недостаточно прав для выполнения данной операции");

            // The new option records the user's profile name as its editor; Num is known to be
            // non-null from the check above.
            await _repositoryManager.TrainingOptionRepository.AddAsync(new TrainingOption(option.Num, option.AllowablePenalty,
                option.NotScriptedPenalty, option.TrainingId, option.FileData, option.Extension, user.ProfileName));

            // Adding an option also stamps the parent training with the editor, and that training
            // is saved and returned.
            dbTraining.Update(user.ProfileName);

            await _repositoryManager.TrainingRepository.UpdateAsync(dbTraining);

            return ServiceMapper.Mapper.Map<TrainingDto>(dbTraining);
        }
        catch (Exception e)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.DesignerService, OperationType.Create,
                DebugLevel.ERROR, "Создание нового варианта задания типа «Тренировка»", e,
                userName);
            throw;
        }
    }
}
