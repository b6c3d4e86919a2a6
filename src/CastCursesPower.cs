/*
 * Gives its owner a curse, CurseToCastPrefab, that it places on another creature either when it
 * dies or after it attacks. With OnDeath, the health-zero handler queues a waiting event that
 * curses whoever brought the owner's health to zero. With AfterSuccefulAttack, OnAfterAttack
 * curses the defender of the owner's default normal weapon attacks that cost health. Both paths go
 * through AddCurseToAttacker, which skips creatures that already hold the same curse.
 */
using UnityEngine;

public class CastCursesPower : BasePower
{
    public enum CastTrigger : byte
    {
        OnDeath,
        AfterSuccefulAttack
    }
    [Header("Curse Settings")]
    public CastCursesPower.CastTrigger WhenToCastCurse;
    public GameObject CurseToCastPrefab;

    public override string GetDescriptionLocalKey()
    {
        switch (WhenToCastCurse)
        {
            case CastTrigger.OnDeath:
                return "Power.Description.CastCurse.OnDeath";
            case CastTrigger.AfterSuccefulAttack:
                return "Power.Description.CastCurse.AfterAttack";
        }
        return base.GetDescriptionLocalKey();
    }

    public override string GetTooltipDescription(string baseText)
    {
        // The tooltip names the curse by the localized Title of the prefab's BasePower, inserted
        // as {0}.
        string Create = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(CurseToCastPrefab.GetComponent<BasePower>().Title);
        
        return string.Format(baseText, Create);
    }

    public override void Initialize()
    {
        // Hooked for both triggers, so the owner's death always unhooks this handler and, for
        // AfterSuccefulAttack, also removes the attack listener.
        OwnerRef.GetComponent<Health>().OnHealthReachedZero += OwnerDied;
        if (WhenToCastCurse == CastTrigger.AfterSuccefulAttack)
        {
            SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterAttack, this);
        }
    }

    public override bool IsPositiveEffect()
    {
        return false;
    }

    void OwnerDied(HealthChangedEventArgs args)
    {
        OwnerRef.GetComponent<Health>().OnHealthReachedZero -= OwnerDied;
        switch (WhenToCastCurse)
        {
            case CastTrigger.OnDeath:
                // Queued on the turn system instead of run at once, so the curse lands when the
                // waiting event is executed.
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData()
                {
                    ActionRef = (v) => { AddCurseToAttacker(args.WhoChangedIt.GetComponent<Creature>()); }
                });
                break;
            case CastTrigger.AfterSuccefulAttack:
                SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterAttack, this);
                break;
        }
        
    }

    private void OnAfterAttack(EventArguments args)
    {
        DamageSourceEventArgs source = args as DamageSourceEventArgs;
        if (source.Attacker && source.Attacker == OwnerRef && source.CardUsed != null && source.CardUsed.IsDefaultNormalWeaponCard() && source.HealthLostAfterDamage > 0) // player damage
        {
            AddCurseToAttacker(source.Defender.GetComponent<Creature>());
        }
    }


    private void AddCurseToAttacker(Creature attacker)
    {
        bool canAdd = true;
        var curseId = CurseToCastPrefab.GetComponent<GlobalAssetId>();
        // Compares the GlobalAssetId Id.Id of each power instance the creature holds with the
        // prefab's, so one creature gets this curse at most once.
        foreach(PowerSlot power in attacker.Powers)
        {
            if(power.PowerPrefabInstance.GetComponent<GlobalAssetId>().Id.Id == curseId.Id.Id)
            {
                canAdd = false;
                break;
            }
        }

        if(canAdd)
            attacker.AddNewPower(CurseToCastPrefab);

    }
}
