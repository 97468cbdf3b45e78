using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления схемы тренажёра
/// </summary>
public sealed class TrainingSchemaDto : BaseDto
{
    /// <summary>
    /// Номер
    /// </summary>
    public int? Num { get; set; }

    /// <summary>
    /// Имя файла схемы
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Список элементов схемы
    /// </summary>
    public List<TrainingSchemaElemDto> Elems { get; set; } = new List<TrainingSchemaElemDto>();

    
    public TrainingSchemaDto()
    {
    }

    public TrainingSchemaDto(Guid id, int? num, string? name, List<TrainingSchemaElemDto> elems) : base(id)
    {
        Num = num;
        Name = name;
        // The list reference is stored as given, not copied; passing null replaces the default
        // empty list with null.
        Elems = elems;
    }
}
