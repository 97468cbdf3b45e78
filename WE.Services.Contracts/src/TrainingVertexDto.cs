using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер представления смены состояния объекта (Вершина в сетях Петри)
/// </summary>
public sealed class TrainingVertexDto : BaseDto
{
    /// <summary>
    /// Номер вершины в сети Петри
    /// </summary>
    public int Num { get; set; }

    /// <summary>
    /// Действие
    /// </summary>
    public string? Action { get; set; }

    /// <summary>
    /// Штрафбалы за совершение действия
    /// </summary>
    public double Fine { get; set; }

    /// <summary>
    /// Сообщение
    /// </summary>
    public string? Msg { get; set; }

    public TrainingVertexDto(Guid id, int num, string? action, double fine, string? msg) : base(id)
    {
        Id = id;
        Num = num;
        Action = action;
        Fine = fine;
        Msg = msg;
    }

    /// <summary>
    /// Returns the vertices of A that no other vertex of A reaches through an edge in S, matching
    /// by both Id and Action. Example: A = {a, b, c}, S = {a→b, b→c} gives {a}. Order of A is kept,
    /// and an empty A gives an empty list.
    /// </summary>
    public static List<TrainingVertexDto> MinSet(List<TrainingVertexDto> A, List<TrainingEdgeDto> S)
    {
        List<TrainingVertexDto> q = new List<TrainingVertexDto>();
        foreach (var x in A)
        {
            bool vl = false;
            foreach (var y in A)
            {
                 // A vertex is not compared with itself, so a self-loop edge does not exclude it.
                 if (x.Id != y.Id || x.Action != y.Action)
                 {
                     // SingleOrDefault throws InvalidOperationException when S holds two matching
                     // edges for the same pair.
                     if (S.Where(m => m.N1.Id == y.Id && m.N1.Action == y.Action && m.N2.Id == x.Id && m.N2.Action == x.Action).SingleOrDefault() != null)
                     {
                        vl = true;
                        break;
                     }
                 }
            }
            if (vl)
            {
                continue;
            }

            q.Add(x);
        }

        return q;
    }
}
