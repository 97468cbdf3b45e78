/*
 * Report row for a document whose questions are due for update, flattening department curators
 * into two text fields at construction.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmDocumentWithQuestionOnUpdateReport : QmBase
    {
        public readonly int? Num;
        public readonly string Name;
        public readonly string SectionName;
        public readonly DateTime? QuestionsOnUpdating;
        public readonly string Departments;
        public readonly string CuratorEmails;

        public QmDocumentWithQuestionOnUpdateReport(Guid id, int? num, string name, string sectionName,
            DateTime? questionsOnUpdating, IReadOnlyList<KeyValuePair<string, IReadOnlyList<string>>> curators) : base(id)
        {
            Num = num;
            Name = name;
            SectionName = sectionName;
            QuestionsOnUpdating = questionsOnUpdating;

            // Appends each department key, and each of its e-mails, followed by ", ". For example,
            // curators {D1: [a, b], D2: [c]} give Departments "D1, D2, " and CuratorEmails "a, b,
            // c, ". With no curators both fields stay null, and a null list throws on enumeration.
            foreach (KeyValuePair<string, IReadOnlyList<string>> dep in curators)
            {
                Departments += dep.Key + ", ";
                foreach (string mail in dep.Value)
                {
                    CuratorEmails += mail + ", ";
                }
            }
        }
    }
}
