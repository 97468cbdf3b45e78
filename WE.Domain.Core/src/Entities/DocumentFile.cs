using System;
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities
{
    /// <summary>
    /// Файл документа.
    /// </summary>
    public sealed class DocumentFile : ReferenceEntity, IFile
    {
        /// <summary>
        /// Идентификатор документа.
        /// </summary>
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Документ.
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Данные файла.
        /// </summary>
        public byte[] FileData { get; set; }

        /// <summary>
        /// Расширение файла.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// Идентификатор источника во внешней системе.
        /// </summary>
        public Guid? DebFileId { get; set; }

        /// <summary>
        /// Инициализирует объект <see cref="DocumentFile"/>.
        /// </summary>
        public DocumentFile()
        {
        }

        /// <summary>
        /// Инициализирует объект <see cref="DocumentFile"/>.
        /// </summary>
        /// <param name="num">Порядковый номер.</param>
        /// <param name="name">Имя файла.</param>
        /// <param name="documentId">Идентификатор документа.</param>
        /// <param name="fileData">Данные файла.</param>
        /// <param name="fileExtension">Расширение файла.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public DocumentFile(
            int? num,
            string name,
            Guid documentId,
            byte[] fileData,
            string fileExtension,
            string userHasChanged) : base(num, name, userHasChanged)
        {
            // The file content is held in memory as a byte array and shared with the caller.
            DocumentId = documentId;
            FileData = fileData;
            FileExtension = fileExtension;
        }

        /// <summary>
        /// Обновить данные файла.
        /// </summary>
        /// <param name="fileData">Данные файла.</param>
        /// <param name="userHasChanged">Пользователь, внесший последние изменения.</param>
        public void UpdateFileData(
            byte[] fileData,
            string userHasChanged)
        {
            // Only the file content is replaced. The name, extension and DebFileId stay as they
            // were.
            FileData = fileData;

            // The base update stamps the change with the user who made it.
            Update(userHasChanged);
        }
    }
}
