/*
 * Read models for a document, filled once through constructors into readonly fields. QmDocument
 * passes identity, number, name, internal flag, filial and change audit to QmUnit, and keeps
 * section, publication, question planning and linked deb data itself. QmDocumentTable extends it
 * with list counts for a table view. The department list and the main file are held by reference
 * exactly as given.
 */
using WE.Domain.Core.QueryModels.Base;
using System;
using System.Collections.Generic;

namespace WE.Domain.Core.QueryModels
{
    public class QmDocument : QmUnit
    {
        public readonly Guid? SectionId;
        public readonly string SectionName;

        public readonly DateTime? DateOfPublication;
        public readonly DateTime? ValidByDate;
        public readonly string ApprovedBy;
        public readonly string Note;


        public readonly int? QuestionsPlan;
        public readonly DateTime? QuestionsOnUpdating;

        public readonly Guid? DebId;
        public readonly string DebName;
        public readonly int? DebVersion;
        /// <summary>
        /// Held as the list passed in; the constructor neither copies nor checks it, so a null
        /// argument stays null.
        /// </summary>
        public readonly IReadOnlyList<QmName> Departments;

        /// <summary>
        /// Stores whatever file object it receives, including null; no check ties its DocumentId to
        /// this document's id.
        /// </summary>
        public readonly QmDocumentFile MainFile;

        public QmDocument(
            Guid id, int? num, string name, bool @internal, Guid? sectionId, string sectionName,
            Guid? filialId, string filialName, DateTime? dateOfPublication, DateTime? validByDate,string approvedBy, 
            string note, int? questionsPlan, DateTime? questionsOnUpdating, Guid? debId, string debName, int? debVersion,
            IReadOnlyList<QmName> departments, QmDocumentFile mainFile, string userHasChanged, DateTime dateOfChange) : base(id, num,
            name, @internal, filialId, filialName, userHasChanged, dateOfChange)
        {
            SectionId = sectionId;
            SectionName = sectionName;
            DateOfPublication = dateOfPublication;
            ValidByDate = validByDate;
            ApprovedBy = approvedBy;
            Note = note;
            QuestionsPlan = questionsPlan;
            QuestionsOnUpdating = questionsOnUpdating;
            DebId = debId;
            DebName = debName;
            DebVersion = debVersion;
            Departments = departments;
            MainFile = mainFile;

        }
    }

    /// <summary>
    /// Table row variant that keeps everything QmDocument holds, plus question and module counts
    /// and the deb change date.
    /// </summary>
    public sealed class QmDocumentTable : QmDocument
    {
        public readonly int QuestCount;
        public readonly int ModuleCount;
        public readonly DateTime? DateChangeDeb;

        /// <summary>
        /// Takes dateChangeDeb right after debVersion, a position QmDocument's constructor does not
        /// have; the date is kept only in this class and is not forwarded to the base.
        /// </summary>
        public QmDocumentTable(Guid id, int? num, string name, bool @internal, Guid? sectionId,
            string sectionName, Guid? filialId, string filialName, DateTime? dateOfPublication, DateTime? validByDate,
            string approvedBy, string note, int? questionsPlan, DateTime? questionsOnUpdating, Guid? debId, string debName,
            int? debVersion, DateTime? dateChangeDeb, IReadOnlyList<QmName> departments, QmDocumentFile mainFile,
            int questCount, int moduleCount, string userHasChanged, DateTime dateOfChange) : base(id, num, name, @internal,
            sectionId, sectionName, filialId, filialName, dateOfPublication, validByDate, approvedBy, note, questionsPlan,
            questionsOnUpdating, debId, debName, debVersion, departments, mainFile, userHasChanged, dateOfChange)
        {
            QuestCount = questCount;
            ModuleCount = moduleCount;
            DateChangeDeb = dateChangeDeb;
        }
    }
}
