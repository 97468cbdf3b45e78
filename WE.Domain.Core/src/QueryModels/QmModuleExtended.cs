/*
 * Module model that keeps just one of four component lists, picked by the module's ComponentType;
 * the other three lists are dropped. The constructors chain upward from the shortest. The list
 * selector runs first, the next overload adds the owner, internal and intermediate-attestation
 * flags, and the longest adds the grade statistic. Fields that the chosen overload does not set
 * keep their defaults, false or null.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmModuleExtended : QmBase
    {
        public readonly int? Num;
        public readonly string Name;
        
        public readonly IReadOnlyList<QmModuleComponent> Components;

        public readonly ComponentType ComponentType;

        public readonly bool Owner;

        public readonly bool Internal;
        
        public readonly bool IntermediateAttestation;

        
        public readonly QmModuleGradeStatistic GradeStatistics;

        public QmModuleExtended(Guid id, int? num, string name, ComponentType componentType, 
            IReadOnlyList<QmModuleComponent> theoryTestData, IReadOnlyList<QmModuleComponent> trainingTestData,
            IReadOnlyList<QmModuleComponent> sequenceTaskTestData, IReadOnlyList<QmModuleComponent> programmableTaskTestData) : base(id)
        {
            Num = num;
            Name = name;
            ComponentType = componentType;
            // Example: componentType Training stores trainingTestData in Components. A
            // ComponentType value with no case here leaves Components null.
            switch (componentType)
            {
                case ComponentType.Theory:
                    Components = theoryTestData;
                    break;
                case ComponentType.Training:
                    Components = trainingTestData;
                    break;
                case ComponentType.SequenceTask:
                    Components = sequenceTaskTestData;
                    break;
                case ComponentType.CalculationTask:
                    Components = programmableTaskTestData;
                    break;
            }
        }
        
        /// <summary>
        /// Chains to the selector constructor first, so Components is already set when the three
        /// flags are assigned.
        /// </summary>
        public QmModuleExtended(Guid id, int? num, string name, bool @internal, bool intermediateAttestation, ComponentType componentType, bool owner, 
            IReadOnlyList<QmModuleComponent> theoryTestData, IReadOnlyList<QmModuleComponent> trainingTestData, 
            IReadOnlyList<QmModuleComponent> sequenceTaskTestData, IReadOnlyList<QmModuleComponent> programmableTaskTestData) 
            : this(id, num, name, componentType, theoryTestData, trainingTestData, sequenceTaskTestData, programmableTaskTestData)
        {
            Owner = owner;
            Internal = @internal;
            IntermediateAttestation = intermediateAttestation;
        }

        /// <summary>
        /// Callers of the shorter overloads get a null GradeStatistics.
        /// </summary>
        public QmModuleExtended(Guid id, int? num, string name, bool @internal, bool intermediateAttestation, ComponentType componentType, bool owner, 
            IReadOnlyList<QmModuleComponent> theoryTestData, IReadOnlyList<QmModuleComponent> trainingTestData, 
            IReadOnlyList<QmModuleComponent> sequenceTaskTestData, IReadOnlyList<QmModuleComponent> programmableTaskTestData, QmModuleGradeStatistic gradeStatistics) 
            : this(id, num, name, @internal, intermediateAttestation, componentType, owner, theoryTestData, trainingTestData, sequenceTaskTestData, programmableTaskTestData)
        {
            GradeStatistics = gradeStatistics;
        }
    }
}
