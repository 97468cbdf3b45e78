/*
 * Question row for a table view: extends QuestionDto with answer, ticket and module counts
 * supplied by the caller, and a file flag derived from the extension. All question fields are
 * forwarded to the QuestionDto constructor, which also fills QuestTypeName from the question type.
 * FileData is not among the arguments, so rows carry only the extension, never the file bytes.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления вопроса (показываемого в таблице GUI)
/// </summary>
public class QuestionTableDto : QuestionDto
{
    /// <summary>
    /// Наличие файла
    /// </summary>
    public bool IsHaveFile { get; }

    /// <summary>
    /// Количество ответов на вопрос
    /// </summary>
    public int AnswerCount { get; }

    /// <summary>
    /// Количество вопросов в билетах
    /// </summary>
    public int TicketCount { get; }

    /// <summary>
    /// Количество вопросов в модулях тренажёров
    /// </summary>
    public int ModuleCount { get; }


    /// <summary>
    /// Leaves the get-only counts at zero and IsHaveFile false, because only the other constructor
    /// can set them.
    /// </summary>
    public QuestionTableDto()
    {
    }

    /// <summary>
    /// answerCount, ticketCount and moduleCount come after dateOfChange, so positional calls must
    /// add them at the end of the QuestionDto argument list.
    /// </summary>
    public QuestionTableDto(Guid id, 
                            int? num, 
                            string? name,
                            QuestionType questType,
                            string? bookMark,
                            bool showHint,
                            double weight,
                            Guid? documentId,
                            string? documentName,
                            Guid? sectionId,
                            string? sectionName,
                            Guid? filialId, 
                            string filialName,
                            Guid? publisherId, 
                            string publisherName,
                            string? extension, 
                            string userHasChanged, 
                            DateTime dateOfChange, 
                            int answerCount, 
                            int ticketCount,
                            int moduleCount) : base(
                                                     id, 
                                                     num, 
                                                     name, 
                                                     questType,
                                                     bookMark,
                                                     showHint,
                                                     weight,
                                                     documentId,
                                                     documentName,
                                                     sectionId,
                                                     sectionName,
                                                     filialId, 
                                                     filialName,
                                                     publisherId, 
                                                     publisherName,
                                                     extension, 
                                                     userHasChanged, 
                                                     dateOfChange)
    {
        // A file counts as present whenever an extension is recorded, regardless of FileData:
        // "pdf" gives true, while null or "" gives false.
        IsHaveFile = !string.IsNullOrEmpty(extension);
        // The three counts are stored exactly as given, with no range check.
        AnswerCount = answerCount;
        TicketCount = ticketCount;
        ModuleCount = moduleCount;
    }
}
