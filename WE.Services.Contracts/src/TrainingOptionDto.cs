/*
 * Trainer option: holds a number, the allowed penalty shift, the penalty for non-scripted actions,
 * the owning trainer and an attached file's bytes and extension, plus the editor and change time
 * from ChangedDto. Two constructors cover reads with and without file content. The shorter one
 * leaves FileData null, and the longer one chains to it with this(...) and then adds the bytes.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер представления варианта 
/// </summary>
public class TrainingOptionDto : ChangedDto
{
    /// <summary>
    /// Номер
    /// </summary>
    public int? Num { get; set; }

    /// <summary>
    /// Допустимый сдвиг
    /// </summary>
    public double AllowablePenalty { get; set; }

    /// <summary>
    /// Штрафбалл за несценарное действие
    /// </summary>
    public double NotScriptedPenalty { get; set; }

    /// <summary>
    /// Идентификатор тренажёра - источника варианта 
    /// </summary>
    public Guid TrainingId { get; set; }

    /// <summary>
    /// Наименование тренажёра - источника варианта 
    /// </summary>
    public string TrainingName { get; }

    /// <summary>
    /// Бинарные данные файла
    /// </summary>
    public byte[]? FileData { get; set; }

    /// <summary>
    /// Расширение файла
    /// </summary>
    public string? Extension { get; set; }

    
    /// <summary>
    /// Leaves TrainingName null, since it is get-only and only the full constructors set it.
    /// </summary>
    public TrainingOptionDto()
    {
    }

    /// <summary>
    /// Used when only metadata is needed. Extension may be set while FileData stays null, so a
    /// non-empty extension alone does not mean the bytes are loaded.
    /// </summary>
    public TrainingOptionDto(Guid id, 
                             int? num, 
                             double allowablePenalty, 
                             double notScriptedPenalty,
                             Guid trainingId,
                             string trainingName,
                             string? extension,
                             string userHasChanged,
                             DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        Num = num;
        AllowablePenalty = allowablePenalty;
        NotScriptedPenalty = notScriptedPenalty;
        TrainingId = trainingId;
        // TrainingName has no setter, so this constructor assignment is the only way it gets a
        // value.
        TrainingName = trainingName;
        Extension = extension;
    }

    /// <summary>
    /// Chaining through this(...) keeps the field assignments in one place. fileData sits before
    /// userHasChanged, so positional calls must follow this order.
    /// </summary>
    public TrainingOptionDto(Guid id, 
                             int? num, 
                             double allowablePenalty, 
                             double notScriptedPenalty,
                             Guid trainingId,
                             string trainingName,
                             string? extension,
                             byte[]? fileData,
                             string userHasChanged,
                             DateTime dateOfChange) : this(
                                                          id, 
                                                          num, 
                                                          allowablePenalty,
                                                          notScriptedPenalty, 
                                                          trainingId,
                                                          trainingName,
                                                          extension,
                                                          userHasChanged,
                                                          dateOfChange)
    {
        FileData = fileData;
    }
}
