using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Lets a unit with a footprint wider than one cell path over the grid. A node is passable only if
/// every cell of the footprint placed on it is walkable and not held by one of the selected
/// blockers. The node is the footprint's lower-left cell, like MapObject.GridPosition.
/// </summary>
public class GridShapeTraversalProvider : ITraversalProvider
{
    private int[] OffsetsX;
    private int[] OffsetsZ;
    private BlockManager BlockManagerRef;
    private List<SingleNodeBlocker> Selector;

    public static GridShapeTraversalProvider SquareShape(int width, BlockManager blockManager, List<SingleNodeBlocker> selector)
    {
        if (width < 1)
        {
            width = 1;
        }

        GridShapeTraversalProvider provider = new GridShapeTraversalProvider();
        provider.OffsetsX = new int[width * width];
        provider.OffsetsZ = new int[width * width];
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < width; z++)
            {
                provider.OffsetsX[x * width + z] = x;
                provider.OffsetsZ[x * width + z] = z;
            }
        }
        provider.BlockManagerRef = blockManager;
        provider.Selector = selector;
        return provider;
    }

    public bool CanTraverse(Path path, GraphNode node)
    {
        GridNode gridNode = node as GridNode;
        if (gridNode == null)
        {
            return CanTraverseCell(path, node);
        }

        GridGraph graph = GridNode.GetGridGraph(gridNode.GraphIndex);
        for (int i = 0; i < OffsetsX.Length; i++)
        {
            GridNode cell = graph.GetNode(gridNode.XCoordinateInGrid + OffsetsX[i], gridNode.ZCoordinateInGrid + OffsetsZ[i]);
            if (cell == null || !CanTraverseCell(path, cell))
            {
                return false;
            }
        }

        return true;
    }

    public uint GetTraversalCost(Path path, GraphNode node)
    {
        return DefaultITraversalProvider.GetTraversalCost(path, node);
    }

    private bool CanTraverseCell(Path path, GraphNode cell)
    {
        if (!DefaultITraversalProvider.CanTraverse(path, cell))
        {
            return false;
        }

        return BlockManagerRef == null || Selector == null || !BlockManagerRef.NodeContainsAnyOf(cell, Selector);
    }
}
