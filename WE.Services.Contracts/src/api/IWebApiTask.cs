namespace WE.Services.Contracts.api;

/// <summary>
/// Интерфейс описывающий задачу WebAPI
/// </summary>
internal interface IWebApiTask
{
    /// <summary>
    /// Идентификатор задачи запроса
    /// </summary>
    public Guid TaskId { get; set; }
}
