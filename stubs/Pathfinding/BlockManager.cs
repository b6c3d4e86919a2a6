// Stand-in for the A* Pathfinding Project (Pathfinding): BlockManager and SingleNodeBlocker.
// Blockers reserve graph nodes; a TraversalProvider keeps paths off the nodes of chosen blockers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class BlockManager : MonoBehaviour
    {
        public enum BlockMode
        {
            AllExceptSelector,
            OnlySelector,
        }

        private readonly Dictionary<GraphNode, List<SingleNodeBlocker>> blocked = new Dictionary<GraphNode, List<SingleNodeBlocker>>();

        public class TraversalProvider : ITraversalProvider
        {
            private readonly BlockManager blockManager;
            private readonly List<SingleNodeBlocker> selector;

            public BlockMode mode { get; private set; }

            public TraversalProvider(BlockManager blockManager, BlockMode mode, List<SingleNodeBlocker> selector)
            {
                if (blockManager == null)
                {
                    throw new ArgumentNullException("blockManager");
                }
                if (selector == null)
                {
                    throw new ArgumentNullException("selector");
                }
                this.blockManager = blockManager;
                this.mode = mode;
                this.selector = selector;
            }

            public bool CanTraverse(Path path, GraphNode node)
            {
                if (!DefaultITraversalProvider.CanTraverse(path, node))
                {
                    return false;
                }
                if (mode == BlockMode.AllExceptSelector)
                {
                    return !blockManager.NodeContainsAnyExcept(node, selector);
                }
                return !blockManager.NodeContainsAnyOf(node, selector);
            }

            public uint GetTraversalCost(Path path, GraphNode node)
            {
                return DefaultITraversalProvider.GetTraversalCost(path, node);
            }
        }

        public bool NodeContainsAnyOf(GraphNode node, List<SingleNodeBlocker> selector)
        {
            List<SingleNodeBlocker> blockers;
            if (node == null || !blocked.TryGetValue(node, out blockers))
            {
                return false;
            }
            foreach (var blocker in blockers)
            {
                if (selector.Contains(blocker))
                {
                    return true;
                }
            }
            return false;
        }

        public bool NodeContainsAnyExcept(GraphNode node, List<SingleNodeBlocker> selector)
        {
            List<SingleNodeBlocker> blockers;
            if (node == null || !blocked.TryGetValue(node, out blockers))
            {
                return false;
            }
            foreach (var blocker in blockers)
            {
                if (!selector.Contains(blocker))
                {
                    return true;
                }
            }
            return false;
        }

        public void InternalBlock(GraphNode node, SingleNodeBlocker blocker)
        {
            List<SingleNodeBlocker> blockers;
            if (!blocked.TryGetValue(node, out blockers))
            {
                blockers = new List<SingleNodeBlocker>();
                blocked[node] = blockers;
            }
            blockers.Add(blocker);
        }

        public void InternalUnblock(GraphNode node, SingleNodeBlocker blocker)
        {
            List<SingleNodeBlocker> blockers;
            if (blocked.TryGetValue(node, out blockers))
            {
                blockers.Remove(blocker);
                if (blockers.Count == 0)
                {
                    blocked.Remove(node);
                }
            }
        }
    }

    public class SingleNodeBlocker : MonoBehaviour
    {
        public BlockManager manager;

        public GraphNode lastBlocked { get; private set; }

        public void BlockAtCurrentPosition()
        {
            BlockAt(transform.position);
        }

        public void BlockAt(Vector3 position)
        {
            Unblock();
            if (AstarPath.active == null)
            {
                return;
            }
            var node = AstarPath.active.GetNearest(position, NNConstraint.None).node;
            if (node != null)
            {
                Block(node);
            }
        }

        public void Block(GraphNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (manager == null)
            {
                throw new InvalidOperationException("The SingleNodeBlocker has no BlockManager.");
            }
            manager.InternalBlock(node, this);
            lastBlocked = node;
        }

        public void Unblock()
        {
            if (lastBlocked == null || lastBlocked.Destroyed)
            {
                lastBlocked = null;
                return;
            }
            if (manager != null)
            {
                manager.InternalUnblock(lastBlocked, this);
            }
            lastBlocked = null;
        }
    }

    /// <summary>
    /// Empty in this stub; the library's Seeker starts path requests, runs path modifiers and calls
    /// back when done, and none of that exists here.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
    }
}
