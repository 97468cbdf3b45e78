/*
 * Theory component model with three ways to build it. The full constructor takes an explicit total
 * item count. The bookmark overload derives that count from the bookmark list and keeps only the
 * bookmark names. The short overload fills the base with nulls, false and zeros, and sets only the
 * trial, document-part, update-time and bookmark data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WE.Domain.Core.QueryModels
{
    public sealed class QmModuleTheoryComponent : QmModuleComponent
    {
        public readonly bool AllowTrialQuestion;
        public readonly bool StudyDocParts;
        public readonly string SectionName;
        public readonly int TotalQuestionCount;
        /// <summary>
        /// A mutable field, unlike the other members; the full constructor leaves it null.
        /// </summary>
        public IEnumerable<string> BookMarks;

        public QmModuleTheoryComponent(Guid id, Guid componentId, int? num, string name, bool @internal, string sectionName,
            DateTime? questionsOnUpdating, Guid? filialId, string filialName, string grp, int itemsInTest, int totalItemCount,
            bool allowTrialQuestion, bool studyDocParts, int totalQuestionCount, string userHasChanged, DateTime dateOfChange) : base(id, 
            componentId, num, name, @internal, filialId, filialName, grp, itemsInTest, totalItemCount, questionsOnUpdating, 
            userHasChanged, dateOfChange)
        {
            SectionName = sectionName;
            StudyDocParts = studyDocParts;
            TotalQuestionCount = totalQuestionCount;
            AllowTrialQuestion = allowTrialQuestion;
        }

        /// <summary>
        /// Passes bookMarks.Count() as the total item count, so three bookmarks give a
        /// totalItemCount of 3; a null bookMarks throws before any field is set.
        /// </summary>
        public QmModuleTheoryComponent(Guid id, Guid componentId, int? num, string name, bool @internal, string sectionName,
            DateTime? questionsOnUpdating, Guid? filialId, string filialName, string grp, int itemsInTest,
            IEnumerable<QmName> bookMarks, bool allowTrialQuestion, bool studyDocParts, int totalQuestionCount, 
            string userHasChanged, DateTime dateOfChange)
            : this(id, componentId, num, name, @internal, sectionName, questionsOnUpdating, filialId, filialName, grp, itemsInTest, bookMarks.Count(), allowTrialQuestion, studyDocParts, 
                  totalQuestionCount, userHasChanged, dateOfChange)
        {
            // Select is deferred, so each enumeration of BookMarks reads the source sequence again
            // and takes each entry's Name at that moment.
            BookMarks = bookMarks.Select(x => x.Name);
        }

        /// <summary>
        /// SectionName stays null and TotalQuestionCount stays 0. The base receives no number,
        /// name, filial, group or audit user, zero item counts, and default(DateTime) as the change
        /// date.
        /// </summary>
        public QmModuleTheoryComponent(Guid id, Guid componentId, bool allowTrialQuestion, bool studyDocParts, 
            DateTime? questionsOnUpdating, List<string> bookMarks)
            : base(id, componentId, null, null, false,  null, null, null, 0, 0, questionsOnUpdating, null, default)
        {
            AllowTrialQuestion = allowTrialQuestion;
            StudyDocParts = studyDocParts;
            BookMarks = bookMarks;
        }
    }
}
