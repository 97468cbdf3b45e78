/*
 * Log record of one exchange with an external system: the system name, the result, the input
 * parameters, the details and how many entities were requested, plus the editor and change time
 * from ChangedDto.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts.Logging;

public sealed class InteractionLogDto : ChangedDto
{
    /// <summary>
    /// Наименование внешней системы
    /// </summary>
    public string? ExternalSystem { get; set; }

    /// <summary>
    /// Результат взаимодействия
    /// </summary>
    public string? InteractionResult { get; set; }
    

    /// <summary>
    /// Описывает входные параметры
    /// </summary>
    public string? InputParams { get; set; }

    /// <summary>
    /// Детализация
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Количество запрошенных сущностей
    /// </summary>
    public int RequestCount { get; set; }

    public InteractionLogDto()
    {
    }

    /// <summary>
    /// Id, user and date go to ChangedDto, which converts the date to local time. The other values
    /// are copied as given, so nulls stay null and RequestCount keeps whatever count the caller
    /// passes.
    /// </summary>
    public InteractionLogDto(Guid id, 
                             string? externalSystem,
                             string? interactionResult,
                             string? inputParams,
                             string? description,
                             int requestCount,
                             string userHasChanged,
                             DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
       ExternalSystem = externalSystem;
       InteractionResult = interactionResult;
       InputParams = inputParams;
       Description = description;
       RequestCount = requestCount;
    }
}
