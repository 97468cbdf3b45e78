using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления итема сценария варианта тренажёра 
/// </summary>
public sealed class TrainingGraphDto : ChangedDto
{
    /// <summary>
    /// Идентификатор варианта тренажего
    /// </summary>
    public Guid TrainingOptionId { get; set; }

    /// <summary>
    /// Идентификатор схемы тренажера
    /// </summary>
    public Guid TrainingSchemaId { get; set; }

    /// <summary>
    /// Наименование элемента
    /// </summary>
    public string? ElementName { get; set; }

    /// <summary>
    /// Наименование действия
    /// </summary>
    public string? ActionName { get; set; }

    /// <summary>
    /// Номер узла
    /// </summary>
    public int? Num { get; set; }

    /// <summary>
    /// Функция - это для обозначения отношений между узлами
    /// </summary>
    public int? ParentNum { get; set; }

    /// <summary>
    /// Штрафбалл за этот переход
    /// </summary>
    public double? Penalty { get; set; }

    /// <summary>
    /// Комментарий
    /// </summary>
    public string? Comment { get; set; }


    
    public TrainingGraphDto()
    {
    }

    /// <summary>
    /// TrainingOptionId is not a parameter, so it keeps its default until assigned after
    /// construction.
    /// </summary>
    public TrainingGraphDto(Guid id, 
                            Guid trainingSchemaId, 
                            string? elementName,
                            SchemaElementType elementType,
                            string? actionName,
                            int? num, 
                            int? parentNum, 
                            double? penalty,
                            string? comment,
                            string userHasChanged,
                            DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        TrainingSchemaId = trainingSchemaId;
        // For the scriptpls element type the given name is replaced by a fixed label; elementType
        // itself is not stored.
        if (elementType == SchemaElementType.scriptpls)
        {
            ElementName = "Обобщённая операция";
        }
        else
        {
            ElementName = elementName;
        }
        ActionName = actionName;
        Num = num;
        ParentNum = parentNum;
        Penalty = penalty;
        Comment = comment;
    }
}
