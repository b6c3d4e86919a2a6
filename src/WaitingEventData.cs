/*
 * Pairs a callback with the event arguments stored for calling it later.
 */
using System;
using UnityEngine;

public sealed class WaitingEventData
{
    public Action<EventArguments> ActionRef;
    public EventArguments Args;
}
