/*
 * Turns one or more gamepads into the game's pointer, camera and menu input, and runs a hero
 * picker for several local players. Start waits for the gamepad manager, registers the first
 * connected gamepad at once and hooks the others so that their first button press registers them.
 * Update then drives either the hero-select screen or the map cursor, camera and skull
 * interaction, using the gamepad of whichever player commands the creature whose turn it is.
 * Button presses arrive separately through OnGamepadButtonDown, which routes them to the top
 * visible screen or to map actions. The cursor grid cell and hand world position live here and are
 * copied into the player's input every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using NaughtyAttributes;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameGamepadInput : SingletonMonoBehaviour<GameGamepadInput>
{
    /// <summary>
    /// Seconds that must pass between two repeated D-pad or stick steps; holding a direction gives
    /// one step roughly every 0.2 s.
    /// </summary>
    public float DelayBetweenIncrementalActions = 0.2f;
    public GameObject[] ObjectsToHide;
    public GameObject[] ObjectsToShow;

    [Header("UI")] public SkeletonGraphic[] HeroSpines;
    public GameObject[] SelectedHeroInfo;
    public List<MultiplayerUISelector> Selectors = new List<MultiplayerUISelector>();
    public GameObject Root;
    public LocalizeTextTMP Title;
    public LocalizeTextTMP GamepadHelper;

    /// <summary>
    /// Returns the same value as LeftStickInputMaxSpeed, which is 30.
    /// </summary>
    public static float ZoomSpeed => LeftStickInputMaxSpeed;
    public const float ScrollSpeed = 40f;
    /// <summary>
    /// Normalized zoom levels the bumpers step through; ZoomIndex selects one and is clamped to
    /// this array's bounds.
    /// </summary>
    [Header("Camera")] public float[] ZoomNormalizedPresets = {0f, 0.5f, 1};

    [Header("Debug")] public int ZoomIndex = 0;
    public List<GameObject> AllObjectsToHide = new List<GameObject>();
    public List<GameObject> AllObjectsToShow = new List<GameObject>();
    public List<Transform> CurrentChildren = new List<Transform>();
    public Transform SpinesRoot;
    public float TimeSinceIncrementalActionExecuted;
    public Vector2Int CursorGridPosition;
    public Vector2 HandIndicatorWorldPosition;
    public int Index_HeroScreen;
    public int Index_MonsterScreen;
    public Transform CurrentRoot;
    public bool InitFinished = false;
    public List<GamepadInput> ActiveGamepads = new List<GamepadInput>();
    public List<GamepadInput> UnregisteredGamepads = new List<GamepadInput>();
    public bool MainButtonWasPressedWhileSelectingCards = false;
    /// <summary>
    /// Sits just below zero while nothing is being held, so a single frame of holding the button
    /// pushes it above zero and marks the hold as started.
    /// </summary>
    public float TimePassedInteractingWithSkullOfFate = -0.001f;
    public int PlayingGamepadIndex = 0;
    /// <summary>
    /// Indexes ActiveGamepads directly, so the list must hold an entry at PlayingGamepadIndex
    /// whenever this is read.
    /// </summary>
    public GamepadInput CurrentGamepadPlaying => ActiveGamepads[PlayingGamepadIndex];
    public List<Creature> AllHeroesForMultiplayer = new List<Creature>();
    public bool SkipInputFromPlayerRegisteringGamepad = false;
    public float LeftStickTargetSpeed = 0f;
    public const float LeftStickInputMaxSpeed = 30f;
    public const float LeftStickInputAcceleration = 8f;

    /// <summary>
    /// Filled once in Start from Root's current state and handed back to the fader each time the
    /// hero-select screen is shown again.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    /// <summary>
    /// One per player slot: the UI marker that player moves, the slot it points at in
    /// AllHeroesForMultiplayer and in SpinesRoot's children, and the heroes that player has
    /// claimed.
    /// </summary>
    [Serializable]
    public class MultiplayerUISelector
    {
        public RectTransform Selector;
        public int MyIndex;
        public List<Creature> SelectedHeroes = new List<Creature>();
    }

    // ===================================================================================================================================
    // START LOGIC

    private IEnumerator Start()
    {
        // Only the gamepad build uses this component; other builds disable it, so Update never
        // runs.
        if (!GameBoot.Instance.IsGamepadVersion())
        {
            enabled = false;
            yield break;
        }

        // The snapshot is taken before anything else runs, so it holds Root's state from before
        // any gamepad setup.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
        yield return new WaitUntil(() => (GamepadManager.Instance != null && GamepadManager.Instance.didStart));
        yield return null; // to wait for the retry in GamepadManager.
        // With no active gamepad yet, this registers the first usable one directly, which lets the
        // WaitWhile below finish.
        SubscribeUnregisteredGamepadsForFirstClickEvent();


        // gameplay is really ran on PC, until player clicks something
        yield return new WaitWhile(() => ActiveGamepads.Count == 0);
        // SetupObjectsVisibility reads both screens' gamepad object lists, so it has to wait until
        // both instances exist.
        yield return new WaitUntil(() => UIHeroScreen.Instance && UIMonsterScreen.Instance);

        SetupObjectsVisibility();
        SetupUIHelperButtons();

        // Update does nothing until this is set.
        InitFinished = true;
    }

    /// <summary>
    /// Called from Start and on every frame of hero selection, so gamepads connected later are
    /// picked up as well.
    /// </summary>
    private void SubscribeUnregisteredGamepadsForFirstClickEvent()
    {
        foreach (GamepadInput gamepad in GamepadManager.Instance.AvailableGamepads)
        {
            // Entries with no gamepad, or with no hardware gamepad behind them, are skipped.
            if (gamepad == null)
                continue;
            if (gamepad.HardwareGamepadRef == null)
                continue;
            if (ActiveGamepads.Contains(gamepad))
                continue;

            // Only the first usable gamepad is registered without a press; once it is added the
            // count is 1, so every later one in the same loop goes to the else branch.
            if (ActiveGamepads.Count == 0)
            {
                RegisterGamepadAsActive(GamepadButtonId.Unknown, gamepad, GamepadButtonSpecialId.None);
            }
            else if (UnregisteredGamepads.Contains(gamepad) == false)
            {
                Debug.Log("Found gamepad: " + gamepad.name + " and set it up for first click");
                UnregisteredGamepads.Add(gamepad);
                gamepad.OnButtonDownEvent.Add(RegisterGamepadAsActive);
            }
        }
    }


    protected override void OnDestroy()
    {
        // Unhooks the button handler from every known gamepad so presses stop reaching this object
        // once it is destroyed.
        if (GamepadManager.Instance != null)
        {
            foreach (GamepadInput gamepadInput in GamepadManager.Instance.AvailableGamepads)
            {
                if (gamepadInput != null)
                    gamepadInput.OnButtonDownEvent.Remove(OnGamepadButtonDown);
            }
        }

        base.OnDestroy();
    }

    private void Update()
    {
        if (!InitFinished)
            return;

        // While the hero picker is shown and not fading, it takes all gamepad input for that
        // frame.
        if (SelectHero_IsVisibleAndInteractive())
        {
            HandleHeroSelectionForMultiplayer();
            return;
        }

        if (Helper.IsAnyUIScreenActive())
        {
            return;
        }

        // Has to run before anything that reads CurrentGamepadPlaying, so that the turn's owner is
        // the one whose gamepad is read.
        SetCurrentActiveGamepad();

        // Zoom and scrolling are handled even on the frame skipped just below.
        HandleInputForCameraMovement();
        // Set by OnGamepadButtonDown when A plays a highlighted card; skipping the rest of one
        // frame keeps that same press from also reaching HandleInputActions as a map click.
        if (MainButtonWasPressedWhileSelectingCards)
        {
            MainButtonWasPressedWhileSelectingCards = false;
            return;
        }

        HandleInputForLeftStickAndDpad();

        var mainButtonDown = false;
        var main_button = CurrentGamepadPlaying.WasPressedThisFrame_A_or_CROSS;
        var dropTileAtCursor = Map.Instance.MapAreaRef.TileAt<MapObject>(CursorGridPosition, false);
        var interactiveMapObjectAtCursor = Map.Instance.MapAreaRef.TileAt<InteractableMapObject>(CursorGridPosition, true);
        // May force main_button to true when a skull hold is released, so the release also counts
        // as a click.
        var playerInteractedWithSkullOfFate = PlayerInteractedWithSkullOfFate(ref main_button);

        PlayerInput.Instance.HandleInputActions(CursorGridPosition, interactiveMapObjectAtCursor, dropTileAtCursor, main_button, playerInteractedWithSkullOfFate, mainButtonDown);


        MapObject mapTileAtCursor_HighlightOnly = Map.Instance.MapAreaRef.TileAt<MapObject>(CursorGridPosition, true);

        PlayerInput.Instance.HandleHighlights(mapTileAtCursor_HighlightOnly);
        PlayerInput.Instance.HandleOnHoverTooltip(mapTileAtCursor_HighlightOnly);
        PlayerInput.Instance.HandleViewBlockingElements(dropTileAtCursor);

        // The player object's cursor is overwritten from this component every frame, which makes
        // this component the owner of the gamepad cursor position.
        PlayerInput.Instance.PlayerRef.CursorGridPosition = CursorGridPosition;
        PlayerInput.Instance.PlayerRef.HandIndicatorWorldPos = HandIndicatorWorldPosition;
    }


    // ===================================================================================================================================
    // MULTIPLAYER LOGIC


    private void HandleHeroSelectionForMultiplayer()
    {
        // Nothing in this frame is processed, and the flag stays cleared afterwards.
        if (SkipInputFromPlayerRegisteringGamepad)
        {
            // first click after multiplayer registration is skipped to avoid a lot of confusion
            SkipInputFromPlayerRegisteringGamepad = false;
            return;
        }

        SubscribeUnregisteredGamepadsForFirstClickEvent();
        // Selector i, gamepad i and player i go together, so the order of ActiveGamepads decides
        // which player each gamepad controls.
        for (int i = 0; i < ActiveGamepads.Count; i++)
        {
            RectTransform selector = Selectors[i].Selector;
            int selectorIndex = Selectors[i].MyIndex;
            List<Creature> selectedHeroes = Selectors[i].SelectedHeroes;

            selector.gameObject.SetActive(true);
            Player myPlayerObj = Game.Instance.GetPlayer((PlayerId) (byte) i);
            GamepadInput myGamepad = ActiveGamepads[i];
            Creature hero = AllHeroesForMultiplayer[selectorIndex];

            // Each frame the selector starts exactly on the slot it held at the end of the last
            // frame.
            Vector2 destinationPos = SpinesRoot.GetChild(selectorIndex).GetComponent<RectTransform>().anchoredPosition;
            selector.anchoredPosition = destinationPos;
            {
                // ========= SELECT OR DESELECT HERO
                if (myGamepad.WasPressedThisFrame_A_or_CROSS)
                {
                    // A player may claim several heroes, but never one that anyone already holds;
                    // in a frame where two players press A on the same hero, the lower index adds
                    // it first and the other hears the error sound.
                    if (IsHeroSelectedByAnyPlayer(hero) == false)
                    {
                        Debug.Log("Hero: " + hero.gameObject.name + " assigned to: " + myPlayerObj.Id);
                        selectedHeroes.Add(hero);
                    }
                    else
                    {
                        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
                    }
                }
                else if (myGamepad.WasPressedThisFrame_B_or_CIRCLE)
                {
                    // B only releases a hero claimed by this same player.
                    if (selectedHeroes.Contains(hero))
                    {
                        Debug.Log("Hero: " + hero.gameObject.name + " removed from: " + myPlayerObj.Id);
                        selectedHeroes.Remove(hero);
                    }
                    else
                    {
                        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
                    }
                }

                // ========= MOVING TO ANOTHER HERO
                else if (myGamepad.WasPressedThisFrame_RightBumper ||
                         myGamepad.WasPressedThisFrame_DPAD_Right ||
                         myGamepad.WasPressedThisFrame_LeftStick_Right)
                {
                    // Wraps around; with 4 heroes, stepping right from slot 3 gives (3 + 1) % 4 =
                    // 0.
                    selectorIndex = (selectorIndex + 1) % AllHeroesForMultiplayer.Count;
                }
                else if (myGamepad.WasPressedThisFrame_LeftBumper ||
                         myGamepad.WasPressedThisFrame_DPAD_Left ||
                         myGamepad.WasPressedThisFrame_LeftStick_Left)
                {
                    // Adding Count keeps the value from going negative: from slot 0 with 4 heroes,
                    // (0 - 1 + 4) % 4 = 3.
                    selectorIndex = (selectorIndex - 1 + AllHeroesForMultiplayer.Count) % AllHeroesForMultiplayer.Count;
                }
            }

            // ====== Move the selector
            destinationPos = SpinesRoot.GetChild(selectorIndex).GetComponent<RectTransform>().anchoredPosition;
            // Moves only part of the way toward the new slot this frame (about 0.15 at 60 fps);
            // because MyIndex is saved below, the next frame snaps the selector fully onto the new
            // slot.
            selector.anchoredPosition = Vector2.Lerp(selector.anchoredPosition, destinationPos, Time.deltaTime * 9);
            Selectors[i].MyIndex = selectorIndex;
        }

        {
            // ============= handling the "selected name" -> "P1 P2 P3" stuff
            for (int i = 0; i < AllHeroesForMultiplayer.Count; i++)
            {
                // Stays -1 when no selector holds this hero, which hides its label.
                int selectedHeroByPlayerIndex = -1;
                // The first selector holding the hero wins; since a claimed hero can't be claimed
                // again, at most one matches.
                for (int j = 0; j < Selectors.Count; j++)
                {
                    if (Selectors[j].SelectedHeroes.Contains(AllHeroesForMultiplayer[i]))
                    {
                        selectedHeroByPlayerIndex = j;
                        break;
                    }
                }

                if (selectedHeroByPlayerIndex == -1)
                {
                    SelectedHeroInfo[i].SetActive(false);
                }
                else
                {
                    SelectedHeroInfo[i].SetActive(true);
                    // Player 1 is yellow, player 2 green and player 3 magenta; the label reads "P"
                    // plus the one-based player number.
                    var myTextColour = Color.yellow;
                    if (selectedHeroByPlayerIndex == 1)
                    {
                        myTextColour = Color.green;
                    }
                    else if (selectedHeroByPlayerIndex == 2)
                    {
                        myTextColour = Color.magenta;
                    }

                    SelectedHeroInfo[i].GetComponentInChildren<Image>().color = myTextColour;
                    var textComp = SelectedHeroInfo[i].GetComponentInChildren<TMP_Text>();
                    textComp.color = myTextColour;
                    textComp.text = "P" + (selectedHeroByPlayerIndex + 1);
                }
            }
        }


        // Finishes only once every listed hero has been claimed by some player.
        if (IsHeroSelectionFinished())
        {
            // Strips the recognized heroes from all three players first, then gives each player
            // exactly the heroes their selector holds, so no hero stays with its former owner.
            RemoveHeroesFromAllPlayersCommand();
            for (int p = 0; p < Selectors.Count; p++)
            {
                foreach (Creature assignedHeroes in Selectors[p].SelectedHeroes)
                {
                    PlayerId selectedPlayerId = (PlayerId) (byte) p;
                    Game.Instance.GetPlayer(selectedPlayerId).AddCreatureToMyCommand(assignedHeroes);
                }
            }


            // The hide starts a fade-out, which is what AssignHeroesToPlayers waits for before the
            // heroes jump.
            HideSelectHeroScreen();
        }
    }

    /// <summary>
    /// True when every hero in AllHeroesForMultiplayer is claimed; an empty list counts as
    /// finished.
    /// </summary>
    private bool IsHeroSelectionFinished()
    {
        var hasLeftoverHeroes = false;
        for (int i = 0; i < AllHeroesForMultiplayer.Count; i++)
        {
            if (IsHeroSelectedByAnyPlayer(AllHeroesForMultiplayer[i]) == false)
            {
                hasLeftoverHeroes = true;
                break;
            }
        }

        return hasLeftoverHeroes == false;
    }

    /// <summary>
    /// Has the same signature as a button-down handler, so it can be the gamepad's first-press
    /// callback as well as being called directly from
    /// SubscribeUnregisteredGamepadsForFirstClickEvent.
    /// </summary>
    private void RegisterGamepadAsActive(GamepadButtonId buttonId, GamepadInput gamepad, GamepadButtonSpecialId specialId)
    {
        Debug.Log("registered gamepad: " + gamepad.name);
        // Swaps the first-press hook for the normal button handler, so each gamepad is registered
        // once and from then on sends its presses to OnGamepadButtonDown.
        gamepad.OnButtonDownEvent.Remove(RegisterGamepadAsActive);
        UnregisteredGamepads.Remove(gamepad);
        gamepad.OnButtonDownEvent.Add(OnGamepadButtonDown);
        ActiveGamepads.Add(gamepad);
        for (int index = 0; index < Selectors.Count; index++)
        {
            // Shows one selector per active gamepad; with two gamepads, selectors 0 and 1 are on
            // and the rest off.
            Selectors[index].Selector.gameObject.SetActive(index < ActiveGamepads.Count);
        }

        // A second or later gamepad starts a fresh hero selection, unless another UI screen is
        // open.
        if (ActiveGamepads.Count > 1)
        {
            SkipInputFromPlayerRegisteringGamepad = true;
            if (!Helper.IsAnyUIScreenActive())
            {
                StartSelectHeroProcess();
            }
        }
    }

    [Button]
    public void StartSelectHeroProcess()
    {
        StartCoroutine(AssignHeroesToPlayers());
    }


    private IEnumerator AssignHeroesToPlayers()
    {
        // The component stays listed as an active event in the turn system for the whole
        // selection, and every exit path removes it.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        UpdateTitleLocalization();
        AllHeroesForMultiplayer.Clear();
        AllHeroesForMultiplayer = FindHeroesForPlayersToChoose();
        // At least three recognized heroes are needed; with fewer the selection ends at once with
        // an error sound.
        if (AllHeroesForMultiplayer.Count < 3)
        {
            Debug.Log("Not enough active heroes to play multiplayer");
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
            AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
            yield break;
        }

        // Exactly three selectors are cleared, so Selectors must hold at least three entries.
        for (var i = 0; i < 3; i++)
        {
            Selectors[i].SelectedHeroes.Clear();
        }

        RefreshUISpines();
        ShowSelectHeroScreen();

        // Once the screen has been shown and starts to fade out, each hero jumps in turn, 0.15 s
        // apart.
        yield return new WaitUntil(SelectHero_IsVisibleAndInteractive);
        yield return new WaitWhile(SelectHero_IsVisibleAndInteractive);
        yield return new WaitForSeconds(0.35f);
        foreach (Creature hero in AllHeroesForMultiplayer)
        {
            hero.GetComponent<CreatureAnimations>().Jumb();
            yield return new WaitForSeconds(0.15f);
        }

        yield return null;

        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Looks at the first three selectors only, whether or not their gamepads are active.
    /// </summary>
    private bool IsHeroSelectedByAnyPlayer(Creature heroToCheck)
    {
        for (int i = 0; i < 3; i++)
        {
            if (Selectors[i].SelectedHeroes.Contains(heroToCheck))
                return true;
        }

        return false;
    }

    private void RemoveHeroesFromAllPlayersCommand()
    {
        // Goes through players 1 to 3 and removes every creature that PrefabLibrary recognizes as
        // a character.
        for (int playerI = 0; playerI < 3; playerI++)
        {
            Player myPlayerObj = Game.Instance.GetPlayer((PlayerId) (byte) playerI);
            for (int i = 0; i < myPlayerObj.CreaturesUnderMyCommand.Count; i++)
            {
                Creature selectedCreature = myPlayerObj.CreaturesUnderMyCommand[i];
                GlobalAssetId spriteAssetId = selectedCreature.GetComponentInChildren<CreatureClothes>().GetComponent<GlobalAssetId>();
                if (PrefabLibrary.Instance.FindCharacter(spriteAssetId.Id))
                {
                    UnassignHeroFromPlayer(myPlayerObj.Id, selectedCreature);
                    // Steps back for the case where unassigning shortens CreaturesUnderMyCommand,
                    // so the creature moved into this slot is still checked.
                    i--;
                }
            }
        }
    }

    private void UnassignHeroFromPlayer(PlayerId player, Creature selectedCreature)
    {
        // Removes the creature from its current owner and from the given player, which may be the
        // same player.
        selectedCreature.PlayerOwnerRef.RemoveCreatureFromMyCommand(selectedCreature);
        Game.Instance.GetPlayer(player).RemoveCreatureFromMyCommand(selectedCreature);
    }

    private void HideSelectHeroScreen()
    {
        // The fade-out begins here; Root itself is not disabled in this method.
        Root.GetComponent<UIScreenFader>().FadeOut(true);
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        CanvasManager.SetToOverlaySpace();
    }

    private void UpdateTitleLocalization()
    {
        var titleTextData = new TextData("Menu.SelectHeroForGamepadPlayer");
        Title.UpdateTextAndApply(titleTextData);
    }

    private void ShowSelectHeroScreen()
    {
        Root.gameObject.SetActive(true);
        // The cached snapshot from Start is handed back so the fader can bring the screen back
        // from the state captured before the first show.
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);
        CanvasManager.SetToCameraSpace();
    }

    /// <summary>
    /// Each hero gets the UI spine with the same index, so HeroSpines needs at least as many
    /// entries as there are heroes.
    /// </summary>
    private void RefreshUISpines()
    {
        // clear everything...
        for (var i = 0; i < HeroSpines.Length; i++)
        {
            // All spines are hidden first, so slots beyond the current hero count stay hidden.
            HeroSpines[i].gameObject.SetActive(false);
        }

        var allHeroesToPick = AllHeroesForMultiplayer;
        for (var i = 0; i < allHeroesToPick.Count; i++)
        {
            HeroSpines[i].gameObject.SetActive(true);
            var refSpine = allHeroesToPick[i].GetComponentInChildren<SkeletonAnimation>();
            var refClothes = allHeroesToPick[i].GetComponentInChildren<CreatureClothes>();
            UIHeroScreen.Instance.SetupUICharacterSpine(HeroSpines[i], refSpine, refClothes);
        }
    }

    /// <summary>
    /// The order of the result, player 1's creatures then player 2's then player 3's, sets the slot
    /// order of the spines and selectors.
    /// </summary>
    private List<Creature> FindHeroesForPlayersToChoose()
    {
        var foundHeroes = new List<Creature>();
        foundHeroes.AddRange(Game.Instance.GetPlayer(PlayerId.Player1).CreaturesUnderMyCommand);
        foundHeroes.AddRange(Game.Instance.GetPlayer(PlayerId.Player2).CreaturesUnderMyCommand);
        foundHeroes.AddRange(Game.Instance.GetPlayer(PlayerId.Player3).CreaturesUnderMyCommand);

        // no monsters !
        for (var i = 0; i < foundHeroes.Count; i++)
        {
            var examiningCreature = foundHeroes[i];
            var assetReference = examiningCreature.GetComponentInChildren<CreatureClothes>().GetComponent<GlobalAssetId>();
            // Creatures whose clothes' asset id is not found as a character are removed, and i is
            // stepped back so the next creature is not skipped.
            if (PrefabLibrary.Instance.FindCharacter(assetReference.Id) == null)
            {
                foundHeroes.RemoveAt(i);
                i--;
                continue;
            }
        }

        return foundHeroes;
    }


    // ===================================================================================================================================
    // GENERICS

    private void SetCurrentActiveGamepad()
    {
        GamepadInput previousGamepad = CurrentGamepadPlaying;

        // Checks players 1, 2 and 3 in that order; if no player commands the turn's creature, the
        // playing gamepad and PlayerRef stay as they were.
        Creature mostRecentCrature = CharacterTurnSystem.Instance.ActiveTurnCharacter;
        if (Game.Instance.GetPlayer(PlayerId.Player1).CreaturesUnderMyCommand.Contains(mostRecentCrature))
        {
            PlayingGamepadIndex = 0;
            PlayerInput.Instance.PlayerRef = Game.Instance.GetPlayer(PlayerId.Player1) as HumanPlayer;
        }
        else if (Game.Instance.GetPlayer(PlayerId.Player2).CreaturesUnderMyCommand.Contains(mostRecentCrature))
        {
            PlayingGamepadIndex = 1;
            PlayerInput.Instance.PlayerRef = Game.Instance.GetPlayer(PlayerId.Player2) as HumanPlayer;
        }
        else if (Game.Instance.GetPlayer(PlayerId.Player3).CreaturesUnderMyCommand.Contains(mostRecentCrature))
        {
            PlayingGamepadIndex = 2;
            PlayerInput.Instance.PlayerRef = Game.Instance.GetPlayer(PlayerId.Player3) as HumanPlayer;
        }


        if (previousGamepad != CurrentGamepadPlaying)
            Debug.Log("Changed active gamepad to: " + CurrentGamepadPlaying.name);
    }


    private void HandleInputForLeftStickAndDpad()
    {
        // Cards count as "in use" only while they are shown and no power is waiting for a target.
        var shouldMoveCards = UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad && UIPowerManager.Instance.SelectingTargetForPowerSlot == null;
        TimeSinceIncrementalActionExecuted += Time.deltaTime;

        // handling digital controls, incremental actions with timer
        if (TimeSinceIncrementalActionExecuted > DelayBetweenIncrementalActions)
        {
            var inputSignal = Vector2Int.zero;
            // Only one direction is taken per step, with down, up, left and right checked in that
            // order, so diagonals on the D-pad are not possible.
            if (CurrentGamepadPlaying.IsPressed_DPAD_Down)
                inputSignal = Vector2Int.down;
            else if (CurrentGamepadPlaying.IsPressed_DPAD_Up)
                inputSignal = Vector2Int.up;
            else if (CurrentGamepadPlaying.IsPressed_DPAD_Left)
                inputSignal = Vector2Int.left;
            else if (CurrentGamepadPlaying.IsPressed_DPAD_Right)
                inputSignal = Vector2Int.right;

            // The stick is read as a digital direction only while choosing cards; on the map it
            // drives the smooth hand movement further down.
            if (inputSignal == Vector2Int.zero && shouldMoveCards)
            {
                Vector2 leftStickInput = CurrentGamepadPlaying.LeftStickWithGameSettingsClamp();
                // Each axis is rounded to -1, 0 or 1, so a tilt of 0.6 counts as a step and a tilt
                // of 0.4 does not.
                var leftStickSigns = new Vector2Int(Mathf.RoundToInt(leftStickInput.x),
                    Mathf.RoundToInt(leftStickInput.y));

                if (leftStickSigns != Vector2Int.zero)
                    inputSignal = leftStickSigns;
            }


            if (inputSignal != Vector2Int.zero)
            {
                // Resetting the timer starts a new delay before the next repeat, even when the
                // step is only up or down on the cards, which ChangeHighlightedCard ignores.
                TimeSinceIncrementalActionExecuted = 0;

                if (shouldMoveCards)
                {
                    ChangeHighlightedCard(inputSignal);
                    return;
                }

                Vector2Int gridDirection = GetCursorNewGridPos(inputSignal);
                SetCursorGridPos(gridDirection);
                // Returning here keeps a step frame from also moving the hand smoothly.
                return; // holding D-PAD up and down prevent the Y movement to take times....
            }
        }


        // handling analog controls, continuous actions
        Vector2 analogStickInput = CurrentGamepadPlaying.LeftStickWithGameSettingsClamp();

        // increase speed if needed
        if (shouldMoveCards == false && analogStickInput.magnitude > 0.1f)
        {
            // Eases the speed toward 30; at 60 fps the factor is about 0.13, so starting from 0
            // the first frame gives about 4 units per second.
            LeftStickTargetSpeed = Mathf.Lerp(LeftStickTargetSpeed, LeftStickInputMaxSpeed, Time.deltaTime * LeftStickInputAcceleration);
            MoveHandIndicatorTowards(analogStickInput, LeftStickTargetSpeed);
        }
        else
        {
            // Letting go of the stick, or showing the cards, drops the speed back to zero, so each
            // new push starts slow again.
            LeftStickTargetSpeed = 0;
        }
    }


    /// <summary>
    /// Snaps the hand indicator onto the centre of the chosen cell, unlike the stick path, which
    /// moves the hand first and works out the cell from it.
    /// </summary>
    public void SetCursorGridPos(Vector2Int newGridPos)
    {
        CursorGridPosition = newGridPos;
        HandIndicatorWorldPosition = Queries.GetRenderCoordinatesFromGridCell(CursorGridPosition);
        PlayerInput.Instance.PlayerRef.Cursor.RedDot.SetActive(false);
    }


    /// <summary>
    /// A hold of the main button is counted only while a hero is trapped in the skull, and
    /// releasing after any hold reports one interaction.
    /// </summary>
    private bool PlayerInteractedWithSkullOfFate(ref bool main_button)
    {
        var playerInteractedWithSkullOfFate = false;
        bool posable_skull_of_fate_button = CurrentGamepadPlaying.IsPressed_A_or_CROSS;
        if (SkullOfFate.Instance.HeroTrappedInsideSkull != null)
        {
            // Starting at -0.001, one held frame at 60 fps gives about 0.016, which is above zero
            // and marks the hold as started.
            if (posable_skull_of_fate_button) TimePassedInteractingWithSkullOfFate += Time.deltaTime;
            // Fires on the first frame the button is up after a hold; the timer goes back to its
            // not-held value so a single hold triggers just once.
            if (TimePassedInteractingWithSkullOfFate > 0 && !posable_skull_of_fate_button)
            {
                TimePassedInteractingWithSkullOfFate = -0.001f;
                playerInteractedWithSkullOfFate = true;
                main_button = true; // also make it count as a click in the game... 
            }
        }
        else TimePassedInteractingWithSkullOfFate = -0.001f;


        // The camera shakes for as long as the hold lasts and stops as soon as it ends or the
        // skull is empty.
        if (TimePassedInteractingWithSkullOfFate > 0)
            CameraManagement.Instance.TrembleFactor = 1;
        else CameraManagement.Instance.TrembleFactor = 0;
        return playerInteractedWithSkullOfFate;
    }


    private void HandleInputForCameraMovement()
    {
        // Both zoom steps and right-stick scrolling are ignored while a zoom animation runs.
        if (CameraManagement.Instance.IsPlayingZoomAnimation)
            return;

        if (CurrentGamepadPlaying.WasPressedThisFrame_LeftBumper || CurrentGamepadPlaying.WasPressedThisFrame_RightBumper)
        {
            // If both bumpers go down in the same frame, the left bumper wins and zooms one step
            // down.
            if (CurrentGamepadPlaying.WasPressedThisFrame_LeftBumper)
                ZoomIndex -= 1;
            else
                ZoomIndex += 1;

            // Stepping past either end does nothing; with three presets, index 2 plus one is
            // clamped back to 2.
            ZoomIndex = Mathf.Clamp(ZoomIndex, 0, ZoomNormalizedPresets.Length - 1);

            float normalized = ZoomNormalizedPresets[ZoomIndex];

            CameraManagement.Instance.ZoomToPercent(normalized);
        }

        Vector2 scrollStickInput = CurrentGamepadPlaying.RightStickWithGameSettingsClamp();
        // Adds to the scroll target at 40 world units per second at full stick deflection.
        CameraManagement.Instance.NewScrollingPosition += scrollStickInput * ScrollSpeed * Time.deltaTime;
    }

    private void SetupUIHelperButtons()
    {
        var textData = new TextData("Menu.HelperForSelectHeroGamepad");

        // The three sprite tags fill the localized text's dynamic slots in the order left bumper,
        // right bumper, A.
        textData.DynamicInfo = new object[]
        {
            Indent(GameBoot.GetButtonImageForHotkey(GamepadButtonId.LEFTBUMPER)),
            Indent(GameBoot.GetButtonImageForHotkey(GamepadButtonId.RIGHTBUMPER)),
            Indent(GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS))
        };

        string Indent(object spriteName)
        {
            // Wraps the sprite name in a TextMeshPro sprite tag with a space on each side.
            return " <sprite=" + spriteName + "/> ";
        }

        GamepadHelper.UpdateTextAndApply(textData);
    }

    private void ChangeHighlightedCard(Vector2Int input)
    {
        // Only the horizontal part is used, and both directions wrap; with 5 cards, left from 0
        // goes to 4 and right from 4 goes to 0.
        if (input.x < 0)
        {
            UIPowerManager.Instance.HighlightedCardIndex -= 1;

            if (UIPowerManager.Instance.HighlightedCardIndex < 0)
                UIPowerManager.Instance.HighlightedCardIndex = UIPowerManager.Instance.AvailableCardsCountForGamepad - 1;
        }
        else if (input.x > 0)
        {
            UIPowerManager.Instance.HighlightedCardIndex += 1;

            if (UIPowerManager.Instance.HighlightedCardIndex >= UIPowerManager.Instance.AvailableCardsCountForGamepad)
                UIPowerManager.Instance.HighlightedCardIndex = 0;
        }
    }

    private void MoveHandIndicatorTowards(Vector2 direction, float speed)
    {
        // Flips the stick axes according to the player's movement setting before the hand moves.
        switch (GameSettings.Instance.Options.Gameplay.MovementMode)
        {
            case GamepadMovementType.Inversed_Y:
                direction.y *= -1;
                break;
            case GamepadMovementType.Inversed_X:
                direction.x *= -1;
                break;
            case GamepadMovementType.Inversed_XY:
                direction.y *= -1;
                direction.x *= -1;
                break;
            case GamepadMovementType.Standard:
                break;
        }


        HandIndicatorWorldPosition += direction * speed * Time.deltaTime;
        // The hand moves in world space at speed units per second and is then kept inside the
        // board.
        HandIndicatorWorldPosition = Map.Instance.ClampInsideBoardWorldSpace(HandIndicatorWorldPosition);


        // The cell under the hand is looked up 2.8 units to its right, then clamped to the board,
        // so the chosen cell and the drawn hand are offset horizontally.
        var cursorPosCompensationForClicking = HandIndicatorWorldPosition + (Vector2)Vector3.right * 2.8f; // this offset is just for cursor grid positioning part...
        Vector2Int mouseCellPositionInGrid = Queries.GetGridFromWorldPosition(cursorPosCompensationForClicking);
        CursorGridPosition = Map.Instance.ClampInsideBoard(mouseCellPositionInGrid);
    }

    private Vector2Int GetCursorNewGridPos(Vector2Int inputDirection)
    {
        // Up on the D-pad becomes a step of -1 on the grid's y; the settings below may flip it
        // again, and Inversed_Y cancels this flip.
        inputDirection.y *= -1;

        var localCursorGridPosition = CursorGridPosition;

        switch (GameSettings.Instance.Options.Gameplay.MovementMode)
        {
            case GamepadMovementType.Inversed_Y:
                inputDirection.y *= -1;
                break;
            case GamepadMovementType.Inversed_X:
                inputDirection.x *= -1;
                break;
            case GamepadMovementType.Inversed_XY:
                inputDirection.y *= -1;
                inputDirection.x *= -1;
                break;
            case GamepadMovementType.Standard:
                break;
        }


        // One cell per step, clamped to the board; with Standard movement, Up from (3, 5) gives
        // (3, 4).
        localCursorGridPosition += inputDirection;

        return Map.Instance.ClampInsideBoard(localCursorGridPosition);
    }

    /// <summary>
    /// Adds to the lists rather than replacing them; Start calls it once, after both screens exist.
    /// </summary>
    private void SetupObjectsVisibility()
    {
        AllObjectsToHide.AddRange(ObjectsToHide);
        AllObjectsToHide.AddRange(UIHeroScreen.Instance.ObjectsToHideForGamepad);
        AllObjectsToHide.AddRange(UIMonsterScreen.Instance.ObjectsToHideForGamepad);

        AllObjectsToShow.AddRange(ObjectsToShow);
        AllObjectsToShow.AddRange(UIHeroScreen.Instance.ObjectsToShowForGamepad);
        AllObjectsToShow.AddRange(UIMonsterScreen.Instance.ObjectsToShowForGamepad);

        // Hiding runs before showing, so an object listed in both ends up active.
        foreach (GameObject objectsToHide in AllObjectsToHide)
        {
            objectsToHide.SetActive(false);
        }

        foreach (GameObject objectsToShow in AllObjectsToShow)
        {
            objectsToShow.SetActive(true);
        }
    }


    public bool SelectHeroScreen_IsVisible()
    {
        return Root.activeSelf;
    }

    /// <summary>
    /// The screen counts as usable only while Root is active and not fading in either direction.
    /// </summary>
    public bool SelectHero_IsVisibleAndInteractive()
    {
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    /// <summary>
    /// Hooked onto every registered gamepad; presses from any gamepad except the one whose player
    /// is taking the turn are ignored.
    /// </summary>
    public void OnGamepadButtonDown(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        if (CurrentGamepadPlaying != gamePad)
            return;

        if (LoadingManager.Instance.IsAnimating)
            return;


        // child screens...
        if (SelectHeroScreen_IsVisible())
        {
            // While the hero picker is visible, its input is read in Update rather than here.
            return;
        }

        if (OptionsManager.Instance.IsVisible())
        {
            HeroCampGamepadInput.HandleInput_Options(buttonId);
            return;
        }


        if (UIControlsScreen.Instance.IsVisible())
        {
            UIControlsScreen.Instance.HandleInputForGamepad(buttonId);
            return;
        }

        if (UIGlobalMessageBox.Instance.IsVisible())
        {
            if (UIGlobalMessageBox.Instance.IsVisibleAndInteractive())
                UIGlobalMessageBox.Instance.HandleInputForGamepad(buttonId);

            return;
        }

        // ============ MENU FIRST ==============
        if (UIGlobalMenu.Instance.IsVisible())
        {
            if (UIGlobalMenu.Instance.IsVisibleAndInteractive())
                UIGlobalMenu.Instance.HandleInputForGamepad(buttonId);

            return;
        }

        // ============== IT AFTER THE MENU ============
        if (UIHeroScreen.Instance.IsVisible())
        {
            if (UIHeroScreen.Instance.IsVisibleAndInteractive())
                HeroCampGamepadInput.HandleInputForHeroScreen(buttonId, ref Index_HeroScreen);

            return;
        }

        if (UIMonsterScreen.Instance.IsVisible())
        {
            if (UIMonsterScreen.Instance.IsVisibleAndInteractive())
                HandleInputForMonsterScreen(buttonId);

            return;
        }

        if (UIChooseCardScreen.Instance.IsVisible())
        {
            if (UIChooseCardScreen.Instance.IsVisibleAndInteractive())
                UIChooseCardScreen.Instance.HandleInputForGamepad(buttonId);

            return; // there will be no more interactions, work with card remove/add is not possible with gamepad version...
        }

        if (Pouch.Instance.IsVisible())
        {
            if (Pouch.Instance.IsVisibleAndInteractive())
                HeroCampGamepadInput.HandleInputForPouch(buttonId);

            return;
        }

        if (VictoryDefeatScreen.Instance.IsVisible())
        {
            return;
        }


        switch (buttonId)
        {
            case GamepadButtonId.START:

                UIGlobalMenu.Instance.Show();

                break;


            case GamepadButtonId.A_or_CROSS:

                // A plays the highlighted card only while the cards are shown and no power is
                // waiting for a target, and it hides the cards.
                if (UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad)
                {
                    if (UIPowerManager.Instance.SelectingTargetForPowerSlot == null)
                    {
                        MainButtonWasPressedWhileSelectingCards = true;
                        UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad = false;
                        // The highlighted index is used as a child index of the card layout, so it
                        // has to point at an existing child.
                        UIPowerManager.Instance.Layout.GetChild(UIPowerManager.Instance.HighlightedCardIndex).GetComponent<UIPower>().OnPointerClick();
                    }
                }

                break;


            case GamepadButtonId.Y_or_TRIANGLE:
                var creatureAtCursor = Map.Instance.MapAreaRef.TileAt<Creature>(CursorGridPosition, true);
                if (creatureAtCursor)
                {
                    CreatureClothes hudScreenTarget = creatureAtCursor.GetComponentInChildren<CreatureClothes>();
                    // Creatures recognized as characters open the hero screen; minions open the
                    // monster screen; anything else does nothing. The page index is reset so the
                    // screen opens on its first page.
                    bool isHeroScreen = PrefabLibrary.Instance.FindCharacter(hudScreenTarget.GetComponent<GlobalAssetId>().Id);
                    if (isHeroScreen)
                    {
                        UIHeroScreen.Instance.Show(hudScreenTarget);
                        Index_HeroScreen = 0;
                    }
                    else if (hudScreenTarget.Category == CreatureCategoryId.Minion)
                    {
                        UIMonsterScreen.Instance.Show(hudScreenTarget);
                        Index_MonsterScreen = 0;
                    }
                }

                break;


            case GamepadButtonId.X_or_SQUARE:
                // Toggling is blocked only when an override is set to false; hiding the cards also
                // cancels any target selection in progress.
                if (UIPowerManager.Instance.OverrideVisibility == null || UIPowerManager.Instance.OverrideVisibility.Value)
                {
                    UIPowerManager.Instance.InvertCardVisibilityForGamepad();
                    if (UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad == false)
                    {
                        UIPowerManager.Instance.SelectingTargetForPowerSlot = null;
                        PlayerInput.Instance.PreviousClickGridPosition = null;
                    }
                }

                break;

            case GamepadButtonId.B_or_CIRCLE:
                // B first cancels a pending target choice; only when there is none does it hide
                // the cards.
                if (UIPowerManager.Instance.SelectingTargetForPowerSlot != null)
                {
                    UIPowerManager.Instance.SelectingTargetForPowerSlot = null;
                    PlayerInput.Instance.PreviousClickGridPosition = null;
                }
                else if (UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad)
                {
                    UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad = false;
                }

                break;

            case GamepadButtonId.LEFTSTICK:
                // Jumps the cursor to the active character and centres the camera there, but only
                // when cards are neither shown nor waiting for a target.
                if (CharacterTurnSystem.Instance.ActiveTurnCharacter && UIPowerManager.Instance.CardsAreInVisiblePosition_Gamepad == false && UIPowerManager.Instance.SelectingTargetForPowerSlot == null)
                {
                    SetCursorGridPos(CharacterTurnSystem.Instance.ActiveTurnCharacter.GetComponent<MapObject>().GridPosition);
                    CameraManagement.Instance.FocusOnPosition(Queries.GetRenderCoordinatesFromGridCell(CursorGridPosition));
                }

                break;

            case GamepadButtonId.RIGHTSTICK:
                // Recentres the camera on the current cursor cell without moving the cursor.
                if (CharacterTurnSystem.Instance.ActiveTurnCharacter)
                {
                    CameraManagement.Instance.FocusOnPosition(Queries.GetRenderCoordinatesFromGridCell(CursorGridPosition));
                }

                break;
        }
    }


    /// <summary>
    /// The monster screen has two pages, description (0) and cards (1), plus a help overlay on top
    /// of them.
    /// </summary>
    private void HandleInputForMonsterScreen(GamepadButtonId buttonId)
    {
        switch (buttonId)
        {
            case GamepadButtonId.B_or_CIRCLE:
                // With help open, B goes back to the current page; otherwise it closes the monster
                // screen.
                if (UIMonsterScreen.Instance.Screen_Help.activeSelf == true)
                {
                    if (Index_MonsterScreen == 0)
                    {
                        UIMonsterScreen.Instance.Show_DescriptionScreen();
                    }
                    else if (Index_MonsterScreen == 1)
                    {
                        UIMonsterScreen.Instance.Show_CardsScreen();
                    }
                }
                else
                {
                    UIMonsterScreen.Instance.Hide();
                }


                break;

            case GamepadButtonId.X_or_SQUARE:
                // X opens the help overlay, or goes back from it to the page the player was on.
                if (UIMonsterScreen.Instance.Screen_Help.activeSelf == true)
                {
                    if (Index_MonsterScreen == 0)
                    {
                        UIMonsterScreen.Instance.Show_DescriptionScreen();
                    }
                    else if (Index_MonsterScreen == 1)
                    {
                        UIMonsterScreen.Instance.Show_CardsScreen();
                    }
                }
                else
                {
                    UIMonsterScreen.Instance.Show_HelpScreen();
                }


                break;

            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTBUMPER:
            case GamepadButtonId.LEFTSTICK_LEFT:
                // Page changes only work while help is closed; stepping left from page 0 wraps to
                // page 1.
                if (UIMonsterScreen.Instance.Screen_Help.activeSelf == false)
                {
                    Index_MonsterScreen--;
                    if (Index_MonsterScreen < 0)
                        Index_MonsterScreen = 1;

                    if (Index_MonsterScreen == 0)
                    {
                        UIMonsterScreen.Instance.Show_DescriptionScreen();
                    }
                    else if (Index_MonsterScreen == 1)
                    {
                        UIMonsterScreen.Instance.Show_CardsScreen();
                    }
                }

                break;

            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.RIGHTBUMPER:
            case GamepadButtonId.LEFTSTICK_RIGHT:
                if (UIMonsterScreen.Instance.Screen_Help.activeSelf == false)
                {
                    // Two pages, so stepping right from page 1 wraps to 0.
                    Index_MonsterScreen = (Index_MonsterScreen + 1) % 2;
                    if (Index_MonsterScreen == 0)
                    {
                        UIMonsterScreen.Instance.Show_DescriptionScreen();
                    }
                    else if (Index_MonsterScreen == 1)
                    {
                        UIMonsterScreen.Instance.Show_CardsScreen();
                    }
                }

                break;
        }
    }
}
