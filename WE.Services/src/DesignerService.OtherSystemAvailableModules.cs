/*
 * Serves the designer's read paths for modules: the modules of one component type for a grid, and
 * the trainings of the basic knowledge module with code 600. The module list comes from a Module
 * query, is mapped to ModuleResponse objects and gets display filial names from the selectable
 * filials fetched first. It is then sorted in memory. The knowledge path loads module 600 with its
 * trainings and their options in one query and maps each training to a ModuleTrainingResponse. The
 * class also holds static tables of ordering functions for modules and module trainings.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using WE.Common.ErrorProcessing;
using WE.Common.Paging;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Enums.Base;
using WE.Services.Contracts;
using WE.Services.Contracts.Business;
using WE.Services.Contracts.Business.Response;
using WE.Services.Contracts.ExchangeManager;
using WE.Services.Contracts.Report;
using WE.Services.Contracts.Report.Response;
using WE.Services.Contracts.Response;
using WE.Services.Contracts.Response.Domain;
using WE.Services.Contracts.Response.Engine;
using WE.Services.Contracts.SyncBusiness;
using WE.Services.Contracts.Test;
using WE.Services.Interfaces.Business;
using WE.Services.Interfaces.ExchangeManager;
using WE.Task;
using WE.Services.IDecisionOnReference;
using WE.Services.ICorporateReferenceInteraction;
using Microsoft.Extensions.Logging;
using WE.Services.IProtocolStorageInteraction;
using WE.Services.IExchangeExecutor;
using WE.Services.Custom;
using WE.Services.Contracts.Data.Response;

namespace WE.Services;

internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// Сортировки модулей по убыванию
    /// </summary>
    private static readonly Func<IQueryable<Module>, IOrderedQueryable<Module>>[] ModuleSortingsDescending =
    {
        q => q.OrderByDescending(m => m.Filial.Name),
        q => q.OrderByDescending(m => m.Internal),
        q => q.OrderByDescending(m => m.ShowProtocol),
        q => q.OrderByDescending(m => m.IncludeInControlAll),
        q => q.OrderByDescending(m => m.SaveMaximumRating),
        q => q.OrderByDescending(m => m.ComponentType),
        q => q.OrderByDescending(m => m.Programs.Count),
        q => q.OrderByDescending(m => m.Questions.Count),
        q => q.OrderByDescending(m => m.Programs
            .Where(x => x.Owner)
            .Select(x => x.Program.Name)
            .FirstOrDefault()),
        q => q.OrderByDescending(m => m.UserHasChanged),
        q => q.OrderByDescending(m => m.DateOfChange)
    };

    /// <summary>
    /// Сортировки обучений модуля по возрастанию
    /// </summary>
    private static readonly Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>>[] ModuleTrainingSortings =
    {
        q => q.OrderBy(m => m.Training.Num),
        q => q.OrderBy(m => m.Training.Name),
        q => q.OrderBy(m => m.Training.Filial.Name),
        q => q.OrderBy(m => m.Training.Internal),
        q => q.OrderBy(m => m.Training.Options.Count),
        q => q.OrderBy(m => m.UserHasChanged),
        q => q.OrderBy(m => m.DateOfChange)
    };

    /// <summary>
    /// Сортировки обучений модуля по убыванию
    /// </summary>
    private static readonly Func<IQueryable<ModuleTraining>, IOrderedQueryable<ModuleTraining>>[] ModuleTrainingSortingsDescending =
    {
        q => q.OrderByDescending(m => m.Training.Num)
    };

    /// <summary>
    ///Получить доступные модули текущей филиальной настройки
    /// </summary>
    /// <param name="companyType">Тип компании инициализатора</param>
    public async Task<List<ModuleResponse>> GetAvailableModulesAsync(ComponentType companyType)
    {
        // Fetched once before the module query and passed to GetFilials2 for each module below to
        // build its Filials display text.
        var filialsForSelecting = await _filialSettingValueService
           .GetFilialsSelectingAsync();

        // ToListAsync runs before the ComponentType filter, so the filtering, the count properties
        // and the Programs projection all run in memory on the loaded entities. Programs sorts
        // owner entries first, because the order on Owner is descending and true sorts after
        // false. Names then break ties alphabetically; for example C, B (owner), A gives [B, A,
        // C].
        var modules = (await _moduleStructureComponent.GetQuery2<Module>()
                    .ToListAsync())
            .Where(m => m.ComponentType == companyType)
            .Select(m => new ModuleResponse
            {
                Id = m.Num,
                Name = m.Name,
                IncludeInControlAll = m.IncludeInControlAll,
                SaveMaximumRating = m.SaveMaximumRating,
                IsInternal = m.IsInternal,
                ShowProtocol = m.ShowProtocol,
                QuestionsCount = m.Questions.Count,
                FilialId = m.FilialId,
                IsWordSetting = false,
                HasChanged = m.UserHasChanged,
                ProgramsCount = m.Programs.Count,
                DataAreaId = m.DataAreaId,
                DateOfChange = m.DateOfChange,
                Programs = m.Programs
                    .Select(x => new
                    {
                        x.Program.Name,
                        x.Owner
                    })
                    .OrderByDescending(o => o.Owner)
                    .ThenBy(o => o.Name)
                    .Select(x => x.Name)
                    .ToList(),
            })
            .ToList();

        // The return value is discarded; only the side effect of filling Filials on each response
        // matters here.
        _ = modules.IfNotEmpty(m =>
        {
            //Подставляем имена филиалов для вывода на грид
            foreach (var item in m)
            {
                // The filial names found for the module's FilialId are joined with
                // CommonConst.OrDivider into one string. The grid shows that string, and the final
                // sort uses it as its first key.
                item.Filials = string.Join(CommonConst.OrDivider, GetFilials2(item.FilialId, filialsForSelecting));
            }
        });

        // This sort must follow the Filials assignment, since Filials is its first key. Every key
        // is descending, so boolean keys put true before false. For example, of two modules with
        // equal Filials, the one with IsInternal true comes first. If it also ties, ProgramsCount
        // 5 comes before 2, and so on down to DateOfChange, newest first.
        return modules
            .OrderByDescending(m => m.Filials)
            .ThenByDescending(m => m.IsInternal)
            .ThenByDescending(m => m.ShowProtocol)
            .ThenByDescending(m => m.IncludeInControlAll)
            .ThenByDescending(m => m.SaveMaximumRating)
            .ThenByDescending(m => m.ProgramsCount)
            .ThenByDescending(m => m.QuestionsCount)
            .ThenByDescending(m => m.HasChanged)
            .ThenByDescending(m => m.DateOfChange)
            .ToList();
    }

    /// <summary>
    ///Получить модуль базовых знаний с обучением
    /// </summary>
    public async Task<List<ModuleTrainingResponse>?> GetKnowledgeModuleAsync()
    {
        //Код 600 - модуля базовых знаний, для сайта посещений
        var module6 = await _moduleStructureComponent.GetQuery2<Module>()
            .Include(mt => mt.ModuleTrainings).ThenInclude(mt => mt.Training).ThenInclude(t => t.Options)
            .SingleOrDefaultAsync(m => m.Num == 600);
        // SingleOrDefaultAsync gives null when no module has Num 600 and throws if more than one
        // does.
        if (module6 == null)
        {
            _ = _logger.WarningLog("Не создан специальный модуль с кодом 600 - модуль базовых знаний");
            // Returning null rather than an empty list lets callers tell a missing module 600
            // apart from a module that has no trainings.
            return null;
        }

        // Ordering runs in memory on the included trainings. Training number decides first, and
        // filial name, training name, Internal, option count, change flag and change date only
        // break ties in that order. The question count is the number of loaded options. FilialName
        // is looked up through the filial service once per training and waited on inside the
        // projection.
        return module6.ModuleTrainings
            .OrderBy(m => m.Training.Num)
            .ThenBy(m => m.Training.Filial.Name)
            .ThenBy(m => m.Training.Name)
            .ThenBy(m => m.Training.Internal)
            .ThenBy(m => m.Training.Options.Count)
            .ThenBy(m => m.UserHasChanged)
            .ThenBy(m => m.DateOfChange)
            .Select(m => new ModuleTrainingResponse
            {
                TrainingId = m.TrainingId,
                TrainingNum = m.Training.Num,
                TrainingName = m.Training.Name,
                TrainingInternal = m.Training.Internal,
                TrainingQuestionCount = m.Training.Options.Count,
                HasChanged = m.UserHasChanged,
                DateOfChanged = m.DateOfChange,
                FilialName = _filialService.GetFilialSelectingDataAsync(m.Training.FilialId).Result.Name
            }).ToList();
    }
}
