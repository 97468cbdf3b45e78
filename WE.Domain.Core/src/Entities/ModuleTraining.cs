/*
 * Joins a module to a training with an optional group label and an item count. The constructors
 * set the ids first, and the longer one then adds the label and the count.
 */
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Обучения в режиме обучения
/// </summary>
public sealed class ModuleTraining : ChangedByEntity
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
    public Guid TrainingId
    {
        get;
        set;
    }
    public Training? Training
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

    public ModuleTraining()
    {
        
    }
    
    public ModuleTraining(Guid moduleId, Guid trainingId, string? grp, int itemInTest, string userHasChanged) : this(
        moduleId, trainingId, userHasChanged)
    {
        Grp = grp;
        ItemInTest = itemInTest;
    }

    public ModuleTraining(Guid moduleId, Guid trainingId, string userHasChanged) : base(userHasChanged)
    {
        ModuleId = moduleId;
        TrainingId = trainingId;
    }

    public void Update(int itemInTest, string userHasChanged)
    {
        ItemInTest = itemInTest;
        base.Update(userHasChanged);
    }

    /// <summary>
    /// RemoveGrp and SetGrp both reset ItemInTest to 0 before recording the acting user. Update, by
    /// contrast, changes only the count and keeps the group.
    /// </summary>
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
