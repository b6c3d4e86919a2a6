using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using TMPro;

public class TutorialManager : MonoBehaviour
{
    public Transform[] ObjectiveIndicators;

    public TransformFollower IconIndicator;

    public float TextAnimationDuration = 0.75f;

    [Header("Debug")]
    public int CameraConsideredMovedCounter = 0;
    public Vector3 CameraLastPosition;

    public Helper.FadeCharactersController FadeController;
    public Coroutine TextAnim;

    private IEnumerator Start()
    {

        DisableAllIndicators();

        var questDatabase = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase;
        var activeProfile = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile;    
        var questId = activeProfile.Session.LastQuestId;

        // Only play tutorial if a tutorial map was loaded
        if(questId != questDatabase.TutorialMap.UniqueId)
        {
            // Deactivating the object prevents Update and any later step from running outside the
            // tutorial map.
            gameObject.SetActive(false);
            yield break;
        }

        // Wait until the game has loaded the player, enemies, map
        yield return new WaitUntil(() => Game.Instance.State == Game.GameStateId.Playing);


        // Proceed step by step
        yield return ExplainActiveHeroArrowAndMovement();

        // Remove the interactable map object components so the door can't be clicked to teleport to next area
        Destroy(FindObjectOfTypeAtActiveFloor<Door>().GetComponent<InteractableMapObject>());
        
        yield return ExplainCamera();

        yield return OpenDoor();

        yield return FightEnemy();

        yield return OpenDoor();

        yield return ExplainSkullOfFate();

        yield return OpenChest();

        yield return OpenPouch();

        yield return MoveAllHeroesToExit();

        yield return ExplainTrap();

        yield return ViewHeroProperties();

        yield return DefeatEnemiesAndEscape();

        Debug.Log("Tutorial is Finished");
    }

    /// <summary>
    /// Deactivating this GameObject also stops the running Start coroutine, so the walkthrough ends
    /// as soon as the defeat animation begins.
    /// </summary>
    private void Update()
    {
        if(SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsAnimating_Defeat)
        {
            gameObject.SetActive(false);
        }

    }

    private IEnumerator ExplainActiveHeroArrowAndMovement()
    {
        // Disable the power UI
        yield return new WaitUntil(() => SingletonMonoBehaviour<UIPowerManager>.Instance);
        yield return null;
        SingletonMonoBehaviour<UIPowerManager>.Instance.OverrideVisibility = false;

        // Take note of hero positions at start
        yield return new WaitUntil(() => SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter);
        Dictionary<Creature, Vector2Int> heroGridPositionsAtStart = new Dictionary<Creature, Vector2Int>();
        // Assumes the first three entries in Creatures are the heroes. Fewer than three would
        // throw here, and Add would throw if the same creature appeared twice.
        for (int n = 0; n < 3; n++)
        {
            var hero = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.Creatures[n];
            heroGridPositionsAtStart.Add(hero, hero.GetComponent<MapObject>().GridPosition);
        }

        yield return new WaitForSeconds(0.5f);

        // Show indicators above player characters until all have changed position
        Transform current = null;
        var charactersThatMovedFromStartingPos = new List<Creature>();
        // The loop ends only once each of the three heroes has left its starting tile at least
        // once. A hero that steps back still counts as moved.
        while (charactersThatMovedFromStartingPos.Count < 3)
        {
            // Cancel any event that has opened up on the turn system, because it is not relevant in this moment. This will make sure all player characters take their turn swiftly
            if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0)
            {
                DisableAllIndicators();
                yield return new WaitWhile(() => SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0);
            }

            // Keep updating the active character
            var activeChar = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.transform;

            // Keep noting positions of player characters who have moved
            foreach (var kvp in heroGridPositionsAtStart)
            {
                // Heroes already recorded are skipped, so none is added twice and the count never
                // exceeds 3.
                if (charactersThatMovedFromStartingPos.Contains(kvp.Key))
                    continue;
                if (kvp.Key.GetComponent<MapObject>().GridPosition != kvp.Value)
                    charactersThatMovedFromStartingPos.Add(kvp.Key);
            }
            
            // When active character changes, update indicator to follow it
            if (activeChar != current)
            {
                // Update indicator to follow active character
                current = activeChar;

                var clothes = activeChar.GetComponentInChildren<CreatureClothes>();
                var offset = (Vector2)clothes.CustomOverheadIconsPosition.transform.localPosition;
                // The hint is placed 3 units above the overhead-icon anchor, so it sits above the
                // hero's head icons.
                var finalPos = (Vector2)activeChar.position + offset + Vector2.up * 3;


                if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
                {
                    var lsHorizontalIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.LeftStickAnalog)}/> ";
                    var aButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)}/> ";

                    DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Gamepad.MoveAllHeroes", finalPos, new[] { lsHorizontalIcon, aButtonIcon });
                }
                else
                {
                    DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.MoveAllHeroes", finalPos);
                }
            }


            yield return null;
        }

        DisableAllIndicators();
    }

    private IEnumerator OpenDoor()
    {

        // Take note of the Door's InteractableMapObject, to notice when it is clicked
        var door = FindObjectOfTypeAtActiveFloor<Door>();
        // The lambda captures this local, which is how the WaitWhile below sees the click.
        bool doorIsClosed = true;
        Action<Creature> onInteractHandler = (Creature v) => { doorIsClosed = false; };
        var interactable = door.GetComponent<InteractableMapObject>();
        // The component may have been destroyed by an earlier step, which removed it so the door
        // could not be used. In that case it is re-added and subscribed again so the door works
        // for this step.
        if (interactable == null)
        {
            interactable = door.gameObject.AddComponent<InteractableMapObject>();

            // Hacky, but this will subscribe to all the interactions on a tile...
            door.SubscribeToInteraction();
        }
        interactable.OnInteract += onInteractHandler;


        // Show indicator by the door while it remains closed, so that the player knows to open it to get into the next area
        var offset = new Vector2(1.5f, 7);
        var finalPos = (Vector2)door.transform.position + offset;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            var lsHorizontalIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.LeftStickAnalog)}/> ";
            var aButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)}/> ";

            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Gamepad.OpenDoor", finalPos, new [] { lsHorizontalIcon, aButtonIcon });
        }
        else
        {
            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.OpenDoor", finalPos);
        }
       
        yield return new WaitWhile(() => doorIsClosed);


        // Unsubscribe so this callback doesn't remain for when this tutorial step is repeated
        interactable.OnInteract -= onInteractHandler;

        DisableAllIndicators();
    }

    private IEnumerator FightEnemy()
    {
        yield return new WaitForSeconds(1);

        // Wait for event played by opening the door to finish
        yield return new WaitWhile(() => SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0); 


        // Restore the power UI visibility
        SingletonMonoBehaviour<UIPowerManager>.Instance.OverrideVisibility = null;

        // Remove the interactable map object components so the door can't be clicked to teleport to next area
        Destroy(FindObjectOfTypeAtActiveFloor<Door>().GetComponent<InteractableMapObject>());


        // Show indicator on the turn order for the player to explain how to fight
        var mainCharacter = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.transform;

        // Bring the big arrow to the turn order icon of the player character
        IconIndicator.gameObject.SetActive(true);

        // Resets the arrow child's x offset to 0 before retargeting, so an x offset left over from
        // earlier is cleared.
        Vector2 startingXPosition = IconIndicator.transform.GetChild(0).transform.localPosition;
        startingXPosition.x = 0;
        IconIndicator.transform.GetChild(0).transform.localPosition = startingXPosition;

        IconIndicator.SetTarget(mainCharacter.GetComponent<CreaturePresentation>().TurnOrderIndicatorRef.transform);


        // Display the text close to the icon
        var localOffset = (Vector2)mainCharacter.GetComponent<CreaturePresentation>().TurnOrderIndicatorRef.transform.localPosition + Vector2.up * 3;
        var worldOffetText = (Vector2)mainCharacter.position + localOffset;

        string key = "";

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            key = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)}/> ";
        else
            key = LocalizationManager.Localize("Tutorial.Instruction.LeftClick");

        DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.TurnOrder", worldOffetText, new object[] { key });

        // Move the indicator close to the player character, while waiting for player to click on the icon
        yield return IndicatorFollowTargetUntil(ObjectiveIndicators[0], mainCharacter, localOffset, MainButtonDown);
        IconIndicator.gameObject.SetActive(false);


        // Keep track of the first enemy and move the indicator close to it
        var enemy = FindRootObjectByIdAtActiveFloor(PrefabLibrary.SkeletonChickenId);
        // The enemy may already be dead or missing if the player fought first, in which case the
        // rest of this step is skipped.
        if (enemy == null || !enemy.gameObject.activeInHierarchy)
        {
            DisableAllIndicators();
            yield break;
        }

        // Wait until any event for the player character is finished, so that the view monster step doesn't interrupt the player turn
        yield return new WaitWhile(() => SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0 || SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Count > 0);



        // Calculate initial position and wait until indicator is close
        var clothess = enemy.GetComponentInChildren<CreatureClothes>();
        var offsets = (Vector2)clothess.CustomOverheadIconsPosition.transform.localPosition + Vector2.up * 3;
        var finalPoss = (Vector2)enemy.position + offsets;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            var yButton = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.Y_or_TRIANGLE)}/> ";

            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Gamepad.ViewHeroStats", finalPoss, new [] { yButton});
        }
        else
        {
            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.ViewHeroStats", finalPoss);
        }

        yield return IndicatorFollowTargetUntil(ObjectiveIndicators[0], enemy, offsets, SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisible);

        // Wait until the monster screen has opened before disabling the indicator
        if (SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisible())
        {
            yield return new WaitUntil(() => SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisibleAndInteractive());
            // Waits briefly and checks again, because the player may close the screen within that
            // time. The instruction is shown only if the screen is still open.
            yield return new WaitForSeconds(0.35f);

            if(SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisibleAndInteractive())
                SingletonMonoBehaviour<UIMonsterScreen>.Instance.TutorialInstruction.SetActive(true);

            // Wait until player has read and closed the monster stats screen
            yield return new WaitUntil(() => SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisible() == false);
        }


        // Stop if the enemy is gone
        if (enemy == null || !enemy.gameObject.activeInHierarchy)
        {
            DisableAllIndicators();
            yield break;
        }

        // Calculate initial position and wait until indicator is close
        var offsett = new Vector2(0, 4);
        var finalPos = (Vector2)enemy.position + offsett;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            var aButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)}/> ";
            var xButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.X_or_SQUARE)}/> ";

            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Gamepad.FightEnemy", finalPos, new[] { aButtonIcon, xButtonIcon });
        }
        else
        {
            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.FightEnemy", finalPos);
        }


        // Move the indicator close to the enemy, while waiting for the enemy to deactivate, so the player understands the enemy must be killed before advancing
        yield return IndicatorFollowTargetUntil(ObjectiveIndicators[0], enemy, offsett, () => enemy.gameObject.activeInHierarchy == false);


        // When the enemy is defeated, disable the indicator
        DisableAllIndicators();
    }

    private IEnumerator ExplainSkullOfFate()
    {
        // Wait for the skull trap to be discovered as the player is walking around
        SkullFateTrap skullFateTrap = null;
        // Polls every 0.5 seconds until an active trap exists on an active area. The wait runs
        // even on the pass that finds it.
        while (skullFateTrap == null)
        {
            skullFateTrap = FindObjectOfTypeAtActiveFloor<SkullFateTrap>();
            yield return new WaitForSeconds(0.5f);
        }

        // Spawn the area of effect indicator
        var mo = skullFateTrap.GetComponent<MapObject>();
        var start = mo.GridPosition;
        // The highlight spans the trap's tile and the one to its right. The spear trap further
        // down uses the tile above instead.
        var end = mo.GridPosition + Vector2Int.right; 
        var anim = SingletonMonoBehaviour<AreaEffectManager>.Instance.CreateIndicators(start, end, AreaEffectManager.AnimationType.AllTogetherGlow);

        // Center position of skull trap
        var offset = new Vector3(Queries.GridWidth, Queries.GridHeight, 0) * 0.5f;
        var center = (Vector2)(skullFateTrap.transform.position + offset);

        DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.SkullOfFate", center);

        // Wait until a hero is inside the skull trap, increasing the value of the Destiny stat
        yield return new WaitUntil(() => SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull);


        // Remove the indicator
        SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(anim);
        DisableAllIndicators();


        // Wait a few moments to allow player to assimilate what happens
        yield return new WaitWhile(() => SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull);
        yield return new WaitForSeconds(2);
    }

    private IEnumerator OpenChest()
    {
        // Wait till the chest activates, in which case this tutorial step begins
        SearchTile chestSearchTile = null;
        while (chestSearchTile == null)
        {
            chestSearchTile = FindObjectOfTypeAtActiveFloor<SearchTile>();
            yield return new WaitForSeconds(0.5f);
        }

        // Remove the interactable map object components so the exit can't be clicked to go directly to next floor
        Destroy(FindRootObjectByIdAtActiveFloor(PrefabLibrary.ExitId).GetComponent<InteractableMapObject>());


        // Set the chest to award 2 greater gems, which is always a nice first find to clarify the purpose of collecting gems
        chestSearchTile.SearchableTile.GetComponent<Chest>().FixedLootCount = 2;


        // Show indicator by the chest while it remains active, so that the player knows to open it
        var offset = new Vector2(0, 2.5f);
        var finalPos = (Vector2)chestSearchTile.transform.position + offset;
        DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.OpenChest", finalPos);
        // The search tile deactivating is the signal that the chest was opened.
        yield return new WaitWhile(() => chestSearchTile.gameObject.activeSelf);


        // When the chest is opened, disable the indicator, and zoom out to show gems flying towards wallet with an indicator
        DisableAllIndicators();
        SingletonMonoBehaviour<CameraManagement>.Instance.ZoomToPercent(0.85f);
        yield return new WaitForSeconds(1.25f);
        // Pans to the point where the loot lands after the zoom-out, so the pouch step's hint,
        // placed at that same point, is on screen.
        SingletonMonoBehaviour<CameraManagement>.Instance.FocusOnPosition(SingletonMonoBehaviour<LootBag>.Instance.CoinEndPosition.position, 1f);		
        yield return new WaitForSeconds(1.25f);
    }

    private IEnumerator OpenPouch()
    {
        // Show indicator by the gems that they can be displayed by clicking there, or pressing Q
        var finalPos = (Vector2)SingletonMonoBehaviour<LootBag>.Instance.CoinEndPosition.position;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            var lbRbButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.LeftTriggerButton_or_ZL)}/> ";
            var rbRbButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.RightTriggerButton_or_ZR)}/> ";

            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Gamepad.OpenPouch", finalPos, new [] { lbRbButtonIcon, rbRbButtonIcon });
        }
        else
        {
            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.OpenPouch", finalPos);
        }

        // Wait until the pouch is opened
        yield return new WaitUntil(() => SingletonMonoBehaviour<Pouch>.Instance.IsVisible());

        // When the pouch is opened, close the tutorial indicator and wait until the pouch is closed
        DisableAllIndicators();
        // Waits for the pouch to be closed, so the next hint does not appear over it.
        yield return new WaitWhile(() => SingletonMonoBehaviour<Pouch>.Instance.IsVisible());

        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator ExplainCamera()
    {
        // Show the first indicator next, to explain how to control the camera, under the player character
        var finalPos = (Vector2)SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ViewportToWorldPoint((new Vector2(0.5f, 0.4f)));
        object[] data = null;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            var lbrbButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.LEFTBUMPER)}/> ";
            var rbrbButtonIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.RIGHTBUMPER)}/> ";

            var rsAnalogIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.RightStickAnalog)}/> ";
            var rsClickIcon = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.RIGHTSTICK)}/> ";

            data = new[] { rsAnalogIcon, LocalizationManager.Localize("Tutorial.Instruction.Gamepad.DoubleButtonIcons", new [] {lbrbButtonIcon, rbrbButtonIcon}),
            LocalizationManager.Localize("Tutorial.Instruction.Gamepad.FocusOnActiveHero", new [] {rsClickIcon}) };
        }
        else
        {
            // The " " fills the third placeholder of the shared camera text, which the gamepad
            // version uses for its focus-on-hero hint.
            data = new[] { LocalizationManager.Localize("Tutorial.Instruction.HoldRightClick"), LocalizationManager.Localize("Tutorial.Instruction.MouseWheel"), " " };
        }

        DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Camera", finalPos, data);

        // Hide the arrow until the player has moved the camera enough
        ObjectiveIndicators[0].GetChild(0).gameObject.SetActive(false);
        // The baseline is taken when the hint appears, so only camera moves made after that point
        // count toward CameraMovedEnough.
        CameraLastPosition = SingletonMonoBehaviour<CameraManagement>.Instance.transform.localPosition;
        // Wait until the camera moved enough to understand how it was moved
        yield return new WaitUntil(CameraMovedEnough);

        // Disable the indicator
        DisableAllIndicators();

        // Enable the indicator for the future
        ObjectiveIndicators[0].GetChild(0).gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
    }


    private IEnumerator MoveAllHeroesToExit()
    {
        // Wait for any events to be resolved
        yield return new WaitWhile(() => SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0);


        // Position indicator by the exit
        var exit = FindRootObjectByIdAtActiveFloor(PrefabLibrary.ExitId);

        // Re-add the interactable map object components on the exit
        exit.gameObject.AddComponent<InteractableMapObject>();
        exit.GetComponent<ExitTile>().SubscribeToInteraction();

        var offset = new Vector2(3, 4);
        var finalPos = (Vector2)exit.position + offset;
        DisplayObjective(ObjectiveIndicators[1], "Tutorial.Instruction.MoveToExit", finalPos);

        // Wait until the player has moved to the next floor
        yield return new WaitUntil(() => SingletonMonoBehaviour<Map>.Instance.ActiveMapAreaIndex != 0);


        // Remove the indicator
        DisableAllIndicators();
    }


    private IEnumerator ExplainTrap()
    {
        // Wait till the trap activates, in which case this tutorial step begins
        SpearTrap spearTrap = null;
        while (spearTrap == null)
        {
            spearTrap = FindObjectOfTypeAtActiveFloor<SpearTrap>();
            yield return new WaitForSeconds(0.5f);
        }

        // Spawn the area of effect indicator
        var mo = spearTrap.GetComponent<MapObject>();
        var start = mo.GridPosition;
        var end = mo.GridPosition + Vector2Int.up;
        var anim = SingletonMonoBehaviour<AreaEffectManager>.Instance.CreateIndicators(start, end, AreaEffectManager.AnimationType.AllTogetherGlow);


        // Center position of spear trap
        var offset = new Vector3(Queries.GridWidth,-Queries.GridHeight,0)*0.5f;
        var center = (Vector2)(spearTrap.transform.position + offset);

        string key = "";

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            key = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)}/> ";
        else
            key = LocalizationManager.Localize("Tutorial.Instruction.LeftClick");

        DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Trap", center, new object[] { key });


        // When the player clicks on the high-lighted tile, the tutorial can move on
        yield return new WaitUntil(MainButtonDown);


        // Remove the AOE indicator and the tutorial indicator
        SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(anim);
        DisableAllIndicators();
    }

    private IEnumerator ViewHeroProperties()
    {
        // Wait for player to click on a hero, to show its stats to the user
        yield return new WaitUntil(() => SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter != null);
        // The hero is looked up again by asset id so the indicator follows its root object on the
        // map.
        var playerCharacterId = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponentInChildren<GlobalAssetId>().Id;
        var mainCharacter = FindRootObjectByIdAtActiveFloor(playerCharacterId);

        var clothes = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponentInChildren<CreatureClothes>();
        var offset = clothes.CustomOverheadIconsPosition.transform.localPosition;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            var yButton = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.Y_or_TRIANGLE)}/> ";

            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.Gamepad.ViewHeroStats", offset + mainCharacter.position, new [] { yButton });
        }
        else
        {
            DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.ViewHeroStats", offset + mainCharacter.position);
        }

        // Ends when the hero screen opens or when the hero is gone.
        yield return IndicatorFollowTargetUntil(ObjectiveIndicators[0], mainCharacter, offset, SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible);

        // Wait for player to read stats and close the screen
        SingletonMonoBehaviour<UIHeroScreen>.Instance.TutorialInstruction.SetActive(true);
        yield return new WaitUntil(SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisibleAndInteractive);

        DisableAllIndicators();
        // The next step must not start while the hero screen is still showing.
        yield return new WaitWhile(SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible);

        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator DefeatEnemiesAndEscape()
    {
        var finalPos = (Vector2)SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ViewportToWorldPoint((new Vector2(0.5f, 0.4f)));

        string key = "";

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            key = $" <sprite={GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)}/> ";
        else
            key = LocalizationManager.Localize("Tutorial.Instruction.LeftClick");

        DisplayObjective(ObjectiveIndicators[0], "Tutorial.Instruction.DefeatEnemiesAndEscape", finalPos, new[] { key });
        // Same arrow-hiding pattern as the camera step. It is undone after the click, so the
        // indicator is left in its normal state.
        ObjectiveIndicators[0].GetChild(0).gameObject.SetActive(false);

        yield return new WaitUntil(MainButtonDown);
 
        DisableAllIndicators();
        ObjectiveIndicators[0].GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Takes the first three creatures that resolve to a character in PrefabLibrary, each raised 3
    /// units.
    /// </summary>
    private Vector2 GetCentroidFromAllHeroesTriangle()
    {
        //Fixed array, because it may not get populated by all the heroes if for example in an npc quest there's only one
        Vector3[] positions = new Vector3[3];
        int i = 0;

        foreach (var creature in SingletonMonoBehaviour<CharacterTurnSystem>.Instance.Creatures)
        {
            var heroDataHolder = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(creature.GetComponentInChildren<CreatureClothes>().GetComponent<GlobalAssetId>().Id);
            if (heroDataHolder)
            {
                positions[i] = creature.transform.position + Vector3.up * 3;
                i++;

                if (i >= 3)
                    break;
            }
        }

        var centroid = Vector3.zero;
        foreach (var item in positions)
        {
            centroid += item;
        }

        // Always divides by 3, and unfilled slots stay at zero. With a single hero at (6,0,0), the
        // raised point (6,3,0) gives a result of (2,1,0).
        return centroid / 3;
    }

    #region Indicators

    /// <summary>
    /// Always runs at least one frame, because the condition is checked after the move. It ends
    /// early if the target is destroyed or deactivated, so callers must check the target again
    /// afterwards.
    /// </summary>
    private IEnumerator IndicatorFollowTargetUntil(Transform indicator, Transform target, Vector2 offset, Func<bool> conditionToTerminate)
    {
        do
        {
            // Moves at most 15 world units per second toward the offset point. At 60 fps that is
            // 0.25 units per frame, so a far target is reached gradually rather than snapped to.
            indicator.position = Vector2.MoveTowards(indicator.position, (Vector2)target.position + offset, 15 * Time.deltaTime);
            yield return null;

        } while (target && target.gameObject.activeInHierarchy && conditionToTerminate.Invoke() == false);
    }

    /// <summary>
    /// An empty textKey only clears the text and returns early. In that case the sprite-fade reset
    /// and the character animation below are skipped.
    /// </summary>
    private void DisplayObjective(Transform indicator, string textKey, Vector2 position, object[] dynamicData = null)
    {
        indicator.gameObject.SetActive(true);
        indicator.position = position;

        // This fade has no id, so the Kill below does not reach it. Only the fades tagged with the
        // indicator are reset.
        indicator.GetComponentInChildren<SpriteRenderer>().DOFade(1, 0.7f).SetEase(Ease.OutSine).From(0);

        if (textKey == string.Empty)
        {
            indicator.GetComponentInChildren<LocalizeTextTMP>().Clear();
            return;
        }
        else
        {
            var text = new TextData(textKey, FontType.Primary);

            if (dynamicData != null && dynamicData.Length > 0)
                text.DynamicInfo = dynamicData;

            indicator.GetComponentInChildren<LocalizeTextTMP>().UpdateTextAndApply(text);
        }


        // Kills the earlier fades tagged with this indicator before starting new ones, so two
        // fades on the same sprites never run against each other.
        if (DOTween.IsTweening(indicator))
            DOTween.Kill(indicator);

        // The true argument includes inactive children, so a hidden arrow still gets its alpha
        // reset and shows fully when it is re-enabled.
        foreach (var rend in indicator.GetComponentsInChildren<SpriteRenderer>(true))
            rend.DOFade(1, 0.2f).From(0).SetId(indicator);


        // Start a text animation indicating it is a paragraph that should be read
        if (FadeController != null && FadeController.IsAnimating)
            StopCoroutine(TextAnim);

        FadeController = new Helper.FadeCharactersController(indicator.GetComponentInChildren<TMP_Text>(), Vector2.up, 0.27f, 0.03f);
        TextAnim = StartCoroutine(Helper.FadeCharacters(FadeController));
    }

    private void DisableAllIndicators()
    {
        foreach (var item in ObjectiveIndicators)
            item.gameObject.SetActive(false);
    }

    #endregion Indicators

    #region Helpers



    /// <summary>
    /// GetComponentsInChildren skips inactive objects, so only MapAreas that are active are
    /// searched; this is what limits the search to the active floor. Only direct children of each
    /// area are checked, and the first match in hierarchy order is returned. Returns null when
    /// nothing matches.
    /// </summary>
    private Transform FindRootObjectByIdAtActiveFloor(AssetId assetId)
    {
        // Loop through the childs of the MapAreas
        var maps = Map.Instance.GetComponentsInChildren<MapArea>();
        foreach (var map in maps)
        {
            for (int i = 0; i < map.transform.childCount; i++)
            {
                var idScript = map.transform.GetChild(i).GetComponentInChildren<GlobalAssetId>();
                // Matches on the inner Id value, not the reference, so any instance of the same
                // asset matches.
                if (idScript && idScript.Id.Id == assetId.Id)
                {
                    return map.transform.GetChild(i).gameObject.transform;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// This is the 'Left Click', 'Enter' or 'Spacebar' button on PC or the 'A' button on the XBOX controller
    /// </summary>
    private bool MainButtonDown()
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            return SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.IsPressed_A_or_CROSS;
        }
        else
        {
            return Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space);
        }
    }

    private bool CameraMovedEnough()
    {
        if (Vector3.Distance(SingletonMonoBehaviour<CameraManagement>.Instance.transform.localPosition, CameraLastPosition) > 1f)
        {
            CameraLastPosition = SingletonMonoBehaviour<CameraManagement>.Instance.transform.localPosition;
            CameraConsideredMovedCounter++;
        }
        // Strictly greater than 30, so a counter of 30 still keeps the step waiting. The counter
        // is never reset here, so moves made before this step would count too.
        return CameraConsideredMovedCounter > 30;
    }

    /// <summary>
    /// Checks only direct children of active MapAreas, and each child must be activeSelf. Returns
    /// null if none is found, which the polling loops rely on.
    /// </summary>
    private T FindObjectOfTypeAtActiveFloor<T>() where T : MonoBehaviour
    {
        // Loop through the childs of the MapAreas
        var maps = Map.Instance.GetComponentsInChildren<MapArea>();
        foreach (var map in maps)
        {
            for (int i = 0; i < map.transform.childCount; i++)
            {
                var script = map.transform.GetChild(i).GetComponent<T>();
                if (script != null && script.gameObject.activeSelf)
                {
                    return script;
                }
            }
        }

        return null;
    }

    #endregion Helpers
}
