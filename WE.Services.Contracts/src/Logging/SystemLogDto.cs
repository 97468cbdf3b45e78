using WE.Services.Contracts.Base;

namespace WE.Services.Contracts.Logging;

/// <summary>
/// DTO-контейнер для представления системного журнала отладки
/// </summary>
public sealed class SystemLogDto : ChangedDto
{
    /// <summary>
    /// Подсистема
    /// </summary>
    public string? SubSystem { get; set; }

    /// <summary>
    /// Операция
    /// </summary>
    public string? Operation { get; set; }

    /// <summary>
    /// Уровень отладки
    /// </summary>
    public string? DebugLevel { get; set; }

    /// <summary>
    /// Сообщение
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Детализация
    /// </summary>
    public string? Description { get; set; }

    public SystemLogDto()
    {
    }

    public SystemLogDto(Guid id, 
                        string? subSystem, 
                        string? operationType, 
                        string? debugLevel, 
                        string? message,
                        string? description, 
                        string userHasChanged, 
                        DateTime dateOfChange) 
     : base(id, userHasChanged, dateOfChange)
    {
       SubSystem = subSystem;
       // The operationType parameter fills the Operation property; all text fields are stored as
       // given and may be null.
       Operation = operationType;
       DebugLevel = debugLevel;
       Message = message;
       Description = description;
    }
}
