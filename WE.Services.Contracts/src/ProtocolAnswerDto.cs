/*
 * One answer option of a protocol question together with the answer given. It can be built empty
 * and filled through setters, or in one step by the full constructor, which also passes the id to
 * BaseDto.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Вариант ответа на вопрос протокола и данный на него ответ
/// </summary>
public sealed class ProtocolAnswerDto : BaseDto
{
    public int? Num { get; set; }

    public string Name { get; set; }

    public string Conformity { get; set; }

    public double? Numeric { get; set; }

    public double? Prec { get; set; }

    public bool Correct { get; set; }

    public double? Answer { get; set; }

    public ProtocolAnswerDto()
    {
    }

    public ProtocolAnswerDto(Guid id, int? num, string name, string conformity, double? numeric, double? prec,
        bool correct, double? answer) : base(id)
    {
        Num = num;
        Name = name;
        Conformity = conformity;
        Numeric = numeric;
        Prec = prec;
        Correct = correct;
        Answer = answer;
    }
}
