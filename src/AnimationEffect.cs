/*
 * Effect whose Play does nothing; it does not call Stop itself.
 */
using UnityEngine;

public class AnimationEffect : IVisualEffect
{
    public override void Play()
    {

    }
}
