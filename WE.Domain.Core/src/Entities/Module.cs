/*
 * Holds a module's setting flags and component kind, plus its link collections to programs,
 * documents, questions, grade statistics, sequence tasks, programmable tasks and trainings.
 * Number, name and filial go to the DataAreaEntity base together with the acting user, and the
 * flags live here. The id-taking constructor runs the plain one first and then overrides Id.
 * Update writes the same flags and then hands the shared fields to the base Update.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Модуль
/// </summary>
public sealed class Module : DataAreaEntity, IInternal
{
    /// <summary>
    /// Доступен из окна Просмотра изучаемых программ
    /// </summary>
    public bool Internal
    {
        get;
        set;
    }

    /// <summary>
    /// Включать в порядке всех модулей порядок в протоколе всех модулей
    /// </summary>
    public bool IncludeInControlAll
    {
        get;
        set;
    }

    /// <summary>
    /// Отображать процесс тестирования студента (деморежим работы при отладке тестов)
    /// </summary>
    public bool ShowProtocol
    {
        get;
        set;
    }

    /// <summary>
    /// Has no description of its own; the constructor and Update copy it through unchanged.
    /// Protocol carries a flag with the same name.
    /// </summary>
    public bool SaveMaximumRating
    {
        get;
        set;
    }

    /// <summary>
    /// Выполнить блок контроля обучения
    /// </summary>
    public bool IntermediateAttestation
    {
        get;
        set;
    }

    /// <summary>
    /// Вид компонента
    /// </summary>
    public ComponentType ComponentType
    {
        get;
        set;
    }

    /// <summary>
    /// Содержит модуль
    /// </summary>
    public ICollection<ProgramModule> Programs
    {
        get;
        set;
    } = new List<ProgramModule>();

    /// <summary>
    /// Each navigation collection starts as an empty list. A freshly built module can therefore be
    /// enumerated or added to without a null check, unless a caller assigns null through the public
    /// setter.
    /// </summary>
    public ICollection<ModuleDocument> Documents
    {
        get;
        set;
    } = new List<ModuleDocument>();

    public ICollection<ModuleQuestion> Questions
    {
        get;
        set;
    } = new List<ModuleQuestion>();

    public ICollection<GradeStatistic> GradeStatistics
    {
        get;
        set;
    } = new List<GradeStatistic>();

    public ICollection<ModuleSequenceTask> SequenceTasks
    {
        get;
        set;
    } = new List<ModuleSequenceTask>();

    public ICollection<ModuleProgrammableTask> ProgrammableTasks
    {
        get;
        set;
    } = new List<ModuleProgrammableTask>();

    public ICollection<ModuleTraining> Trainings
    {
        get;
        set;
    } = new List<ModuleTraining>();

    /// <summary>
    /// Nothing is assigned here, so every flag is false and ComponentType holds its zero enum
    /// value.
    /// </summary>
    public Module()
    {
    }

    public Module(int? num, string name, bool isInternal, bool includeInControlAll, bool showProtocol, bool saveMaximumRating, bool intermediateAttestation, ComponentType componentType, Guid? filialId, string userHasChanged) : base(num, name, filialId, userHasChanged)
    {
        Internal = isInternal;
        IncludeInControlAll = includeInControlAll;
        ShowProtocol = showProtocol;
        SaveMaximumRating = saveMaximumRating;
        ComponentType = componentType;
        IntermediateAttestation = intermediateAttestation;
    }

    public Module(Guid id, int? num, string name, bool isInternal, bool includeInControlAll, bool showProtocol, bool saveMaximumRating, bool intermediateAttestation, ComponentType componentType, Guid? filialId, string userHasChanged) : this(num, name, isInternal, includeInControlAll, showProtocol, saveMaximumRating, intermediateAttestation, componentType, filialId, userHasChanged)
    {
        // Id is assigned after the chained constructor has run, so the caller's id replaces
        // anything the base constructors set.
        Id = id;
    }

    public void Update(int? num, string name, bool isInternal, bool includeInControlAll, bool showProtocol, bool saveMaximumRating, bool intermediateAttestation, ComponentType componentType, Guid? filialId, string userHasChanged)
    {
        Internal = isInternal;
        IncludeInControlAll = includeInControlAll;
        ShowProtocol = showProtocol;
        SaveMaximumRating = saveMaximumRating;
        ComponentType = componentType;
        IntermediateAttestation = intermediateAttestation;
        // The base Update runs last, after the module's own flags are written, and receives num,
        // name and filialId along with the acting user.
        base.Update(num, name, filialId, userHasChanged);
    }
}
