/*
 * Read models for trainings. QmTraining adds nothing to QmUnit, and QmTrainingTable adds module,
 * option and menu item counts. QmTrainingAdditionalMenu names one extra menu tied to a training by
 * id. QmTrainingGraph and its element subclass describe entries of a training schema, each with an
 * action, number, parent number, penalty and comment.
 */
using System;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmTraining : QmUnit
    {
        public QmTraining(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName,
            string userHasChanged, DateTime dateOfChange) : base(id, num, name, @internal,
            filialId, filialName, userHasChanged, dateOfChange) 
        { }
    }

    public sealed class QmTrainingTable : QmTraining
    {
        public readonly int ModuleCount;
        public readonly int OptionCount;
        public readonly int ItemMenuCount;
        /// <summary>
        /// The three counts come after the audit arguments and are assigned to their matching
        /// fields.
        /// </summary>
        public QmTrainingTable(Guid id, int? num, string name, bool @internal, Guid? filialId, string filialName,
            string userHasChanged, DateTime dateOfChange, int moduleCount, int optionCount, int itemMenuCount) :
            base(id, num, name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
            ModuleCount = moduleCount;
            OptionCount = optionCount;
            ItemMenuCount = itemMenuCount;
        }
    }

    public sealed class QmTrainingAdditionalMenu : QmChanged
    {
        public readonly string Name;
        public readonly Guid TrainingId;

        /// <summary>
        /// Only id and audit go to the base; Name and TrainingId are held here, and TrainingId is
        /// not checked against any training.
        /// </summary>
        public QmTrainingAdditionalMenu(
            Guid id,
            string name,
            Guid trainingId,
            string userHasChanged,
            DateTime dateOfChange) : base(id, userHasChanged, dateOfChange)
        {
            Name = name;
            TrainingId = trainingId;
        }
    }

    public class QmTrainingGraph : QmBase
    {
        public readonly Guid TrainingSchemaId;
        public readonly string ActionName;
        public readonly int? Num;
        /// <summary>
        /// Num and ParentNum are nullable numbers, not ids; nothing here checks that a ParentNum
        /// matches the Num of another entry in the same schema.
        /// </summary>
        public readonly int? ParentNum;
        public readonly double? Penalty;
        public readonly string Comment;

        public QmTrainingGraph(Guid id, Guid trainingSchemaId, string actionName, int? num, int? parentNum,
            double? penalty, string comment) : base(id)
        {
            TrainingSchemaId = trainingSchemaId;
            ActionName = actionName;
            Num = num;
            ParentNum = parentNum;
            Penalty = penalty;
            Comment = comment;
        }
    }

    /// <summary>
    /// Keeps its own UserHasChanged and DateOfChange because QmTrainingGraph derives from QmBase
    /// and passes only the id up, so these audit values exist only on this subclass.
    /// </summary>
    public sealed class QmTrainingGraphElement : QmTrainingGraph
    {
        public readonly string ElementName;
        public readonly SchemaElementType ElementType;
        public readonly string UserHasChanged;
        public readonly DateTime DateOfChange;

        public QmTrainingGraphElement(Guid id, Guid trainingSchemaId, string elementName, SchemaElementType elementType,
            string actionName, int? num, int? parentNum, double? penalty, string comment,
            string userHasChanged, DateTime dateOfChange) : base(id, trainingSchemaId, actionName, num, 
            parentNum, penalty, comment)
        {
            ElementType = elementType;
            ElementName = elementName;
            UserHasChanged = userHasChanged;
            DateOfChange = dateOfChange;
        }
    }
}
