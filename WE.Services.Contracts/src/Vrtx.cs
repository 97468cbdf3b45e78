/*
 * A vertex of the graph held by AdjacencyList. Arcs lists its outgoing arcs, InCount counts
 * incoming ones, and Isolated, In and Out classify the vertex from both counts.
 */
using WE.Common.Extensions;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

public class Vrtx
{
    public Guid Id { get; set; }

    public int Num { get; set; }

    public string Name { get; set; }

    public SequenceTestItemType TestItemType { get; set; }

    public string TestItemTypeName => TestItemType.Description();

    public int InCount { get; set; }

    public int OutCount => Arcs.Count;

    public List<Arc> Arcs { get; set; } = new();

    /// <summary>
    /// In means only outgoing arcs and Out means only incoming ones. InCount stays 0 until
    /// something such as AdjacencyList.CalcIndegree sets it.
    /// </summary>
    public bool Isolated => InCount + OutCount == 0;

    public bool In => InCount == 0 && OutCount > 0;

    public bool Out => OutCount == 0 && InCount > 0;

    public bool InCycle { get; set; }

    public bool First { get; set; }

    public Vrtx()
    {
    }

    public Vrtx(int num)
    {
        Num = num;

        // Only vertex 0 gets a new Id; every other vertex built here keeps Guid.Empty.
        if (num == 0)
        {
            Id = Guid.NewGuid();
        }

        Name = "Выходная «фиктивная» вершина";
        TestItemType = SequenceTestItemType.None;
        First = false;
    }

    public Vrtx(Guid id, int num, string name, SequenceTestItemType testItemType, bool first)
    {
        Id = id;
        Num = num;
        Name = name;
        TestItemType = testItemType;
        First = first;
    }

    public Vrtx(Guid id, int num, string name, SequenceTestItemType testItemType, bool first, List<Arc> arcs)
        : this(id, num, name, testItemType, first)
    {
        // A null arcs list keeps the empty default list.
        if (arcs is not null)
        {
            Arcs = arcs;
        }
    }
}
