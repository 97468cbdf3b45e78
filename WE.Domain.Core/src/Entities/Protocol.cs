/*
 * Records one testing session. It holds the testing date and next testing date, the control type
 * and method, a login, and the post, filial and department names. It also holds the program id and
 * name, the grading thresholds, and the rule flags in force. Names are copied in as text rather
 * than linked, so later edits to those records do not change an existing protocol. The one
 * building constructor fills everything at once. Themes hang off the Themes collection.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Протокол тестирования 
/// </summary>
public sealed class Protocol : DataAreaEntity
{
    public DateTime DateTesting
    {
        get;
        set;
    }
    public DateTime DateNextTesting
    {
        get;
        set;
    }
    public ControlType ControlType
    {
        get;
        set;
    }
    public ControlComponents ControlMethod
    {
        get;
        set;
    }
    public string? Login
    {
        get;
        set;
    }
    public string? PostName
    {
        get;
        set;
    }
    public string? FilialName
    {
        get;
        set;
    }
    public string? DepartmentName
    {
        get;
        set;
    }
    public Guid ProgramId
    {
        get;
        set;
    }
    public string? ProgramName
    {
        get;
        set;
    }
    /// <summary>
    /// Mark is nullable and is not a constructor parameter, so a newly built protocol has no mark
    /// until one is assigned.
    /// </summary>
    public double? Mark
    {
        get;
        set;
    }
    public string? TypeTestingName
    {
        get;
        set;
    }
    public EvaluationSystem EvaluationType
    {
        get;
        set;
    }
    public AssessmentType AssessmentType
    {
        get;
        set;
    }
    public int TestTime
    {
        get;
        set;
    }
    /// <summary>
    /// Starts at sixty times TestTime; see the constructor.
    /// </summary>
    public int LeftTime
    {
        get;
        set;
    }
    public string? Commission
    {
        get;
        set;
    }
    /// <summary>
    /// Excellent, Good and Satisfactorily are nullable and are stored exactly as passed.
    /// </summary>
    public double? Excellent
    {
        get;
        set;
    }
    public double? Good
    {
        get;
        set;
    }
    public double? Satisfactorily
    {
        get;
        set;
    }

    /// <summary>
    /// Повышающий коэффициент
    /// </summary>
    public bool BoostFactor
    {
        get;
        set;
    }

    /// <summary>
    /// Неполный ответ считать не ответом
    /// </summary>
    public bool NotFullAnswer
    {
        get;
        set;
    }

    /// <summary>
    /// При неудачном решении остановить контрольный блок
    /// </summary>
    public bool FinishIfUnsatisfactory
    {
        get;
        set;
    }

    /// <summary>
    /// Вычитать максимальное штрафное время
    /// </summary>
    public bool SetMaxPoint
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
    /// Оценка считается по максимуму
    /// </summary>
    public bool SaveMaximumRating
    {
        get;
        set;
    }

    /// <summary>
    /// Сбор из данных проекта с учетом отметок
    /// </summary>
    public RspControlType RspType
    {
        get;
        set;
    }

    /// <summary>
    /// Отображать темы вопросов
    /// </summary>
    public bool TechBlockProtocol
    {
        get;
        set;
    }

    /// <summary>
    /// Отметка о проведении инструктажа по охране труда
    /// </summary>
    public DateTime? SpecStudyDate
    {
        get;
        set;
    }

    /// <summary>
    /// Легаси поле для старых выгрузок протоколов (на текущий момент 2018-03-13 не используется)
    /// </summary>
    public byte[]? LegacyFileData
    {
        get;
        set;
    }

    /// <summary>
    /// Легаси поле для старых выгрузок протоколов (на текущий момент 2018-03-13 не используется)
    /// </summary>
    public string? LegacyFileExtension
    {
        get;
        set;
    }

    /// <summary>
    /// Starts as an empty list; themes are attached after the protocol is built.
    /// </summary>
    public ICollection<ProtocolTheme> Themes
    {
        get;
        set;
    } = new List<ProtocolTheme>();

    public Protocol()
    {
    }

    /// <summary>
    /// num is a plain int here but reaches the base as int?. Mark, TechBlockProtocol, SpecStudyDate
    /// and the two legacy fields are not parameters, so they keep their default values.
    /// </summary>
    public Protocol(DateTime dateTesting, DateTime dateNextTesting, ControlType controlType,
        ControlComponents controlMethod, int num, string name, string? login, string? filialName,
        string? departmentName, string? postName, Guid programId, string? programName, string? typeTestingName,
        EvaluationSystem evaluationType, AssessmentType assessmentType, int testTime, string? commission,
        double? excellent, double? good, double? satisfactorily, bool boostFactor, bool notFullAnswer,
        bool finishIfUnsatisfactory, bool setMaxPoint, bool showProtocol, bool saveMaximumRating,
        RspControlType rspType, Guid? filialId, string userHasChanged) : base(num, name, filialId, userHasChanged)
    {
        // Both dates go through ToUniversalTime, so a value with unspecified kind is read as local
        // time and shifted before storage.
        DateTesting = dateTesting.ToUniversalTime();
        DateNextTesting = dateNextTesting.ToUniversalTime();
        ControlType = controlType;
        ControlMethod = controlMethod;
        Login = login;
        PostName = postName;
        FilialName = filialName;
        DepartmentName = departmentName;
        ProgramId = programId;
        ProgramName = programName;
        TypeTestingName = typeTestingName;
        EvaluationType = evaluationType;
        AssessmentType = assessmentType;
        TestTime = testTime;
        // For example, TestTime 30 gives LeftTime 1800. In the default unchecked context, a
        // TestTime above about 35.79 million would overflow the int and wrap.
        LeftTime = testTime * 60;
        Commission = commission;
        Excellent = excellent;
        Good = good;
        Satisfactorily = satisfactorily;
        BoostFactor = boostFactor;
        NotFullAnswer = notFullAnswer;
        FinishIfUnsatisfactory = finishIfUnsatisfactory;
        SetMaxPoint = setMaxPoint;
        ShowProtocol = showProtocol;
        RspType = rspType;
        SaveMaximumRating = saveMaximumRating;
    }
}
