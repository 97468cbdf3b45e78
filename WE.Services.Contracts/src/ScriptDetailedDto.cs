namespace WE.Services.Contracts;

/// <summary>
/// Сценарий (тренажёр или задание типа «Расчёт») в подробном протоколе с его шагами
/// </summary>
public sealed class ScriptDetailedDto
{
    public string Name { get; }

    public double? AllowablePenalty { get; }

    public string Result { get; }

    public List<ScriptStepDetailedDto> Steps { get; } = new();

    public ScriptDetailedDto(string name, double? allowablePenalty, string result)
    {
        Name = name;
        AllowablePenalty = allowablePenalty;
        Result = result;
    }
}
