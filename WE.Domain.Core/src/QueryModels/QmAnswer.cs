/*
 * Immutable read model for one answer option: the constructor hands the id to the base and copies
 * number, name, conformity text, numeric value with precision and a correctness flag into readonly
 * fields.
 */
using WE.Domain.Core.QueryModels.Base;
using System;

namespace WE.Domain.Core.QueryModels
{
    public class QmAnswer : QmBase
    {
        public readonly int? Num;
        public readonly string Name;
        public readonly string Conformity;
        public readonly double? Numeric;
        public readonly double? Prec;
        public readonly bool Correct;

        public QmAnswer(Guid id, int? num, string name, string conformity, double? numeric, double? prec,
            bool correct) : base(id)
        {
            Num = num;
            Name = name;
            Conformity = conformity;
            Numeric = numeric;
            Prec = prec;
            Correct = correct;
        }
    }

    /// <summary>
    /// Adds no members and passes every argument straight to QmAnswer, so report answers carry
    /// exactly the same data under a separate sealed type.
    /// </summary>
    public sealed class QmAnswerReport : QmAnswer
    {
        public QmAnswerReport(Guid id, int? num, string name, string conformity, double? numeric, double? prec,
            bool correct) : base(id, num, name, conformity, numeric, prec, correct) { }
    }
}
