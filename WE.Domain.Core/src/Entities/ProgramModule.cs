/*
 * Places a module inside a program with an optional sequence number and marks whether the program
 * owns it. The acting user goes to the ChangedByEntity base.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Модуль программы
/// </summary>
public sealed class ProgramModule : ChangedByEntity, INumbered
{
    public Guid ProgramId
    {
        get;
        set;
    }
    public Program? Program
    {
        get;
        set;
    }
    public Guid ModuleId
    {
        get;
        set;
    }
    public Module? Module
    {
        get;
        set;
    }

    /// <summary>
    /// Модуль, принадлежащий программе
    /// </summary>
    public bool Owner
    {
        get;
        set;
    }
    
    /// <summary>
    /// Порядковый номер в программе
    /// </summary>
    public int? Num
    {
        get;
        set;
    }

    public ProgramModule()
    { }

    public ProgramModule(Guid programId, Guid moduleId, bool owner, int? num, string userHasChanged) : base(userHasChanged)
    {
        ProgramId = programId;
        ModuleId = moduleId;
        Num = num;
        Owner = owner;
    }

    /// <summary>
    /// Only Num changes through this method; ProgramId, ModuleId and Owner keep their construction
    /// values. Num is nullable, so passing null leaves the module without a number rather than
    /// numbering it 0.
    /// </summary>
    public void Update(int? num, string userHasChanged)
    {
        Num = num;
        base.Update(userHasChanged);
    }
}
