/// <summary>
/// Serializable list of easing curves for interpolation. Every family other than Linear has in, out
/// and in-out variants.
/// </summary>
[System.Serializable]
public enum InterpolationTypeId {
  Linear,
  CubicEaseIn,
  CubicEaseOut,
  CubicEaseInOut,
  QuadraticEaseIn,
  QuadraticEaseOut,
  QuadraticEaseInOut,
  QuarticEaseIn,
  QuarticEaseOut,
  QuarticEaseInOut,
  QuinticEaseIn,
  QuinticEaseOut,
  QuinticEaseInOut,
  ElasticEaseIn,
  ElasticEaseOut,
  ElasticEaseInOut,
  BounceEaseInOut,
  BounceEaseOut,
  BounceEaseIn,
  SineEaseIn,
  SineEaseOut,
  SineEaseInOut,
  CircularEaseIn,
  CircularEaseOut,
  CircularEaseInOut,
  ExpotentialEaseIn,
  ExpotentialEaseOut,
  ExpotentialEaseInOut,
  BackEaseIn,
  BackEaseOut,
  BackEaseInOut,
  /// <summary>
  /// Count is 31, the number of curves above it, as long as it stays the last member.
  /// </summary>
  Count
}
