// Stand-in for the A* Pathfinding Project (Pathfinding): paths, traversal providers and the
// A* search itself. Paths are calculated synchronously when started.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState
    {
        NotCalculated = 0,
        Error = 1,
        Complete = 2,
        Partial = 3,
    }

    public interface ITraversalProvider
    {
        bool CanTraverse(Path path, GraphNode node);

        uint GetTraversalCost(Path path, GraphNode node);
    }

    public static class DefaultITraversalProvider
    {
        public static bool CanTraverse(Path path, GraphNode node)
        {
            return node.Walkable && (path == null || ((path.enabledTags >> (int)node.Tag) & 1) != 0);
        }

        public static uint GetTraversalCost(Path path, GraphNode node)
        {
            // Only the node's own penalty counts here; the library also adds the path's penalty
            // for the node's tag.
            return node.Penalty;
        }
    }

    public abstract class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();
        public ITraversalProvider traversalProvider;
        public OnPathDelegate callback;
        public int enabledTags = -1;
        public NNConstraint nnConstraint = NNConstraint.Default;

        public PathCompleteState CompleteState { get; protected set; }

        public string errorLog { get; private set; } = string.Empty;

        public bool error
        {
            get { return CompleteState == PathCompleteState.Error; }
        }

        public bool IsDone()
        {
            return CompleteState != PathCompleteState.NotCalculated;
        }

        public void BlockUntilCalculated()
        {
            if (!IsDone())
            {
                AstarPath.StartPath(this);
            }
        }

        public bool CanTraverse(GraphNode node)
        {
            if (traversalProvider != null)
            {
                return traversalProvider.CanTraverse(this, node);
            }
            return DefaultITraversalProvider.CanTraverse(this, node);
        }

        public uint GetTraversalCost(GraphNode node)
        {
            if (traversalProvider != null)
            {
                return traversalProvider.GetTraversalCost(this, node);
            }
            return DefaultITraversalProvider.GetTraversalCost(this, node);
        }

        public void FailWithError(string msg)
        {
            errorLog += msg;
            CompleteState = PathCompleteState.Error;
        }

        internal void Calculate(AstarPath astar)
        {
            vectorPath.Clear();
            path.Clear();
            errorLog = string.Empty;
            CompleteState = PathCompleteState.NotCalculated;
            if (astar == null)
            {
                FailWithError("No AstarPath object found in the scene.");
            }
            else
            {
                CalculatePath(astar);
            }
            // The callback runs inside StartPath; the library calls it later, on the main thread,
            // once the path has been returned.
            if (callback != null)
            {
                callback(this);
            }
        }

        protected abstract void CalculatePath(AstarPath astar);
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        public GraphNode startNode;
        public GraphNode endNode;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = new ABPath();
            p.startPoint = start;
            p.endPoint = end;
            p.callback = callback;
            return p;
        }

        protected override void CalculatePath(AstarPath astar)
        {
            var constraint = nnConstraint ?? NNConstraint.Default;
            constraint.constrainArea = false;
            startNode = astar.GetNearest(startPoint, constraint).node;
            if (startNode == null)
            {
                FailWithError("Couldn't find a node close to the start point");
                return;
            }
            if (!CanTraverse(startNode))
            {
                FailWithError("The node closest to the start point could not be traversed");
                return;
            }

            constraint.constrainArea = true;
            constraint.area = (int)startNode.Area;
            endNode = astar.GetNearest(endPoint, constraint).node;
            constraint.constrainArea = false;
            if (endNode == null)
            {
                FailWithError("Couldn't find a node close to the end point");
                return;
            }

            if (!Search())
            {
                FailWithError("Searched whole area but could not find target");
                return;
            }
            foreach (var node in path)
            {
                vectorPath.Add((Vector3)node.position);
            }
            CompleteState = PathCompleteState.Complete;
        }

        private bool Search()
        {
            var cost = new Dictionary<GraphNode, long>();
            var parent = new Dictionary<GraphNode, GraphNode>();
            var closed = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, (long, long, long)>();
            var around = new List<GraphNode>();
            long order = 0;

            cost[startNode] = 0;
            open.Enqueue(startNode, (Heuristic(startNode), Heuristic(startNode), order++));
            while (open.Count > 0)
            {
                var node = open.Dequeue();
                if (!closed.Add(node))
                {
                    continue;
                }
                if (node == endNode)
                {
                    var trace = new List<GraphNode>();
                    for (var n = node; n != null; n = parent.TryGetValue(n, out var p) ? p : null)
                    {
                        trace.Add(n);
                    }
                    trace.Reverse();
                    path.AddRange(trace);
                    return true;
                }

                around.Clear();
                AstarData.GetGraph(node).AddNeighbours(node, this, around);
                foreach (var next in around)
                {
                    if (closed.Contains(next))
                    {
                        continue;
                    }
                    long step = (long)Math.Round((next.position - node.position).magnitude) + GetTraversalCost(next);
                    long g = cost[node] + step;
                    long known;
                    if (cost.TryGetValue(next, out known) && known <= g)
                    {
                        continue;
                    }
                    cost[next] = g;
                    parent[next] = node;
                    long h = Heuristic(next);
                    open.Enqueue(next, (g + h, h, order++));
                }
            }
            return false;
        }

        private long Heuristic(GraphNode node)
        {
            return (long)Math.Round((endNode.position - node.position).magnitude);
        }
    }
}
