/*
 * Pairs an id with a document name and a version number; both can still be set after construction.
 */
using System;
using WE.Domain.Core.Interfaces;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class DebDocumentDto : BaseDto, INamed
{
    public string Name { get; set; }
    public int Version { get; set; }

    public DebDocumentDto(Guid id, string name, int version) : base(id)
    {
        Name = name;
        Version = version;
    }
}
