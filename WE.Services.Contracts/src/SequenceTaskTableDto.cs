/*
 * Read-only table row of a sequence task: UnitDto holds the common unit fields, and this class
 * adds counts of modules, options and questions, set only by the full constructor and zero
 * otherwise.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Строка таблицы заданий типа «Последовательность» с количеством модулей, вариантов и вопросов
/// </summary>
public sealed class SequenceTaskTableDto : UnitDto
{
    public int ModuleCount { get; }

    public int OptionCount { get; }

    public int QuestCount { get; }

    public SequenceTaskTableDto()
    {
    }

    public SequenceTaskTableDto(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName,
        string userHasChanged, DateTime dateOfChange, int moduleCount, int optionCount, int questCount)
        : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
    {
        ModuleCount = moduleCount;
        OptionCount = optionCount;
        QuestCount = questCount;
    }
}
