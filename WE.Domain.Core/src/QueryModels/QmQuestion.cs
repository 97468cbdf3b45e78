/*
 * Read models for a test question. QmQuestion passes number, name, filial and change audit to
 * QmReferenceBranch, and keeps type, bookmark, hint flag, weight, linked document, section,
 * publisher and attachment extension itself. The table variant adds answer, ticket and module
 * counts; the extended variant adds answer options and optionally file bytes. QmQuestionReport is
 * a separate, lighter row with report answers. All fields are readonly and are set only in
 * constructors.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmQuestion : QmReferenceBranch
    {
        public readonly QuestionType QuestType;
        public readonly string BookMark;
        public readonly bool ShowHint;
        /// <summary>
        /// A plain double copied as given; no range is enforced here.
        /// </summary>
        public readonly double Weight;

        public readonly Guid? DocumentId;
        public readonly string DocumentName;
        public readonly Guid? SectionId;
        public readonly string SectionName;
        public readonly Guid? PublisherId;
        public readonly string PublisherName;

        public readonly string Extension;

        /// <summary>
        /// Filial id and name go to the base together with number, name and audit values;
        /// everything else is kept in this class.
        /// </summary>
        public QmQuestion(Guid id, int? num, string name, QuestionType questType, string bookMark,
            bool showHint, double weight, Guid? documentId, string documentName, Guid? sectionId,
            string sectionName, Guid? filialId, string filialName, Guid? publisherId, string publisherName,
            string extension, string userHasChanged, DateTime dateOfChange) : base(id, num,
            name, filialId, filialName, userHasChanged, dateOfChange)
        {
            QuestType = questType;
            BookMark = bookMark;
            ShowHint = showHint;
            Weight = weight;

            DocumentId = documentId;
            DocumentName = documentName;
            SectionId = sectionId;
            SectionName = sectionName;
            PublisherId = publisherId;
            PublisherName = publisherName;

            Extension = extension;
        }
    }

    /// <summary>
    /// Forwards fileExtension to the base Extension field; the three counts come last in the
    /// parameter list, after the audit fields.
    /// </summary>
    public sealed class QmQuestionTable : QmQuestion
    {
        public readonly int AnswerCount;
        public readonly int TicketCount;
        public readonly int ModuleCount;

        public QmQuestionTable(Guid id, int? num, string name,QuestionType questType, string bookMark,
            bool showHint, double weight, Guid? documentId, string documentName, Guid? sectionId,
            string sectionName, Guid? filialId, string filialName, 
            Guid? publisherId, string publisherName, string fileExtension, string userHasChanged, DateTime dateOfChange,
            int answerCount, int ticketCount, int moduleCount) : base(id, num, name,
            questType, bookMark, showHint, weight, documentId, documentName, sectionId,
            sectionName, filialId, filialName, publisherId, publisherName, fileExtension,
            userHasChanged, dateOfChange)
        {
            AnswerCount = answerCount;
            TicketCount = ticketCount;
            ModuleCount = moduleCount;
        }
    }

    /// <summary>
    /// Of its two constructors, only the one taking fileData sets FileData. That constructor first
    /// delegates to the other one, which sets the base fields and Answers.
    /// </summary>
    public sealed class QmQuestionExtended : QmQuestion
    {
        public readonly byte[] FileData;
        public readonly IReadOnlyList<QmAnswer> Answers;

        public QmQuestionExtended(
            Guid id, int? num, string name, QuestionType questType, string bookMark, bool showHint,
            double weight, Guid? documentId, string documentName, Guid? sectionId, string sectionName,
            Guid? filialId, string filialName, Guid? publisherId, string publisherName, string extension, 
            byte[] fileData, string userHasChanged, DateTime dateOfChange, IReadOnlyList<QmAnswer> answers) :
            this(id, num, name, questType, bookMark, showHint, weight, documentId, documentName, sectionId,
                sectionName, filialId, filialName, publisherId, publisherName, extension,
                userHasChanged, dateOfChange, answers) 
        {
            // Runs after the chained constructor has set Answers and all base fields, so every
            // field is set once this assignment completes.
            FileData = fileData;
        }

        /// <summary>
        /// Used alone, this overload leaves FileData null; the answer list is kept by reference
        /// without copying.
        /// </summary>
        public QmQuestionExtended(Guid id, int? num, string name, QuestionType questType, string bookMark,
            bool showHint, double weight, Guid? documentId, string documentName, Guid? sectionId,
            string sectionName, Guid? filialId, string filialName, Guid? publisherId, string publisherName,
            string extension, string userHasChanged, DateTime dateOfChange, IReadOnlyList<QmAnswer> answers) :
            base(id, num, name, questType, bookMark, showHint,
                weight, documentId, documentName, sectionId, sectionName, filialId, filialName, publisherId,
                publisherName, extension, userHasChanged, dateOfChange)
        {
            Answers = answers;
        }
    }

    /// <summary>
    /// Derives straight from QmBase rather than QmQuestion, so it lacks weight, section, filial,
    /// extension and audit fields, and it takes PublisherId without a publisher name.
    /// </summary>
    public sealed class QmQuestionReport : QmBase
    {
        public readonly int? Num;
        public readonly string Name;
        public readonly string BookMark;
        public readonly QuestionType QuestType;
        public readonly bool ShowHint;
        public readonly Guid? DocumentId;
        public readonly string DocumentName;
        public readonly Guid? PublisherId;
        /// <summary>
        /// Typed as IEnumerable and stored as given; if a deferred query is passed, each
        /// enumeration runs it again.
        /// </summary>
        public readonly IEnumerable<QmAnswerReport> Answers;
        public QmQuestionReport(Guid id, int? num, string name, QuestionType questType, string bookMark, bool showHint,
            Guid? documentId, string documentName, Guid? publisherId, IEnumerable<QmAnswerReport> answers) : base(id)
        {
            Num = num;
            Name = name;
            QuestType = questType;
            BookMark = bookMark;
            ShowHint = showHint;
            Answers = answers;
            PublisherId = publisherId;
            DocumentId = documentId;
            DocumentName = documentName;
        }
    }
}
