/*
 * Read models for a section that can sit under a parent section. QmSection keeps parent id and
 * name plus an internal flag over the branch base, and QmSectionTable adds document and question
 * counts.
 */
using WE.Domain.Core.QueryModels.Base;
using System;

namespace WE.Domain.Core.QueryModels
{
    public class QmSection : QmReferenceBranch
    {
        public readonly Guid? ParentId;
        public readonly string ParentName;
        public readonly bool Internal;
        /// <summary>
        /// ParentId and ParentName are stored independently; nothing ties the name to the id or
        /// requires either to be set.
        /// </summary>
        public QmSection(Guid id, int? num, string name, Guid? parentId, string parentName, bool @internal,
            Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange) :
            base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
        {
            ParentId = parentId;
            Internal = @internal;
            ParentName = parentName;
        }
    }

    public sealed class QmSectionTable : QmSection
    {
        public readonly int DocCount;
        public readonly int QuestCount;
        /// <summary>
        /// The two counts follow the audit arguments at the end of the parameter list.
        /// </summary>
        public QmSectionTable(Guid id, int? num, string name, Guid? parentId, string parentName, bool @internal,
            Guid? filialId, string filialName, string userHasChanged, DateTime dateOfChange, int docCount, int questCount) : base(id, num,
            name, parentId, parentName, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
            DocCount = docCount;
            QuestCount = questCount;
        }
    }
}
