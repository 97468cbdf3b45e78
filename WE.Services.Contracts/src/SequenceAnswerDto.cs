/*
 * Answer of a sequence task question: ReferenceDto holds the id, number, name and change info, and
 * this class adds Numeric, Prec and SequenceTestItemId, the question it belongs to.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Ответ на вопрос задания типа «Последовательность»
/// </summary>
public sealed class SequenceAnswerDto : ReferenceDto
{
    public double? Numeric { get; set; }

    public double? Prec { get; set; }

    public Guid SequenceTestItemId { get; set; }

    public SequenceAnswerDto()
    {
    }

    public SequenceAnswerDto(Guid id, int? num, string name, double? numeric, double? prec, Guid sequenceTestItemId,
        string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, userHasChanged, dateOfChange)
    {
        Numeric = numeric;
        Prec = prec;
        SequenceTestItemId = sequenceTestItemId;
    }
}
