namespace WE.Services.Contracts;

/// <summary>
/// Дуга графа: индекс конечной вершины и вес
/// </summary>
public class Arc
{
    public int End { get; set; }

    public double Weight { get; set; }
}
