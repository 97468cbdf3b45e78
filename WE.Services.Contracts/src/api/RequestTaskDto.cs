namespace WE.Services.Contracts.api;

/// <summary>
/// DTO-контейнер запроса задачи WebAPI
/// </summary>
public class RequestTaskDto : IWebApiTask
{
    /// <summary>
    /// Идентификатор задачи с сервера (если не пустой, то объект туда полностью записан)
    /// </summary>
    public Guid TaskId { get; set; }
}
