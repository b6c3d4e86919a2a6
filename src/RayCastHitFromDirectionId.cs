/// <summary>
/// Side from which a ray cast hit arrived: left, right, top or bottom.
/// </summary>
public enum RayCastHitFromDirectionId
{
  FromLeft,
  FromRight,
  FromTop,
  FromBottom,
}
