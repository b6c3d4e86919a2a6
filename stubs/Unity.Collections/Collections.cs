// Stand-in for Unity.Collections: the game imports the namespace but uses none of its types.
namespace Unity.Collections
{
    internal static class CollectionsNamespace
    {
    }
}
