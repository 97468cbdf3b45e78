/*
 * Keeps a directed weighted graph as a list of vertices that own their outgoing arcs, and finds
 * the longest path from FirstNum by relaxing every arc again and again. Callers fill Arcs and
 * FirstNum first, and CalcIndegree derives InCount from the same arcs. If distances still change
 * after Count passes, GetMaxWay follows parent links into the cycle, marks its vertices InCycle
 * and lists them in error.
 */
namespace WE.Services.Contracts;

public class AdjacencyList
{
    public List<Vrtx> Adjs { get; set; } = new();

    public int FirstNum { get; set; }

    public AdjacencyList(int n)
    {
        for (int i = 0; i < n; ++i)
        {
            Adjs.Add(new Vrtx(i));
        }
    }

    /// <summary>
    /// Self-loops are skipped, and the counts add onto whatever InCount already holds.
    /// </summary>
    public void CalcIndegree()
    {
        for (int i = 0; i < Adjs.Count; ++i)
        {
            foreach (var arc in Adjs[i].Arcs)
            {
                if (i != arc.End)
                {
                    Adjs[arc.End].InCount++;
                }
            }
        }
    }

    /// <summary>
    /// Returns the distance reached at vertex 0, or 0 when a positive cycle fills error. Example:
    /// FirstNum 1, with arcs 1-&gt;2 of weight 2.5 and 2-&gt;0 of weight 1.0. Pass one sets 2.5 and
    /// then 3.5, pass two changes nothing and breaks, so 3.5 comes back.
    /// </summary>
    public double GetMaxWay(ref string error)
    {
        List<double> distance = new();
        List<int> parentIndex = new();

        for (int i = 0; i < Adjs.Count; i++)
        {
            distance.Add(-1000);
            parentIndex.Add(-1);
        }

        distance[FirstNum] = 0;

        int j = -1;
        for (int I = 0; I < Adjs.Count; I++)
        {
            j = -1;

            for (int i = 0; i < Adjs.Count; i++)
            {
                foreach (var arc in Adjs[i].Arcs)
                {
                    var h = arc.End;
                    var w = arc.Weight;

                    if (Math.Round(distance[i] + w, 1) > distance[h])
                    {
                        j = h;
                        distance[h] = Math.Round(distance[i] + w, 1);
                        parentIndex[h] = i;
                    }
                }
            }
            if (j == -1)
            {
                break;
            }
        }

        if (j != -1)
        {
            var p = j;

            // Walking Count parents back from j lands on a vertex inside the cycle before the
            // loop below collects it.
            for (int i = 1; i <= Adjs.Count; ++i)
            {
                p = parentIndex[p];
            }

            var way = new List<int>();
            way.Add(p);

            do
            {
                way.Add(p = parentIndex[p]);

                // The walk also stops when the fifth entry repeats the fourth, or once 101 entries
                // are collected.
                if (p == way[0] || (way.Count == 5 && p == way[3]))
                {
                    break;
                }
            } while (way.Count <= 100);

            error = "Положительный цикл: ";

            foreach (var q in way)
            {
                Adjs[q].InCycle = true;
                error = $"{error}{q.ToString()}<-";
            }

            return 0;
        }

        return distance[0];
    }
}
