/*
 * Models a test question with its type, bookmark, hint flag, weight, optional linked document and
 * optional attached file, plus its answers and the modules and tickets that use it. The
 * constructor that takes file arguments first runs the plain constructor and then attaches the
 * file. Both Update overloads change their own fields and then pass num, name and the editor to
 * the base Update. Within these methods a file is replaced only when new, non-empty data arrives,
 * and DeleteFile is the only method that clears it.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Вопрос
    /// </summary>
    public sealed class Question : DataAreaEntity, IFile, IAsopId<int?>
    {
        public QuestionType QuestType { get; set; }

        public string BookMark { get; set; }

        public byte[] FileData { get; set; }

        public string FileExtension { get; set; }

        public bool ShowHint { get; set; }

        public double Weight { get; set; }

        public Guid? DocumentId { get; set; }

        public Document Document { get; set; }

        public ICollection<Answer> Answers { get; set; } = new List<Answer>();

        public ICollection<ModuleQuestion> Modules { get; set; } = new List<ModuleQuestion>();

        /// <summary>
        /// Билеты, в которых содержится вопрос
        /// </summary>
        public ICollection<TicketQuestion> Tickets { get; set; } = new List<TicketQuestion>();

        /// <summary>
        /// Id Асоп
        /// </summary>
        public int? AsopId { get; set; }

        public Question()
        {
        }

        public Question(int? num, string name, QuestionType questType, string bookMark, bool showHint, double weight,
            Guid? documentId, Guid? filialId, byte[] fileData, string fileExtension, string userHasChanged) 
            : this(num, name, questType, bookMark, showHint, weight, documentId, filialId, userHasChanged)
        {
            // Both data and extension must be non-empty. With data but no extension, or with an
            // empty array, the file fields stay null.
            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }
        }

        public Question(int? num, string name, QuestionType questType, string bookMark, bool showHint, double weight,
            Guid? documentId, Guid? filialId, string userHasChanged)
            : base(num, name, filialId, userHasChanged)
        {
            BookMark = bookMark;
            ShowHint = showHint;

            // Weights outside (0, 100] fall back to 1: 0 or -5 become 1 and 150 becomes 1, while
            // 0.5 and 100 are kept.
            if (weight <= 0 || weight > 100)
            {
                weight = 1;
            }

            Weight = weight;

            QuestType = questType;
            DocumentId = documentId;
        }

        public void Update(int? num, string name, QuestionType questType, string bookMark,
            bool showHint, double weight, byte[] fileData, string fileExtension, string userHasChanged)
        {
            BookMark = bookMark;
            ShowHint = showHint;

            if (weight <= 0 || weight > 100)
            {
                weight = 1;
            }

            Weight = weight;

            QuestType = questType;

            // Passing null or empty data keeps the stored file, so an edit without a new upload
            // does not remove the attachment.
            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }

            Update(num, name, userHasChanged);
        }

        /// <summary>
        /// Works like the other overload but leaves Weight unchanged, since no weight is passed in.
        /// </summary>
        public void Update(int? num, string name, QuestionType questType, string bookMark,
            bool showHint, byte[] fileData, string fileExtension, string userHasChanged)
        {
            BookMark = bookMark;
            ShowHint = showHint;
            QuestType = questType;

            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }

            Update(num, name, userHasChanged);
        }

        /// <summary>
        /// Clears both file fields together so the extension is not left behind without data, then
        /// records the editor through the base Update.
        /// </summary>
        public void DeleteFile(string userHasChanged)
        {
            FileData = null;
            FileExtension = null;

            Update(userHasChanged);
        }
    }
}
