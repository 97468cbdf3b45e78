/*
 * Declares the designer service's read and save operations for options, variables and trainings,
 * each taking query parameters or entities plus a ServiceContext that carries the unit of work.
 */
using WE.Domain.Dto;
using WE.Domain.Core.Dto.Common;
using WE.Domain.Core.Entities;
using WE.Services.IProtocolStorageInteraction.Context;

namespace WE.Services.Interfaces.Business
{
    public partial interface IDesignerService
    {
        // Options
        DataResult<ProgrammableOption> GetOptions(QueryParametersDto parameters, ServiceContext context);
        /// <summary>
        /// The implementation saves through the repository, then commits the context's unit of work
        /// and returns Completed.
        /// </summary>
        UpdateResult SaveOptions(IEnumerable<ProgrammableOption> optionsToUpdate, ServiceContext context);

        // Variables
        DataResult<ProgrammableVariable> GetVariables(QueryParametersDto parameters, ServiceContext context);
        UpdateResult SaveVariables(IEnumerable<ProgrammableVariable> variablesToUpdate, ServiceContext context);

        // Trainings
        DataResult<Training> GetTrainings(QueryParametersDto parameters, ServiceContext context);
        UpdateResult SaveTrainings(IEnumerable<Training> trainingsToUpdate, ServiceContext context);
    }
}
