/*
 * Models for themes within a protocol. QmProtocolThemeComponentType pairs an id with a component
 * type. QmProtocolTheme adds the protocol id, number, name, start date and option origin, and
 * QmProtocolThemeExtended adds scores and four content lists. QmProtocolThemeTable derives from
 * QmProtocolMark to carry grade data, and QmProtocolThemeTestingData wraps a QmProtocolTheme with
 * remaining time, theme count and control type.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    /// <summary>
    /// The root of the theme chain; ComponentType set here is inherited by QmProtocolTheme and
    /// QmProtocolThemeExtended.
    /// </summary>
    public class QmProtocolThemeComponentType : QmBase
    {
        public readonly ComponentType ComponentType;

        public QmProtocolThemeComponentType(Guid id, ComponentType componentType) : base(id)
        {
            ComponentType = componentType;
        }
    }
    public class QmProtocolTheme : QmProtocolThemeComponentType
    {
        public readonly int? Num;

        public readonly string Name;

        public readonly Guid ProtocolId;

        public readonly DateTime? StartTestingDate;

        public readonly Guid? OptionOriginId;

        /// <summary>
        /// protocolId is the second parameter although Num and Name are set before it;
        /// componentType goes to the base.
        /// </summary>
        public QmProtocolTheme(Guid id, Guid protocolId, int? num, string name,
            ComponentType componentType, DateTime? startTestingDate, Guid? optionOriginId)
            : base(id, componentType)
        {
            Num = num;
            Name = name;
            ProtocolId = protocolId;
            StartTestingDate = startTestingDate;
            OptionOriginId = optionOriginId;
        }
    }
    
    public sealed class QmProtocolThemeExtended : QmProtocolTheme
    {
        public readonly double? Mark;

        public readonly double? MaximumScore;

        public readonly double? AllowablePenalty;

        public readonly IReadOnlyList<QmProtocolQuestionExtended> Questions;
        public readonly IReadOnlyList<QmProtocolProgrammableTask> ProgrammableTasks;
        public readonly IReadOnlyList<QmProtocolTraining> Trainings;

        public readonly IReadOnlyList<QmProtocolSequenceItem> SequenceItems;

        /// <summary>
        /// All four lists are stored whatever the componentType is, unlike QmModuleExtended, which
        /// keeps only one list. Mark, MaximumScore and AllowablePenalty are stored as given, with
        /// null allowed.
        /// </summary>
        public QmProtocolThemeExtended(Guid id, Guid protocolId, int? num, string name, 
            ComponentType componentType, double? mark, double? maximumScore, double? allowablePenalty,
            DateTime? startTestingDate, Guid? optionOriginId, IReadOnlyList<QmProtocolQuestionExtended> questions,
            IReadOnlyList<QmProtocolProgrammableTask> programmableTasks, IReadOnlyList<QmProtocolTraining> trainings, IReadOnlyList<QmProtocolSequenceItem> sequenceItems
            ) : base(id, protocolId, num, name, 
            componentType, startTestingDate, optionOriginId)
        {
            Mark = mark;
            MaximumScore = maximumScore;
            AllowablePenalty = allowablePenalty;
            Questions = questions;
            ProgrammableTasks = programmableTasks;
            Trainings = trainings;
            SequenceItems = sequenceItems;
        }

    }
    
    public sealed class QmProtocolThemeTable : QmProtocolMark
    {
        // Порядковый номер
        public readonly int? Num;
        
        // Название протокола
        public readonly string Name;

        // Тип компонента
        public readonly ComponentType ComponentType;

        // Количество вопросов
        public readonly int QuestionCount;

        /// <summary>
        /// The grade values go to QmProtocolMark. This row keeps no protocol id or start date, only
        /// number, name, component type and question count.
        /// </summary>
        public QmProtocolThemeTable(Guid id, int? num, string name, ComponentType componentType, EvaluationSystem evaluationType, 
            AssessmentType assessmentType, double? mark, double? excellent, double? good, double? satisfactorily, int questionCount)
            : base(id, evaluationType, assessmentType, mark, excellent, good, satisfactorily)
        {
            Name = name;
            Num = num;
            ComponentType = componentType;
            QuestionCount = questionCount;
        }
    }
    
    public sealed class QmProtocolThemeTestingData : QmBase
    {
        // Оставшееся время
        public readonly int LeftTime;

        public readonly int ThemeCount;

        public readonly ControlType ControlType;

        public readonly QmProtocolTheme ProtocolTheme;

        /// <summary>
        /// controlType is the third parameter and themeCount the fourth; the wrapped theme is
        /// stored by reference, and null is accepted.
        /// </summary>
        public QmProtocolThemeTestingData(Guid id, int leftTime, ControlType controlType, int themeCount, QmProtocolTheme protocolTheme) : base(id)
        {
            LeftTime = leftTime;
            ThemeCount = themeCount;
            ProtocolTheme = protocolTheme;
            ControlType = controlType;
        }
    }
}
