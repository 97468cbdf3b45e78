/*
 * Holds a programmable task with its algorithm text, internal flag, variants and module links. The
 * two Update overloads split the work. One rewrites number, name, filial and the flag; the other
 * rewrites only Algorithm. Neither clears what the other sets.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Программируемая задача
/// </summary>
// ReSharper disable once InconsistentNaming
public sealed class ProgrammableTask : DataAreaEntity, IInternal
{
    public string? Algorithm
    {
        get;
        set;
    }
    public bool Internal
    {
        get;
        set;
    }

    public ICollection<ProgrammableOption> Options
    {
        get;
        set;
    } = new List<ProgrammableOption>();

    public ICollection<ModuleProgrammableTask> Modules
    {
        get;
        set;
    } = new List<ModuleProgrammableTask>();

    public ProgrammableTask()
    {
    }

    public ProgrammableTask(int? num, string name, bool isInternal, Guid? filialId, string userHasChanged) : base(num,
        name, filialId, userHasChanged)
    {
        Internal = isInternal;
    }

    /// <summary>
    /// Chains to the shorter constructor for the shared fields and then sets Algorithm, which may
    /// be null.
    /// </summary>
    public ProgrammableTask(int? num, string name, bool isInternal, Guid? filialId, string? algorithm,
        string userHasChanged) : this(num, name, isInternal, filialId, userHasChanged)
    {
        Algorithm = algorithm;
    }

    public void Update(int? num, string name, bool isInternal, Guid? filialId, string userHasChanged)
    {
        Internal = isInternal;
        base.Update(num, name, filialId, userHasChanged);
    }

    public void Update(string? algorithm, string userHasChanged)
    {
        Algorithm = algorithm;
        base.Update(userHasChanged);
    }
}
