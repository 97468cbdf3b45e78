/*
 * Records one programmable-task entry inside a protocol theme: its number, name, accumulated fine
 * and action kind. The constructor sets all of them at once.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Вопрос-ответ на программируемую задачу
/// </summary>
// ReSharper disable once InconsistentNaming
public sealed class ProtocolProgrammableTask : BaseEntity, INumbered, INamed
{
    public Guid ProtocolThemeId
    {
        get;
        set;
    }

    public ProtocolTheme? ProtocolTheme
    {
        get;
        set;
    }

    public int? Num
    {
        get;
        set;
    }

    public string? Name
    {
        get;
        set;
    }
    
    /// <summary>
    /// Накопительный штраф в минутах
    /// </summary>
    public double CurrentFine
    {
        get;
        set;
    }

    /// <summary>
    /// Вид действия
    /// </summary>
    public int ActionType
    {
        get;
        set;
    }

    public ProtocolProgrammableTask()
    {
    }

    /// <summary>
    /// ActionType is a bare int rather than an enum, and CurrentFine is stored exactly as given. No
    /// acting user is recorded, since the type derives from BaseEntity.
    /// </summary>
    public ProtocolProgrammableTask(Guid protocolThemeId, int? num, string? name, double currentFine, int actionType)
    {
        ProtocolThemeId = protocolThemeId;
        Num = num;
        Name = name;
        CurrentFine = currentFine;
        ActionType = actionType;
    }
}
