namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления вопроса НППА
/// </summary>
public class QuestionImportDto : QuestionDto
{
    /// <summary>
    /// Cписок ответов на вопрос
    /// </summary>
    public List<AnswerDto> Answers { get; set; } = new List<AnswerDto>();

    /// <summary>
    /// Пометить для удаления
    /// </summary>
    public bool MarkForDeletion { get; set; }


    /// <summary>
    /// Answers starts as an empty list rather than null, and MarkForDeletion starts as false.
    /// </summary>
    public QuestionImportDto()
    {
    }
}
