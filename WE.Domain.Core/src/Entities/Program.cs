using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Программа обучения
/// </summary>
public sealed class Program : DataAreaEntity, IInternal
{
    /// <summary>
    /// Доступен из окна Просмотра изучаемых программ
    /// </summary>
    public bool Internal
    {
        get;
        set;
    }
    
    public bool AvailableForLearning
    {
        get;
        set;
    }

    /// <summary>
    /// Включать в порядок всех модулей программы порядок в протоколе всех модулей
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
    /// Виды обязательных контрольных элементов
    /// </summary>
    public ControlComponents RequiredTesting
    {
        get;
        set;
    }

    /// <summary>
    /// Выполнить блок контроля обучения
    /// Виды промежуточных аттестаций
    /// </summary>
    public ControlComponents IntermediateAttestation
    {
        get;
        set;
    }

    /// <summary>
    /// Процент правильных ответов для зачета (%)
    /// </summary>
    public double IntermediateAttestationBall
    {
        // Stored as a percentage as the summary says, for example 75 means three correct answers
        // out of four are needed; no range check is done here.
        get;
        set;
    }

    /// <summary>
    /// Регламент
    /// </summary>
    public Guid? TestingRegulationId
    {
        get;
        set;
    }
    public TestingRegulation? TestingRegulation
    {
        get;
        set;
    }

    /// <summary>
    /// Задавать структурные подразделения. В программе будет задано то, что выбрано в программе
    /// </summary>
    public Guid? DepartmentId
    {
        get;
        set;
    }

    public Department? Department
    {
        get;
        set;
    }

    /// <summary>
    /// Отметка о проведении инструктажа по охране труда
    /// </summary>
    public DateTime? SpecStudyDate
    {
        // Not set by the constructor or by Update, so it is written only by direct assignment.
        get;
        set;
    }
    
    public ICollection<ProgramModule> Modules
    {
        get;
        set;
    } = new List<ProgramModule>();

    public ICollection<GroupProgram> Groups
    {
        get;
        set;
    } = new List<GroupProgram>();

    public ICollection<Ticket> Tickets
    {
        get;
        set;
    } = new List<Ticket>();

    public Program()
    {
    }

    /// <summary>
    /// AvailableForLearning is accepted out of parameter order, after the flags, and is assigned
    /// last.
    /// </summary>
    public Program(int? num, string name, Guid? testingRegulationId, bool isInternal, bool includeInControlAll,
        bool availableForLearning, 
        bool showProtocol, ControlComponents requiredTesting, ControlComponents intermediateAttestation,
        double intermediateAttestationBall, Guid? filialId, Guid? departmentId,
        string userHasChanged) : base(num, name, filialId, userHasChanged)
    {
        TestingRegulationId = testingRegulationId;
        Internal = isInternal;
        IncludeInControlAll = includeInControlAll;
        ShowProtocol = showProtocol;
        RequiredTesting = requiredTesting;
        IntermediateAttestation = intermediateAttestation;
        IntermediateAttestationBall = intermediateAttestationBall;
        DepartmentId = departmentId;
        AvailableForLearning = availableForLearning;
    }

    /// <summary>
    /// Every setting is replaced, including TestingRegulationId and DepartmentId, so passing null
    /// clears them; SpecStudyDate is left untouched.
    /// </summary>
    public void Update(int? num, string name, Guid? testingRegulationId, bool isInternal, bool includeInControlAll, bool availableForLearning,
        bool showProtocol, ControlComponents requiredTesting, ControlComponents intermediateAttestation,
        double intermediateAttestationBall, Guid? filialId, Guid? departmentId, string userHasChanged)
    {
        AvailableForLearning = availableForLearning;
        TestingRegulationId = testingRegulationId;
        Internal = isInternal;
        IncludeInControlAll = includeInControlAll;
        ShowProtocol = showProtocol;
        RequiredTesting = requiredTesting;
        IntermediateAttestation = intermediateAttestation;
        IntermediateAttestationBall = intermediateAttestationBall;
        DepartmentId = departmentId;
        base.Update(num, name, filialId, userHasChanged);
    }
}
