/*
 * Holds one variant of a device trainer with its number, AllowablePenalty, NotScriptedPenalty, an
 * optional document file, the scenario graphs and the schema element states for this variant. A
 * file is stored only when data and extension are both non-empty. An Update with no new file
 * therefore keeps the old one, and only DeleteFile clears it.
 */
using System;
using System.Collections.Generic;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Вариант устройства тренажера
    /// </summary>
    public sealed class TrainingOption : ChangedByEntity, INumbered, IFile
    {
        public int? Num { get; set; }

        public double AllowablePenalty { get; set; }

        public double NotScriptedPenalty { get; set; }

        /// <summary>
        /// Документ варианта
        /// </summary>
        public byte[] FileData { get; set; }

        /// <summary>
        /// Расширения документов
        /// </summary>
        public string FileExtension { get; set; }

        public Guid TrainingId { get; set; }

        public Training Training { get; set; }

        public ICollection<TrainingGraph> Graphs { get; set; } = new List<TrainingGraph>();

        public ICollection<TrainingSchemaState> SchemaStates { get; set; } = new List<TrainingSchemaState>();

        public TrainingOption()
        {
        }

        public TrainingOption(int? num, double allowablePenalty, double notScriptedPenalty, Guid trainingId, byte[] fileData, string fileExtension, string userHasChanged)
            : base (userHasChanged)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            NotScriptedPenalty = notScriptedPenalty;
            TrainingId = trainingId;

            // An empty byte array counts as no file: new byte[0] with an extension set leaves
            // FileData null.
            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }
        }

        /// <summary>
        /// TrainingId is not a parameter, so an option stays with the trainer it was created for.
        /// </summary>
        public void Update(int? num, double allowablePenalty, double notScriptedPenalty, byte[] fileData, string fileExtension, string userHasChanged)
        {
            Num = num;
            AllowablePenalty = allowablePenalty;
            NotScriptedPenalty = notScriptedPenalty;

            if (fileData != null && fileData.Length > 0 && !string.IsNullOrEmpty(fileExtension))
            {
                FileData = fileData;
                FileExtension = fileExtension;
            }

            Update(userHasChanged);
        }

        /// <summary>
        /// Clears both file fields at once, then records the editor.
        /// </summary>
        public void DeleteFile(string userHasChanged)
        {
            FileData = null;
            FileExtension = null;

            Update(userHasChanged);
        }
    }
}
