/*
 * Holds one variant of a sequence-building task: its number, allowable penalty, maximum score, the
 * test item to start from, an optional document file and the graphs that define its scenarios. The
 * constructor and the full Update store a file only when both data and extension are non-empty.
 * Otherwise any existing file is kept, and DeleteFile is the method that clears it.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Вариант задачи построения последовательности
    /// </summary>
    public sealed class SequenceOption : ChangedByEntity, INumbered, IFile
    {
        public int? Num { get; set; }

        public double AllowablePenalty { get; set; }

        public double MaximumScore { get; set; }

        public Guid? FirstTestItemId { get; set; }

        /// <summary>
        /// Документ варианта
        /// </summary>
        public byte[] FileData { get; set; }

        /// <summary>
        /// Расширения документов
        /// </summary>
        public string FileExtension { get; set; }

        public Guid SequenceTaskId { get; set; }

        public SequenceTask SequenceTask { get; set; }

        public ICollection<SequenceGraph> Graphs { get; set; } = new List<SequenceGraph>();

        public SequenceOption()
        {
        }

        public SequenceOption(int? num, double allowablePenalty, double maximumScore, Guid sequenceTaskId, Guid? firstTestItemId, byte[] fileData, string fileExtension, string userHasChanged)
            : base(userHasChanged)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            SequenceTaskId = sequenceTaskId;
            FirstTestItemId = firstTestItemId;
            MaximumScore = maximumScore;

            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }
        }

        /// <summary>
        /// Changes only MaximumScore. Unlike the other methods here, it takes no editor name and
        /// calls no base Update.
        /// </summary>
        public void Update(double maximumScore)
        {
            MaximumScore = maximumScore;
        }

        /// <summary>
        /// MaximumScore is not a parameter here; it changes only through the one-argument Update.
        /// </summary>
        public void Update(int? num, double allowablePenalty, Guid? firstTestItemId, byte[] fileData, string fileExtension, string userHasChanged)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            FirstTestItemId = firstTestItemId;

            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }

            Update(userHasChanged);
        }

        /// <summary>
        /// Nulls data and extension together, then records the editor.
        /// </summary>
        public void DeleteFile(string userHasChanged)
        {
            FileData = null;
            FileExtension = null;

            Update(userHasChanged);
        }
    }
}
