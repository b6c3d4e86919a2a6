// Stand-in for PoolManager (PathologicalGames): the game imports the namespace but uses none of its types.
namespace PathologicalGames
{
    internal static class PathologicalGamesNamespace
    {
    }
}
