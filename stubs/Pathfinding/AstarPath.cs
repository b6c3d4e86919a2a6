// Stand-in for the A* Pathfinding Project: the AstarPath component (global namespace, as in the
// library). It holds the graphs, scans them, answers nearest-node queries and runs paths.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();
    public bool scanOnStartup = true;

    public NavGraph[] graphs
    {
        get { return data.graphs; }
    }

    private void Awake()
    {
        active = this;
    }

    private void Start()
    {
        if (scanOnStartup)
        {
            Scan();
        }
    }

    private void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    public void Scan()
    {
        Scan(data.graphs);
    }

    public void Scan(NavGraph graphToScan)
    {
        if (graphToScan != null)
        {
            graphToScan.Scan();
        }
    }

    public void Scan(NavGraph[] graphsToScan)
    {
        if (graphsToScan == null)
        {
            return;
        }
        foreach (var graph in graphsToScan)
        {
            Scan(graph);
        }
    }

    public NNInfo GetNearest(Vector3 position)
    {
        return GetNearest(position, NNConstraint.None);
    }

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        var best = new NNInfo();
        float bestDistance = float.PositiveInfinity;
        foreach (var graph in data.graphs)
        {
            if (graph == null)
            {
                continue;
            }
            var info = graph.GetNearest(position, constraint);
            if (info.node == null)
            {
                continue;
            }
            float distance = (info.position - position).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = info;
            }
        }
        return best;
    }

    public static void StartPath(Path path, bool pushToFront = false)
    {
        // The library queues the path and computes it later; this stub calculates it at once on
        // the calling thread and ignores pushToFront.
        path.Calculate(active);
    }
}
