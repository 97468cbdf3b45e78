/*
 * Sequence task with no fields of its own; both constructors only pass their values to UnitDto.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Задание типа «Последовательность»
/// </summary>
public sealed class SequenceTaskDto : UnitDto
{
    public SequenceTaskDto()
    {
    }

    public SequenceTaskDto(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName,
        string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
    {
    }
}
