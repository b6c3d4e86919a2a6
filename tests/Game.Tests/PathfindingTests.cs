using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class PathfindingTests : EngineTest
    {
        [Fact]
        public void SearchGoesRoundWallsAndCreaturesAndNeedsRoomForItsSize()
        {
            var engine = QuestScene.Pathfinding();
            EngineLoop.Frame();

            // A wall at x = 5 from y = 0 to y = 16 but for a one-cell gap at y = 10.
            var statics = new bool[Map.BoardSize.x, Map.BoardSize.y];
            for (int y = 0; y < Map.BoardSize.y; y++)
                statics[5, y] = y != 10;
            engine.UpdateStaticBlockers(statics);

            var query = engine.Search(new Vector2Int(2, 2), new Vector2Int(8, 2), 1);
            Assert.True(query.PathFound);
            Assert.Equal(new Vector2Int(2, 2), query.CalculatedPath[0]);
            Assert.Equal(new Vector2Int(8, 2), query.LastCell);
            Assert.Contains(new Vector2Int(5, 10), query.CalculatedPath);
            Assert.Equal(1 + 8 + 6 + 8, query.CalculatedPath.Count);

            // A size-2 creature does not fit through the one-cell gap.
            Assert.False(engine.Search(new Vector2Int(2, 2), new Vector2Int(8, 2), 2).PathFound);

            // A creature standing in the gap blocks it.
            var dynamics = new bool[Map.BoardSize.x, Map.BoardSize.y];
            dynamics[5, 10] = true;
            engine.UpdateDynamicBlockers(dynamics);
            Assert.False(engine.Search(new Vector2Int(2, 2), new Vector2Int(8, 2), 1).PathFound);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void QueriesOnALoadedLevelGoRoundWallsAndCreaturesAndSightStopsAtWalls()
        {
            // A 9x5 room split by a wall at x = 5, open only at the top row (5,5); a chicken at (2,2).
            var level = new QuestLevel().Room(9, 5).Put(PrefabLibrary.SkeletonChickenId, 2, 2);
            for (int y = 1; y <= 4; y++)
                level.Put(Board.WallId, 5, y);
            var area = QuestScene.LoadLevel(level);
            var chicken = area.TileAt<Creature>(new Vector2Int(2, 2)).AsMapObject;

            var path = Queries.FindPathTo(chicken, new Vector2Int(8, 2), PathSearchStyleId.NoWalkingOverAllies);
            Assert.NotNull(path);
            Assert.Contains(new Vector2Int(5, 5), path.CalculatedPath);
            Assert.DoesNotContain(path.CalculatedPath, c => c.x == 5 && c.y < 5);
            Assert.Null(Queries.FindPathTo(chicken, new Vector2Int(5, 3), PathSearchStyleId.NoWalkingOverAllies));

            // Sight: blocked through the wall, clear along the open top row.
            Assert.False(area.HasVisionFromTo(new Vector2Int(2, 2), new Vector2Int(8, 2), out var blocker));
            Assert.Equal(5, blocker.x);
            Assert.True(area.HasVisionFromTo(new Vector2Int(2, 5), new Vector2Int(8, 5), out _));

            // A second creature standing in the opening closes the way round.
            var other = area.SpawnCreatureAt(Board.SkeletonChicken, 5, 5).GetComponent<MapObject>();
            area.InsertMapObject(other);
            Assert.Null(Queries.FindPathTo(chicken, new Vector2Int(8, 2), PathSearchStyleId.NoWalkingOverAllies));
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }
    }
}
