/*
 * Turns a raw mark into display text. The constructor replaces null thresholds with 0 and calls
 * MarkCast, which chooses a four-point grade, a pass or fail word, or the rounded number,
 * depending on the evaluation system.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;
using WE.Common.Extensions;

namespace WE.Services.Contracts
{
    public class ProtocolMarkDto : BaseDto
    {
        public string Mark { get; set; }

        public ProtocolMarkDto()
        {
        }

        public ProtocolMarkDto(Guid id) : base(id)
        {
        }

        public ProtocolMarkDto(
            Guid id, 
            EvaluationSystem evaluationType, 
            AssessmentType assessmentType, 
            double? mark, 
            double? excellent, 
            double? good,
            double? satisfactorily) : base(id)
        {
            // When all thresholds are null they become 0, so under the four-point system any
            // non-negative mark gives 5.
            Mark = MarkCast(
                evaluationType,
                assessmentType,
                mark,
                excellent ?? 0,
                good ?? 0, 
                satisfactorily ?? 0);
        }

        public static string MarkCast(EvaluationSystem evaluationSystem, 
            AssessmentType assessmentType, double? mark, 
            double excellent, double good, double satisfactorily)
        {

            // A null mark returns a fixed status string before the evaluation system is looked at.
            if (mark == null)
                return "Идет контроль";

            if (evaluationSystem == EvaluationSystem.FourPointSystem)
            {
                // Thresholds are tried from the top. With excellent 90, good 75 and satisfactorily
                // 60, a mark of 80 gives 4 and a mark of 59 gives 2; the double is then written as
                // text, such as "4".
                return CalcFourPointSystemMark(mark.Value,satisfactorily, good, excellent) + "";
            }

            if (evaluationSystem == EvaluationSystem.CreditNonRecognition)
            {
                var m = CalcCreditNonRecognitionMark(mark.Value, satisfactorily);
                // The assessment description must hold two parts separated by '-'. The first part
                // is returned when the mark reaches the threshold, and the second otherwise.
                var res = assessmentType.Description().Split('-');
                return m == 5.0 ? res[0] : res[1];
            }

            // Other systems show the mark rounded to two places, with halves rounded away from
            // zero: 87.456 becomes 87.46.
            return Math.Round(mark.Value, 2, MidpointRounding.AwayFromZero) + "";
        }

        private static double CalcFourPointSystemMark(double p, double Satisfactorily, double Good, double Excellent)
        { 
            return p >= Excellent ? 5 : 
                p >= Good ? 4 : 
                p >= Satisfactorily ? 3 : 2;
        }

        private static double CalcCreditNonRecognitionMark(double p, double threshold) 
        {
            return p >= threshold ? 5 : 2;
        }
    }
}
