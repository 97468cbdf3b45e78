/*
 * Describes a file attached to a document, optionally with its bytes. Every constructor chains
 * down to the one that sets DocumentId and Extension and passes the reference fields to
 * ReferenceDto. No constructor sets DocumentName or FilialId.
 */
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class DocumentFileDto : ReferenceDto
{
    public DocumentFileDto()
    {
    }

    public DocumentFileDto(Guid id, int? num, string name, Guid documentId, string? extension, string userHasChanged, DateTime dateOfChange)
        : base(id, num, name, userHasChanged, dateOfChange)
    {
        DocumentId = documentId;
        Extension = extension;
    }

    public DocumentFileDto(Guid id, int? num, string name, Guid documentId, string? extension, byte[]? data, string userHasChanged, DateTime dateOfChange)
        : this(id, num, name, documentId, extension, userHasChanged, dateOfChange) =>
        Data = data;

    /// <summary>
    /// Used without a document: DocumentId is Guid.Empty, there is no editor name, and DateTime.Now
    /// is the change time.
    /// </summary>
    public DocumentFileDto(Guid id, int? num, string name, string? extension, byte[]? data)
        : this(id, num, name, Guid.Empty, extension, default, DateTime.Now) =>
        Data = data;

    /// <summary>
    /// Creates a fresh Guid id with no document, extension or data.
    /// </summary>
    public DocumentFileDto(int? num, string name)
        : this(Guid.NewGuid(), num, name, Guid.Empty, default, default, DateTime.Now)
    {
    }

    public Guid DocumentId { get; set; }

    public string DocumentName { get; set; }

    public Guid? FilialId { get; set; }

    public byte[]? Data { get; set; }

    public string? Extension { get; set; }
}
