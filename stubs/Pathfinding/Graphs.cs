// Stand-in for the A* Pathfinding Project (Pathfinding): Int3, graph nodes, the GridGraph and
// nearest-node lookup. The grid lies in the XY plane, as the game's board does; a scan marks the
// nodes under active BoxCollider2Ds as unwalkable and groups walkable nodes into areas.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public struct Int3 : IEquatable<Int3>
    {
        public const float FloatPrecision = 1000f;
        public const float PrecisionFactor = 0.001f;

        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Int3(Vector3 position)
        {
            x = (int)Math.Round(position.x * FloatPrecision);
            y = (int)Math.Round(position.y * FloatPrecision);
            z = (int)Math.Round(position.z * FloatPrecision);
        }

        public static explicit operator Int3(Vector3 position)
        {
            return new Int3(position);
        }

        public static explicit operator Vector3(Int3 position)
        {
            return new Vector3(position.x * PrecisionFactor, position.y * PrecisionFactor, position.z * PrecisionFactor);
        }

        public static Int3 operator +(Int3 a, Int3 b)
        {
            return new Int3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Int3 operator -(Int3 a, Int3 b)
        {
            return new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static bool operator ==(Int3 a, Int3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Int3 a, Int3 b)
        {
            return !(a == b);
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt((double)x * x + (double)y * y + (double)z * z); }
        }

        public bool Equals(Int3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Int3 && this == (Int3)obj;
        }

        public override int GetHashCode()
        {
            return x * 73856093 ^ y * 19349669 ^ z * 83492791;
        }

        public override string ToString()
        {
            return "( " + x + ", " + y + ", " + z + ")";
        }
    }

    public abstract class GraphNode
    {
        public Int3 position;
        public uint GraphIndex;
        public uint Area;
        public uint Tag;
        public uint Penalty;

        public bool Walkable { get; set; } = true;
        public int NodeIndex { get; internal set; }
        public bool Destroyed { get; internal set; }

        public NavGraph Graph
        {
            get { return AstarData.GetGraph(this); }
        }

    }

    public class GridNode : GraphNode
    {
        public int XCoordinateInGrid { get; internal set; }
        public int ZCoordinateInGrid { get; internal set; }

        public int NodeInGridIndex
        {
            get { return ZCoordinateInGrid * GetGridGraph(GraphIndex).width + XCoordinateInGrid; }
        }

        public static GridGraph GetGridGraph(uint graphIndex)
        {
            return AstarData.GetGraphByIndex(graphIndex) as GridGraph;
        }
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;

        public NNInfo(GraphNode node)
        {
            this.node = node;
            // Here the position is the node centre, while the library gives the query point
            // clamped into the node, so AstarPath.GetNearest ranks graphs by distance to node
            // centres.
            position = node != null ? (Vector3)node.position : Vector3.zero;
        }

        public Vector3 clampedPosition
        {
            get { return position; }
        }
    }

    /// <summary>
    /// The library's constraint also has a graph mask and a nearest-node distance limit; neither
    /// exists here, so AstarPath.GetNearest asks every graph and a search never stops for distance.
    /// </summary>
    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool constrainArea;
        public int area = -1;
        public bool constrainTags = true;
        public int tags = -1;

        public static NNConstraint Default
        {
            get { return new NNConstraint(); }
        }

        public static NNConstraint None
        {
            get { return new NNConstraint { constrainWalkability = false, constrainArea = false, constrainTags = false }; }
        }

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable)
            {
                return false;
            }
            if (constrainArea && area >= 0 && node.Area != area)
            {
                return false;
            }
            if (constrainTags && ((tags >> (int)node.Tag) & 1) == 0)
            {
                return false;
            }
            return true;
        }
    }

    public enum NumNeighbours
    {
        Four,
        Eight,
        Six,
    }

    public class GraphCollision
    {
        public bool collisionCheck = true;
        public float diameter = 1f;
        public int mask = -1;
    }

    public class AstarData
    {
        private static readonly List<NavGraph> s_AllGraphs = new List<NavGraph>();

        public NavGraph[] graphs = new NavGraph[0];

        public GridGraph gridGraph
        {
            get
            {
                foreach (var graph in graphs)
                {
                    if (graph is GridGraph)
                    {
                        return (GridGraph)graph;
                    }
                }
                return null;
            }
        }

        public NavGraph AddGraph(Type type)
        {
            var graph = (NavGraph)Activator.CreateInstance(type);
            graph.graphIndex = (uint)graphs.Length;
            s_AllGraphs.Add(graph);
            var list = new List<NavGraph>(graphs);
            list.Add(graph);
            graphs = list.ToArray();
            return graph;
        }

        public static NavGraph GetGraph(GraphNode node)
        {
            return node == null ? null : GetGraphByIndex(node.GraphIndex);
        }

        internal static NavGraph GetGraphByIndex(uint index)
        {
            // As in the library, a node's graph index points into the active AstarPath's graphs.
            if (AstarPath.active != null)
            {
                return index < AstarPath.active.data.graphs.Length ? AstarPath.active.data.graphs[(int)index] : null;
            }
            return index < s_AllGraphs.Count ? s_AllGraphs[(int)index] : null;
        }
    }

    public abstract class NavGraph
    {
        public uint graphIndex;
        public string name;

        public abstract void Scan();

        public abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);

        public abstract void GetNodes(Action<GraphNode> action);

        internal abstract void DestroyAllNodes();

        internal abstract void AddNeighbours(GraphNode node, Path path, List<GraphNode> result);
    }

    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;
        public Vector3 center;
        public NumNeighbours neighbours = NumNeighbours.Four;
        public bool cutCorners;
        public GraphCollision collision = new GraphCollision();
        public GridNode[] nodes;

        public int Width
        {
            get { return width; }
        }

        public int Depth
        {
            get { return depth; }
        }

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
        }

        public GridNode GetNode(int x, int z)
        {
            if (nodes == null || x < 0 || z < 0 || x >= width || z >= depth || nodes.Length != width * depth)
            {
                return null;
            }
            return nodes[z * width + x];
        }

        public Vector3 GraphPointToWorld(int x, int z)
        {
            return new Vector3(
                center.x + (x + 0.5f - width * 0.5f) * nodeSize,
                center.y + (z + 0.5f - depth * 0.5f) * nodeSize,
                center.z);
        }

        /// <summary>Keeps the same node objects when the size is unchanged, so blockers that hold a node stay valid.</summary>
        public override void Scan()
        {
            if (nodes == null || nodes.Length != width * depth)
            {
                DestroyAllNodes();
                nodes = new GridNode[Math.Max(0, width * depth)];
                for (int z = 0; z < depth; z++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        nodes[z * width + x] = new GridNode
                        {
                            GraphIndex = graphIndex,
                            XCoordinateInGrid = x,
                            ZCoordinateInGrid = z,
                            NodeIndex = z * width + x,
                        };
                    }
                }
            }

            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    var node = nodes[z * width + x];
                    node.position = (Int3)GraphPointToWorld(x, z);
                    node.Walkable = true;
                }
            }

            if (collision.collisionCheck)
            {
                MarkCollidersUnwalkable();
            }
            FloodFillAreas();
        }

        /// <summary>
        /// The library tests each node with a physics shape or ray against any collider in the
        /// mask; this stub only reads BoxCollider2D bounds, which are axis-aligned and so also
        /// cover the corners of a rotated box, and blocks a node whose centre lies closer than
        /// radius to that box.
        /// </summary>
        private void MarkCollidersUnwalkable()
        {
            float radius = collision.diameter * nodeSize * 0.5f;
            Vector3 origin = GraphPointToWorld(0, 0);
            foreach (var box in UnityEngine.Object.FindObjectsOfType<BoxCollider2D>())
            {
                if (box == null || !box.isActiveAndEnabled || (collision.mask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                // A SingleNodeBlocker's node is reserved through its BlockManager, not baked into the graph.
                if (box.GetComponent<SingleNodeBlocker>() != null)
                {
                    continue;
                }
                Bounds bounds = box.bounds;
                int minX = Math.Max(0, (int)Math.Floor((bounds.min.x - radius - origin.x) / nodeSize));
                int maxX = Math.Min(width - 1, (int)Math.Ceiling((bounds.max.x + radius - origin.x) / nodeSize));
                int minZ = Math.Max(0, (int)Math.Floor((bounds.min.y - radius - origin.y) / nodeSize));
                int maxZ = Math.Min(depth - 1, (int)Math.Ceiling((bounds.max.y + radius - origin.y) / nodeSize));
                for (int z = minZ; z <= maxZ; z++)
                {
                    for (int x = minX; x <= maxX; x++)
                    {
                        Vector3 p = GraphPointToWorld(x, z);
                        float dx = Math.Max(bounds.min.x - p.x, Math.Max(0f, p.x - bounds.max.x));
                        float dy = Math.Max(bounds.min.y - p.y, Math.Max(0f, p.y - bounds.max.y));
                        if (dx * dx + dy * dy < radius * radius)
                        {
                            nodes[z * width + x].Walkable = false;
                        }
                    }
                }
            }
        }

        private void FloodFillAreas()
        {
            foreach (var node in nodes)
            {
                node.Area = 0;
            }
            uint area = 0;
            var stack = new Stack<GridNode>();
            var around = new List<GraphNode>();
            foreach (var start in nodes)
            {
                if (!start.Walkable || start.Area != 0)
                {
                    continue;
                }
                area++;
                start.Area = area;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    var node = stack.Pop();
                    around.Clear();
                    AddNeighbours(node, null, around);
                    foreach (GridNode next in around)
                    {
                        if (next.Area == 0)
                        {
                            next.Area = area;
                            stack.Push(next);
                        }
                    }
                }
            }
        }

        internal override void AddNeighbours(GraphNode graphNode, Path path, List<GraphNode> result)
        {
            var node = (GridNode)graphNode;
            int x = node.XCoordinateInGrid;
            int z = node.ZCoordinateInGrid;
            var right = Open(x + 1, z, path);
            var up = Open(x, z + 1, path);
            var left = Open(x - 1, z, path);
            var down = Open(x, z - 1, path);
            if (right != null) result.Add(right);
            if (up != null) result.Add(up);
            if (left != null) result.Add(left);
            if (down != null) result.Add(down);
            // Six, the library's hexagonal layout, gets only the four side neighbours here, the
            // same as Four.
            if (neighbours != NumNeighbours.Eight)
            {
                return;
            }
            AddDiagonal(x + 1, z + 1, right, up, path, result);
            AddDiagonal(x - 1, z + 1, left, up, path, result);
            AddDiagonal(x - 1, z - 1, left, down, path, result);
            AddDiagonal(x + 1, z - 1, right, down, path, result);
        }

        private void AddDiagonal(int x, int z, GridNode sideA, GridNode sideB, Path path, List<GraphNode> result)
        {
            if (cutCorners ? (sideA == null && sideB == null) : (sideA == null || sideB == null))
            {
                return;
            }
            var node = Open(x, z, path);
            if (node != null)
            {
                result.Add(node);
            }
        }

        private GridNode Open(int x, int z, Path path)
        {
            var node = GetNode(x, z);
            if (node == null || !node.Walkable)
            {
                return null;
            }
            if (path != null && !path.CanTraverse(node))
            {
                return null;
            }
            return node;
        }

        public override NNInfo GetNearest(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null || nodes.Length == 0 || nodes.Length != width * depth)
            {
                return new NNInfo();
            }
            Vector3 origin = GraphPointToWorld(0, 0);
            int x = Math.Min(width - 1, Math.Max(0, (int)Math.Round((position.x - origin.x) / nodeSize)));
            int z = Math.Min(depth - 1, Math.Max(0, (int)Math.Round((position.y - origin.y) / nodeSize)));
            var closest = nodes[z * width + x];
            if (constraint == null || constraint.Suitable(closest))
            {
                return new NNInfo(closest);
            }

            // The library searches outward from the clamped node up to a maximum distance; this
            // stub checks every node with no limit, keeps the first in array order on a tie, and
            // gives an NNInfo with a null node when none is suitable.
            GridNode best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (var node in nodes)
            {
                if (!constraint.Suitable(node))
                {
                    continue;
                }
                Vector3 p = (Vector3)node.position;
                float dx = p.x - position.x;
                float dy = p.y - position.y;
                float distance = dx * dx + dy * dy;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = node;
                }
            }
            return new NNInfo(best);
        }

        public override void GetNodes(Action<GraphNode> action)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (var node in nodes)
            {
                action(node);
            }
        }

        internal override void DestroyAllNodes()
        {
            if (nodes == null)
            {
                return;
            }
            foreach (var node in nodes)
            {
                node.Destroyed = true;
            }
            nodes = null;
        }
    }
}
