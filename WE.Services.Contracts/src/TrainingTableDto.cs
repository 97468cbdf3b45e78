/*
 * Trainer row for a table view that adds read-only module, option and additional-menu item counts
 * to TrainingDto. Every other value goes up through TrainingDto, UnitDto and ReferenceBranchDto.
 */
namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления тренажёра
/// </summary>
public sealed class TrainingTableDto : TrainingDto
{
    /// <summary>
    /// Количество модулей
    /// </summary>
    public int ModuleCount { get; }

    /// <summary>
    /// Количество вариантов
    /// </summary>
    public int OptionCount { get; }

    /// <summary>
    /// Количество итемов в доп.меню
    /// </summary>
    public int ItemMenuCount { get; }

    public TrainingTableDto()
        {
        }

    
    /// <summary>
    /// The three counts follow dateOfChange and are stored as given. The parameterless constructor
    /// leaves them at zero because they have no setters.
    /// </summary>
    public TrainingTableDto(Guid id,
                            int? num, 
                            string? name,
                            bool @internal,
                            Guid? filialId, 
                            string filialName, 
                            string userHasChanged,
                            DateTime dateOfChange,
                            int moduleCount,
                            int optionCount,
                            int itemMenuCount) : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
    {
        ModuleCount = moduleCount;
        OptionCount = optionCount;
        ItemMenuCount = itemMenuCount;
    }
}
