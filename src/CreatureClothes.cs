using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CreatureClothes : MonoBehaviour
{
    [Header("Visual Settings")] 
    public Sprite HeadIcon;

    public GameObject DefaultBase;
    
    public GameObject CustomOverheadIconsPosition;
    
    public GameObject CustomHealthDamageIconPosition;

    public SpriteRenderer[] GlowSprites;
    
    public SpriteRenderer[] DrawSprites;

    public GameObject[] GlowEffects;

    [Header("AI Settings")]
    public AIAttackStrategyId AIStrategy;
    public CreatureCategoryId Category;

    [Header("Audio Settings")]
    public AudioClip[] CustomAttackSound;
    
    public AudioClip[] AnouncementNameVO;
    
    public AudioClip[] NameInSentenceVO;

    public string DefaultName = "Global.None";
    public string HeroClass = "Global.None";
    public string Description = "Global.None";
    [Header("Creature Settings")]
    public int Size = 1;
    public CreatureTeamId StartingTeam = CreatureTeamId.Monsters;
    public int MinStartingArmor;
    public int MaxStartingArmor;
    public int MinStartingMagicShields;
    public int MaxStartingMagicShields;
    public int MinStartingHealth = 1;
    public int MaxStartingHealth = 1;
    public HealthType HealthTypeId;
    public int ActionsPerTurn = 1;
    public int MaxSquaresToMovePerTurn = 5;
    public int MovementActionsPerTurn = 1;
    public GameObject[] StartingPowers;
    public GameObject[] HeroCards;
    public bool AutoAddEndTurnCard;
    public SpineAnimation SpineAnimationRef;

    private float CountdownToAlternativeIdle;
    public bool IsSummon { get => GetComponentInParent<Creature>(true).IsSummon; set => GetComponentInParent<Creature>(true).IsSummon = value; }
    private static Vector2 MinMaxTimeToPlayAlternativeIdle = new Vector2(5, 15);

    public bool IsInitiallyLookingLeft;

    public int GetMinDamageOfDefaultAttackCard()
    {
        for (int i = 0; i < StartingPowers.Length; i++)
        {
            var power = StartingPowers[i].GetComponent<BaseWeaponPower>();
            if (power != null)
            {
                return power.GetComponent<Damage>().MinAmount;
            }
        }

        return 0;
    }

    public int GetMaxDamageOfDefaultAttackCard()
    {
        for (int i = 0; i < StartingPowers.Length; i++)
        {
            var power = StartingPowers[i].GetComponent<BaseWeaponPower>();
            if (power != null)
            {
                return power.GetComponent<Damage>().MaxAmount;
            }
        }

        return 0;
    }

    void Start()
    {
        ResetAlternativeAnimationTimer();
        if (SingletonMonoBehaviour<Game>.Instance)
        {
            //NOTE: make sure we don't increase the creatures health when the game-instance is not ready yet
            
            //NOTE: If there are properties attached to the map; that are for some reason missing from the creatures, they will be fixed here
            int propertyHealth = 0;
            MapObjectProperties properties = GetComponent<MapObjectProperties>();
            if(properties)
            {
                byte? maybeExtraHealth = properties.GetData_Byte(MapData.StoredPropertyId.ExtraHealth_Byte);
                if (maybeExtraHealth.HasValue)
                {
                    propertyHealth = maybeExtraHealth.Value;
                    GetComponentInParent<Health>().IncreaseNoEvents(propertyHealth);
                }
            }
        }
    }
    
    public void ResetAlternativeAnimationTimer() 
    {
        CountdownToAlternativeIdle = Random.Range(MinMaxTimeToPlayAlternativeIdle.x, MinMaxTimeToPlayAlternativeIdle.y);
    }

    void Update()
    {
        if (SpineAnimationRef != null && !string.IsNullOrEmpty(SpineAnimationRef.AlternativeOneOffIdleAnimation))
        {
            CountdownToAlternativeIdle -= Time.deltaTime;
            if (CountdownToAlternativeIdle <= 0)
            {
                CountdownToAlternativeIdle = Random.Range(MinMaxTimeToPlayAlternativeIdle.x, MinMaxTimeToPlayAlternativeIdle.y);
                SpineAnimationRef.PlayAlternativeIdle();
            }
        }
    }

    /// <summary>
    /// Sets alpha to a certain level. Try to keep it in 0f - 1f scale for the alpha. 0.25 is the alpha on the selectable grids. You can use any other as you wish though.
    /// </summary>
    public void SetSpritesAlpha(float alpha)
    {
        if (DrawSprites != null)
        {
            for (int i = 0; i < DrawSprites.Length; i++)
            {
                var c = DrawSprites[i].color;
                c.a = alpha;
                DrawSprites[i].color = c;
            }
        }
        
        var skinSpine = GetComponentInChildren<SpineAnimation>();
        if (skinSpine == null)
        {
            return;
        }

        if (alpha < 0.9f)
        {
            var originalMaterial = skinSpine.PrimaryMaterialRef.mainTexture;
            var material = Instantiate(alpha > 0.21f ? PlayerInput.Instance.SlightlyFadedCharacterSpineMat : PlayerInput.Instance.FullFadedCharacterSpineMat);
            material.mainTexture = originalMaterial;
            skinSpine.SetSecondaryMaterialAndReplace(material);
        }
        else
        {
            skinSpine.RestoreToOriginalMaterial();
        }
    }

    /// <summary>
    /// Execute this after you have created an instance for the character.
    /// </summary>
    public void Setup()
    {
        //NOTE: Don't Remove We Need This Here
        //NOTE: CALL the creature presentation component before the Creature component
        //NOTE: to fix bug where creature is too small for monster in the characters selection screen
        var pres = GetComponentInParent<CreaturePresentation>(true);
        var creature = GetComponentInParent<Creature>(true);
        var mapObject = creature.GetComponent<MapObject>();

        creature.Team = StartingTeam;
        creature.PrimaryActions.Set(ActionsPerTurn);
        creature.PrimaryActions.MaxSquaresToMovePerAction = MaxSquaresToMovePerTurn;
        mapObject.Size = new Vector2Int(Size, Size);
        SetupHealth();
        if (SingletonMonoBehaviour<Creator>.Instance == null)
        {
            for (int i = 0; i < StartingPowers.Length; i++)
            {
                creature.AddNewPower(StartingPowers[i]);
            }

            if (SingletonMonoBehaviour<Creator>.Instance == null)
            {
                if (Category != CreatureCategoryId.Dummy)
                {
                    creature.AddNewPower(SingletonMonoBehaviour<PrefabLibrary>.Instance.OverwhelmPowerPrefab);
                }

                if (AutoAddEndTurnCard)
                {
                    creature.AddNewPower(SingletonMonoBehaviour<PrefabLibrary>.Instance.SkipTurnPowerPrefab);
                }
            }

            if (AllowQuestModifiers() && StartingTeam == CreatureTeamId.Heroes)
            {
                var originalPowers = new List<GameObject>(StartingPowers);
                foreach (PowerSlot power in creature.Powers)
                {
                    Damage damage = power.PowerPrefabInstance.GetComponent<Damage>();
                    if (damage && originalPowers.Contains(power.OriginalPrefabRef))
                    {
                        damage.MinAmount += SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestModifiers.HeroBonusAttackModifier;
                        damage.MaxAmount += SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestModifiers.HeroBonusAttackModifier;
                    }
                }
            }
        }

        SetupBase();
        SetupCustomPositions();
#if UNITY_EDITOR
        this.name = this.name.Replace("(Clone)", " (Spawned Clone)"); //mark clones for optimized debugging
#endif
    }

    private bool AllowQuestModifiers() 
    {
        if (SingletonMonoBehaviour<Creator>.Instance != null)
        {
            return false;
        }

        if (SingletonMonoBehaviour<SteamLobby>.Instance != null && SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// This is the step to apply the creature starting settings (when spawning) , if it's armor, Magic shield, starting health.
    /// </summary>
    public void SetupHealth()
    {
        var creature = GetComponentInParent<Creature>(true);
        int startingHealth = RNG.Next(MinStartingHealth, MaxStartingHealth + 1);
        if (AllowQuestModifiers())
        {
            switch (StartingTeam)
            {
                case CreatureTeamId.Monsters:
                    startingHealth += SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestModifiers.EnemyStartingHealthModifier;
                    break;
                case CreatureTeamId.Heroes:
                    startingHealth += SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestModifiers.HeroStartingHealthModifier;
                    break;
                case CreatureTeamId.Neutral:
                    break;
            }

            if (startingHealth < 1)
            {
                startingHealth = 1;
            }
        }
        creature.HealthRef.Set(startingHealth);
        creature.GetComponent<Health>().Type = HealthTypeId;
        if (StartingTeam == CreatureTeamId.Heroes)
        {
            creature.GetComponent<CreaturePresentation>().RedHealth.SetActive(false);
        }
        else
        {
            creature.GetComponent<CreaturePresentation>().GreenHealth.SetActive(false);
            
        }
    }

    /// <summary>
    /// We'll apply the death penalty and other stuff.
    /// </summary>
    public void ApplyWellRestedFactor(PlayerProfile.UnlockedCharacterData heroData)
    {
        var creature = GetComponentInParent<Creature>(true);
        var health = creature.GetComponent<Health>().Amount;
        if (heroData != null)
        {
            if (heroData.HasDeathPenalty)
            {
                health = Mathf.FloorToInt(health * 0.5f);
            }
            else
            {
                health += heroData.GetHealthAdjustmentFromWellRestedFactor();
            }
        }

        creature.HealthRef.Set(health);
    }

    public void SetupBase()
    {
        var pres = GetComponentInParent<CreaturePresentation>(true);
        var myCharacter = Instantiate(DefaultBase);
        myCharacter.transform.SetParent(pres.Base.transform);
        myCharacter.transform.localScale = Vector3.one;
        myCharacter.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// This will attempt to adjust the custom positions assigned for this character. This step is important - if you want to add custom positions anywhere.
    /// </summary>
    public void SetupCustomPositions()
    {
        var pres = GetComponentInParent<CreaturePresentation>(true);
        
        //overhead icons (armor, magic shield, etc).
        if (CustomOverheadIconsPosition != null)
        {
            var overheadIcons = pres.GetComponent<OverheadIconManager>();
            if (overheadIcons != null)
            {
                overheadIcons.Root.transform.localPosition = CustomOverheadIconsPosition.transform.localPosition;
            }
        }

        //healthbar position. The healthbar is currently in the CreaturePresentation hierarchy, and the creature prefab has its own healthbar position. We just set this healthbar's position to the local creature position (in about local height)
        if (pres != null && pres.Base != null)
        {
            pres.HealthBarRoot.transform.localPosition = pres.Base.transform.GetChild(0).GetChild(1).localPosition;
        }

        //health / damage icon - we need to apply the same center point to both, while ensuring the with the sign they won't mix.
        if (CustomHealthDamageIconPosition != null)
        {
            if (pres != null)
            {
                pres.HealReportRoot.transform.localPosition = CustomHealthDamageIconPosition.transform.localPosition;
                pres.DamageReportRoot.transform.localPosition = CustomHealthDamageIconPosition.transform.localPosition;
            }
        }
    }
}
