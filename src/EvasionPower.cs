/*
 * A passive power that can move its owner one square away from an incoming weapon attack.
 * Initialize builds the dice roller and subscribes to the map's before-damage event. Each matching
 * attack rolls the dice, and a success tags the damage with the Evasion modifier. The owner then
 * steps to a random free cell next to its footprint. After every roll, the status icon is shown
 * again only if the next roll is previewed as a success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Debug = UnityEngine.Debug;

public class EvasionPower : BasePower
{
    /// <summary>
    /// Created in Initialize from TriggerEveryXRolls, and shared by the icon preview and the real
    /// roll in the damage handler.
    /// </summary>
    RandomDiceRollerTrueOrFalse Dice;
    public int TriggerEveryXRolls = 1;
    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);
        // Fires for every damage source on the map, so the handler filters for attacks aimed at
        // this owner.
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeDefenderReceiveDamageSource, this);
        if (Dice.Preview())
        {
            AddAsActiveStatusPower();
        }
    }
    public override string GetTooltipDescription(string baseText)
    {
        return base.GetTooltipDescription(string.Format(baseText, GetPercentTooltip(1, TriggerEveryXRolls)));
    }

    /// <summary>
    /// Conditional removes every call to this method from builds where UNITY_EDITOR is not defined.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    void EditorOnly_DebugLogEvasion(string message)
    {
        Debug.Log("[Evasion] " + message);
    }
    void OnBeforeDefenderReceiveDamageSource(EventArguments args)
    {
        var evtArgs = args as DamageSourceEventArgs;
        // Only weapon-card attacks against the owner qualify. A null CardUsed, meaning no card,
        // never triggers evasion.
        if (evtArgs.Defender == OwnerRef && evtArgs.CardUsed != null && evtArgs.CardUsed.IsWeaponCard())
        {
            Creature c = OwnerRef.GetComponent<Creature>();
            // A creature that cannot move never rolls, so the dice state is left untouched.
            if (c.IsInModifiedState(ModifiedStateId.CannotMove)) return; //Do nothing. Is sleeped or stunned.
            var cells = FindEmptyCells();
            // When no adjacent cell is reachable, the dice is not rolled and the status icon is
            // not refreshed.
            if (cells.Count > 0)
            {
                if (Dice.Roll())
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);

                    // The modifier is added before the move, inside this before-damage event, so
                    // the damage code can see the attack was evaded.
                    evtArgs.DamageModifiers.Add(DamageSourceModifierId.Evasion);
                    var randomCell = cells[RNG.Next(0, cells.Count)];
                    var WhereDodge = Queries.GetDirection(OwnerRef.GridPosition, randomCell);
                    Evade(OwnerRef, WhereDodge, 1);
                }
                //Add as background or Remove.
                RemoveAsActiveStatusPower();
                if(Dice.Preview())
                {
                    AddAsActiveStatusPower();
                }
            }
        }
    }
    /// <summary>
    /// Collects cells that share an edge with the owner's footprint and that the owner could step
    /// one square into. For a 1x1 owner the loop covers a 3x3 block. Skipping the 4 corners and the
    /// 1 inner cell leaves 4 candidates. For a 2x2 owner, 16 − 4 corners − 4 inner leaves 8.
    /// </summary>
    [Button] List<Vector2Int> FindEmptyCells()
    {
        var cells = new List<Vector2Int>();
        //Looking ONLY for the outside range. So, the inside squares are ignored.
        for (int ix = -1; ix <= OwnerRef.Size.x; ix++)
            for (int iy = -1; iy <= OwnerRef.Size.y; iy++)
            {
                if (ix == -1 && iy == -1) continue;
                if (ix == OwnerRef.Size.x && iy == -1) continue;
                if (ix == -1 && iy == OwnerRef.Size.y) continue;
                if (ix == OwnerRef.Size.x && iy == OwnerRef.Size.y) continue;

                // Cells inside the footprint itself are skipped.
                if (ix >= 0 && iy >= 0 && ix < OwnerRef.Size.x && iy < OwnerRef.Size.y) continue;
                
                var cellPos = OwnerRef.GridPosition + new Vector2Int(ix, iy);
                var direction = Queries.GetDirection(OwnerRef.GridPosition, cellPos);
                // The cell counts only if a one-square move in that direction succeeds. The
                // landing square from that move is not kept.
                if (CanCreatureMoveToDirectionForDistance(OwnerRef, direction, 1, out int distanceTravelled, out Vector2Int landingSquare))
                {
                    cells.Add(cellPos);
                }
            }
        return cells;
    }
    /// <summary>
    /// Plays the move animation, then updates the owner's position on the map. It returns false and
    /// does nothing if the move is not possible.
    /// </summary>
    bool Evade(MapObject creature, Vector2Int direction, int distance)
    {
        bool wasSuccessful = false;
        if (CanCreatureMoveToDirectionForDistance(creature, direction, distance, out int distanceTraveled, out Vector2Int landingSquare))
        {
            wasSuccessful = true;
            creature.GetComponent<MapObjectAnimations>().MoveWithDirection(direction, distanceTraveled);
            SingletonMonoBehaviour<Map>.Instance.MapAreaRef.ChangeMapObjectPosition(creature, landingSquare);
        }
        return wasSuccessful;
    }

    /// <summary>
    /// Steps up to distance squares while the next square has no path blocker, ignoring the
    /// creature itself. A blocked step leaves landingSquare unchanged. A second pass then backs off
    /// one square at a time until the creature can stand there. Example: distance 1 with a free
    /// next square gives distanceTravelled 1. If the creature cannot stand on that square, it backs
    /// off to 0 and the result is false.
    /// </summary>
    bool CanCreatureMoveToDirectionForDistance(MapObject creature, Vector2Int direction, int distance, out int distanceTravelled, out Vector2Int landingSquare)
    {
        landingSquare = creature.GridPosition;
        var exceptionsList = new List<MapObject>();
        exceptionsList.Add(creature);
        distanceTravelled = 0;
        for (int i = 0; i < distance; i++)
        {
            if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasPathBlockerAt(landingSquare + direction, exceptionsList) == false)
            {
                landingSquare = landingSquare + direction;
                distanceTravelled++;
            }
        }

        //Ensure the destination square is free of any obstacles
        for (int i = 0, steps = distanceTravelled; i < steps; i++)
        {
            if (Queries.CanCreatureStandOnTile(creature, landingSquare, true))
                break;
            landingSquare = landingSquare - direction;
            distanceTravelled--;
        }

        // Success means at least one square was gained after backing off.
        var wasSuccessful = distanceTravelled > 0;
        return wasSuccessful;
    }
}
