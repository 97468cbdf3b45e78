/*
 * Table row for a trainer option: adds the action count and a has-file flag to TrainingOptionDto.
 * It is built through the shorter base constructor, so FileData is never filled here.
 */
namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер представления варианта 
/// </summary>
public sealed class TrainingOptionTableDto : TrainingOptionDto
{
    /// <summary>
    /// Наличие файла вариантов
    /// </summary>
    public bool IsHaveFile { get; }

    /// <summary>
    /// Количество действий в наборе вариантов (узлов сетей)
    /// </summary>
    public int ActionCount { get; }


    
    /// <summary>
    /// Leaves ActionCount at 0 and IsHaveFile false.
    /// </summary>
    public TrainingOptionTableDto()
    {
    }

    public TrainingOptionTableDto(Guid id, 
                                  int? num, 
                                  double allowablePenalty, 
                                  double notScriptedPenalty,
                                  Guid trainingId,
                                  string trainingName,
                                  string? extension,
                                  string userHasChanged,
                                  DateTime dateOfChange,
                                  int actionCount) : base(id, num, allowablePenalty, notScriptedPenalty, trainingId, trainingName, extension, userHasChanged, dateOfChange)
    {
        ActionCount = actionCount;
        // The flag follows the extension, not the bytes: "zip" gives true, while null or "" gives
        // false.
        IsHaveFile =  !string.IsNullOrEmpty(extension);
        
    }
}
