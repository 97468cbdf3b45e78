namespace WE.Services.Contracts.api;

/// <summary>
/// DTO-контейнер запроса с указанным идентификатором
/// </summary>
public sealed class RequestByIdDto : RequestTaskDto
{
    /// <summary>
    /// Идентификатор внешней системы - первичный ключ
    /// </summary>
    public Guid Id { get; set; }
}
