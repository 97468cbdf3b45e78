/*
 * Stores one step of a sequence scenario inside a protocol theme, with its number, name and step
 * type. The possible answers for the step go into SequenceAnswers, which starts as an empty list.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Пункт сценария выполнения компонента Последовательность действий протокола
/// </summary>
public sealed class ProtocolSequenceItem : BaseEntity, INumbered, INamed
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
    public SequenceTestItemType TestItemType
    {
        get;
        set;
    }

    public ICollection<ProtocolSequenceAnswer> SequenceAnswers
    {
        get;
        set;
    } = new List<ProtocolSequenceAnswer>();

    public ProtocolSequenceItem()
    {
    }

    /// <summary>
    /// No acting user is recorded, since the type derives from BaseEntity. The step's answers are
    /// added separately after construction.
    /// </summary>
    public ProtocolSequenceItem(Guid protocolThemeId, int? num, string? name, SequenceTestItemType testItemType)
    {
        ProtocolThemeId = protocolThemeId;
        Num = num;
        Name = name;
        TestItemType = testItemType;
    }
}
