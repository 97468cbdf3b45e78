/*
 * Mutable row of a protocol theme's question table with answer counts; QuestTypeName is its only
 * derived value.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Строка таблицы тестовых заданий темы протокола
/// </summary>
public sealed class ProtocolQuestionTableDto : BaseDto
{
    public int? Num { get; set; }

    public string Name { get; set; }

    public QuestionType QuestType { get; set; }

    /// <summary>
    /// Computed on every read from the current QuestType through the Description extension.
    /// </summary>
    public string QuestTypeName => QuestType.Description();

    public Guid? DocumentId { get; set; }

    public string DocumentName { get; set; }

    public string BookMark { get; set; }

    public int AnswerCount { get; set; }

    public int SelectedCount { get; set; }

    public int CorrectedCount { get; set; }
}
