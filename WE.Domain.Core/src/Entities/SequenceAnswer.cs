/*
 * Stores one answer for a test item of a sequence-building task. It holds an optional Numeric
 * value with an optional Prec, the owning test item, and the graphs that refer to this answer.
 * Update changes the two numbers and the base number and name, but keeps the answer attached to
 * the same test item.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Ответ на тестовом элемента построения последовательности
    /// </summary>
    public sealed class SequenceAnswer : ReferenceEntity
    {
        public double? Numeric { get; set; }

        public double? Prec { get; set; }

        public Guid SequenceTestItemId { get; set; }

        public SequenceTestItem SequenceTestItem { get; set; }

        public ICollection<SequenceGraph> Graphs { get; set; } = new List<SequenceGraph>();

        public SequenceAnswer()
        {
        }

        public SequenceAnswer(int? num, string name, double? numeric, double? prec, Guid sequenceTestItemId, string userHasChanged)
            : base(num, name, userHasChanged)
        {
            Numeric = numeric;
            Prec = prec;
            SequenceTestItemId = sequenceTestItemId;
        }

        public void Update(int? num, string name, double? numeric, double? prec, string userHasChanged)
        {
            Numeric = numeric;
            Prec = prec;
            Update(num, name, userHasChanged);
        }
    }
}
