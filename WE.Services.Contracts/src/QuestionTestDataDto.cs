/*
 * Question as presented during testing: holds the wording, type, bookmark, source document, a file
 * flag and the answer list. It builds a hint text from the type and the answers once, at
 * construction. Because TextHint is computed only in the constructor, later changes to the Answers
 * list do not update it.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Проблемно-ориентированный DTO-контейнер для представления тестируемого вопроса
/// </summary>
public class QuestionTestDataDto : BaseDto
{
    /// <summary>
    /// Формулировка
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Тип вопроса
    /// </summary>
    public QuestionType QuestType { get; set; }

    /// <summary>
    /// Закладка в томе ЕЗФП
    /// </summary>
    public string? BookMark { get; set; }

    /// <summary>
    /// Подсказка
    /// </summary>
    public string? TextHint { get; set; }

    /// <summary>
    /// Идентификатор документа - источника вопроса
    /// </summary>
    public Guid? DocumentId { get; set; }

    /// <summary>
    /// Наличие файла
    /// </summary>
    public bool IsHaveFile { get; }

    /// <summary>
    /// Список ответов на вопрос
    /// </summary>
    public List<AnswerTestDataDto> Answers { get; } = new List<AnswerTestDataDto>();

    /// <summary>
    /// This is the only constructor; there is no parameterless one. showHint is not stored and is
    /// used only to build TextHint.
    /// </summary>
    public QuestionTestDataDto(Guid id,
                               string? name,
                               QuestionType questType,
                               string? bookMark,
                               bool showHint,
                               Guid? documentId,
                               string? extension,
                               List<AnswerTestDataDto> answers) : base(id)
    {
        Name = name;
        QuestType = questType;
        BookMark = bookMark;
        DocumentId = documentId;
        IsHaveFile = !string.IsNullOrEmpty(extension);
        // The caller's list replaces the initializer's empty list. GetTextHint runs after this and
        // reads the same list.
        Answers = answers;
        TextHint = GetTextHint(questType, showHint, answers);
    }


    /// <summary>
    /// Picks the hint by question type, and any type without a case gets "". For multiple-choice
    /// and numerical questions answers must not be null, because Where and FirstOrDefault throw on
    /// a null source.
    /// </summary>
    private string GetTextHint(QuestionType questType, bool showHint, List<AnswerTestDataDto> answers)
    {
        switch (questType)
        {
            case QuestionType.EstablishmentConformity: // соответствие
               return "(Установите соответствие между ответами)";

            case QuestionType.SequenceDefinition: // последовательность
               return "(Установите правильную последовательность ответов)";

            case QuestionType.MultipleChoice: // однозначный выбор

               // Counts the answers flagged correct. With showHint on, 3 correct out of 5 gives
               // "(Выберите 3 ответа(ов)  из  5)", while exactly 1 correct gives the single-answer
               // prompt.
               var count = answers.Where(x => x.Correct == true).Count();
               if (showHint)
               {
                  if (count == 1)
                  {
                      return "(Укажите правильный ответ)";
                  }
                  else
                  {
                      return $"(Выберите {count} ответа(ов)  из  {answers.Count})";
                  }
               }
               else
               {
                 // With showHint off, the prompt does not reveal how many answers are correct.
                 return "(Укажите правильный ответ(ответы))";
               }

            case QuestionType.NumericalAnswer: // числовой ответ

               var hintText = "(Введите числовой ответ)";
               // Only the first answer is consulted, and an empty list keeps the plain prompt.
               var answer = answers.FirstOrDefault();
               if (answer != null)
               {
                   // Splitting on both '.' and ',' handles either decimal separator. Text such as
                   // "3,14" gives two parts and a precision of 2 digits, while a whole number
                   // gives one part and keeps the plain prompt.
                   var splits = answer.Numeric.ToString().Split(new char[] { '.', ',' });
                   if (splits.Length == 2)
                   {
                       hintText = $"(Введите числовой ответ с точностью до {splits[1].Length} знака(ов) после запятой)";
                   }
               }
               return hintText;

            default:
               return "";
        }
    } 
}    
