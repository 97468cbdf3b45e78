namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер представления итема сценария (Дуга в сетях Петри)
/// </summary>
public sealed class TrainingEdgeDto
{
    /// <summary>
    /// Начальная вершина дуги в сети Петри
    /// </summary>
    public TrainingVertexDto N1 { get; set; }

    /// <summary>
    /// Конечная вершина дуги в сети Петри
    /// </summary>
    public TrainingVertexDto N2 { get; set; }

    /// <summary>
    /// The edge is directed from N1 to N2; MinSet treats N2 as the vertex that receives the
    /// incoming edge.
    /// </summary>
    public TrainingEdgeDto(TrainingVertexDto n1, TrainingVertexDto n2)
    {
       N1 = n1;
       N2 = n2;
    }
}
