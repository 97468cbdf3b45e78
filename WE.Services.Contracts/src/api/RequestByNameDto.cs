namespace WE.Services.Contracts.api;

/// <summary>
/// DTO-контейнер запроса с указанным именем объекта
/// </summary>
public sealed class RequestByNameDto : RequestTaskDto
{
    /// <summary>
    /// Идентификатор подразделения
    /// </summary>
    public Guid? OrganizationalId { get; set; }

    /// <summary>
    /// Наименование искомого объекта
    /// </summary>
    public string? Name { get; set; }
}
