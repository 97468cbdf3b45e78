/*
 * Joins a module to a document and holds per-link test settings: an optional group label, an item
 * count and two flags. Every building constructor ends up in the three-argument one, which turns
 * both flags on. The six-argument constructor then overwrites them with the caller's values. Each
 * mutator changes only its own fields and passes the acting user to the base Update.
 */
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Документ модуля
/// </summary>
public sealed class ModuleDocument : ChangedByEntity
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
    public Guid DocumentId
    {
        get;
        set;
    }
    public Document? Document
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

    /// <summary>
    /// Разрешить пробный ответ на вопрос
    /// </summary>
    public bool AllowTrialQuestion
    {
        get;
        set;
    }
    
    /// <summary>
    /// Запрет чтения части документа до тестирования
    /// </summary>
    public bool StudyDocParts
    {
        get;
        set;
    }

    /// <summary>
    /// Unlike the other constructors, this one leaves AllowTrialQuestion and StudyDocParts false.
    /// </summary>
    public ModuleDocument()
    {
        
    }
    
    public ModuleDocument(Guid moduleId, Guid documentId, string? grp, int itemInTest, bool allowTrialQuestion, bool studyDocParts,
        string userHasChanged) : this(moduleId, documentId, userHasChanged)
    {
        Grp = grp;
        ItemInTest = itemInTest;
        AllowTrialQuestion = allowTrialQuestion;
        StudyDocParts = studyDocParts;
    }

    /// <summary>
    /// Both flags stay true from the chained constructor, and Grp stays null.
    /// </summary>
    public ModuleDocument(Guid moduleId, Guid documentId, int itemInTest, string userHasChanged) : this(
        moduleId, documentId, userHasChanged)
    {
        ItemInTest = itemInTest;
    }

    public ModuleDocument(Guid moduleId, Guid documentId, string userHasChanged) : base(userHasChanged)
    {
        ModuleId = moduleId;
        DocumentId = documentId;
        AllowTrialQuestion = true;
        StudyDocParts = true;
    }
    
    /// <summary>
    /// Only the count changes here; Grp keeps its current value.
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
    /// Setting a group resets ItemInTest to 0, just as RemoveGrp does. A count given for one group
    /// never carries over to another, so the new group needs its count set again through Update.
    /// </summary>
    public void SetGrp(string grp, string userHasChanged)
    {
        Grp = grp;
        ItemInTest = 0;
        base.Update(userHasChanged);
    }

    public void SetAllowTrialQuestion(bool allowTrialQuestion, string userHasChanged)
    {
        AllowTrialQuestion = allowTrialQuestion;
        base.Update(userHasChanged);
    }

    public void SetStudyDocParts(bool studyDocParts, string userHasChanged)
    {
        StudyDocParts = studyDocParts;
        base.Update(userHasChanged);
    }
}
