/*
 * Grants extra damage to the default weapon attacks of creatures on the owner's team that stand
 * next to the owner. Two parts work independently. UpdateSitutation recomputes which adjacent
 * allies show the status marker whenever combat starts or ends, a creature moves or a creature
 * dies. OnBeforeApplyDamageSource decides the bonus at hit time by checking team and adjacency,
 * without consulting the marker list. When the owner itself dies, the power drops every
 * subscription.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmpowerWeaponsPower : BasePower
{
    public int BonusDamage = 1;

    /// <summary>
    /// Creatures currently showing this power's marker; it is only used to remove those markers on
    /// the next update.
    /// </summary>
    private List<Creature> BlessedCreatures = new List<Creature>();
    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.CreatureDied, CreatureDied, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.CreatureChangedPosition, CreatureChangedPosition, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.EnterCombat, EnterCombat, this);
    }

    private void ExitCombat(EventArguments args)
    {
        UpdateSitutation();
    }

    private void EnterCombat(EventArguments args)
    {
        UpdateSitutation();
    }

    private void CreatureDied(EventArguments args)
    {
        CreatureDiedEventData data = args as CreatureDiedEventData;
        // The update runs before unsubscribing. If the owner's Health already reports IsDead,
        // GetAllAdjacentAllies returns an empty list and every marker is removed.
        UpdateSitutation();

        if (OwnerRef.GetComponent<Creature>() == data.CreatureRef)
        {
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.CreatureChangedPosition, CreatureChangedPosition, this);
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.CreatureDied, CreatureDied, this);
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.EnterCombat, EnterCombat, this);
        }
    }

    private void CreatureChangedPosition(EventArguments eventArgs)
    {
        UpdateSitutation();
    }

    /// <summary>
    /// Removes every marker and then adds markers to the new set; this rebuilds the set rather than
    /// comparing old and new.
    /// </summary>
    private void UpdateSitutation()
    {

        List<Creature> adjacentCreatures = GetAllAdjacentAllies();

        for (int i = 0; i < BlessedCreatures.Count; i++)
        {
            RemoveAsActiveStatusPower(BlessedCreatures[i]);
        }

        BlessedCreatures.Clear();

        if (adjacentCreatures.Count > 0)
        {
            BlessedCreatures.AddRange(adjacentCreatures);
            for (int i = 0; i < BlessedCreatures.Count; i++)
            {
                AddAsActiveStatusPower(BlessedCreatures[i]);
            }
        }
    }

    /// <summary>
    /// Returns an empty list when the owner is dead, when the turn system is not in Combat, or when
    /// the owner has no parent MapArea.
    /// </summary>
    public List<Creature> GetAllAdjacentAllies()
    {
        List<Creature> Creatures = new List<Creature>();

        if (OwnerRef.GetComponent<Health>().IsDead)
        {
            return Creatures;
        }

        if (CharacterTurnSystem.Instance.State != CharacterTurnSystem.TurnBasedStateId.Combat)
        {
            return Creatures;
        }

        MapArea area = OwnerRef.GetComponentInParent<MapArea>();

        if (area == null)
        {
            return Creatures;
        }

        // Scans one tile beyond the footprint on each side, from -1 to Size inclusive, while the
        // four checks below skip the four diagonal corners. For a 1x1 owner this is 3x3 = 9 tiles
        // minus 4 corners, leaving the four orthogonal neighbours and the owner's own tile.
        for (int x = -1; x <= OwnerRef.Size.x; x++)
        {
            for (int y = -1; y <= OwnerRef.Size.y; y++)
            {
                if (x != -1 || y != -1)
                {
                    if (x != OwnerRef.Size.x || y != -1)
                    {
                        if (x != -1 || y != OwnerRef.Size.y)
                        {
                            if (x != OwnerRef.Size.x || y != OwnerRef.Size.y)
                            {
                                Vector2Int newPosition = OwnerRef.GridPosition + new Vector2Int(x, y);
                                if (Map.Instance.IsWithinBoardSize(newPosition.x, newPosition.y))
                                {
                                    Creature adjacentCreature = area.TileAt<Creature>(newPosition);

                                    // A creature that covers several scanned tiles is found more
                                    // than once; the Contains check below keeps a single entry.
                                    if (adjacentCreature != null &&
                                        adjacentCreature != null &&
                                        OwnerRef.GetComponent<Creature>().AreAllies(adjacentCreature) &&
                                        Queries.IsTargetAdjacentTo(adjacentCreature.AsMapObject, OwnerRef))
                                    {
                                        if (!Creatures.Contains(adjacentCreature))
                                        {
                                            Creatures.Add(adjacentCreature);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return Creatures;
    }

    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, BonusDamage);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, BonusDamage);
    }

    /// <summary>
    /// The bonus is added when the attacker has a Creature on the owner's team, uses a default
    /// normal weapon card and is adjacent to the owner. For example, with BonusDamage 1, each such
    /// hit gets +1.
    /// </summary>
    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs data = args as DamageSourceEventArgs;
        if (data.Attacker != null)
        {
            if (data.Attacker.GetComponent<Creature>() != null)
            {
                if (data.Attacker.GetComponent<Creature>().Team == OwnerRef.GetComponent<Creature>().Team)
                {
                    if (data.CardUsed != null && data.CardUsed.IsDefaultNormalWeaponCard())
                    {
                        if (Queries.IsTargetAdjacentTo(data.Attacker, OwnerRef))
                        {
                            data.BonusDamage += BonusDamage;
                        }
                    }
                }
            }
        }
    }

}
