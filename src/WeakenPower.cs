/*
 * Tracks the enemies orthogonally next to the owner and shows this power as a status on each of
 * them, refreshing the list whenever any creature dies or moves. Separately, just before damage is
 * applied, it adds BonusDamage when the attacker is on the owner's team, uses a default normal
 * weapon card and stands next to the owner. When the owner itself dies, one last refresh clears
 * every status and the three subscriptions are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeakenPower : BasePower
{
    /// <summary>
    /// Creatures currently showing this power's status; the list is rebuilt from scratch on each
    /// refresh.
    /// </summary>
    List<Creature> WeakenedCreatures = new List<Creature>();
    public int BonusDamage = 1;

    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.CreatureDied, CreatureDied, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.CreatureChangedPosition, CreatureChangedPosition, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeAttackerApplyDamageSourceToEnemy, this);
    }

    void CreatureDied(EventArguments args)
    {
        var evntArgs = args as CreatureDiedEventData;

        //Need to check if this weapon is adjacet to this Attacker
        //Also need to check if has someone else adjacent,
        //Cuz if this happen, Only this other Weapon User need to update his state
        UpdateSitutation();

        // The refresh above runs first. With the owner dead, GetAllAdjacentEnemies returns an
        // empty list, so every status is removed before unsubscribing.
        if (OwnerRef.GetComponent<Creature>() == evntArgs.CreatureRef)
        {
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeAttackerApplyDamageSourceToEnemy, this);
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.CreatureChangedPosition, CreatureChangedPosition, this);
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.CreatureDied, CreatureDied, this);
        }
    }

    void CreatureChangedPosition(EventArguments eventArgs)
    {
        UpdateSitutation();
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        throw new System.NotImplementedException();
    }

    void UpdateSitutation()
    {
        List<Creature> adjacents = GetAllAdjacentEnemies();
        // All old statuses are removed before the new set is added, so a creature that stays
        // adjacent is removed and then added again.
        for (int i = 0; i < WeakenedCreatures.Count; i++)
        {
            RemoveAsActiveStatusPower(WeakenedCreatures[i]);
        }
        WeakenedCreatures.Clear();

        if (adjacents.Count>0)
        {
            WeakenedCreatures.AddRange(adjacents);

            for (int i =0; i < WeakenedCreatures.Count; i++)
            {
                AddAsActiveStatusPower(WeakenedCreatures[i]);
            }
        }

    }

    public List<Creature> GetAllAdjacentEnemies()
    {
        List<Creature> list = new List<Creature>();

        if (OwnerRef.GetComponent<Health>().IsDead) return list;

        MapArea area = OwnerRef.GetComponentInParent<MapArea>();
        if (area == null)
        {
            return list;
        }

        // Scans from one cell before to one cell past the footprint on each axis and skips the
        // four diagonal corners. For a 1x1 owner that is 9 cells minus 4 corners: the four side
        // neighbours plus the owner's own cell. Footprint cells are scanned too, and a creature
        // found there is kept only if AreEnemies accepts it.
        for (int x = -1; x <= OwnerRef.Size.x; x++)
        {
            for (int y = -1; y <= OwnerRef.Size.y; y++)
            {
                if (x == -1 && y == -1) continue;
                if (x == OwnerRef.Size.x && y == -1) continue;
                if (x == -1 && y == OwnerRef.Size.y) continue;
                if (x == OwnerRef.Size.x && y == OwnerRef.Size.y) continue;

                Vector2Int pos = OwnerRef.GridPosition + new Vector2Int(x, y);
                if (Map.Instance.IsWithinBoardSize(pos.x, pos.y))
                {
                    // The bounds check uses Map.Instance, while the lookup uses the owner's parent
                    // MapArea.
                    Creature adjacent = area.TileAt<Creature>(pos);
                    if (adjacent != null)
                    {
                        // An enemy covering several scanned cells is listed only once.
                        if (adjacent != null && OwnerRef.GetComponent<Creature>().AreEnemies(adjacent) && !list.Contains(adjacent))
                        {
                            list.Add(adjacent);
                        }
                    }
                }
            }
        }

        return list;
    }

    public override string GetTooltipDescription(string baseText)
    {
        return string.Format( baseText, BonusDamage );
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, BonusDamage);
    }

    void OnBeforeAttackerApplyDamageSourceToEnemy(EventArguments args)
    {
        //Need to check range first
        var evntArgs = args as DamageSourceEventArgs;

        // Only the attacker is checked. An ally next to the owner gets the bonus against any
        // defender, not only against creatures in WeakenedCreatures.
        if (evntArgs.Attacker != null && evntArgs.Attacker.GetComponent<Creature>()!=null && evntArgs.Attacker.GetComponent<Creature>().Team == OwnerRef.GetComponent<Creature>().Team && evntArgs.CardUsed!=null && evntArgs.CardUsed.IsDefaultNormalWeaponCard() && Queries.IsTargetAdjacentTo(evntArgs.Attacker, OwnerRef))
        {
            evntArgs.BonusDamage += BonusDamage;
        }
    }
}
