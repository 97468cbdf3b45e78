/*
 * Describes a testing regulation: its grading system, timing, retest interval, score thresholds
 * and exam options, on top of the reference fields of ReferenceBranchDto. The long constructor
 * chains to the short one, which calls the base and sets the core fields; the long constructor
 * then fills in the rest.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class TestingRegulationDto : ReferenceBranchDto
{
    public bool Internal { get; set; }
    public EvaluationSystem EvaluationType { get; set; }
    /// <summary>
    /// EvaluationName is get-only and computed once from EvaluationType through Description;
    /// setting EvaluationType afterwards does not update it.
    /// </summary>
    public string EvaluationName { get; }
    public AssessmentType AssessmentType { get; set; }
    public int TestTime { get; set; }
    public int NextTesting { get; set; }
    public double IntermediateAttestation { get; set; }
    public string Commission { get; set; }
    public bool ShowHint { get; set; }
    /// <summary>
    /// Excellent, Good and Satisfactorily are nullable, so a threshold can be left unset.
    /// </summary>
    public double? Excellent { get; set; }
    public double? Good { get; set; }
    public double? Satisfactorily { get; set; }
    public bool BoostFactor { get; set; }
    public bool NotFullAnswer { get; set; }
    public bool FinishIfUnsatisfactory { get; set; }
    public bool SetMaxPoint { get; set; }
    public bool HideRemainingTime { get; set; }
    public RspControlType RspType { get; set; }
    public ControlRecordingType ExamRecording { get; set; }

    public TestingRegulationDto() { }

    public TestingRegulationDto(Guid id, int? num, string name, bool @internal, EvaluationSystem evaluationType,
        AssessmentType assessmentType, int testTime, int nextTesting, double intermediateAttestation,
        string commission, bool showHint, double? excellent, double? good, double? satisfactorily,
        bool boostFactor, bool notFullAnswer, bool finishIfUnsatisfactory, bool setMaxPoint, bool hideRemainingTime,
        RspControlType rspType, ControlRecordingType examRecording,
        Guid? filialId,string filialName, string userHasChanged, DateTime dateOfChange) : this(id, num, name, @internal, evaluationType, testTime, nextTesting, filialId, filialName, userHasChanged, dateOfChange)
    {
        // This body runs after the short constructor has finished, so these assignments add to the
        // core fields rather than replace them.
        AssessmentType = assessmentType;
        IntermediateAttestation = intermediateAttestation;
        Commission = commission;
        ShowHint = showHint;
        Excellent = excellent;
        Good = good;
        Satisfactorily = satisfactorily;
        BoostFactor = boostFactor;
        NotFullAnswer = notFullAnswer;
        FinishIfUnsatisfactory = finishIfUnsatisfactory;
        SetMaxPoint = setMaxPoint;
        HideRemainingTime = hideRemainingTime;
        RspType = rspType;
        ExamRecording = examRecording;
    }

    /// <summary>
    /// The short constructor, which TestingRegulationTableDto also uses, sets only the identity
    /// fields, Internal, the evaluation system, test time and next testing. Every other option
    /// keeps its default: false, zero, null or the enum's zero value.
    /// </summary>
    public TestingRegulationDto(Guid id, int? num, string name, bool @internal, EvaluationSystem evaluationType, int testTime, int nextTesting,
        Guid? filialId,
        string filialName, string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
    {
        Internal = @internal;
        EvaluationType = evaluationType;
        EvaluationName = evaluationType.Description();
        TestTime = testTime;
        NextTesting = nextTesting;
    }
}
