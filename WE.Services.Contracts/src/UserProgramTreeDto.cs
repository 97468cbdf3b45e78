using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Заголовок дерева курса для обучающегося: последняя оценка по курсу (null - оценки нет).
/// </summary>
public sealed class UserProgramTreeDto : BaseDto
{
    public string? Mark { get; set; }

    public UserProgramTreeDto() { }

    public UserProgramTreeDto(Guid id, EvaluationSystem evaluationType, AssessmentType assessmentType, double? mark,
        double? excellent, double? good, double? satisfactorily) : base(id) =>
        Mark = mark.HasValue ? ProtocolMarkDto.MarkCast(evaluationType, assessmentType, mark, excellent ?? 0, good ?? 0, satisfactorily ?? 0) : null;
}
