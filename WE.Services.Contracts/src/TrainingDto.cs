/*
 * Trainer DTO that adds nothing to UnitDto. Both constructors only forward to it, so the number,
 * name, internal flag, branch and change data all live in the base classes.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления тренажёра
/// </summary>
public class TrainingDto : UnitDto
{
    public TrainingDto()
    {
    }
    
    public TrainingDto(Guid id,
                       int? num, 
                       string? name,
                       bool @internal,
                       Guid? filialId, 
                       string filialName, 
                       string userHasChanged,
                       DateTime dateOfChange) : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
    {
    }
}
