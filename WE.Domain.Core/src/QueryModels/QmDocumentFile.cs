/*
 * Read model for a file attached to a document, built through three chained constructors that each
 * add fields. The shortest sets only the base reference data and the extension, the middle one
 * adds the owning document and filial, and the longest adds the file bytes.
 */
using System;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels
{
    public class QmDocumentFile : QmReference
    {
        public readonly Guid DocumentId;
        public readonly string DocumentName;
        public readonly Guid? FilialId;
        public readonly byte[] Data;
        public readonly string Extension;

        /// <summary>
        /// Data stays null when the object is built through this overload; only the overload with a
        /// data argument sets it.
        /// </summary>
        public QmDocumentFile(Guid id, int? num, string name, Guid documentId, string documentName, Guid? filialId,
            string extension, string userHasChanged, DateTime dateOfChange) :
            this(id, num, name, extension, userHasChanged, dateOfChange)
        {
            DocumentId = documentId;
            DocumentName = documentName;
            FilialId = filialId;
        }

        /// <summary>
        /// Used alone, this leaves DocumentId as Guid.Empty and DocumentName, FilialId and Data
        /// null.
        /// </summary>
        public QmDocumentFile(Guid id, int? num, string name, string extension, string userHasChanged, DateTime dateOfChange)
            : base(id, num, name, userHasChanged, dateOfChange)
        {
            Extension = extension;
        }

        public QmDocumentFile(Guid id, int? num, string name, Guid documentId, string documentName,
            Guid? filialId, byte[] data, string extension,
            string userHasChanged, DateTime dateOfChange) :
            this(id, num, name, documentId, documentName, filialId, extension, userHasChanged, dateOfChange)
        {
            Data = data;
        }
    }
}
