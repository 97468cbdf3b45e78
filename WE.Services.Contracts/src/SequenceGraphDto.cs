/*
 * Transition in a sequence task option's graph, built on ReferenceDto: the answer value with its
 * precision and operand, the score and message, and the next question by both id and number.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Переход графа варианта задания типа «Последовательность»: ответ, балл, сообщение и следующий вопрос
/// </summary>
public sealed class SequenceGraphDto : ReferenceDto
{
    public double? Numeric { get; set; }

    public double? Prec { get; set; }

    public double Ball { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// The next question's id and number are set independently, so nothing here keeps the two in
    /// agreement.
    /// </summary>
    public Guid? NextTestItemId { get; set; }

    public int? NextTestItemNum { get; set; }

    public OperandType Operand { get; set; }

    public SequenceGraphDto()
    {
    }

    public SequenceGraphDto(Guid id, int? num, string name, double? numeric, double? prec, double ball,
        string message, Guid? nextTestItemId, int? nextTestItemNum, OperandType operand,
        string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, userHasChanged, dateOfChange)
    {
        Numeric = numeric;
        Prec = prec;
        Ball = ball;
        Message = message;
        NextTestItemId = nextTestItemId;
        NextTestItemNum = nextTestItemNum;
        Operand = operand;
    }
}
