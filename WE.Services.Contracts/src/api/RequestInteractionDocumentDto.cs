namespace WE.Services.Contracts.api;

/// <summary>
/// DTO-контейнер запроса документов по типу взаимодействия с системой ERP
/// </summary>
public sealed class RequestInteractionDocumentDto: RequestTaskDto
{
    /// <summary>
    /// Ключ взаимодействия
    /// </summary>
    public Guid InteractionKey { get; set; }

    /// <summary>
    /// Наименование взаимодействия
    /// </summary>
    public string? InteractioName { get; set; }

    /// <summary>
    /// Режим: "0" - получение полного набора данных, "1" - получение измененных с указанного времени
    /// </summary>
    public int Op { get; set; }
}
