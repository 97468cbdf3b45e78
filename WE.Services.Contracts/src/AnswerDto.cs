/*
 * Carries one answer option of a question. Id, number, name and change stamp go to ReferenceDto,
 * while Correct, Conformity, Numeric, Prec and QuestionId are set here, with QuestionId linking
 * the answer to its question. The parameterless constructor leaves all of them at their defaults.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class AnswerDto
    : ReferenceDto
{
    public AnswerDto()
    {
    }

    public AnswerDto(Guid id, int? num, string name, bool correct, string conformity, double? numeric, double? prec,
        Guid questionId, string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, userHasChanged, dateOfChange)
    {
        Correct = correct;
        Conformity = conformity;
        Numeric = numeric;
        Prec = prec;
        QuestionId = questionId;
    }

    public bool Correct { get; set; }

    public string Conformity { get; set; }

    public double? Numeric { get; set; }

    public double? Prec { get; set; }

    public Guid QuestionId { get; set; }
}
