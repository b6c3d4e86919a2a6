using DG.Tweening;
using Pathfinding;
using UnityEngine;


/// <summary>
/// Base for map objects a search tile can trigger; every hook defaults to doing nothing, so
/// subclasses override only what they need.
/// </summary>
public abstract class Searchable : MonoBehaviour
{
    public virtual void Search(EventArguments eventArguments)
    {
    }

    /// <summary>
    /// Called before the search becomes active, to check search conditions. Example: lockpicking needs a lockpick item.
    /// </summary>
    /// <returns>True is the search can happen right now</returns>
    public virtual bool CanPerformSearch()
    {
        return true;
    }

    /// <summary>
    /// Shown in a speech bubble over the searcher when CanPerformSearch returns false; the default
    /// is an empty phrase.
    /// </summary>
    public virtual string GetPhraseForSearchFailure()
    {
        return "";
    }

    public virtual void PlayAnimationForSearchFailure()
    {
    }
}
