/*
 * Moves the owner to a random floor cell after it is hit with a default normal weapon card. Each
 * damage event is queued as a waiting event. When it runs, the code checks that the owner was the
 * defender, that the card qualifies, and that the owner is alive and active. It then scans the
 * whole map for cells the owner can stand on outside its current footprint and teleports it to one
 * of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportOnHitPower : BasePower
{
    public GameObject SubTemplate;


    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.EnterCombat, EnterCombat, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        //This power is not meant to use
        throw new System.NotImplementedException();
    }


    void EnterCombat(EventArguments args)
    {
    }
    void ExitCombat(EventArguments args)
    {
    }


    void OnAfterReceiveDamageSource(EventArguments args)
    {
        // Queued rather than handled at once, so the teleport happens only when the turn system
        // runs its waiting events.
        CharacterTurnSystem.Instance.WaitingEvents.Add(new WaitingEventData() { ActionRef = OnWaitingEventExecuted, Args = args });
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        if (gameObject.activeInHierarchy)
        {
            DamageSourceEventArgs args = sourceArgs as DamageSourceEventArgs;
            if (args.Defender == OwnerRef && args.CardUsed != null && args.CardUsed.IsDefaultNormalWeaponCard() && !OwnerRef.GetComponent<Health>().IsDead)
            {
                List<Vector2Int> cells = new List<Vector2Int>();

                for (int x = 0; x < Map.Instance.MapAreaRef.Width; x++)
                {
                    for (int y = 0; y < Map.Instance.MapAreaRef.Height; y++)
                    {
                        if (Map.Instance.MapAreaRef.HasFloor[x, y])
                        {
                            // Skips the cells of the owner's current footprint, so a cell it
                            // already covers cannot be chosen.
                            if (!Queries.IsCellWithinArea(new Vector2Int(x, y), OwnerRef.GridPosition.x, OwnerRef.GridPosition.y, OwnerRef.Size.x, OwnerRef.Size.y))
                            {
                                if ( Queries.CanCreatureStandOnTile(OwnerRef, new Vector2Int(x, y), true) )
                                {
                                    cells.Add(new Vector2Int(x, y));
                                }
                            }
                        }
                    }
                }

                // When no cell qualifies, the owner stays where it is and no sound plays.
                if (cells.Count > 0)
                {
                    Vector2Int pos = cells[RNG.Next(0, cells.Count)];

                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);

                    // The map position changes first, then the visual position snaps to it and the
                    // fall animation plays from there.
                    Map.Instance.MapAreaRef.ChangeMapObjectPosition(OwnerRef, pos);
                    OwnerRef.SetVisualPositionToGridPosition();
                    OwnerRef.GetComponent<CreatureAnimations>().SpawnFall();
                }
            }
        }
    }
}
