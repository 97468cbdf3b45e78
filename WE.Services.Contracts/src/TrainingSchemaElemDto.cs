using WE.Services.Contracts.Base;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления элемента схемы тренажёра
/// </summary>
public sealed class TrainingSchemaElemDto : BaseDto
{
    /// <summary>
    /// Идентификатор родительского элемента
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// Наименование элемента
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Тип элемента
    /// </summary>
    public SchemaElementType ElementType { get; set; }

    /// <summary>
    /// Трансляция на оси X
    /// </summary>
    public double? TranslateX { get; set; }

    /// <summary>
    /// Трансляция на  оси Y
    /// </summary>
    public double? TranslateY { get; set; }

    /// <summary>
    /// Вращение имени относительно элемента
    /// </summary>
    public double? Rotate { get; set; }

    /// <summary>
    /// Состояние заданной пространственной (грунтовой) связи
    /// </summary>
    public string? Moveground { get; set; }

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

    /// <summary>
    /// Состояние напряжения
    /// </summary>
    public string? Voltage { get; set; }

    /// <summary>
    /// Параметры текста
    /// </summary>
    public string? Txt { get; set; }

    /// <summary>
    /// Трансляция текста на оси X
    /// </summary>
    public double? TxtTranslateX { get; set; }

    /// <summary>
    /// Трансляция текста на оси Y
    /// </summary>
    public double? TxtTranslateY { get; set; }

    /// <summary>
    /// Ширина
    /// </summary>
    public int? Width { get; set; }

    /// <summary>
    /// Высота
    /// </summary>
    public int? Height { get; set; }

    /// <summary>
    /// Размытие (тень) относительно элемента
    /// </summary>
    public string? Dasharray { get; set; }

    /// <summary>
    /// Координаты скрипта
    /// </summary>
    public string? Data { get; set; }

    
    /// <summary>
    /// This constructor applies none of the defaults below, so every nullable member stays null.
    /// </summary>
    public TrainingSchemaElemDto()
    {
    }

    /// <summary>
    /// Id is set directly in the body after the parameterless base constructor runs.
    /// </summary>
    public TrainingSchemaElemDto(Guid id, 
                                 SchemaElementType elementType,
                                 string? name,
                                 Guid? parentId, 
                                 double? translateX, 
                                 double? translateY, 
                                 double? rotate, 
                                 string? moveground, 
                                 string? install, 
                                 string? onoff, 
                                 string? opertok, 
                                 string? poster, 
                                 string? state, 
                                 string? voltage, 
                                 string? txt, 
                                 double? txtTranslateX, 
                                 double? txtTranslateY, 
                                 int? width, 
                                 int? height, 
                                 string? dasharray, 
                                 string? data)
    {
        Id = id;
        ElementType = elementType;
        // Null inputs get defaults: Name and Poster become "", while coordinates, rotation and
        // sizes become 0. Moveground, Install, Onoff, Opertok, State, Txt, Dasharray and Data stay
        // null.
        Name = name ?? "";
        ParentId = parentId;
        TranslateX = translateX ?? 0;
        TranslateY = translateY ?? 0;
        Rotate = rotate ?? 0;
        Moveground = moveground;
        Install = install;
        Onoff = onoff;
        Opertok = opertok;
        Poster = poster ?? "";
        State = state;
        // Voltage defaults to the CSS colour string for black when none is given.
        Voltage = voltage ?? "rgb(0, 0, 0)";
        Txt = txt;
        TxtTranslateX = txtTranslateX ?? 0;
        TxtTranslateY = txtTranslateY ?? 0;
        Width = width ?? 0;
        Height = height ?? 0;
        Dasharray = dasharray;
        Data = data;
    }

}
