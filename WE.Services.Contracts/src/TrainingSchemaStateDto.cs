using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления состояния схемы тренажёра
/// </summary>
public sealed class TrainingSchemaStateDto : BaseDto
{
    /// <summary>
    /// Идентификатор схемы тренажёра
    /// </summary>
    public Guid TrainingSchemaId { get; set; }

    /// <summary>
    /// Состояние заданной функциональной связи / блок-фактора
    /// </summary>
    public string? Install { get; set; }

    /// <summary>
    /// Состояние модели варианта тренажёра
    /// </summary>
    public string? Onoff { get; set; }

    /// <summary>
    /// Состояние действия, связанного с проигрыванием сценария
    /// </summary>
    public string? Opertok { get; set; }

    /// <summary>
    /// Состояние вывода всплывающего окна
    /// </summary>
    public string? Poster { get; set; }

    /// <summary>
    /// Состояние загрузки файла схемы
    /// </summary>
    public string? State { get; set; }


    public TrainingSchemaStateDto()
    {
    }

    /// <summary>
    /// Holds a subset of the element state text; no defaults are substituted here, so null inputs
    /// stay null, unlike TrainingSchemaElemDto.
    /// </summary>
    public TrainingSchemaStateDto(Guid id, 
                                  Guid trainingSchemaId, 
                                  string? install,
                                  string? onoff,
                                  string? opertok, 
                                  string? poster, 
                                  string? state) : base(id)
    {
        TrainingSchemaId = trainingSchemaId;
        Install = install;
        Onoff = onoff;
        Opertok = opertok;
        Poster = poster;
        State = state;
    }
}
