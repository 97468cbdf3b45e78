/*
 * Describes one variant of a programmable task: its number, allowable penalty, an optional
 * attached file and its variables. A file is stored only when both the data and the extension are
 * supplied. Once stored, the file survives later Updates that pass no file, and DeleteFile is the
 * only method here that clears it.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Вариант выполнения программируемой задачи
/// </summary>
// ReSharper disable once InconsistentNaming
public class ProgrammableOption : ChangedByEntity, INumbered, IFile
{
    public int? Num
    {
        get;
        set;
    }
    public double AllowablePenalty
    {
        get;
        set;
    }
    public byte[]? FileData
    {
        get;
        set;
    }
    public string? FileExtension
    {
        get;
        set;
    }

    public Guid ProgrammableTaskId
    {
        get;
        set;
    }

    public ProgrammableTask? ProgrammableTask
    {
        get;
        set;
    }

    public ICollection<ProgrammableVariable> Variables
    {
        get;
        set;
    } = new List<ProgrammableVariable>();

    public ProgrammableOption()
    {
        
    }
    
    public ProgrammableOption(int? num, double allowablePenalty, Guid programmableTaskId, byte[] fileData,
        string fileExtension, string userHasChanged) : base(userHasChanged)
    {
        Num = num;
        AllowablePenalty = allowablePenalty;
        ProgrammableTaskId = programmableTaskId;
        // The data must be non-null and non-empty, and the extension non-empty. Otherwise FileData
        // and FileExtension stay null. For example, an empty array with the extension "pdf" stores
        // nothing.
        if (fileData is not null && fileData.Length > 0 && !String.IsNullOrEmpty(fileExtension))
        {
            FileData = fileData;
            FileExtension = fileExtension;
        }
    }

    public void Update(int? num, double allowablePenalty, byte[] fileData,
        string fileExtension, string userHasChanged)
    {
        Num = num;
        AllowablePenalty = allowablePenalty;
        // If this test fails, the old file is kept rather than cleared, so an Update without a
        // file does not lose the attachment.
        if (fileData is not null && fileData.Length > 0 && !String.IsNullOrEmpty(fileExtension))
        {
            FileData = fileData;
            FileExtension = fileExtension;
        }
        base.Update(userHasChanged);
    }
    
    public void DeleteFile(string userHasChanged)
    {
        FileData = null;
        FileExtension = null;
        base.Update(userHasChanged);
    }
}
