/*
 * Stores one answer option of a protocol question as a snapshot: its text, matching value,
 * correctness flag, and numeric value and precision. It derives from BaseEntity, and its
 * constructor takes no acting user.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Ответ на вопрос протокола
/// </summary>
public sealed class ProtocolAnswer : BaseEntity, INumbered, INamed
{
    public Guid ProtocolQuestionId
    {
        get;
        set;
    }

    public ProtocolQuestion? ProtocolQuestion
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
    public string? Conformity
    {
        get;
        set;
    }

    public bool Correct
    {
        get;
        set;
    }

    public double? Numeric
    {
        get;
        set;
    }

    /// <summary>
    /// Полученный ответ на вопрос
    /// </summary>
    public double? Prec
    {
        get;
        set;
    }
    /// <summary>
    /// Выбранный пользователем ответ на вопрос
    /// </summary>
    public double? Answer
    {
        get;
        set;
    }

    public ProtocolAnswer()
    {
        
    }

    /// <summary>
    /// Answer is not among the parameters, so it stays null until the user's chosen answer is
    /// assigned.
    /// </summary>
    public ProtocolAnswer(Guid protocolQuestionId, int? num, string? name, string conformity, bool correct, double? numeric, double? prec)
    {
        ProtocolQuestionId = protocolQuestionId;
        Num = num;
        Name = name;
        Conformity = conformity;
        Correct = correct;
        Numeric = numeric;
        Prec = prec;
    }
}
