/*
 * Mutable theme of a test protocol linked by ProtocolId; the constructor taking a Guid sets only
 * ProtocolId and calls BaseDto's parameterless constructor.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Тема протокола тестирования
/// </summary>
public sealed class ProtocolThemeDto : BaseDto
{
    public Guid ProtocolId { get; set; }

    public int? Num { get; set; }

    public string Name { get; set; }

    public ComponentType ComponentType { get; set; }

    public DateTime? StartTestingDate { get; set; }

    public Guid? OptionOriginId { get; set; }

    public ProtocolThemeDto()
    {
    }

    public ProtocolThemeDto(Guid protocolId)
    {
        ProtocolId = protocolId;
    }
}
