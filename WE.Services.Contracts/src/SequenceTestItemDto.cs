/*
 * Question of a sequence task: ReferenceDto holds the id, number, name and change info, and this
 * class adds the item type and the owning SequenceTaskId, both settable.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Вопрос задания типа «Последовательность»
/// </summary>
public sealed class SequenceTestItemDto : ReferenceDto
{
    public SequenceTestItemType TestItemType { get; set; }

    public Guid SequenceTaskId { get; set; }

    public SequenceTestItemDto()
    {
    }

    public SequenceTestItemDto(Guid id, int? num, string name, SequenceTestItemType testItemType,
        Guid sequenceTaskId, string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, userHasChanged, dateOfChange)
    {
        TestItemType = testItemType;
        SequenceTaskId = sequenceTaskId;
    }
}
