/*
 * Holds a stored file with its metadata id, number, name, type, raw content and version.
 */
using System;
using WE.Domain.Core.Interfaces;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public class DebFileDto : BaseDto, INamed, INumbered
{
    public Guid MetaDataId { get; set; }
    public int? Num { get; set; }
    public string Name { get; set; }
    public string FileType { get; set; }
    public byte[] FileContent { get; set; }
    public int Version { get; set; }

    public DebFileDto() { }

    /// <summary>
    /// Sets Id directly instead of chaining to base(id); the int num is widened into the nullable
    /// Num.
    /// </summary>
    public DebFileDto(Guid id, Guid metaDataId, int num, string name, string fileType, byte[] fileContent, int version)
    {
        Id = id;
        MetaDataId = metaDataId;
        Num = num;
        Name = name;
        FileType = fileType;
        FileContent = fileContent;
        Version = version;
    }
}
