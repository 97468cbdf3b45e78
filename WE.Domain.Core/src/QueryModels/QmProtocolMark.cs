/*
 * Grade data shared by protocol models: the evaluation system, the assessment type, the obtained
 * mark and three grade thresholds, all stored as nullable doubles. QmProtocolTestingRegulation
 * adds four boolean testing-rule flags on top of these.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmProtocolMark : QmBase
    {
        public readonly EvaluationSystem EvaluationType;

        public readonly AssessmentType AssessmentType;

        /// <summary>
        /// Nullable; null means no mark was passed in. No relation to the thresholds is checked
        /// here.
        /// </summary>
        public readonly double? Mark;

        public readonly double? Excellent;

        public readonly double? Good;

        public readonly double? Satisfactorily;

        public QmProtocolMark(Guid id, EvaluationSystem evaluationType, AssessmentType assessmentType, double? mark,
            double? excellent, double? good, double? satisfactorily) : base(id)
        {
            EvaluationType = evaluationType;
            AssessmentType = assessmentType;
            Mark = mark;
            Excellent = excellent;
            Good = good;
            Satisfactorily = satisfactorily;
        }
    }
    
    public sealed class QmProtocolTestingRegulation : QmProtocolMark
    {
        public readonly bool BoostFactor;
        public readonly bool NotFullAnswer;
        public readonly bool FinishIfUnsatisfactory;
        public readonly bool SetMaxPoint;
        /// <summary>
        /// The four flags follow the grade values in the parameter list: boostFactor,
        /// notFullAnswer, finishIfUnsatisfactory, setMaxPoint.
        /// </summary>
        public QmProtocolTestingRegulation(Guid id, EvaluationSystem evaluationType, AssessmentType assessmentType,
            double? mark, double? excellent, double? good, double? satisfactorily, bool boostFactor, bool notFullAnswer, bool finishIfUnsatisfactory, bool setMaxPoint) :
            base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
        {
            BoostFactor = boostFactor;
            NotFullAnswer = notFullAnswer; 
            FinishIfUnsatisfactory = finishIfUnsatisfactory;
            SetMaxPoint = setMaxPoint;
        }
    }
}
