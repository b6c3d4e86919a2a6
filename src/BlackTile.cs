/*
 * A hidden trap tile that fires once, when a creature of another team moves onto it. It shows its
 * graphics, interrupts the movement and stops listening. It then queues a waiting event on
 * CharacterTurnSystem. When that event runs, subclasses act through OnActivatedOnMove, and the
 * object deactivates after CharacterTurnSystem's ActiveEvents has emptied. Movers with a matching
 * item skip the trap entirely.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class BlackTile : MonoBehaviour
{
    public AudioClip[] RevealSFX;

    public CreatureTeamId Team;

    public GameObject GraphicsRoot;

    List<Floor> FloorsSubscribed = new List<Floor>();

    private const bool AlwaysVisibleSystem = true;

    public float HurtTime = 0.3f;

    public bool IsHeroicOnly;

    void Start()
    {
        // Returns before subscribing when a Creator instance exists, so the trap never fires in
        // that case.
        if (SingletonMonoBehaviour<Creator>.Instance)
        {
            return;
        }

        var mapObject = GetComponent<MapObject>();
        GetComponent<MapObject>().OnMapObjectMovedOnMe += ActivateTrapOnMove;
    }

    /// <summary>
    /// check no trigger band
    /// </summary>
    public static bool IsHeroWhoStepedInWearingTrapNoTriggerItem(MapObject mapObject)
    {
        // The check passes when any power slot's prefab instance carries this asset id; the mover
        // must have a Creature component.
        AssetId trapTriggerBand = new(133999244238323395L);
        List<PowerSlot> heroItems = mapObject.GetComponent<Creature>().Powers;

        for (int i = 0; i < heroItems.Count; i++)
        {
            if (heroItems[i].PowerPrefabInstance.GetComponent<GlobalAssetId>().Id == trapTriggerBand)
            {
                return true;
            }
        }

        return false;
    }

    void ActivateTrapOnMove(MoveStepArgs args)
    {
        if (IsHeroWhoStepedInWearingTrapNoTriggerItem(args.CreatureRef))
        {
            return;
        }

        // Only creatures of a different team trigger it; same-team movers pass over unaffected.
        if (Team != args.CreatureRef.GetComponent<Creature>().Team)
        {
            var cloths = args.CreatureRef.GetComponentInChildren<CreatureClothes>();

            // Heroic-only traps also ignore movers whose clothes category is not Heroic.
            if (IsHeroicOnly && cloths.Category != CreatureCategoryId.Heroic)
            {
                return;
            }

            GraphicsRoot.SetActive(true);
            args.InterruptMovement = true;
            // Unsubscribing makes the trap fire only once; the queued event later hands these same
            // args back to OnWaitingEventExecuted.
            GetComponent<MapObject>().OnMapObjectMovedOnMe -= ActivateTrapOnMove;
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData
            {
                ActionRef = OnWaitingEventExecuted,
                Args = args
            });
        }
    }

    /// <summary>
    /// Hook for subclasses to apply the trap's effect; the base does nothing.
    /// </summary>
    protected virtual void OnActivatedOnMove(MoveStepArgs args)
    {
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        var args = sourceArgs as MoveStepArgs;
        OnActivatedOnMove(args);
        StartCoroutine(HideOnResumeGameplay());
    }

    protected IEnumerator HideOnResumeGameplay()
    {
        // Polls each frame so the trap disappears only once no active events remain.
        while (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0)
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    void RevealTrap(MoveStepArgs args)
    {
        if (Team != args.CreatureRef.GetComponent<Creature>().Team)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(RevealSFX);
            GetComponent<MapObject>().OnMapObject_IsAboutToMoveOnMyTile -= RevealTrap;
            gameObject.SetActive(true);

            // Registering the coroutine makes the moving creature wait for the reveal animation
            // before continuing.
            args.WaitForRoutineToCompleteBeforeContinue.Add(StartCoroutine(RevealSlowly()));
        }
    }

    IEnumerator RevealSlowly()
    {
        MapObjectAnimations anim = GetComponent<MapObjectAnimations>();

        anim.SpawnFall(false);

        // Waits each frame while the animation component is still in ActiveEvents, then adds 0.1
        // s.
        while (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Contains(anim))
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.1f);
    }
}
