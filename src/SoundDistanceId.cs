/// <summary>
/// Used for defining how the sounds should
/// behave in case they got too far away or vise versa
/// </summary>
public enum SoundDistanceId
{
  /// <summary>
  /// Sound2D is zero, so it is the default for sounds that are not set.
  /// </summary>
  Sound2D,
  Sound3D,
  VolumeBasedOnMonarchDistance
}
