// Stand-in for Unity.Burst and Unity.Burst.CompilerServices: the game imports the namespaces but uses none of their types.
namespace Unity.Burst
{
    internal static class BurstNamespace
    {
    }
}

namespace Unity.Burst.CompilerServices
{
    internal static class BurstCompilerServicesNamespace
    {
    }
}
