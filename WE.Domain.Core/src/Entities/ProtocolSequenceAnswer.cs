/*
 * Holds one possible answer to a step of a sequence component in a protocol. It carries an
 * expected numeric value with a precision, an operand, a score, a message, and an optional id of
 * the step to go to next.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Ответ на компонент последовательности действий протокола
/// </summary>
public sealed class ProtocolSequenceAnswer : BaseEntity, INumbered, INamed
{
    public Guid ProtocolSequenceItemId
    {
        get;
        set;
    }

    public ProtocolSequenceItem? ProtocolSequenceItem
    {
        get;
        set;
    }

    public int? Num
    {
        get;
        set;
    }

    public string? Name
    {
        get;
        set;
    }

    public double? Numeric
    {
        get;
        set;
    }

    public double? Prec
    {
        get;
        set;
    }

    public double? Answer
    {
        get;
        set;
    }

    public OperandType Operand
    {
        get;
        set;
    }
    public double Ball
    {
        get;
        set;
    }
    public string? Message
    {
        get;
        set;
    }
    public Guid? NextTestItemId
    {
        get;
        set;
    }

    public ProtocolSequenceAnswer()
    {
    }

    /// <summary>
    /// Answer is left null by this constructor. NextTestItemId may be null when the answer names no
    /// next step.
    /// </summary>
    public ProtocolSequenceAnswer(Guid protocolSequenceItemId, int? num, string? name, double? numeric, double? prec,
        double ball, OperandType operand, string? message, Guid? nextTestItemId)
    {
        ProtocolSequenceItemId = protocolSequenceItemId;
        Num = num;
        Name = name;
        Numeric = numeric;
        Prec = prec;
        NextTestItemId = nextTestItemId;
        Operand = operand;
        Ball = ball;
        Message = message;
    }
}
