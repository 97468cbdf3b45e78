/*
 * Read-only theme table row whose mark data is kept by ProtocolMarkDto; all values are fixed at
 * construction.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

/// <summary>
/// Строка таблицы тем протокола с оценкой
/// </summary>
public sealed class ProtocolThemeTableDto : ProtocolMarkDto
{
    public int? Num { get; }

    public string Name { get; }

    public string ComponentTypeName { get; }

    public int QuestionCount { get; }

    public ProtocolThemeTableDto(Guid id, int? num, string name, ComponentType componentType, EvaluationSystem evaluationType,
        AssessmentType assessmentType, double? mark, double? excellent, double? good, double? satisfactorily, int questionCount)
        : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
    {
        Num = num;
        Name = name;
        // The component type is turned into its description text once here; only the text is kept,
        // not the enum value.
        ComponentTypeName = componentType.Description();
        QuestionCount = questionCount;
    }
}
