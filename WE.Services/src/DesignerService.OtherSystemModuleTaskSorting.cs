/*
 * Builds a paged query over one scenario's modules. It first filters the modules to a single
 * entity type, then sorts them in a way chosen by that type and, for most types, by a sort index,
 * and then cuts out one page. The query is only built here and runs when the caller enumerates it.
 * Entity types not named in the switch keep their unsorted order before paging.
 */
using System;
using System.Linq;
using AutoMapper;
using WE.Common.Constants;
using WE.Common.Exceptions;
using WE.Common.RequestParameters;
using WE.Domain.Core.Entities;
using WE.Domain.Interfaces.Unit;
using WE.Services.Contracts.Data;
using WE.Services.Contracts.Data.Product;
using WE.Services.Contracts.Password;
using WE.Services.Contracts.Reference;
using WE.Services.Contracts.User;
using WE.Services.Interfaces.Business;
using WE.Services.Validation.Registering;
using WE.Services.Validation.Validation.Common;

namespace WE.Services;

/// <summary>
/// Дизайнер персонала.
/// </summary>
internal sealed partial class DesignerService : IDesignerService
{
    /// <summary>
    /// Задача выполняемая из нескольких разных модулей.
    /// </summary>
    /// <param name="options">Опции задачи.</param>
    private IQueryable<Module> RepeatedTask(ProcessOptions options)
    {
        // Each later Cast relies on this filter, because every remaining module must be an
        // instance of the subtype that its case casts to.
        var modules = options.ScenarioDB.Modules.Where(m => m.EntityType == options.ModuleEntityType);

        // There is no default branch, so any other entity type goes straight to paging without an
        // ordering.
        switch (options.ModuleEntityType)
        {
            #region 21100

            case Constant.Module.ModuleSequenceEntityType:
                // This branch ignores SortIndex and always sorts by change date, newest first.
                Func<IQueryable<ModuleSequenceTask>, IOrderedQueryable<ModuleSequenceTask>> sequenceTaskSort =
                    m => m.OrderByDescending(t => t.DateOfChange);
                // Covariance of IQueryable lets the sorted subtype query be assigned back to the
                // IQueryable<Module> variable.
                modules = sequenceTaskSort(modules.Cast<ModuleSequenceTask>());
                break;

            #endregion

            #region 21200

            case Constant.Module.ModuleProgrammableTaskEntityType:
                // SortIndex selects one column from 0 to 6 here, and any value outside that range
                // throws IndexOutOfRangeException when the array is indexed.
                var programmableTaskSorts = new Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>>[]
                {
                    m => m.OrderBy(t => t.ProgrammableTask.Num),
                    m => m.OrderBy(t => t.ProgrammableTask.Name),
                    m => m.OrderBy(t => t.ProgrammableTask.Filial.Name),
                    m => m.OrderBy(t => t.ProgrammableTask.Internal),
                    m => m.OrderBy(t => t.ProgrammableTask.Options.Count()),
                    m => m.OrderBy(t => t.UserHasChanged),
                    m => m.OrderBy(t => t.DateOfChange)
                };
                // Option 4 sorts by the number of options, which is computed within the query.
                modules = programmableTaskSorts[options.SortIndex](modules.Cast<ModuleProgrammableTask>());
                break;

            case Constant.Module.ModuleProgrammableTaskTemplateEntityType:
                // Holds the same seven columns as the ascending set, in the same order, but sorts
                // each one descending, so the same SortIndex picks the same column for both entity
                // types.
                var programmableTaskDescendingSorts = new Func<IQueryable<ModuleProgrammableTask>, IOrderedQueryable<ModuleProgrammableTask>>[]
                {
                    m => m.OrderByDescending(t => t.ProgrammableTask.Num),
                    m => m.OrderByDescending(t => t.ProgrammableTask.Name),
                    m => m.OrderByDescending(t => t.ProgrammableTask.Filial.Name),
                    m => m.OrderByDescending(t => t.ProgrammableTask.Internal),
                    m => m.OrderByDescending(t => t.ProgrammableTask.Options.Count()),
                    m => m.OrderByDescending(t => t.UserHasChanged),
                    m => m.OrderByDescending(t => t.DateOfChange)
                };
                modules = programmableTaskDescendingSorts[options.SortIndex](modules.Cast<ModuleProgrammableTask>());
                break;

            #endregion

            #region 21300

            case Constant.Module.ModuleDocumentEntityType:
                // Only indexes 0 to 3 are valid for documents, so a SortIndex that works for
                // programmable tasks, such as 5, throws here.
                var documentSorts = new Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>>[]
                {
                    m => m.OrderBy(t => t.Document.Num),
                    m => m.OrderBy(t => t.Document.Name),
                    m => m.OrderBy(t => t.Document.Section.Filial.Name),
                    m => m.OrderBy(t => t.Document.Section.Name)
                };
                // Indexes 2 and 3 sort through the section, by the section's filial name and by
                // the section's own name.
                modules = documentSorts[options.SortIndex](modules.Cast<ModuleDocument>());
                break;

            case Constant.Module.ModuleDocumentTemplateEntityType:
                var documentDescendingSorts = new Func<IQueryable<ModuleDocument>, IOrderedQueryable<ModuleDocument>>[]
                {
                    m => m.OrderByDescending(t => t.Document.Num),
                    m => m.OrderByDescending(t => t.Document.Name),
                    m => m.OrderByDescending(t => t.Document.Section.Filial.Name),
                    m => m.OrderByDescending(t => t.Document.Section.Name)
                };
                modules = documentDescendingSorts[options.SortIndex](modules.Cast<ModuleDocument>());
                break;

            #endregion
        }

        // PageNumber is zero-based, so PageNumber 2 with PageSize 20 skips 40 rows and takes rows
        // 41 to 60.
        modules = modules.Skip(options.PageNumber * options.PageSize).Take(options.PageSize);

        return modules;
    }
}
