namespace WE.Services.Contracts.api;

/// <summary>
/// DTO-контейнер запроса протоколов
/// </summary>
public sealed class RequestProtocolsDto : RequestTaskDto
{
    /// <summary>
    /// Идентификатор подразделения
    /// </summary>
    public Guid? OrganizationalId { get; set; }

    /// <summary>
    /// ФИО сотрудника по которому требуется провести выборку
    /// </summary>
    public string? Fio { get; set; }

    /// <summary>
    /// Идентификатор первичного ключа курса по которому требуется провести выборку
    /// </summary>
    public string? Course { get; set; }

    /// <summary>
    /// Период с
    /// </summary>
    public DateTime? PeriodStart { get; set; }

    /// <summary>
    /// Период по
    /// </summary>
    public DateTime? PeriodEnd { get; set; }
}
