/*
 * Protocol answer that adds a nullable numeric Answer to the QmAnswer data, which is forwarded
 * unchanged.
 */
using System;

namespace WE.Domain.Core.QueryModels
{
    public class QmProtocolAnswer : QmAnswer
    {
        public readonly double? Answer;
        public QmProtocolAnswer(Guid id, int? num, string name, string conformity, double? numeric, double? prec, bool correct, double? answer) : 
            base(id, num, name, conformity, numeric, prec, correct)
        {
            Answer = answer;
        }
    }
}
