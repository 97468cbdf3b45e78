using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления итема дополнительного меню тренажёра
/// </summary>
public sealed class TrainingAdditionalMenuDto : ChangedDto
{
    /// <summary>
    /// Идентификатор тренажёра 
    /// </summary>
    public Guid TrainingId { get; set; }

    /// <summary>
    /// Наименование пункта меню дополнительного описания
    /// </summary>
    public string? Name { get; set; }


    public TrainingAdditionalMenuDto()
    {
    }

    /// <summary>
    /// Parameter order is name, then trainingId; both are stored as given and the date goes to
    /// ChangedDto.
    /// </summary>
    public TrainingAdditionalMenuDto(Guid id, 
                                     string name, 
                                     Guid trainingId, 
                                     string userHasChanged,
                                     DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
       Name = name;
       TrainingId = trainingId;
    }
}
