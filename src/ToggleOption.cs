/// <summary>
/// Two-state setting in which Off is zero and On is one.
/// </summary>
public enum ToggleOption {
  Off,
  On
}
