namespace WE.Services.Contracts;

/// <summary>
/// Строка ответа на вопрос задания типа «Последовательность» в подробном протоколе
/// </summary>
public sealed class SequenceAnswerDetailedDto
{
    public string Name { get; }

    public SequenceAnswerDetailedDto(string name) => Name = name;
}
