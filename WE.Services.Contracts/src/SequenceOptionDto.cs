/*
 * Option of a sequence task with its penalty limit, maximum score, task link, first question and
 * an optional attached file.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер варианта задания типа «Последовательность»
/// </summary>
public sealed class SequenceOptionDto : ChangedDto
{
    public int? Num { get; set; }

    public double AllowablePenalty { get; set; }

    public double MaximumScore { get; set; }

    public Guid SequenceTaskId { get; set; }

    /// <summary>
    /// SequenceTaskName and FirstTestItemName are get-only, so only the full constructor sets them;
    /// an instance built with the parameterless constructor keeps both null.
    /// </summary>
    public string SequenceTaskName { get; }

    public Guid? FirstTestItemId { get; set; }

    public string FirstTestItemName { get; }

    /// <summary>
    /// Set by neither constructor; it is assigned only through its setter, unlike Extension.
    /// </summary>
    public byte[]? FileData { get; set; }

    public string? Extension { get; set; }

    public SequenceOptionDto()
    {
    }

    public SequenceOptionDto(Guid id, int? num, double allowablePenalty, double maximumScore, Guid sequenceTaskId,
        string sequenceTaskName, Guid? firstTestItemId, string firstTestItemName, string? extension,
        string userHasChanged, DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
    {
        Num = num;
        AllowablePenalty = allowablePenalty;
        MaximumScore = maximumScore;
        SequenceTaskId = sequenceTaskId;
        SequenceTaskName = sequenceTaskName;
        FirstTestItemId = firstTestItemId;
        FirstTestItemName = firstTestItemName;
        Extension = extension;
    }
}
