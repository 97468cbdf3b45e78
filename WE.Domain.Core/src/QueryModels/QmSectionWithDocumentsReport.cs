/*
 * Report row for a section and the documents under it, each reduced to number, name and question
 * count; it derives from no base and keeps its own Id.
 */
using System;
using System.Collections.Generic;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmSectionWithDocumentsReport
    {
        public readonly Guid Id;
        public readonly int? Num;
        public readonly string Name;
        public readonly Guid? ParentId;
        /// <summary>
        /// QmDocument here resolves to the nested class below, not to the QmDocument read model in
        /// the same namespace, because nested types take precedence in name lookup.
        /// </summary>
        public readonly IReadOnlyList<QmDocument> Documents;

        public QmSectionWithDocumentsReport(Guid id, int? num, string name, Guid? parentId, IReadOnlyList<QmDocument> documents)
        {
            Id = id;
            Num = num;
            Name = name;
            ParentId = parentId;
            Documents = documents;
        }

        public sealed class QmDocument
        {
            public readonly int? Num;
            public readonly string Name;
            public readonly int QuestCount;

            public QmDocument(int? num, string name, int questCount)
            {
                Num = num;
                Name = name;
                QuestCount = questCount;
            }
        }
    }
}
