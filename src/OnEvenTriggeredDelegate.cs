/// <summary>
/// Signature for handlers that receive a single EventArguments object when an event fires.
/// </summary>
public delegate void OnEvenTriggeredDelegate(EventArguments eventArgs);
