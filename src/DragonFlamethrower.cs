/*
 * A searchable trap. When a creature on one of TeamsToAttack searches it, it plays the particle
 * system for the current rotation and damages creatures in the three cells in a line beside it.
 * ActivateTrap keeps the trap in the turn system's ActiveEvents from the sound until the flames
 * finish, so turns treat an event as running for that whole time.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DragonFlamethrower : Searchable
{
    public ParticleSystem[] Flamethrowers;

    public CreatureTeamId[] TeamsToAttack;

    public AudioClip[] Sfx;
    
    private ParticleSystem flamethrower
    {
        get
        {
            return Flamethrowers[(int)GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);
        
        SearchArgs args = eventArguments as SearchArgs;

        if (args.CreatureRef == null) return;

        if (IsCreatureOnAttackableTeam(args.CreatureRef) == false) return;

        StartCoroutine(ActivateTrap(args));
    }

    private bool IsCreatureOnAttackableTeam(Creature creature)
    {
        bool isHero = false;
        foreach (var team in TeamsToAttack)
        {
            if (team == creature.Team)
            {
                isHero = true;
                break;
            }
        }

        return isHero;
    }
    
    private IEnumerator ActivateTrap(SearchArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(Sfx);

        // Rotation index 0 fires toward -X and any other index toward +Y, e.g. a trap at (5,2)
        // with index 1 checks (5,3), (5,4) and (5,5).
        Vector2Int dir = Vector2Int.left;
        if (GetComponent<MapObjectRotation>().ActiveRotationIndex != 0)
        {
            dir = Vector2Int.up;
        }

        Vector2Int firstGridPoint = GetComponent<MapObject>().GridPosition + dir;

        flamethrower.Play();

        // Damage starts a quarter of the way into the particle duration, and each creature hit
        // adds 0.15 s. The trap then stays active for another 65% of the duration.
        yield return new WaitForSeconds(flamethrower.main.duration * 0.25f);

        for (int i = 0; i < 3; i++)
        {
            Vector2Int gp = firstGridPoint + dir * i;

            Creature c = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(gp);
            if (c)
            {
                ApplyDamage(c);    
                yield return new WaitForSeconds(0.15f);
            }
        }

        yield return new WaitForSeconds(flamethrower.main.duration * 0.65f);
        
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    private void ApplyDamage(Creature creature)
    {
        Vector2 wp = creature.transform.position;
        CreatureClothes clothes = creature.GetComponentInChildren<CreatureClothes>();
        if (clothes != null)
        {
            Vector2 overheadWpPos = clothes.CustomOverheadIconsPosition.transform.position;
        }
        
        // Each creature hit gets a fresh roll. No attacker creature is passed, and the trap's
        // MapObject and the Monsters team are given as the source.
        int damage = GetComponent<Damage>().GetNextDamageAndRoll();
        creature.GetComponent<Health>().ReceiveDamageSource(
            null,
            damage,
            GetComponent<MapObject>(), GetComponent<Damage>().Id,
            CreatureTeamId.Monsters,
            new List<DamageSourceModifierId>());
    }
}
