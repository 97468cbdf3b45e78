/*
 * Stores one named variable of a programmable task variant, with its value, its description and
 * whether it is shown in a table. The acting user goes to the ChangedByEntity base.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Переменная программируемой задачи
/// </summary>
// ReSharper disable once InconsistentNaming
public sealed class ProgrammableVariable : ChangedByEntity, INamed
{
    public string? Name
    {
        get;
        set;
    }
    public string? Value
    {
        get;
        set;
    }
    public string? Description
    {
        get;
        set;
    }
    public bool ShowInTable
    {
        get;
        set;
    }

    public Guid ProgrammableOptionId
    {
        get;
        set;
    }

    public ProgrammableOption? ProgrammableOption
    {
        get;
        set;
    }

    public ProgrammableVariable()
    {
    }

    public ProgrammableVariable(string? name, string? value, string? description, bool showInTable,
        Guid programmableOptionId, string userHasChanged) : base(userHasChanged)
    {
        Name = name;
        Value = value;
        Description = description;
        ShowInTable = showInTable;
        ProgrammableOptionId = programmableOptionId;
    }

    /// <summary>
    /// Every descriptive field, Name included, is replaced and may be set to null. The owning
    /// option id is not a parameter, so this method cannot move a variable to another option.
    /// </summary>
    public void Update(string? name, string? value, string? description, bool showInTable, string userHasChanged)
    {
        Name = name;
        Value = value;
        Description = description;
        ShowInTable = showInTable;
        base.Update(userHasChanged);
    }
}
