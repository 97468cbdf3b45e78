namespace WE.Services.Contracts;

/// <summary>
/// Строка ответа в подробном протоколе
/// </summary>
public sealed class AnswerDetailedDto
{
    public string Name { get; }

    public AnswerDetailedDto(string name) => Name = name;
}
