namespace WE.Services.Contracts.api;

/// <summary>
/// Ответ WebAPI: идентификатор задачи, результат и данные
/// </summary>
public class ApiResponseDto<T> : EntityResponseDto<T>, IWebApiTask
{
    public Guid TaskId { get; set; }
}
