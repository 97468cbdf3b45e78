/*
 * Answer option of the current sequence test item: the value and precision, the score and operand,
 * a message, and NextTestItemId pointing to the item that follows; all values come through the
 * single constructor.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Вариант ответа текущего элемента теста последовательности
/// </summary>
public sealed class ProtocolSequenceAnswerDto : BaseDto
{
    public string Name { get; set; }
    public double? Numeric { get; set; }
    public double? Prec { get; set; }
    public double Ball { get; set; }
    public OperandType Operand { get; set; }
    public string Message { get; set; }
    public Guid? NextTestItemId { get; set; }

    public ProtocolSequenceAnswerDto(Guid id, string name, double? numeric, double? prec, double ball, OperandType operand, string message, Guid? nextTestItemId) : base(id)
    {
        Name = name;
        Numeric = numeric;
        Prec = prec;
        Ball = ball;
        Operand = operand;
        Message = message;
        NextTestItemId = nextTestItemId;
    }
}
