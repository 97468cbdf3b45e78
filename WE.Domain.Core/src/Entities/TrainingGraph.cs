/*
 * Stores one step of a trainer option's scenario: which schema element it concerns, which option
 * it belongs to, its number and ParentNum, an optional penalty and a comment. The second
 * constructor runs the first one and then overwrites Id with the given value, so a step can be
 * rebuilt with a known identity.
 */
using System;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Сценарии к вариантам тренажера устройства
    /// </summary>
    public sealed class TrainingGraph : ReferenceEntity
    {
        public Guid TrainingSchemaId { get; set; }

        public TrainingSchema TrainingSchema { get; set; }

        public Guid TrainingOptionId { get; set; }

        public TrainingOption TrainingOption { get; set; }

        /// <summary>
        /// Stored as given; nothing here checks that another step with this number exists.
        /// </summary>
        public int? ParentNum { get; set; }

        public double? Penalty { get; set; }

        public string Comment { get; set; }

        public TrainingGraph()
        {
        }

        public TrainingGraph(Guid trainingSchemaId, Guid trainingOptionId, string name, int? num, int? parentNum, double? penalty, string comment, string userHasChanged)
            : base(num, name, userHasChanged)
        {
            TrainingSchemaId = trainingSchemaId;
            TrainingOptionId = trainingOptionId;
            ParentNum = parentNum;
            Penalty = penalty;
            Comment = comment;
        }

        public TrainingGraph(Guid id, Guid trainingSchemaId, Guid trainingOptionId, string name, int? num, int? parentNum, double? penalty, string comment, string userHasChanged)
            : this (trainingSchemaId, trainingOptionId, name, num, parentNum, penalty, comment, userHasChanged)
        {
            Id = id;
        }
    }
}
