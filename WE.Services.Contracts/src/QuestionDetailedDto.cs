/*
 * Question of a detailed protocol with two answer lists, Answers and AllAnswers, both created
 * empty and filled by the caller; Label is the only other value settable after construction.
 */
namespace WE.Services.Contracts;

/// <summary>
/// Тестовое задание подробного протокола: выбранные и все ответы
/// </summary>
public sealed class QuestionDetailedDto
{
    public int Num { get; }

    public string Name { get; }

    public string DocumentName { get; }

    public string BookMark { get; }

    public int Correct { get; }

    public string Label { get; set; }

    public List<AnswerDetailedDto> Answers { get; } = new();

    public List<AnswerDetailedDto> AllAnswers { get; } = new();

    public QuestionDetailedDto(int num, string name, string documentName, string bookMark, int correct)
    {
        Num = num;
        Name = name;
        DocumentName = documentName;
        BookMark = bookMark;
        Correct = correct;
    }
}
