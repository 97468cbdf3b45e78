namespace WE.Services.Contracts;

/// <summary>
/// Вопрос задания типа «Последовательность» в подробном протоколе: выбранные и все ответы
/// </summary>
public sealed class SequenceQuestionDetailedDto
{
    public int? Num { get; }

    public string Name { get; }

    public List<SequenceAnswerDetailedDto> SequenceAnswers { get; } = new();

    public List<SequenceAnswerDetailedDto> SequenceAllAnswers { get; } = new();

    public SequenceQuestionDetailedDto(int? num, string name)
    {
        Num = num;
        Name = name;
    }
}
