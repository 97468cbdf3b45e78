/*
 * Control block of a detailed protocol with its mark held in ProtocolMarkDto. Modules, Scripts and
 * Sequences start empty and are filled afterwards, and Name is set through its setter because the
 * constructor does not take it.
 */
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

/// <summary>
/// Блок контроля подробного протокола с оценкой и содержимым по типу компонента
/// </summary>
public sealed class ThemeDetailedDto : ProtocolMarkDto
{
    public int Num { get; }

    public string Name { get; set; }

    public ComponentType ComponentType { get; }

    public List<ModuleDetailedDto> Modules { get; } = new();

    public List<ScriptDetailedDto> Scripts { get; } = new();

    public List<SequenceDetailedDto> Sequences { get; } = new();

    public ThemeDetailedDto(Guid id, int num, EvaluationSystem evaluationType, AssessmentType assessmentType,
        double? mark, double? excellent, double? good, double? satisfactorily, ComponentType componentType)
        : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
    {
        Num = num;
        ComponentType = componentType;
    }
}
