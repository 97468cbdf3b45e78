/*
 * Holds file bytes with a name and an extension, and builds a timestamped file name the first time
 * it is requested.
 */
using System;
using WE.Common.Extensions;
using WE.Domain.Core.Interfaces;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

public sealed class FileDto : BaseDto, INamed
{
    private string _fullName;
    public string Name { get; set; }
    public byte[] Data { get; set; }
    public string Extension { get; set; }

    public string FullName
    {
        get
        {
            // FullName is built once and cached. The name, an underscore and the current time to
            // milliseconds go through ToFileName, and then the extension is appended. Later
            // changes to Name or Extension do not change it.
            if (string.IsNullOrEmpty(_fullName))
                _fullName = (Name + "_" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff")).ToFileName() + Extension;
            return _fullName;
        }
    }

    public FileDto()
    {
    }

    public FileDto(Guid id, string name, string extension) : base(id)
    {
        Name = name;
        Extension = extension;
    }

    public FileDto(Guid id, string name, string extension, byte[] data) : this(id, name, extension)
    {
        Data = data;
    }

    public FileDto(string name, string extension, byte[] data) : this(Guid.Empty, name, extension, data)
    {
    }
}
