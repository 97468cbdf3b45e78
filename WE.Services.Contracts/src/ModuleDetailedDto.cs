/*
 * Read-only per-module totals of a detailed protocol, all set once by the constructor; only the
 * Questions list can change afterwards.
 */
namespace WE.Services.Contracts;

/// <summary>
/// Итоги по тестовым заданиям модуля в подробном протоколе
/// </summary>
public sealed class ModuleDetailedDto
{
    public string Name { get; }

    public int QuestionCount { get; }

    public int CorrectCount { get; }

    public int IncorrectCount { get; }

    public int NotFullCount { get; }

    public double Ball { get; }

    /// <summary>
    /// Starts empty and is never replaced, so callers add questions to this same list.
    /// </summary>
    public List<QuestionDetailedDto> Questions { get; } = new();

    public ModuleDetailedDto(string name, int questionCount, int correctCount, int incorrectCount, int notFullCount, double ball)
    {
        Name = name;
        QuestionCount = questionCount;
        CorrectCount = correctCount;
        IncorrectCount = incorrectCount;
        NotFullCount = notFullCount;
        Ball = ball;
    }
}
