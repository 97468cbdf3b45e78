/*
 * Sequence task of a detailed protocol: name, allowable penalty and maximum score are fixed by the
 * constructor, while TotalFine is set and SequenceQuestions filled afterwards.
 */
namespace WE.Services.Contracts;

/// <summary>
/// Задание типа «Последовательность» в подробном протоколе с набранным штрафом
/// </summary>
public sealed class SequenceDetailedDto
{
    public string Name { get; }

    public double? AllowablePenalty { get; }

    public double? MaximumScore { get; }

    public double TotalFine { get; set; }

    public List<SequenceQuestionDetailedDto> SequenceQuestions { get; } = new();

    public SequenceDetailedDto(string name, double? allowablePenalty, double? maximumScore)
    {
        Name = name;
        AllowablePenalty = allowablePenalty;
        MaximumScore = maximumScore;
    }
}
