/// <summary>
/// Declares an empty singleton component with no behaviour of its own.
/// </summary>
public class WorldCameraDirectionEffect : SingletonMonoBehaviour<WorldCameraDirectionEffect>
{
}
