using Game.Tests.Support;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PathfindingTests : EngineTest
    {
        [Fact]
        public void SearchGoesRoundWallsAndCreaturesAndNeedsRoomForItsSize()
        {
            var engine = QuestScene.Pathfinding();
            EngineLoop.Frame();

            // A wall at x = 5 from y = 0 to y = 9; above it a one-cell gap at y = 10, wall again at y = 11.
            var statics = new bool[Map.BoardSize.x, Map.BoardSize.y];
            for (int y = 0; y < Map.BoardSize.y; y++)
                statics[5, y] = y != 10;
            engine.UpdateStaticBlockers(statics);

            var query = engine.Search(new Vector2Int(2, 2), new Vector2Int(8, 2), 1);
            Assert.True(query.PathFound);
            Assert.Equal(new Vector2Int(2, 2), query.CalculatedPath[0]);
            Assert.Equal(new Vector2Int(8, 2), query.LastCell);
            Assert.Contains(new Vector2Int(5, 10), query.CalculatedPath);
            Assert.Equal(6 + 8 + 8 + 1, query.CalculatedPath.Count);

            // A size-2 creature does not fit through the one-cell gap.
            Assert.False(engine.Search(new Vector2Int(2, 2), new Vector2Int(8, 2), 2).PathFound);

            // A creature standing in the gap blocks it.
            var dynamics = new bool[Map.BoardSize.x, Map.BoardSize.y];
            dynamics[5, 10] = true;
            engine.UpdateDynamicBlockers(dynamics);
            Assert.False(engine.Search(new Vector2Int(2, 2), new Vector2Int(8, 2), 1).PathFound);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
