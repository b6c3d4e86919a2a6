// Stand-in for Master Audio (DarkTonic.MasterAudio): the game imports the namespace but uses none of its types.
namespace DarkTonic.MasterAudio
{
    internal static class MasterAudioNamespace
    {
    }
}
