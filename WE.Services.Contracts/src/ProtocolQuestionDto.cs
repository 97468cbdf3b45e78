/*
 * Mutable question of a test protocol with its answer options; it can be created empty and filled
 * through setters, or with just an id passed to BaseDto.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Вопрос протокола тестирования с вариантами ответа
/// </summary>
public sealed class ProtocolQuestionDto : BaseDto
{
    public int? Num { get; set; }

    public string Name { get; set; }

    public QuestionType QuestType { get; set; }

    public Guid? DocumentId { get; set; }

    public string DocumentName { get; set; }

    public string BookMark { get; set; }

    public bool ShowHint { get; set; }

    public string Extension { get; set; }

    public int Correct { get; set; }

    public double Ball { get; set; }

    public string TestTime { get; set; }

    /// <summary>
    /// Starts as an empty list, but the setter lets a caller replace it.
    /// </summary>
    public List<ProtocolAnswerDto> Answers { get; set; } = new();

    public ProtocolQuestionDto()
    {
    }

    public ProtocolQuestionDto(Guid id) : base(id)
    {
    }
}
