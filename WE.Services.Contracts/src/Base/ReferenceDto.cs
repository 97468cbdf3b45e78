/*
 * Abstract base for reference-book DTOs that adds an optional number and name to the id, editor
 * and local-time change date kept by ChangedDto.
 */
namespace WE.Services.Contracts.Base;

/// <summary>
/// DTO-контейнер справочника
/// </summary>
public abstract class ReferenceDto : ChangedDto
{
    /// <summary>
    /// Номер
    /// </summary>
    public int? Num { get; set; }

    /// <summary>
    /// Наименование
    /// </summary>
    public string? Name { get; set; }
 

    public ReferenceDto()
    {
    }

    public ReferenceDto(Guid id, int? num, string? name, string userHasChanged, DateTime dateOfChange) 
    : base(id, userHasChanged, dateOfChange)
    {
        Num = num;
        Name = name;
    }
}
