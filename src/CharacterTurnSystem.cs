/*
 * Runs the turn loop as a per-frame state machine over the registered creatures. Outside combat it
 * cycles through Creatures by their remaining actions; once any monster is registered it enters
 * combat, builds a random initiative order, animates the turn indicators and hands turns along
 * that order until one team is gone. Animations and delays hold the loop by adding an object to
 * ActiveEvents and removing it when done, and Update does nothing else while that list is
 * non-empty. Queued WaitingEvents run one per frame once it empties. Activating a creature is
 * itself a blocking coroutine that highlights it and may move the camera and cursor.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// This class will handle who is going to play
public class CharacterTurnSystem : SingletonMonoBehaviour<CharacterTurnSystem>
{
    public enum TurnBasedStateId
    {
        None, //handling entry and exit
        EnterCombat,
        Combat,
        ExitCombat,        
        /// <summary>
        /// Like ExitCombat, but Update only clears state, card counters and the order here: no win
        /// sound, no action reset and no restoration of the pre-combat turn.
        /// </summary>
        ExitCombatDueToFloorChange
    }

    [NaughtyAttributes.ShowNativeProperty]
    public TurnBasedStateId State
    {
        get;
        private set;
    }

    [Header("Debug")]
    public bool IsAnimatingTurnOrder;

    /// <summary>
    /// Any object in this list stops Update from advancing turns until it is removed. The same
    /// object (often this component) can be added by several coroutines at once, and List.Remove
    /// drops one occurrence, so each Add needs exactly one matching Remove.
    /// </summary>
    public List<MonoBehaviour> ActiveEvents = new List<MonoBehaviour>();

    //this is for events waiting for the creature to finish all their animations. we raise them once there are not active events
    public List<WaitingEventData> WaitingEvents = new List<WaitingEventData>();

    /// <summary>
    /// Kept in registration order; this is the turn order outside combat and the source for the
    /// team checks.
    /// </summary>
    public List<Creature> Creatures = new List<Creature>();
    /// <summary>
    /// Combat turn order, highest rolled initiative first, rebuilt at combat start and at the start
    /// of every round.
    /// </summary>
    public List<Creature> BattleTurnOrder = new List<Creature>();

    public Creature ActiveTurnCharacter
    { get; private set; }

    public bool IsWaitingInputForActiveCharacter
    { get; private set; }

    /// <summary>
    /// Saved on entering combat so ExitCombat can resume the out-of-combat cycle with the creature
    /// after this one.
    /// </summary>
    Creature NextCreatureToPlayBeforeEnterCombat;

    /// <summary>
    /// Used both as a tween duration and as a blocking delay in seconds.
    /// </summary>
    public const float TurnIndicationAnimationMoveSpeed = 0.8f;

    /// <summary>
    /// Only acts during Combat; ExitCombat is raised here because the ExitCombatDueToFloorChange
    /// branch in Update does not raise it.
    /// </summary>
    public void HandleCombatStateFromFloorChange()
    {
        if (this.State == TurnBasedStateId.Combat)
        {
            SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.ExitCombat, null);
            State = TurnBasedStateId.ExitCombatDueToFloorChange;
        }
    }

    /// <summary>
    /// Update clears IsWaitingInputForActiveCharacter at the start of every frame and sets it again
    /// only when the active creature still has actions and nothing is pending, so this answer
    /// reflects the latest Update.
    /// </summary>
    public bool IsAvaiableForPlayerInput()
    {
        if (CharacterTurnSystem.Instance.ActiveEvents.Count > 0)
            return false;

        if (CharacterTurnSystem.Instance.WaitingEvents.Count > 0)
            return false;

        if (!CharacterTurnSystem.Instance.IsWaitingInputForActiveCharacter)
            return false;

        return true;
    }

    /// <summary>
    /// Linear search; a creature that is not in the order also gets 0, the same as the first slot.
    /// </summary>
    public int GetBattleOrderPosition(Creature c)
    {
        for (int i = 0; i < this.BattleTurnOrder.Count; i++)
        {
            if (this.BattleTurnOrder[i] == c)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Slot indexes the list after removal. Example: [A,B,C] with (C,0) becomes [C,A,B] and C shows
    /// 1; the other creatures keep their old displayed numbers.
    /// </summary>
    public void ManualBattleOrderPosition(Creature c, int slot)
    {
        this.BattleTurnOrder.Remove(c);
        this.BattleTurnOrder.Insert(slot, c);
        c.GetComponent<CreaturePresentation>().SetTurnOrder(slot + 1);
    }

    public void Register(Creature c)
    {
        this.Creatures.Add(c);

        // A creature registered mid-combat joins the end of the current order instead of waiting
        // for the next rebuild, and only if it has primary actions.
        if (State == TurnBasedStateId.Combat)
        {
            CreatureClothes classes = c.GetComponentInChildren<CreatureClothes>();
            

            if (c.PrimaryActions.Amount > 0)
            {
                // Holds turn progression until the indicator tween completes, or releases at once
                // in the video build.
                ActiveEvents.Add(this);

                // The newcomer's number is one past the last entry's displayed index; if the last
                // entry shows 4, the newcomer shows 5 and gets ActiveInitiative 5.
                int initiative = BattleTurnOrder[BattleTurnOrder.Count - 1].GetComponent<CreaturePresentation>().BattleTurnOrderIndex; //get last order number
                this.BattleTurnOrder.Add(c);
                c.GetComponent<CreaturePresentation>().SetTurnOrder(initiative + 1);
                HeroAttributes attributes = c.GetComponentInChildren<HeroAttributes>();
                if (attributes != null)
                {
                    attributes.ActiveInitiative = initiative + 1;
                }

                CreaturePresentation p = c.GetComponent<CreaturePresentation>();
                // Hidden until the delayed tween starts; OnStart shows it again after the
                // one-second delay.
                p.TurnOrderIndicatorRef.SetActive(false);

                if (!SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
                {
                    Vector2 position = p.TurnOrderIndicatorRef.transform.localPosition;
                    Vector2 to = classes.CustomOverheadIconsPosition.transform.localPosition;

                    // Both ends share the same x, so the indicator only drops vertically from the
                    // overhead icon position to its resting place.
                    position.x = p.Base.transform.GetChild(0).GetChild(1).localPosition.x;
                    to.x = position.x;

                    // From(to, true) places the indicator at the overhead position immediately and
                    // tweens it back to its saved local position; the tween is tagged with the
                    // indicator's instance id.
                    p.TurnOrderIndicatorRef.transform
                        .DOLocalMove(position, TurnIndicationAnimationMoveSpeed)
                        .SetDelay(1f) //delay so that stacked kill/damage animations and sounds will not delay movement, a little hacky but works
                        .OnStart(() =>
                        {
                            p.TurnOrderIndicatorRef.SetActive(true);
                        })
                        .From(to, true)
                        .SetId(p.TurnOrderIndicatorRef.GetInstanceID())
                        .SetEase(Ease.OutSine)
                        .OnComplete(() =>
                        {
                            // Releases the hold taken above once the indicator has landed.
                            ActiveEvents.Remove(this);
                        });
                }
                else
                {
                    ActiveEvents.Remove(this);
                }                                
            }

            
            
        }
    }

    /// <summary>
    /// Removes the creature from both lists. Clearing ActiveTurnCharacter makes a later Combat or
    /// None step in Update pick the next creature.
    /// </summary>
    public void Unregister(Creature c)
    {
        this.Creatures.Remove(c);

        if (c == this.ActiveTurnCharacter)
        {
            this.ActiveTurnCharacter = null;
        }
        

        this.BattleTurnOrder.Remove(c);

        
    }       

    /// <summary>
    /// Sets the state directly, with none of the side effects that Update runs on transitions.
    /// </summary>
    public void SetStateManually(TurnBasedStateId id)
    {
        this.State = id;
    }

    /// <summary>
    /// Each frame clears the input flag, then does at most one thing: runs one waiting event, or
    /// advances the state machine by one step.
    /// </summary>
    void Update()
    {
        this.IsWaitingInputForActiveCharacter = false;

        if (SingletonMonoBehaviour<Game>.Instance.State != Game.GameStateId.Playing)
        {
            return;
        }

        if (this.WaitingEvents.Count > 0 && this.ActiveEvents.Count == 0)
        {
            // Runs the oldest waiting event and returns, so only one runs per frame, and any hold
            // it adds to ActiveEvents delays the next one.
            WaitingEvents[0].ActionRef.Invoke(WaitingEvents[0].Args);
            WaitingEvents.RemoveAt(0);
            return;
        }

        // Together these checks only pass when both lists are empty.
        if (this.ActiveEvents.Count <= 0 &&
            this.ActiveEvents.Count == 0 &&
            this.WaitingEvents.Count == 0)
        {
            switch (this.State)
            {

                case TurnBasedStateId.EnterCombat:
                
                    if (!SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.EnterBattle);
                    }
                   
                    Debug.Log("Enter combat");

                    this.NextCreatureToPlayBeforeEnterCombat = this.ActiveTurnCharacter;
                    this.State = TurnBasedStateId.Combat;
                    // Every creature starts combat with full actions and no highlight before the
                    // order is built.
                    this.ResetActionsToMaxForAllCreatures();

                    {
                        // The order animation adds its hold to ActiveEvents synchronously, so the
                        // Combat branch does not run until the order has been shown and the first
                        // creature activated.
                        this.CreateBattleTurnOrder();
        
                        SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.EnterCombat, null);
                    }                    
                    break;

                case TurnBasedStateId.Combat:

                    bool areThereHeroesLeft = this.AreTeamCreaturesRegistered(CreatureTeamId.Heroes);
                    bool areThereEnemiesLeft = this.AreTeamCreaturesRegistered(CreatureTeamId.Monsters);

                    // With no heroes left, either the pending floor change goes ahead (when heroes
                    // left through the exit) or the turn system disables itself.
                    if (!areThereHeroesLeft)
                    {
                        if (SingletonMonoBehaviour<Game>.Instance.CreaturesWaitingForExit.Count > 0)
                        {
                            SingletonMonoBehaviour<Game>.Instance.ChangeFloorIfAllHeroesExited();
                        }
                        else
                        {
                            this.IsWaitingInputForActiveCharacter = false; //this is left in case heroes are left waiting for plates to exit, combat can end because of this too
                            this.ActiveTurnCharacter = null;
                            // Disabling the component stops Update from running at all.
                            this.enabled = false;
                        }                        
                    }
                    else if (!areThereEnemiesLeft)
                    {
                        this.State = TurnBasedStateId.ExitCombat;
                    }
                    else
                    {
                        // The active creature keeps receiving input while it has actions;
                        // otherwise the turn passes on.
                        if (this.ActiveTurnCharacter != null && this.ActiveTurnCharacter.PrimaryActions.HasActionsLeft)
                        {
                            this.IsWaitingInputForActiveCharacter = true;
                        }
                        else
                        {
                            this.FindNextCreatureToPlayOrEndTurn();
                            // Raised after every pass, whether a next creature was activated or a
                            // new round was started.
                            SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.CombatTurnAdvancedToNextRound, null);
                        }
                    }
                    break;

                case TurnBasedStateId.ExitCombatDueToFloorChange:
                    {
                        this.State = TurnBasedStateId.None;
                        this.ClearCardsUsedOncePerBattle();
                        this.BattleTurnOrder.Clear();
                    }                    
                    break;

                case TurnBasedStateId.ExitCombat:
                    {
                        Debug.Log("Exit combat");

                        SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.ExitCombat, null);

                        this.State = TurnBasedStateId.None;

                        this.ClearCardsUsedOncePerBattle();

                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.WinBattle);
                        this.ResetActionsToMaxForAllCreatures();

                        // Restores the out-of-combat cycle. Example: Creatures [A,B,C,D] with B
                        // saved: A and B get zero actions and no highlight, the remaining list is
                        // [C,D], and C is activated. If the saved creature is last, nobody is
                        // activated here.
                        if (NextCreatureToPlayBeforeEnterCombat != null)
                        {
                            if (Creatures.Contains(NextCreatureToPlayBeforeEnterCombat))
                            {
                                List<Creature> order = new List<Creature>();
                                bool found = false;

                                for (int i = 0; i < this.Creatures.Count; i++)
                                {
                                    if (found)
                                    {
                                        order.Add(Creatures[i]);
                                    }
                                    else
                                    {
                                        this.Creatures[i].PrimaryActions.SetToZero();
                                        this.Creatures[i].GetComponent<GlowColorManager>().ApplyHighlights(false);

                                        if (this.Creatures[i] == NextCreatureToPlayBeforeEnterCombat)
                                        {
                                            found = true;
                                        }
                                    }
                                }

                                if (order.Count > 0)
                                {
                                    ActivateActiveTurnCharacter(order[0]);
                                }

                            }
                        }
                        this.BattleTurnOrder.Clear();
                    }                    
                    break;

                // Any registered monster starts combat on the next frame; otherwise creatures take
                // turns in Creatures order.
                case TurnBasedStateId.None:
                    {                        
                        areThereEnemiesLeft = this.AreTeamCreaturesRegistered(CreatureTeamId.Monsters);

                        if (areThereEnemiesLeft)
                        {
                            this.State = TurnBasedStateId.EnterCombat;
                        }
                        else
                        {
                            if (this.ActiveTurnCharacter != null && this.ActiveTurnCharacter.PrimaryActions.HasActionsLeft)
                            {
                                this.IsWaitingInputForActiveCharacter = true;
                            }
                            else
                            {
                                this.FindNextCreatureToPlayOrEndTurn();
                            }
                        }                        
                    }                    
                    break;
            }           
        }
    }

    /// <summary>
    /// Holds turn progression for the given number of seconds.
    /// </summary>
    public void DelayGame(float delay)
    {
        StartCoroutine (DelayGameRoutine(delay));
    }

    IEnumerator DelayGameRoutine(float delay)
    {
        ActiveEvents.Add(this);

        yield return new WaitForSeconds(delay);

        ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Picks the first creature in the current list that still has actions. If none has any, it
    /// starts a new round.
    /// </summary>
    private void FindNextCreatureToPlayOrEndTurn()
    {
        Creature nextChar = null;

        List<Creature> listToUse = Creatures;

        // Combat uses the battle order unless it is empty; other states use registration order.
        if (this.State == TurnBasedStateId.EnterCombat ||
            (this.State == TurnBasedStateId.Combat && BattleTurnOrder.Count > 0))
        {
            listToUse = BattleTurnOrder;
        }

        for (int i = 0; i < listToUse.Count; i++)
        {
            if (listToUse[i].PrimaryActions.HasActionsLeft)
            {
                nextChar = listToUse[i];
                break;
            }
        }

        if (nextChar != null)
        {
            // Holds 0.8 seconds before a monster's turn and 0.2 seconds before a hero's turn,
            // while activation itself waits 0.1 seconds.
            float delay = TurnIndicationAnimationMoveSpeed;

            if (nextChar.Team == CreatureTeamId.Heroes)
            {
                delay = 0.2f;
            }

            // Update stays held until both this delay and the activation routine have finished.
            StartCoroutine(DelayGameRoutine(delay));
            this.ActivateActiveTurnCharacter(nextChar, 0.1f);
        }
        else
        {
            // Everyone is spent, so actions are reset. The round sound plays only with more than
            // one creature. In combat a new order is built, and its animation activates the first
            // creature; outside combat the first registered creature plays.
            if (listToUse.Count > 0)
            {
                this.ResetActionsToMaxForAllCreatures();

                if (listToUse.Count > 1)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.BattleRoundCompleted);
                }

                if (this.State == TurnBasedStateId.EnterCombat || this.State == TurnBasedStateId.Combat)
                {
                    this.CreateBattleTurnOrder();
                    return;
                }
                this.ActivateActiveTurnCharacter(listToUse[0]);
            }
        }
    }

    private void ResetActionsToMaxForAllCreatures()
    {
        for (int j = 0; j < this.Creatures.Count; j++)
        {
            this.Creatures[j].PrimaryActions.SetToMax();
            this.Creatures[j].GetComponent<GlowColorManager>().ApplyHighlights(false);
        }
    }

    /// <summary>
    /// Resets every power's per-combat use counter; called on both combat exits.
    /// </summary>
    private void ClearCardsUsedOncePerBattle()
    {
        for (int i = 0; i < Creatures.Count; i++)
        {
            for (int j = 0; j < Creatures[i].Powers.Count; j++)
            {
                Creatures[i].Powers[j].TimesUsedThisCombat = 0;
            }
        }
    }

    /// <summary>
    /// Shuffles Creatures by drawing random slots and keeps only those with ActionsPerTurn above
    /// zero. Each creature with HeroAttributes then rerolls ActiveInitiative from its Initiative.
    /// Each creature is inserted before the first entry with attributes and a strictly lower roll;
    /// otherwise it is appended. Example: shuffled A=3, B=5, C=3 gives [A], then [B,A], then
    /// [B,A,C], so ties keep shuffle order. Creatures without attributes are appended where they
    /// fall.
    /// </summary>
    private void CreateBattleTurnOrder()
    {        
        this.BattleTurnOrder.Clear();

        var tempList = new List<Creature>(this.Creatures);
        var creatureWithActions = new List<Creature>();

        while (tempList.Count > 0)
        {
            int randomSlot = RNG.Next(0, tempList.Count);
            Creature c = tempList[randomSlot];

            if (c.GetComponentInChildren<CreatureClothes>().ActionsPerTurn > 0)
            {
                creatureWithActions.Add(c);
            }

            tempList.RemoveAt(randomSlot);
        }

        for (int i = 0; i < creatureWithActions.Count; i++)
        {
            HeroAttributes attributes = creatureWithActions[i].GetComponentInChildren<HeroAttributes>();
            if (attributes != null)
            {
                attributes.ActiveInitiative = RNG.Next(1, attributes.Initiative + 1);
            }
        }        

        for (int i = 0; i < creatureWithActions.Count; i++)
        {
            bool wasAdded = false;
            HeroAttributes attributes = creatureWithActions[i].GetComponentInChildren<HeroAttributes>();

            if (attributes != null)
            {
                for (int j = 0; j < this.BattleTurnOrder.Count; j++)
                {
                    HeroAttributes otherAttributes = this.BattleTurnOrder[j].GetComponentInChildren<HeroAttributes>(); //check if null as well, so skip entries which themselves are not a creature

                    if (otherAttributes != null && attributes.ActiveInitiative > otherAttributes.ActiveInitiative)
                    {
                        this.BattleTurnOrder.Insert(j, creatureWithActions[i]);
                        wasAdded = true;
                        break;
                    }
                }
            }
            
            if (!wasAdded)
            {
                this.BattleTurnOrder.Add(creatureWithActions[i]);
            }
        }        

        // The animation holds the turn loop and activates BattleTurnOrder[0] when it ends.
        StartCoroutine(AnimateTurnOrder());
    }

    IEnumerator AnimateTurnOrder()
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        IsAnimatingTurnOrder = true;

        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            List<Vector2> positions = new List<Vector2>();


            for (int i = 0; i < this.BattleTurnOrder.Count; i++)
            {
                Creature creature = this.BattleTurnOrder[i];

                if (creature)
                {
                    CreaturePresentation presentation = creature.GetComponent<CreaturePresentation>();

                    // Unity's object-to-bool conversion is true when the component exists; only
                    // such creatures get a displayed number.
                    bool isPlayable = creature.GetComponentInChildren<HeroAttributes>();
                    if (isPlayable)
                    {
                        presentation.SetTurnOrder(i + 1);
                    }
        
                    presentation.TurnOrderIndicatorRef.SetActive(false);
                    positions.Add(presentation.transform.position + Vector3.up * 3.5f);
                }                
            }
                        

            // The camera centers on the average indicator position only when auto-focus is on, the
            // user is not scrolling, and that point is off the central screen area.
            if (SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraAutoFocus == ToggleOption.On)
            {
                Vector2 average = Vector2.zero;

                for (int i = 0; i < positions.Count; i++)
                {
                    average += positions[i];
                }

                Vector2 averagePos = average / positions.Count;

                if (!IsUserAttemptingToScroll())
                {
                    if (IsPositionOutsideScreenBounds(averagePos))
                    {
                        SingletonMonoBehaviour<CameraManagement>.Instance.FocusOnPosition(averagePos);
                    }                    
                }
            }



            float moveDuration = TurnIndicationAnimationMoveSpeed;
            for (int i = 0; i < this.BattleTurnOrder.Count; i++)
            {
                Creature creature = this.BattleTurnOrder[i];

                if (creature)
                {
                    // Indicators drop one after another 0.35 seconds apart. Their durations run
                    // 0.8, 0.76, 0.72 and so on, and stay at 0.2 from the sixteenth creature on.
                    yield return new WaitForSeconds(0.35f);
                    var presentation = creature.GetComponent<CreaturePresentation>();

                    Vector2 position = presentation.TurnOrderIndicatorRef.transform.localPosition;
                    Vector2 to = creature.GetComponentInChildren<CreatureClothes>().CustomOverheadIconsPosition.transform.localPosition;

                    position.x = presentation.Base.transform.GetChild(0).GetChild(1).localPosition.x;
                    to.x = position.x;

                    presentation.TurnOrderIndicatorRef.SetActive(true);
                    presentation.TurnOrderIndicatorRef.transform.DOLocalMove(position, moveDuration).From(to, true).SetEase(Ease.OutSine);

                    moveDuration -= 0.04f;

                    if (moveDuration <= 0.2f)
                    {
                        moveDuration = 0.2f;
                    }
                }                
            }

            // Waits one more tween length so the last indicator can land before the event is
            // raised.
            yield return new WaitForSeconds(moveDuration);
            SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.DuringBattleTurnOrderCreated, null);

        }

        // The hold is released just before activation; the activation routine adds its own hold
        // synchronously, so Update gets no free frame in between.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
        this.ActivateActiveTurnCharacter(BattleTurnOrder[0]);
        IsAnimatingTurnOrder = false;
    }

    public bool AreTeamCreaturesRegistered(CreatureTeamId team)
    {
        for (int i = 0; i < this.Creatures.Count; i++)
        {
            if (this.Creatures[i].Team == team)
            {
                return true;
            }
        }
        return false;
    }

    public void ActivateActiveTurnCharacter(Creature creature, float delay = 0f)
    {
        StartCoroutine(ActivateActiveTurnCharacterRoutine(creature, delay));
    }

    /// <summary>
    /// Holds the turn loop until the newly active creature has been highlighted, the camera has had
    /// time to focus, and the gamepad cursor has been moved.
    /// </summary>
    IEnumerator ActivateActiveTurnCharacterRoutine(Creature creature, float delay)
    {
        this.ActiveEvents.Add(this);

        yield return new WaitForSeconds(delay);

        // Removes the previous creature's highlight before switching.
        if (this.ActiveTurnCharacter != null)
        {
            this.ActiveTurnCharacter.GetComponent<GlowColorManager>().ApplyHighlights(false);
        }

        this.ActiveTurnCharacter = creature;

        // A hero's turn resets the card UI's targeted slot and moves all cards to the center.
        if (this.ActiveTurnCharacter.Team == CreatureTeamId.Heroes)
        {
            SingletonMonoBehaviour<UIPowerManager>.Instance.UpdateTargetedAndHighlightedSlot(false);
            SingletonMonoBehaviour<UIPowerManager>.Instance.MoveAllCardsToCenterNow();
        }        

        if (SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraAutoFocus == ToggleOption.On)
        {
            yield return AutoFocusCamera();
        }        

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() &&
            SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef.CursorGridPosition.HasValue &&
            this.ActiveTurnCharacter.Team == CreatureTeamId.Heroes)
        {
            Vector2Int cursor = SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef.CursorGridPosition.Value;
            Vector2Int character = this.ActiveTurnCharacter.GetComponent<MapObject>().GridPosition;

            // The gamepad cursor jumps to the creature only when it is 9 or more apart by
            // Queries.DistanceXY.
            if (Queries.DistanceXY(cursor, character) >= 9)
            {
                SingletonMonoBehaviour<GameGamepadInput>.Instance.SetCursorGridPos(character);
            }
        }

        this.ActiveTurnCharacter.GetComponent<CreatureAnimations>().Jumb();
        this.ActiveTurnCharacter.GetComponent<GlowColorManager>().ApplyHighlights(true);
        this.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Focuses on the body collider's center when one is found, otherwise 3.5 units above the
    /// creature. It waits 0.4 seconds only if the camera actually moved.
    /// </summary>
    IEnumerator AutoFocusCamera()
    {
        Vector3 center = this.ActiveTurnCharacter.transform.position + Vector3.up * 3.5f;

        CapsuleCollider collider = this.ActiveTurnCharacter.GetComponentInChildren<CreatureClothes>().GetComponentInChildren<CapsuleCollider>();
        if (collider)
        {
            center = collider.transform.position + collider.center;
        }

        bool outsideBounds = IsPositionOutsideScreenBounds(center);

        if (!IsUserAttemptingToScroll() && outsideBounds)
        {            
            SingletonMonoBehaviour<CameraManagement>.Instance.FocusOnPosition(center);
            yield return new WaitForSeconds(0.4f);
        }
    }

    /// <summary>
    /// Counts as scrolling when the right stick magnitude exceeds 0.2 on gamepad, or while the
    /// right mouse button is held.
    /// </summary>
    bool IsUserAttemptingToScroll()
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            return SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.RightStickWithGameSettingsClamp().magnitude > 0.2f;
        }
        else
        {
            return Input.GetMouseButton(1);
        }
    }

    /// <summary>
    /// Works in screen fractions: the point is inside only for x between 0.15 and 0.85 and y
    /// between 0.25 and 0.85. Example: (0.5, 0.2) is outside because 0.2 &lt; (1 − 0.85) + 0.1 =
    /// 0.25.
    /// </summary>
    bool IsPositionOutsideScreenBounds(Vector3 centerOfCharacter)
    {
        Vector2 pos = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.WorldToScreenPoint(centerOfCharacter);
        Vector2 screenPoint = new Vector2(pos.x / Screen.width, pos.y / Screen.height);
        float topOffset = 0.1f;
        float ySpaceBelow = 0.85f;
        float ySpaceAbove = 0.85f;

        //x is left to right
        //y is bottom to top

        return
            screenPoint.y > ySpaceAbove || screenPoint.x > ySpaceBelow || screenPoint.x < (1 - ySpaceBelow) || screenPoint.y < (1 - ySpaceAbove) + topOffset;
    }

    /// <summary>
    /// True if any other registered creature has a different team; c itself is skipped.
    /// </summary>
    public bool HasEnemies(Creature c)
    {
        for (int i = 0; i < this.Creatures.Count; i++)
        {
            if (this.Creatures[i] == c)
            {
                continue;
            }
            
            if (this.Creatures[i].Team != c.Team)
            {
                return true;
            }
        }
        return false;
    }

    public List<Creature> GetAllEnemies(Creature c)
    {
        var list = new List<Creature>();
        for (int i = 0; i < this.Creatures.Count; i++)
        {
            if (this.Creatures[i] == c)
            {
                continue;
            }

            if (this.Creatures[i].Team != c.Team)
            {
                list.Add(this.Creatures[i]);
            }
        }
        return list;
    }

    /// <summary>
    /// Includes c itself when it is registered, unlike GetAllEnemies.
    /// </summary>
    public List<Creature> GetAllAllies(Creature c)
    {
        var list = new List<Creature>();
        for (int i = 0; i < this.Creatures.Count; i++)
        {
            if (this.Creatures[i].Team == c.Team)
            {
                list.Add(this.Creatures[i]);
            }
        }
        return list;
    }
}
