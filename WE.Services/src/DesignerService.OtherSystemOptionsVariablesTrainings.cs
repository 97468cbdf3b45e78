/*
 * Serves the designer's option, variable and training lists as sorted queries and writes edited
 * lists back through the unit of work carried by the context. Each Get method takes a query from
 * the designer repository and orders it by a default key when no sort column arrives. Otherwise it
 * hands the columns to an Apply*Sort helper, which picks the ascending or descending lookup table
 * by the first column and applies the matching ordering. The count in the result is taken from
 * that same ordered query. Each Save method passes the entities to the repository and then commits
 * the context's unit of work.
 */
using WE.Domain.Dto;
using WE.Utility;
using WE.Common;
using WE.Common.Ext;

using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Services.IProtocolStorageInteraction.Context;
using WE.Domain.Core.Dto.Common;
using WE.Domain.Core.Interfaces.Helpers.UnitOfWork;
using WE.Services.Interfaces.Business;

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        /// <summary>
        /// Maps a column name sent by the client to an ascending ordering of options;
        /// VariablesCount orders by how many variables an option has, not by a stored field. Keys
        /// use the default case-sensitive string comparer, so a name must match exactly.
        /// </summary>
        private static readonly Dictionary<string, Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>>> OptionsAscendingSorts =
            new Dictionary<string, Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>>>
            {
                ["VariablesCount"] = q => q.OrderBy(m => m.Variables.Count()),
                ["UserHasChanged"] = q => q.OrderBy(m => m.UserHasChanged),
                ["DateOfChange"] = q => q.OrderBy(m => m.DateOfChange)
            };

        /// <summary>
        /// Mirror of the ascending table with the same three keys, used when the first sort column
        /// has IsAscending false.
        /// </summary>
        private static readonly Dictionary<string, Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>>> OptionsDescendingSorts =
            new Dictionary<string, Func<IQueryable<ProgrammableOption>, IOrderedQueryable<ProgrammableOption>>>
            {
                ["VariablesCount"] = q => q.OrderByDescending(m => m.Variables.Count()),
                ["UserHasChanged"] = q => q.OrderByDescending(m => m.UserHasChanged),
                ["DateOfChange"] = q => q.OrderByDescending(m => m.DateOfChange)
            };

        /// <summary>
        /// Ascending orderings for variables, keyed by the column names a client may send; every
        /// key here has a twin in the descending table.
        /// </summary>
        private static readonly Dictionary<string, Func<IQueryable<ProgrammableVariable>, IOrderedQueryable<ProgrammableVariable>>> VariablesAscendingSorts =
            new Dictionary<string, Func<IQueryable<ProgrammableVariable>, IOrderedQueryable<ProgrammableVariable>>>
            {
                ["Name"] = q => q.OrderBy(m => m.Name),
                ["Value"] = q => q.OrderBy(m => m.Value),
                ["Description"] = q => q.OrderBy(m => m.Description),
                ["ShowInTable"] = q => q.OrderBy(m => m.ShowInTable),
                ["UserHasChanged"] = q => q.OrderBy(m => m.UserHasChanged),
                ["DateOfChange"] = q => q.OrderBy(m => m.DateOfChange)
            };

        private static readonly Dictionary<string, Func<IQueryable<ProgrammableVariable>, IOrderedQueryable<ProgrammableVariable>>> VariablesDescendingSorts =
            new Dictionary<string, Func<IQueryable<ProgrammableVariable>, IOrderedQueryable<ProgrammableVariable>>>
            {
                ["Name"] = q => q.OrderByDescending(m => m.Name),
                ["Value"] = q => q.OrderByDescending(m => m.Value),
                ["Description"] = q => q.OrderByDescending(m => m.Description),
                ["ShowInTable"] = q => q.OrderByDescending(m => m.ShowInTable),
                ["UserHasChanged"] = q => q.OrderByDescending(m => m.UserHasChanged),
                ["DateOfChange"] = q => q.OrderByDescending(m => m.DateOfChange)
            };

        /// <summary>
        /// Ascending orderings for trainings; FilialName sorts through the related Filial's Name,
        /// and ModulesCount and OptionsCount sort by the size of those collections.
        /// </summary>
        private static readonly Dictionary<string, Func<IQueryable<Training>, IOrderedQueryable<Training>>> TrainingsAscendingSorts =
            new Dictionary<string, Func<IQueryable<Training>, IOrderedQueryable<Training>>>
            {
                ["Num"] = q => q.OrderBy(m => m.Num),
                ["Name"] = q => q.OrderBy(m => m.Name),
                ["FilialName"] = q => q.OrderBy(m => m.Filial.Name),
                ["Internal"] = q => q.OrderBy(m => m.Internal),
                ["ModulesCount"] = q => q.OrderBy(m => m.Modules.Count()),
                ["OptionsCount"] = q => q.OrderBy(m => m.Options.Count())
            };

        private static readonly Dictionary<string, Func<IQueryable<Training>, IOrderedQueryable<Training>>> TrainingsDescendingSorts =
            new Dictionary<string, Func<IQueryable<Training>, IOrderedQueryable<Training>>>
            {
                ["Num"] = q => q.OrderByDescending(m => m.Num),
                ["Name"] = q => q.OrderByDescending(m => m.Name),
                ["FilialName"] = q => q.OrderByDescending(m => m.Filial.Name),
                ["Internal"] = q => q.OrderByDescending(m => m.Internal),
                ["ModulesCount"] = q => q.OrderByDescending(m => m.Modules.Count()),
                ["OptionsCount"] = q => q.OrderByDescending(m => m.Options.Count())
            };

        public DataResult<ProgrammableOption> GetOptions(QueryParametersDto parameters, ServiceContext context)
	    {
	        var options = context.UoW.DesignerRepository.GetProgrammableOptions();

	        // With no requested column the list falls back to OrderNumber; otherwise the first
	        // sort column decides, so ApplyOptionsSort never gets an empty list and First cannot
	        // throw here.
	        options = parameters.SortedColumns.Count == 0 
	            ? options.OrderBy(m => m.OrderNumber) 
	            : ApplyOptionsSort(options, parameters.SortedColumns);

	        // The total is counted on the same ordered query, so it covers every option the
	        // repository returned.
	        return new DataResult<ProgrammableOption>(options, options.Count());
	    }

	    public UpdateResult SaveOptions(IEnumerable<ProgrammableOption> optionsToUpdate, ServiceContext context)
	    {
	        context.UoW.DesignerRepository.SaveProgrammableOptions(optionsToUpdate);
	        // Commit comes after the repository call so the saved options go out through the unit
	        // of work shared in context; Completed is returned whenever both calls finish without
	        // throwing.
	        context.UoW.Commit();

	        return new UpdateResult(ActionResultValue.Completed);
	    }

	    public DataResult<ProgrammableVariable> GetVariables(QueryParametersDto parameters, ServiceContext context)
	    {
	        var variables = context.UoW.DesignerRepository.GetProgrammableVariables();

	        variables = parameters.SortedColumns.Count == 0 
	            ? variables.OrderBy(m => m.OrderNumber) 
	            : ApplyVariablesSort(variables, parameters.SortedColumns);

	        return new DataResult<ProgrammableVariable>(variables, variables.Count());
	    }

	    public UpdateResult SaveVariables(IEnumerable<ProgrammableVariable> variablesToUpdate, ServiceContext context)
	    {
	        context.UoW.DesignerRepository.SaveProgrammableVariables(variablesToUpdate);
	        context.UoW.Commit();

	        return new UpdateResult(ActionResultValue.Completed);
	    }

	    public DataResult<Training> GetTrainings(QueryParametersDto parameters, ServiceContext context)
	    {
	        var trainings = context.UoW.DesignerRepository.GetTrainings();

	        // Trainings default to ordering by Num rather than OrderNumber, matching the Num key
	        // in the training sort tables.
	        trainings = parameters.SortedColumns.Count == 0 
	            ? trainings.OrderBy(m => m.Num) 
	            : ApplyTrainingsSort(trainings, parameters.SortedColumns);

	        return new DataResult<Training>(trainings, trainings.Count());
	    }

	    public UpdateResult SaveTrainings(IEnumerable<Training> trainingsToUpdate, ServiceContext context)
	    {
	        context.UoW.DesignerRepository.SaveTrainings(trainingsToUpdate);
	        // As with options and variables, the save is staged in the repository and then
	        // committed on the context's unit of work.
	        context.UoW.Commit();

	        return new UpdateResult(ActionResultValue.Completed);
	    }

		private IOrderedQueryable<Training> ApplyTrainingsSort(IQueryable<Training> input, List<SortColumnDto> columns)
		{
			// Only the first sort column is used; further columns in the list are ignored, so
			// there is no secondary ordering.
			var sortedColumn = columns.First();
			var sorts = sortedColumn.IsAscending ? TrainingsAscendingSorts : TrainingsDescendingSorts;
			// Example: a column with Name "FilialName" and IsAscending false selects
			// TrainingsDescendingSorts and yields OrderByDescending(m => m.Filial.Name); a name
			// missing from the table makes the dictionary indexer throw KeyNotFoundException.
			return sorts[sortedColumn.Name](input);
		}

		private IOrderedQueryable<ProgrammableOption> ApplyOptionsSort(IQueryable<ProgrammableOption> input, List<SortColumnDto> columns)
		{
			var sortedColumn = columns.First();
			var sorts = sortedColumn.IsAscending ? OptionsAscendingSorts : OptionsDescendingSorts;
			// Same lookup as for trainings, so the name must be VariablesCount, UserHasChanged or
			// DateOfChange.
			return sorts[sortedColumn.Name](input);
		}

		private IOrderedQueryable<ProgrammableVariable> ApplyVariablesSort(IQueryable<ProgrammableVariable> input, List<SortColumnDto> columns)
		{
			var sortedColumn = columns.First();
			var sorts = sortedColumn.IsAscending ? VariablesAscendingSorts : VariablesDescendingSorts;
			return sorts[sortedColumn.Name](input);
		}
	}
}
