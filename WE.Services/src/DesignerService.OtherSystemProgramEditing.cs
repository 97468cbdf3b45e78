/*
 * Adds, edits, copies and merges training courses (Program entities) received as CourseDto. Add
 * and update check existence and filial edit rights, map the DTO with ServiceMapper, and pick the
 * repository call by whether the mapped FilialId is null. Copy and merge first copy course
 * metadata. Then, for each source module, they copy module and unit data and rewrite routes in
 * library items, tags, module files, test item texts and plugin descriptions, collecting
 * old-to-new route maps that are applied to content tags in bulk after the loop. Every method logs
 * failures under the component designer subsystem and rethrows.
 */
using System.Linq.Expressions;

using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Keys;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories.Manager;
using WE.Services.Contracts;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.Reports;
using WE.Services.Mapper;
using WE.Services.Validation.Contracts.Designer;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// The duplicate-key check runs before the rights check, and rights are then checked for the
    /// filial given in the DTO.
    /// </summary>
    public async Task AddProgramAsync(CourseDto program, string userName)
    {
        try
        {
            if (await _repositoryManager.CourseRepository.AnyAsync(x => x.Id == program.id))
            {
                throw new Exception("Учебный курс с таким ключом уже существует");
            }

            //проверка доступа
            var rightToEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, program.filialid);
            if (rightToEdit == null || !rightToEdit.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            var entity = ServiceMapper.Mapper.Map<Program>(program);

            //метод AddAsync запишет в контекст значение null свойства u_filial_id, что вызовет ошибку. По этому он используется только при наличии ссылочной целостности
            if (entity.FilialId == null)
            {
                await _repositoryManager.CourseRepository.AddAsync(entity);
            }
            else
            {
                await _repositoryManager.CourseRepository.AddFilialReferenceAsync(entity);
            }
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Create,
                DebugLevel.Error,
                "Создание учебного курса",
                ex,
                userName);

            throw;
        }
    }

    public async Task UpdateProgramAsync(CourseDto program, string userName)
    {
        try
        {
            // The key is required because the stored course is looked up by it before any rights
            // check.
            if (program.id == null)
            {
                throw new ArgumentNullException(nameof(program.id), "Ключ не указан");
            }

            var stored = await _repositoryManager.CourseRepository.GetCourseAsync(program.id.Value);
            if (stored == null)
            {
                throw new Exception("Запись не найдена");
            }

            //проверка доступа
            var rightToEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, program.filialid);
            if (rightToEdit == null || !rightToEdit.Allowed)
            {
                throw new Exception("У вас недостаточно прав для выполнения данной операции");
            }

            // When the course moves to another filial, the caller needs edit rights in both the
            // target filial checked above and the filial it currently belongs to. For example,
            // moving a course from filial A to filial B requires rights in A and in B.
            if (stored.FilialId != program.filialid)
            {
                var rightToEditStored = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, stored.FilialId);
                if (rightToEditStored == null || !rightToEditStored.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
            }

            var entity = ServiceMapper.Mapper.Map<Program>(program);

            //существует проблема при обновлении с установкой в null поля типа "GUID"
            if (entity.FilialId == null)
            {
                // With a null filial only the listed columns are passed to UpdateObjectColumns,
                // FilialId and the change stamp fields among them; with a filial set the whole
                // entity goes through UpdateAsync.
                await _repositoryManager.CourseRepository.UpdateObjectColumns(entity,
                [
                    nameof(Program.Num),
                    nameof(Program.Name),
                    nameof(Program.Description),
                    nameof(Program.Version), 
                    nameof(Program.Status), 
                    nameof(Program.AvailableForLearning), 
                    nameof(Program.DateOfStart), 
                    nameof(Program.Notepad), 
                    nameof(Program.TestingRegulationId), 
                    nameof(Program.FilialId), 
                    nameof(Program.DateOfChange), 
                    nameof(Program.UserHasChanged),
                ]);
            }
            else
            {
                await _repositoryManager.CourseRepository.UpdateAsync(entity);
            }
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Update,
                DebugLevel.Error,
                "Редактирование учебного курса",
                ex,
                userName);

            throw;
        }
    }

    public async Task CopyProgramAsync(CourseDto program, bool standalone, string userName)
    {
        try
        {
            if (program.id == null)
            {
                throw new ArgumentNullException(nameof(program.id), "Ключ не указан");
            }

            //проверка прав
            if (!standalone)
            {
                // Filial rights are checked only when standalone is false; a standalone copy
                // proceeds without this check.
                var rightToEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, program.filialid);
                if (rightToEdit == null || !rightToEdit.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
            }

            var original = await _repositoryManager.CourseRepository.GetCourseAsync(program.id.Value);

            // A missing source course raises ArgumentNullException here, which is logged and
            // rethrown like any other failure.
            ArgumentNullException.ThrowIfNull(original);

            await CopyProgramDataAsync(program, original, standalone);

            //добавление контента дочерних модулей и учебных элементов выполняется отдельно если все выше прошло успешно, т.к. данные может и не быть
            var modules = await _repositoryManager.ModuleRepository.GetModulesForCopyAsync(original.Id);
            var routeMaps = new List<UpdateRouteMapDto<Module>>();
            var currentProgramData = program;
            var originalProgramId = original.Id;

            // A course without modules ends the copy here, after its metadata has been copied, and
            // the route-map and tag updates after the loop are skipped.
            if (modules == null || modules.Count == 0)
                return;

            foreach (var module in modules)
            {
                // Each module is copied before its units; the module receives the source course's
                // Reference and its units receive the module's Reference.
                await CopyModuleDataAsync(module, currentProgramData, standalone, original.Reference);

                foreach (var unit in module.Units)
                    await CopyUnitDataAsync(unit, currentProgramData, module.Reference);

                // The route prefix for the updates below is the source course's Reference in a
                // standalone copy and the module's own Reference otherwise.
                var modulesReference = standalone ? original.Reference : module.Reference;

                //обновляем маршруты в библиотечных элементах
                await UpdateLibraryItemsRouteAsync(modulesReference, currentProgramData, originalProgramId, standalone);

                //обновление маршрутов в библиотечных вставках и задачах
                await UpdateLibraryItemsTagsRoutesAsync(modulesReference, currentProgramData, originalProgramId, standalone);

                //обновление маршрутов в файлах модулей
                await UpdateModuleFileRoutesAsync(modulesReference, module.ComponentId, originalProgramId, program, standalone, userName);

                //обновление текстов учебных элементов
                await _repositoryManager.TestItemRepository.UpdateProgramTestItemItemsTextAsync(originalProgramId, currentProgramData!.id!.Value, modulesReference, standalone);

                //обновление описаний плагинов дизайнера тестов
                await _repositoryManager.TestItemRepository.UpdateProgramTestItemItemsPluginDescriptionAsync(originalProgramId, currentProgramData.id.Value, Guid.Empty, standalone);

                //обновление описаний плагинов учебных элементов
                await _repositoryManager.TestItemRepository.UpdateProgramTestItemItemsPluginDescriptionAsync(originalProgramId, currentProgramData.id.Value, modulesReference, standalone);

                // Each map pairs the module's old route, its Reference followed by a slash, with
                // the new route, its ComponentId followed by a slash; Reference abc and
                // ComponentId xyz give "abc/" to "xyz/". All maps are applied to content tags in
                // one call after the loop.
                routeMaps.Add(new UpdateRouteMapDto<Module>()
                {
                    OldComponentVersionRoute = $"{module.Reference}/",
                    NewComponentVersionRoute = $"{module.ComponentId}/",
                    Entity = module
                });
            }

            //обновление маршрутов в тегах контента заданий программируемого модуля
            await _repositoryManager.ModuleContentTagSrcRepository.UpdateTagRoutesWithCounterAsync(routeMaps);

            //обновление списка тем и разделов заданий программируемых модулей
            await _repositoryManager.ModuleTasksTemplateRepository.UpdateThemeTagsWithCounterAsync(modules);

            //обновление списка определений типов заданий
            await UpdateTypeTagsAsync(modules);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Update,
                DebugLevel.Error,
                "Копирование учебного курса",
                ex,
                userName);

            throw;
        }
    }

    public async Task UnionProgramsAsync(CourseDto program, Guid[] ids, bool standalone, string userName)
    {
        try
        {
            if (program.id == null)
            {
                throw new ArgumentNullException(nameof(program.id), "Ключ не указан");
            }

            //проверка прав
            if (!standalone)
            {
                var rightToEdit = await _repositoryManager.UserRepository.GetRightsToEditFilialDataAsync(userName, program.filialid);
                if (rightToEdit == null || !rightToEdit.Allowed)
                {
                    throw new Exception("У вас недостаточно прав для выполнения данной операции");
                }
            }

            //метаданные родительского продукта
            var originals = await _repositoryManager.CourseRepository.GetCoursesAsync(ids);

            // A null result is raised as ArgumentNullException, and an empty list is refused by
            // the check that follows.
            ArgumentNullException.ThrowIfNull(originals);

            if (originals.Count == 0)
            {
                throw new ArgumentException("Не переданы записи");
            }

            // The first course returned supplies the base metadata through CopyProgramDataAsync,
            // and each further course is merged into the target with UnionProgramDataAsync in the
            // order GetCoursesAsync returned them.
            await CopyProgramDataAsync(program, originals[0], standalone);

            for (int i = 1; i < originals.Count; i++)
            {
                await UnionProgramDataAsync(program, originals[i], standalone);
            }

            //загружаем структуру элементов, входящих в программу назначения
            var modulesReference = standalone ? originals[0].Reference : null;
            // A standalone merge passes the first course's Reference to this load, while a
            // non-standalone merge passes null.
            var modules = await _repositoryManager.ModuleRepository.GetModulesForCopyAsync(program!.id!.Value, modulesReference);

            //добавление контента дочерних модулей и учебных элементов выполняется отдельно если все выше прошло успешно, т.к. данные может и не быть
            for (int i = 1; i < originals.Count; i++)
            {
                //загружаем структуру элементов, входящих в исходную программу
                modules = await _repositoryManager.ModuleRepository.GetModulesForCopyAsync(originals[i].Id);

                // Modules are merged only for the courses from the second onward, and a course
                // without modules is skipped so the loop moves on to the next one.
                if (modules == null || modules.Count == 0)
                    continue;

                var currentProgramData = program;
                var originalProgramId = originals[i].Id;
                // Route maps are collected separately for each source course and applied at the
                // end of that course's iteration, together with its theme and type tag updates.
                var routeMaps = new List<UpdateRouteMapDto<Module>>();

                foreach (var module in modules)
                {
                    // Module data is merged with the current source course's Reference, and its
                    // units with the module's own Reference.
                    await UnionModuleDataAsync(module, currentProgramData, standalone, originals[i].Reference);

                    foreach (var unit in module.Units)
                        await UnionUnitDataAsync(unit, currentProgramData, module.Reference);

                    // In a standalone merge the route prefix stays the first course's Reference
                    // for every source course; otherwise the module's own Reference is used.
                    modulesReference = standalone ? originals[0].Reference : module.Reference;

                    //обновляем маршруты в библиотечных элементах
                    await UpdateLibraryItemsRouteAsync(modulesReference, currentProgramData, originalProgramId, standalone);

                    //обновление маршрутов в библиотечных вставках и задачах
                    await UpdateLibraryItemsTagsRoutesAsync(modulesReference, currentProgramData, originalProgramId, standalone);

                    //обновление маршрутов в файлах модулей
                    await UpdateModuleFileRoutesAsync(modulesReference, module.ComponentId, originalProgramId, program, standalone, userName);

                    //обновление текстов учебных элементов
                    await _repositoryManager.TestItemRepository.UpdateProgramTestItemItemsTextAsync(originalProgramId, currentProgramData.id!.Value, modulesReference, standalone);

                    //обновление описаний плагинов дизайнера тестов
                    await _repositoryManager.TestItemRepository.UpdateProgramTestItemItemsPluginDescriptionAsync(originalProgramId, currentProgramData.id.Value, Guid.Empty, standalone);

                    //обновление описаний плагинов учебных элементов
                    await _repositoryManager.TestItemRepository.UpdateProgramTestItemItemsPluginDescriptionAsync(originalProgramId, currentProgramData.id.Value, modulesReference, standalone);

                    // The map pairs "Reference/" with "ComponentId/" for this module, the same
                    // pairing the copy method builds.
                    routeMaps.Add(new UpdateRouteMapDto<Module>()
                    {
                        OldComponentVersionRoute = $"{module.Reference}/",
                        NewComponentVersionRoute = $"{module.ComponentId}/",
                        Entity = module
                    });
                }

                //обновление маршрутов в тегах контента заданий программируемого модуля
                await _repositoryManager.ModuleContentTagSrcRepository.UpdateTagRoutesWithCounterAsync(routeMaps);

                //обновление списка тем и разделов заданий программируемых модулей
                await _repositoryManager.ModuleTasksTemplateRepository.UpdateThemeTagsWithCounterAsync(modules);

                //обновление списка определений типов заданий
                await UpdateTypeTagsAsync(modules);
            }
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(
                SubSystemType.ComponentDesigner,
                OperationType.Update,
                DebugLevel.Error,
                "Слияние учебных курсов",
                ex,
                userName);

            throw;
        }
    }
}
