/*
 * Joins a module to a sequence task with an optional group label and an item count. The
 * three-argument constructor fills only the ids. The five-argument one chains to it and then adds
 * Grp and ItemInTest.
 */
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Компонент модуля (Последовательность действий)
/// </summary>
public sealed class ModuleSequenceTask : ChangedByEntity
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
    public Guid SequenceTaskId
    {
        get;
        set;
    }
    public SequenceTask? SequenceTask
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

    public ModuleSequenceTask()
    {
        
    }
    
    public ModuleSequenceTask(Guid moduleId, Guid sequenceTaskId, string? grp, int itemInTest, string userHasChanged) : this(
        moduleId, sequenceTaskId, userHasChanged)
    {
        Grp = grp;
        ItemInTest = itemInTest;
    }

    public ModuleSequenceTask(Guid moduleId, Guid sequenceTaskId, string userHasChanged) : base(userHasChanged)
    {
        ModuleId = moduleId;
        SequenceTaskId = sequenceTaskId;
    }

    /// <summary>
    /// Changes only the count and keeps the current group.
    /// </summary>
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
    
    /// <summary>
    /// Assigning a group zeroes ItemInTest, as removing one does, so the count must be set again
    /// through Update for the new group.
    /// </summary>
    public void SetGrp(string grp, string userHasChanged)
    {
        Grp = grp;
        ItemInTest = 0;
        base.Update(userHasChanged);
    }
}
