/*
 * Read-only table row of a sequence task question with its answer count; TestItemType,
 * SequenceTaskId and AnswerCount are get-only, so the parameterless constructor leaves them at
 * their defaults.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Строка таблицы вопросов задания типа «Последовательность» с количеством ответов
/// </summary>
public sealed class SequenceTestItemTableDto : ReferenceDto
{
    public SequenceTestItemType TestItemType { get; }

    public Guid SequenceTaskId { get; }

    public int AnswerCount { get; }

    public SequenceTestItemTableDto()
    {
    }

    public SequenceTestItemTableDto(Guid id, int? num, string name, SequenceTestItemType testItemType,
        Guid sequenceTaskId, string userHasChanged, DateTime dateOfChange, int answerCount)
        : base(id, num, name, userHasChanged, dateOfChange)
    {
        TestItemType = testItemType;
        SequenceTaskId = sequenceTaskId;
        AnswerCount = answerCount;
    }
}
