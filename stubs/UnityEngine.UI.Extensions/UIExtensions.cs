// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): src only imports the namespace, so it holds no public API.
namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceHolder
    {
    }
}
