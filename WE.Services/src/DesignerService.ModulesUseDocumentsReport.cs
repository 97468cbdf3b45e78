/*
 * Produces a downloadable report of the documents used by modules. It selects the non-remote
 * modules in scope and loads all of them for layout. It then converts them to report data shaped
 * by the section and the print flags, and exports that data in the requested format and template.
 * Failures are logged and rethrown.
 */
using AutoMapper;
using WE.Common.Extensions;
using WE.Common.Helpers;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Exceptions;
using WE.Services.Extensions;
using WE.Services.Interfaces.Business;
using WE.Services.Mapper;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static WE.Domain.Core.QueryModels.ModulesUseDocumentsReport;

namespace WE.Services;

internal sealed partial class DesignerService
{
    /// <summary>Получить отчет о документах, используемых в модулях в формате ecxel или word</summary>
    /// <param name="search">Параметры поиска таблицы модулей</param>
    /// <param name="sectionId">Идентификатор раздела</param>
    /// <param name="moduleFilialId">Идентификатор филиала модуля</param>
    /// <param name="printTiCount">Печатать ТИ</param>
    /// <param name="printProgs">Печатать программы</param>
    /// <param name="userName">Имя текущего пользователя системы</param>
    /// <param name="format">Формат отчета [xlsx, docx, pdf]</param>
    /// <param name="template">Шаблон отчета</param>
    public async Task<FileDto> GetModulesUseDocumentsReportAsync(SearchTableDto search, Guid? sectionId,
        Guid? moduleFilialId, bool printTiCount, bool printProgs, string userName, string format, string template)
    {
        #region Local methods

        // The four OR-ed cases reduce to three conditions. The module is not remote, and it has at
        // least one of ModuleObject, ModuleTesting, ModuleGuide or ModuleProgram. Either no filial
        // was given and the current filial can read all filials, or the module's FilialId equals
        // the given one. With no filial given and no read-all rights, no module matches. Search
        // text and the start and end dates on DateOfChange then narrow the result.
        Expression<Func<Module, bool>> GetSearchPredicate()
        {
            return search.DataSearchPredicate<Module>(expression: m =>
                    !m.IsRemote && filial.CanReadAllFilials && !moduleFilialId.HasValue && (m.ModuleObject != null || m.ModuleTesting != null) ||
                    !m.IsRemote && moduleFilialId.HasValue && m.FilialId == moduleFilialId.Value && (m.ModuleObject != null || m.ModuleTesting != null) ||
                    !m.IsRemote && filial.CanReadAllFilials && !moduleFilialId.HasValue && (m.ModuleGuide != null || m.ModuleProgram != null) ||
                    !m.IsRemote && moduleFilialId.HasValue && m.FilialId == moduleFilialId.Value && (m.ModuleGuide != null || m.ModuleProgram != null))
                .StartDateSearchPredicate(m => m.DateOfChange)
                .EndDateSearchPredicate(m => m.DateOfChange);
        }

        Func<IQueryable<Module>, IOrderedQueryable<Module>> GetOrderPredicate()
        {
            return search.DataOrderPredicate<Module>();
        }

        #endregion

        try
        {
            // Awaited before any predicate is built, because GetSearchPredicate reads
            // filial.CanReadAllFilials.
            await filial.CanReadAllFilialsAsync(_repositoryManager);
            var modulesCount = await _repositoryManager.ModuleRepository.CountAsync(GetSearchPredicate());
            // Passing the count as the row limit, with no ordering or skip, loads every matching
            // module in one call.
            var modulesForLayout = await _repositoryManager.ModuleRepository.GetModulesForLayoutAsync(GetSearchPredicate(),
                null, null, modulesCount);
            var reportData = modulesForLayout.ToReportData(sectionId, printTiCount, printProgs);
            return await reportData.ExportReport(userName, format, template);
        }
        catch (Exception ex)
        {
            await _repositoryManager.SystemLogRepository.AddAsync(SubSystemType.System, OperationType.Unknown,
                DebugLevel.Error, $"Получение отчета о документах, используемых в модулях", ex);
            throw;
        }
    }
}
