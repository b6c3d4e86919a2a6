/*
 * A trap that fires when a creature of one of TeamsToAttack searches it. It swings the axe
 * matching the object's current rotation and deals one roll of its Damage halfway through the
 * swing. The trap stays in CharacterTurnSystem's ActiveEvents for the whole animation.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HugeAxeTrap : Searchable
{
    public Transform[] AxePivots;
    [Header("Animation")]
    public float PrepareDuration = 0.25f;
    public float ResetDuration = 0.25f;
    public float FakeAttackDuration = 0.15f;
    public Vector3 FakeAttackRotation = new Vector3(0, 0, 30);
    public float RealAttackDuration = 0.2f;
    public Vector3 RealAttackRotation = new Vector3(0, 0, 110);
    public CreatureTeamId[] TeamsToAttack;
    public AudioClip[] Sfx;

    Transform axePivot
    {
        get
        {
            // AxePivots needs an entry for every rotation index the MapObjectRotation can report.
            return AxePivots[(int) GetComponent<MapObjectRotation>().ActiveRotationIndex];
        }
    }

    public override void Search(EventArguments eventArguments)
    {
        base.Search(eventArguments);

        SearchArgs args = eventArguments as SearchArgs;

        // A search without a creature, or by a creature whose team is not listed, does not trigger
        // the axe; an empty TeamsToAttack never attacks.
        if (args.CreatureRef == null) return;

        if (IsCreatureOnAttackableTeam(args.CreatureRef) == false) return;

        StartCoroutine(ActivateAxe(args));
    }

    bool IsCreatureOnAttackableTeam(Creature creature)
    {
        bool result = false;
        foreach (var t in TeamsToAttack)
        {
            if (t == creature.Team)
            {
                result = true;
                break;
            }
        }

        return result;
    }

    IEnumerator ActivateAxe(SearchArgs args)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        axePivot.DOLocalRotate(new Vector3(0, 0, -20), PrepareDuration).SetEase(Ease.OutCubic);

        // With the defaults, the wind-up ends at 0.4 s, damage lands at 0.5 s, the reset starts at
        // 0.7 s and ends at 0.95 s.
        yield return new WaitForSeconds(0.15f + PrepareDuration);

        axePivot.DOLocalRotate(RealAttackRotation, RealAttackDuration, RotateMode.Fast).SetEase(Ease.OutBounce);

        yield return new WaitForSeconds(RealAttackDuration * 0.5f);

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(Sfx);
        Vector3 damageVisualSource = args.CreatureRef.transform.position;

        CreatureClothes clothes = args.CreatureRef.GetComponentInChildren<CreatureClothes>();
        if (clothes != null && clothes.CustomOverheadIconsPosition != null)
        {
            damageVisualSource = clothes.CustomOverheadIconsPosition.transform.position;
        }

        int damage = GetComponent<Damage>().GetNextDamageAndRoll(); 
         // Damage is dealt with no power, as the Monsters team, from this trap's map object and
         // damage type, and with a fresh modifier list.
         args.CreatureRef.GetComponent<Health>().ReceiveDamageSource(null, damage, 
             GetComponent<MapObject>(), GetComponent<Damage>().Id, CreatureTeamId.Monsters, new List<DamageSourceModifierId>());

        yield return new WaitForSeconds(RealAttackDuration * 0.5f);

        yield return new WaitForSeconds(0.1f);

        axePivot.DOLocalRotate(Vector3.zero, ResetDuration).SetEase(Ease.InOutSine);
        yield return new WaitForSeconds(ResetDuration);


        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}
