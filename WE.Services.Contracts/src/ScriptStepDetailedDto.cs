namespace WE.Services.Contracts;

/// <summary>
/// Шаг сценария в подробном протоколе; штраф есть только у шагов тренажёра
/// </summary>
public sealed class ScriptStepDetailedDto
{
    public int? Num { get; }

    public string Name { get; }

    public double? Penalty { get; }

    public ScriptStepDetailedDto(int? num, string name, double? penalty = null)
    {
        Num = num;
        Name = name;
        Penalty = penalty;
    }
}
