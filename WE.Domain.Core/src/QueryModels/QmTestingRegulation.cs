/*
 * A testing regulation snapshot: evaluation system, assessment type, timing, grade thresholds,
 * commission and behavior flags. The full constructor first chains to the short one. The short one
 * sets the base data, the internal flag, the evaluation type, the test time and the next testing
 * value. The full constructor then fills in the remaining fields itself.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmTestingRegulation : QmReferenceBranch
{
	public readonly bool Internal;
	public readonly EvaluationSystem EvaluationType;
	public readonly AssessmentType AssessmentType;
	public readonly int TestTime;
	public readonly int NextTesting;
	public readonly string Commission;
	public readonly bool ShowHint;
	public readonly double? Excellent;
	public readonly double? Good;
	public readonly double? Satisfactorily;
	public readonly bool BoostFactor;
	public readonly bool NotFullAnswer;
	public readonly bool FinishIfUnsatisfactory;
	public readonly bool SetMaxPoint;
	public readonly bool HideRemainingTime;
	public readonly RspControlType RspType;
	public readonly ControlRecordingType ExamRecording;

	/// <summary>
	/// assessmentType sits between evaluationType and testTime in this argument list. It is not
	/// forwarded to the short constructor, so it is assigned below.
	/// </summary>
	public QmTestingRegulation(Guid id, int? num, string name, bool @internal, EvaluationSystem evaluationType, 
		AssessmentType assessmentType, int testTime, int nextTesting, string commission, bool showHint, double? excellent, 
		double? good, double? satisfactorily, bool boostFactor, bool notFullAnswer, 
		bool finishIfUnsatisfactory, bool setMaxPoint, bool hideRemainingTime, RspControlType rspType, ControlRecordingType examRecording,
		Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange) : this(id, num, name, @internal, evaluationType, testTime, 
		nextTesting, filialId, filialName, userHasChanged, dateOfChange)
	{
		AssessmentType = assessmentType;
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
	/// Fields this form does not set keep their defaults: null thresholds and commission, false
	/// flags, and the zero value of each enum.
	/// </summary>
	public QmTestingRegulation(Guid id, int? num, string name, bool @internal, EvaluationSystem evaluationType, int testTime, int nextTesting, Guid? filialId, 
		string filialName, string userHasChanged, DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
	{
		Internal = @internal;
		EvaluationType = evaluationType;
		TestTime = testTime;
		NextTesting = nextTesting;
	}
}
