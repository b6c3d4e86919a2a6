/*
 * Central component of a creature on the map. In Awake it subscribes to its Health events, so
 * damage and healing drive CreaturePresentation feedback and reaching zero starts death. It owns
 * the power slots and keeps them sorted by card group, and it tracks modified states that decide
 * whether it can be targeted. DieManually adds the creature to the turn system's ActiveEvents and
 * detaches it from its owner, the map and the turn order. It then starts DeactivateWithDelay,
 * which waits for the damage and heal numbers to finish, hides the presentation and removes the
 * creature from ActiveEvents again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.UI.GridLayoutGroup;

public class Creature : MonoBehaviour
{
	public Health HealthRef;
    public Actions PrimaryActions = new();
    /// <summary>
    /// A plain list, so the same state can be added more than once; List.Remove drops one
    /// occurrence, so a state added twice needs two removals to clear.
    /// </summary>
    private List<ModifiedStateId> ModifiedState = new();

    public Player PlayerOwnerRef { get; set; }
    public CreatureTeamId Team { get; set; }

    [System.NonSerialized]
    public List<BasePower> ActiveStatusPowersForReference = new(); 

    [Header("Debug")]
    public List<PowerSlot> Powers = new();

    public bool IsSummon { get; set; }

  
    /// <summary>
    /// Returns the position of the slot found with == in the sorted Powers list, or null when it is
    /// not there.
    /// </summary>
    public int? GetPowerIndex(PowerSlot slot)
    {
        for (int i = 0; i < Powers.Count; i++)
        {
            if (slot == Powers[i])
            {
                return i;
            }
        }

        return null;
    }

    /// <summary>
    /// Filled lazily by AsMapObject on first use and reused afterwards.
    /// </summary>
    MapObject CachedMapObject;
    public MapObject AsMapObject
    {
        get
        {
            if (CachedMapObject == null)
            {
                CachedMapObject = GetComponent<MapObject>();
            }

            return CachedMapObject;
        }
    }

    /// <summary>
    /// Static, so shared by every creature; it throttles the monster death sound across all
    /// monsters.
    /// </summary>
    private static float LastTimeMonsterDeath = 0f;

	/// <summary>
	/// Needs a Health component on the same object; the handlers are hooked up here so that damage
	/// taken before Start is still shown.
	/// </summary>
	private void Awake()
    {
        GetComponent<Health>().OnHealthReduced += OnHealthReduced;
        GetComponent<Health>().OnHealthIncreased += OnHealthIncreased;
        GetComponent<Health>().OnHealthReachedZero += OnHealthReachedZero;
    }

    private void OnHealthReduced(HealthChangedEventArgs args)
    {
        GetComponent<CreaturePresentation>().ShowDamage(args.AmountChanged);
        GetComponent<CreaturePresentation>().UpdateVisuals();
    }

    private void OnHealthIncreased(HealthChangedEventArgs args)
    {
        GetComponent<CreaturePresentation>().ShowHeal(args.AmountChanged);
        GetComponent<CreaturePresentation>().UpdateVisuals();
    }

    /// <summary>
    /// A prefab already held only gains a charge; no new instance is spawned and the list is not
    /// re-sorted.
    /// </summary>
    public void AddNewPower(GameObject prefab)
    {
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].OriginalPrefabRef == prefab)
            {
                // Increment charges
                Powers[i].Charges++;
                return;
            }
        }

        // Spawn power
        GameObject powerGO = GameObject.Instantiate(prefab, transform);

        PowerSlot newSlot = new PowerSlot()
        {
            OriginalPrefabRef = prefab,
            PowerPrefabInstance = powerGO.GetComponent<BasePower>(),
            Charges = 1,
            Owner = GetComponent<MapObject>()
        };

        // Initialize runs before the slot is added, so it sees the slot with Owner and the
        // instance already set.
        newSlot.Initialize();

        // Add to power list
        Powers.Add(newSlot);

        // Sort arrays
        List<PowerSlot> sortedPowers = new();

        // Sort attack powers first
        for(int i = 0; i < Powers.Count; i++)
        {
            // Groups are read from the prefab's BasePower. After each RemoveAt, i-- revisits the
            // index that the next element shifted into, so none is skipped and relative order
            // within a group is kept.
            if(Powers[i].OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.AttackCard)
            {
                sortedPowers.Add(Powers[i]);
                Powers.RemoveAt(i);
                i--;
            }
        }

        // Then instant hero cards first
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.HeroCard)
            {
                // Non-passive hero cards go first; the next pass picks up the passive hero cards
                // left behind.
                if (Powers[i].OriginalPrefabRef.GetComponent<BasePower>().HowToTarget.CastType != PowerCastingTypeId.Passive)
                {
                    sortedPowers.Add(Powers[i]);
                    Powers.RemoveAt(i);
                    i--;
                }
            }
        }

        // Then non instant hero cards
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.HeroCard)
            {
                sortedPowers.Add(Powers[i]);
                Powers.RemoveAt(i);
                i--;
            }
        }

        // Then potion cards
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.PotionCard)
            {
                sortedPowers.Add(Powers[i]);
                Powers.RemoveAt(i);
                i--;
            }
        }

        // Then add the rest
        if (Powers.Count > 0)
        {
            sortedPowers.AddRange(Powers);
        }

        // Replace to powers with the sorted
        Powers = new List<PowerSlot>(sortedPowers);

	}

    /// <summary>
    /// True when any power instance carries a WeaponRangedPower or an ExplosiveRangedPower
    /// component.
    /// </summary>
    public bool HasRangedAttack()
    {
        if (HasPowerType<WeaponRangedPower>())
        {
            return true;
        }

        if (HasPowerType<ExplosiveRangedPower>())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks for T on the GameObject of each slot's spawned instance, not on the prefab.
    /// </summary>
    public bool HasPowerType<T>() where T : UnityEngine.MonoBehaviour
    {
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].PowerPrefabInstance.GetComponent<T>() != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Because attack cards are sorted first, this is the first weapon in that order; it returns
    /// null when there is none.
    /// </summary>
    public PowerSlot GetDefaultWeapon()
    {
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].PowerPrefabInstance.GetComponent<BaseWeaponPower>() != null)
            {
                return Powers[i];
            }
        }

        return null;
    }    
    
    public List<PowerSlot> GetAllWeapons()
    {
        List<PowerSlot> result = new List<PowerSlot>();

        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].PowerPrefabInstance.GetComponent<BaseWeaponPower>() != null)
            {
                result.Add(Powers[i]);
            }
        }

        return result;
    }

    void Start()
    {

    }

    /// <summary>
    /// Skips registration when no turn system instance exists in the scene.
    /// </summary>
    public void RegisterWithTurnSystem()
    {
        if(SingletonMonoBehaviour<CharacterTurnSystem>.Instance != null)
        {
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.Register(this);
        }
    }

    public void UnregisterWithTurnSystem()
    {
        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance != null)
        {
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.Unregister(this);
        }
    }

    /// <summary>
    /// Unlike the sort in AddNewPower, this reads the group from the spawned instance rather than
    /// from the prefab.
    /// </summary>
    public bool HasUsedHeroCardsInThisCombat()
    {
        for (int i = 0; i < Powers.Count; i++)
        {
            if (Powers[i].PowerPrefabInstance.Group == CardGroupId.HeroCard)
            {
                if (Powers[i].TimesUsedThisCombat > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Each frame, the coroutine waits while either the heal or the damage number is still
    /// animating, then hides the base, health bar, ground highlight and turn indicator.
    /// </summary>
    private System.Collections.IEnumerator DeactivateWithDelay(bool playAnimations, bool playAudio)
    {                
        var presentation = GetComponent<CreaturePresentation>();

        if (playAnimations)
        {
            while (presentation.HealReportRoot.GetComponent<DamageEffectAnimation>().IsPlaying() || presentation.DamageReportRoot.GetComponent<DamageEffectAnimation>().IsPlaying())
            {
                yield return null;
            }
        }

        var cloth = GetComponentInChildren<CreatureClothes>();
        presentation.Base.SetActive(false);
        presentation.HealthBarRoot.SetActive(false);
        presentation.GroundHighlight.SetActive(false);
        presentation.TurnOrderIndicatorRef.SetActive(false);
        presentation.enabled = false;
        if (playAnimations)
        {
            GetComponent<CreatureAnimations>().Despawn();
        }
        else
        {
            gameObject.SetActive(false);
        }

        // Pairs with the Add at the start of DieManually, so the death counts as an active event
        // until the presentation is hidden.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Shifts x by half the width of the extra tiles: Size.x of 3 gives 2 tiles × GridWidth / 2,
    /// which is one GridWidth to the right.
    /// </summary>
    public Vector3 GetHorizontalCenter()
    {
        Vector3 pos = transform.position;

        int xTileCount = AsMapObject.Size.x - 1;
        float gap = Queries.GridWidth;
        
        pos.x += (xTileCount * gap) / 2f;

        return pos;
    }

    private void OnHealthReachedZero(HealthChangedEventArgs heath)
    {        
        DieManually(playAnimations: true, playAudio: true);
    }

    /// <summary>
    /// Adds the creature to ActiveEvents before anything else, so the event stays listed from the
    /// start of the death until DeactivateWithDelay removes it.
    /// </summary>
    public void DieManually(bool playAnimations, bool playAudio)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        
        //Remove this creature from player
        if(PlayerOwnerRef != null)
        {
            PlayerOwnerRef.RemoveCreatureFromMyCommand(this);
        }        

        // Remove from world 
        transform.SetParent(null);
        Map.Instance.MapAreaRef.RemoveMapObject(GetComponent<MapObject>());
        UnregisterWithTurnSystem();
        GetComponent<Health>().Set(0);
        
        // Only active colliders are collected, and their whole GameObjects are deactivated, not
        // just the collider components.
        var colliders = GetComponentsInChildren<Collider>(false);

        foreach(var c in colliders)
        {
            c.gameObject.SetActive(false);
        }

        StartCoroutine(DeactivateWithDelay(playAnimations,playAudio));

        if (playAudio)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.MiniatureDestroyedSfx, 0.1f);

            if (Team == CreatureTeamId.Heroes)
            {
                if(GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Heroic)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.HeroDeath, 0.2f);
                    SingletonMonoBehaviour<WizardVoice>.Instance.Play(WizardVoice.Instance.HeroDeathAtExplorationMode);
                }                
            }
            else if (Team == CreatureTeamId.Monsters)
            {
                // Two monsters dying 0.05 s apart play the sound once. The timestamp updates even
                // when the sound is skipped, so a chain of deaths each within 0.1 s of the last
                // stays silent after the first.
                if (UnityEngine.Time.time - LastTimeMonsterDeath > 0.1f)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.MonsterDeath, 0.2f);
                }

                LastTimeMonsterDeath = UnityEngine.Time.time;
            }
        }

        // The CreatureDied event is raised whatever the animation and audio flags are.
        SingletonMonoBehaviour<MapEvents>.Instance.RaiseWorldEvent(GameServerObjectEventId.CreatureDied, new CreatureDiedEventData()
        {
            CreatureRef = this,
        });
    }

    public void AddModifiedState(ModifiedStateId id)
    {
        ModifiedState.Add(id);
    }

    public void RemoveModifiedState(ModifiedStateId id)
    {
        ModifiedState.Remove(id);
    }

    public bool IsInModifiedState(ModifiedStateId id)
    {
        if (ModifiedState.Contains(id))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Blocked only while CannotBeTargetedDirectly is in the modified state list.
    /// </summary>
    public bool CanBeTargetedDirectly()
    {
        if (IsInModifiedState(ModifiedStateId.CannotBeTargetedDirectly))
        {
            return false;
        }

        return true;
    }

    public bool CanBeTargetedIndirectly()
    {
        if (IsInModifiedState(ModifiedStateId.CannotBeTargetedIndirectly))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Decided by the team pair through Queries, not by ownership.
    /// </summary>
    public bool AreEnemies(Creature other)
    {
        return Queries.IsAlignment(Team, other.Team, Queries.TeamAlignmentId.Enemies);
    }    
    
    public bool AreAllies(Creature other)
    {
        return Queries.IsAlignment(Team, other.Team, Queries.TeamAlignmentId.Friends);
    }
}
