/*
 * Current item of a sequence test with its answer options; one constructor sets only the id, the
 * other also the name and item type, and Answers and TestTime are filled through setters.
 */
using WE.Domain.Core.Enums;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// Текущий элемент теста последовательности
/// </summary>
public sealed class ProtocolSequenceTestItemDto : BaseDto
{
    public string Name { get; set; }

    public SequenceTestItemType TestItemType { get; set; }

    public List<ProtocolSequenceAnswerDto> Answers { get; set; } = new();

    public string TestTime { get; set; }

    public ProtocolSequenceTestItemDto(Guid id) : base(id)
    {
    }

    public ProtocolSequenceTestItemDto(Guid id, string name, SequenceTestItemType testItemType) : base(id)
    {
        Name = name;
        TestItemType = testItemType;
    }
}
