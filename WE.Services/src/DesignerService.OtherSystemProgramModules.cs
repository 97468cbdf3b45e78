/*
 * Runs read-only queries over program–module links and over modules. Each method starts from a
 * repository listing and narrows it by an id and, for program links, by optional filter criteria.
 * It then applies the one ordering picked by a sort-field string and the sort direction, and loads
 * the rows asynchronously. The methods share only repository access through Db, so they can be
 * called in any order. A null sort field picks each method's default ordering, while an unmatched
 * string adds no ordering at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Returns the links of one program, narrowed by every filter criterion that is set. The
        /// filter and its Modules and Components collections must be non-null, because their Count
        /// is read without a check. If both OnlyAttached and OnlyNotAttached are set, the two
        /// conditions contradict each other and the result is empty.
        /// </summary>
        public async Task<List<ProgramModule>> GetProgramModules(int programId, ProgramModuleFilter filter, string sortField = null, bool sortAsc = true)
        {
            // Module is passed by name to the repository listing. The filters and sorts below
            // reach through x.Module and x.Program, and they all become part of the query, so no
            // row is read until it is materialized.
            var query = Db.GetRepository<IProgramModuleRepository>().List(null, nameof(ProgramModule.Module));
            query = query.Where(x => x.ProgramId == programId);

            // A link counts as attached while its own DateOfDelete is null.
            if (filter.OnlyAttached)
                query = query.Where(x => x.DateOfDelete == null);
            if (filter.OnlyNotAttached)
                query = query.Where(x => x.DateOfDelete != null);

            if (filter.Modules.Count > 0)
                query = query.Where(x => filter.Modules.Contains(x.ModuleId));

            if (filter.Components.Count > 0)
                query = query.Where(x => filter.Components.Contains(x.Module.ComponentType));

            // Keeps links whose program was never deleted or was deleted on or after the reference
            // date. With a reference date of 1 March, a program deleted on 5 March stays and one
            // deleted on 1 February is dropped.
            if (filter.ProgramReferenceDate.HasValue)
                query = query.Where(x => !x.Program.DateOfDelete.HasValue || x.Program.DateOfDelete >= filter.ProgramReferenceDate);

            // Keeps links attached on or before the reference date whose module was not cancelled
            // before it. With a reference date of 10 May, a link attached on 1 May to a module
            // cancelled on 12 May is kept; one attached on 11 May is not.
            if (filter.ModuleReferenceDate.HasValue)
                query = query.Where(x => x.AttachDate <= filter.ModuleReferenceDate && (!x.Module.DateOfCancel.HasValue || x.Module.DateOfCancel >= filter.ModuleReferenceDate));

            if (!filter.SearchString.IsStringNullOrEmpty())
            {
                // Lowercasing both sides makes the substring match case-insensitive. A row matches
                // if the text occurs in the module name, the program name or the module's Filial
                // name.
                query = query.Where(x =>
                    x.Module.Name.ToLower().Contains(filter.SearchString.ToLower()) ||
                    x.Program.Name.ToLower().Contains(filter.SearchString.ToLower()) ||
                    x.Module.Filial.Name.ToLower().Contains(filter.SearchString.ToLower()));
            }
            // Exactly one ordering is applied. The key "module/parentProgram/name" orders by
            // Module.Filial.Name.
            if (sortField == null || sortField == "module/name")
                query = sortAsc ? query.OrderBy(m => m.Module.Name) : query.OrderByDescending(m => m.Module.Name);
            else if (sortField == "num")
                query = sortAsc ? query.OrderBy(m => m.Num) : query.OrderByDescending(m => m.Num);
            else if (sortField == "module/num")
                query = sortAsc ? query.OrderBy(m => m.Module.Num) : query.OrderByDescending(m => m.Module.Num);
            else if (sortField == "module/parentProgram/name")
                query = sortAsc ? query.OrderBy(m => m.Module.Filial.Name) : query.OrderByDescending(m => m.Module.Filial.Name);
            else if (sortField == "internal")
                query = sortAsc ? query.OrderBy(m => m.Module.Internal) : query.OrderByDescending(m => m.Module.Internal);
            else if (sortField == "showProtocol")
                query = sortAsc ? query.OrderBy(m => m.Module.ShowProtocol) : query.OrderByDescending(m => m.Module.ShowProtocol);
            else if (sortField == "includeInControlAll")
                query = sortAsc ? query.OrderBy(m => m.Module.IncludeInControlAll) : query.OrderByDescending(m => m.Module.IncludeInControlAll);
            else if (sortField == "saveMaximumRating")
                query = sortAsc ? query.OrderBy(m => m.Module.SaveMaximumRating) : query.OrderByDescending(m => m.Module.SaveMaximumRating);
            else if (sortField == "module/componentType")
                query = sortAsc ? query.OrderBy(m => m.Module.ComponentType) : query.OrderByDescending(m => m.Module.ComponentType);
            else if (sortField == "owner")
                query = sortAsc ? query.OrderBy(m => m.Owner) : query.OrderByDescending(m => m.Owner);
            else if (sortField == "userHasChanged")
                query = sortAsc ? query.OrderBy(m => m.UserHasChanged) : query.OrderByDescending(m => m.UserHasChanged);
            else if (sortField == "dateOfChange")
                query = sortAsc ? query.OrderBy(m => m.DateOfChange) : query.OrderByDescending(m => m.DateOfChange);

            // The filters and ordering above run only here, when the query is materialized into a
            // list.
            return await query.ToListAsync();
        }

        /// <summary>
        /// Returns all modules without filtering, only ordered.
        /// </summary>
        public async Task<List<Module>> GetModulesQuery(string sortField = null, bool sortAsc = true)
        {
            var query = Db.GetRepository<IModuleRepository>().List();

            if (sortField == null || sortField == "name")
                query = sortAsc ? query.OrderBy(m => m.Name) : query.OrderByDescending(m => m.Name);
            else if (sortField == "num")
                query = sortAsc ? query.OrderBy(m => m.Num) : query.OrderByDescending(m => m.Num);
            else if (sortField == "program.name")
                query = sortAsc ? query.OrderBy(m => m.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault()) : query.OrderByDescending(m => m.Programs.Where(x => x.Owner).Select(x => x.Program.Name).FirstOrDefault());
            else if (sortField == "internal")
                query = sortAsc ? query.OrderBy(m => m.Internal) : query.OrderByDescending(m => m.Internal);
            else if (sortField == "showProtocol")
                query = sortAsc ? query.OrderBy(m => m.ShowProtocol) : query.OrderByDescending(m => m.ShowProtocol);
            else if (sortField == "includeInControlAll")
                query = sortAsc ? query.OrderBy(m => m.IncludeInControlAll) : query.OrderByDescending(m => m.IncludeInControlAll);
            else if (sortField == "saveMaximumRating")
                query = sortAsc ? query.OrderBy(m => m.SaveMaximumRating) : query.OrderByDescending(m => m.SaveMaximumRating);
            else if (sortField == "componentType")
                query = sortAsc ? query.OrderBy(m => m.ComponentType) : query.OrderByDescending(m => m.ComponentType);
            else if (sortField == "userHasChanged")
                query = sortAsc ? query.OrderBy(m => m.UserHasChanged) : query.OrderByDescending(m => m.UserHasChanged);

            return await query.ToListAsync();
        }

        /// <summary>
        /// Returns the links of one module with Program passed by name to the listing. The default
        /// and "module/num" keys both order by Program.Num.
        /// </summary>
        public async Task<List<ProgramModule>> GetModuleProgramsQuery(int moduleId, string sortField = null, bool sortAsc = true)
        {
            var query = Db.GetRepository<IProgramModuleRepository>().List(null, nameof(ProgramModule.Program));
            query = query.Where(x => x.ModuleId == moduleId);

            if (sortField == null || sortField == "module/num")
                query = sortAsc ? query.OrderBy(m => m.Program.Num) : query.OrderByDescending(m => m.Program.Num);
            else if (sortField == "program/name")
                query = sortAsc ? query.OrderBy(m => m.Program.Name) : query.OrderByDescending(m => m.Program.Name);
            else if (sortField == "owner")
                query = sortAsc ? query.OrderBy(m => m.Owner) : query.OrderByDescending(m => m.Owner);
            else if (sortField == "userHasChanged")
                query = sortAsc ? query.OrderBy(m => m.UserHasChanged) : query.OrderByDescending(m => m.UserHasChanged);
            else if (sortField == "dateOfChange")
                query = sortAsc ? query.OrderBy(m => m.DateOfChange) : query.OrderByDescending(m => m.DateOfChange);

            return await query.ToListAsync();
        }

    }
}
