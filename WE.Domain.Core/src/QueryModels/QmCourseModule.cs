/*
 * Read-only query models for a module placed in a course. QmCourseModule adds the module's
 * position in the course and an ownership flag to the QmModule data. QmCourseModuleTable then
 * replaces four per-kind counts with a single total. Every other constructor argument goes
 * unchanged to the base constructor, so the argument order must match QmModule's.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmCourseModule : QmModule
    {
        /// <summary>
        /// Nullable, so a module with no position in the course keeps null rather than 0.
        /// </summary>
        public readonly int? NumInCourse;
        public readonly bool Owner;

        public QmCourseModule(Guid id, int? numInCourse, int? num, string name, bool @internal, bool includeInControlAll,
            bool showProtocol, bool saveMaximumRating, bool intermediateAttestation, ComponentType componentType, bool owner, Guid? publisherId, string publisherName,
            Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange) : base(id, num, name, @internal, includeInControlAll, showProtocol, saveMaximumRating, intermediateAttestation, componentType, 
            publisherId, publisherName, filialId, filialName, userHasChanged, dateOfChange)
        {
                NumInCourse = numInCourse;
                Owner = owner;
        }
    }
    
    public sealed class QmCourseModuleTable : QmCourseModule
    {
        public readonly int ComponentCount; // Количество номенклатурных элементов

        public QmCourseModuleTable(Guid id, int? numInCourse, int? num, string name, bool @internal, bool includeInControlAll,
            bool showProtocol, bool saveMaximumRating, bool intermediateAttestation, ComponentType componentType, bool owner, Guid? publisherId, string publisherName,
            Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange, int documentCount,
            int sequenceCount, int programmableCount, int trainingCount) : base(id, numInCourse, num,
            name, @internal, includeInControlAll, showProtocol, saveMaximumRating, intermediateAttestation, componentType, owner,
            publisherId, publisherName, filialId, filialName, userHasChanged, dateOfChange)
        {
            // Only the sum is stored; the four separate counts are not kept. For example, 2
            // documents, 1 sequence, 0 programmable and 3 trainings give 6. The addition runs
            // unchecked by default, so totals beyond int.MaxValue wrap around.
            ComponentCount = documentCount + sequenceCount + programmableCount + trainingCount;
        }
    }

    
}
