/*
 * Joins a module to a programmable task with an optional group label and an item count. The
 * three-argument constructor sets only the two ids, leaving Grp null and ItemInTest 0. The longer
 * constructor chains to it and then fills both. Update changes the count alone. SetGrp and
 * RemoveGrp change the label and reset the count to 0, and every mutator passes the acting user to
 * the base Update.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Модули со вопросами программируемой задачи
/// </summary>
public sealed class ModuleProgrammableTask : ChangedByEntity
{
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
    public string? Grp
    {
        get;
        set;
    }
    public int ItemInTest
    {
        get;
        set;
    }

    public ModuleProgrammableTask()
    {
        
    }
    
    public ModuleProgrammableTask(Guid moduleId, Guid programmableTaskId, string? grp, int itemInTest, string userHasChanged) : this(
        moduleId, programmableTaskId, userHasChanged)
    {
        Grp = grp;
        ItemInTest = itemInTest;
    }

    public ModuleProgrammableTask(Guid moduleId, Guid programmableTaskId, string userHasChanged) : base(userHasChanged)
    {
        ModuleId = moduleId;
        ProgrammableTaskId = programmableTaskId;
    }

    public void Update(int itemInTest, string userHasChanged)
    {
        ItemInTest = itemInTest;
        base.Update(userHasChanged);
    }

    public void RemoveGrp(string userHasChanged)
    {
        Grp = null;
        ItemInTest = 0;
        base.Update(userHasChanged);
    }
    
    public void SetGrp(string grp, string userHasChanged)
    {
        Grp = grp;
        ItemInTest = 0;
        base.Update(userHasChanged);
    }
}
