// Stand-in for Unity.Jobs: the game imports the namespace but uses none of its types.
namespace Unity.Jobs
{
    internal static class JobsNamespace
    {
    }
}
