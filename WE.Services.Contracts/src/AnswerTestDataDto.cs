/*
 * An immutable view of an answer option keyed by the BaseDto id and built in one step by the
 * primary constructor. Only Prec has a setter, so only Prec can change afterwards.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class AnswerTestDataDto(Guid id, int? num, string name, string conformity, double? numeric, double? prec, bool correct)
    : BaseDto(id)
{
    public int? Num { get; } = num;

    public string Name { get; } = name;

    public string Conformity { get; } = conformity;

    public double? Numeric { get; } = numeric;

    public double? Prec { get; set; } = prec;

    public bool Correct { get; } = correct;
}
