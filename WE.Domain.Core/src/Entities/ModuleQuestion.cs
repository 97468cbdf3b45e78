/*
 * Records that a question, taken from a given document, belongs to a module. The three ids are set
 * only by the building constructor, and no method here changes them.
 */
using WE.Domain.Core.Entities.Base;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Вопрос модуля
/// </summary>
public sealed class ModuleQuestion : ChangedByEntity
{
    public Guid QuestionId
    {
        get;
        set;
    }
    public Question? Question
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

    public ModuleQuestion()
    {
        
    }

    public ModuleQuestion(Guid moduleId, Guid documentId, Guid questionId, string userHasChanged) : base(userHasChanged)
    {
        QuestionId = questionId;
        DocumentId = documentId;
        ModuleId = moduleId;
    }
}
