/*
 * Turns the local player's mouse and keyboard input into game commands each frame, and drives the
 * cursor-based presentation: highlights, hover tooltips and fading of objects that hide the cursor
 * cell. Update is the hub. It handles scene hotkeys and Escape, stops when the pointer is over UI,
 * and raycasts the camera ray against the floor and transparent-collider layers to find the grid
 * cell under the cursor. It then calls HandleHeroOrMonsterScreen, HandleHighlights,
 * HandleOnHoverTooltip, HandleViewBlockingElements and HandleInputActions in that order, and
 * finally writes the cursor cell back to PlayerRef. Power targeting is a multi-click state machine
 * in SelectTarget that keeps PreviousClickGridPosition, NTargetCollector and LastValidTiles across
 * frames, with UIPowerManager.SelectingTargetForPowerSlot marking that targeting is in progress.
 * Every command goes through PerformCommand, which applies it locally, sends it when in a lobby
 * and restarts the quiet-frame count.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using TMPro;
using UnityEngine.UI;


/// <summary>
/// Singleton component that other code reaches through
/// SingletonMonoBehaviour&lt;PlayerInput&gt;.Instance, as PerformCommand does. On gamepad builds
/// Start disables it, so none of the per-frame mouse handling below runs there.
/// </summary>
public class PlayerInput : SingletonMonoBehaviour<PlayerInput>
{
    /// <summary>
    /// Local human player that receives the created commands and the per-frame cursor state. Update
    /// dereferences it on its first line, so it must be assigned before the first Update.
    /// </summary>
    public HumanPlayer PlayerRef { get; set; }
    /// <summary>
    /// Layer mask for the RaycastAll in Update that finds the GridSlot under the cursor.
    /// </summary>
    public LayerMask FloorCollisionLayer;
    public LayerMask FloorEdgesCollisionLayer;
    /// <summary>
    /// Layer mask shared by three raycasts: clickable board props in Update, the skull check in
    /// RaycastSkullFate, and the scan for view-blocking objects in HandleViewBlockingElements.
    /// </summary>
    public LayerMask TransparentCollidersLayer;
    /// <summary>
    /// First click of the two-click targeting modes in SelectTarget. Null means no first click has
    /// been made yet. A right-click release or Escape that cancels targeting also clears it.
    /// </summary>
    public Vector2Int? PreviousClickGridPosition { get; set; }
    /// <summary>
    /// Creatures highlighted in the previous call. HandleHighlights turns all of them off before it
    /// highlights anything new, so at most the current cell's creature stays highlighted.
    /// </summary>
    public List<Creature> PreviousHighlightedCharacters = new List<Creature>();
    /// <summary>
    /// Outlines shown in the previous call. HandleHighlights hides them and clears the list before
    /// it shows the outlines of the current cell.
    /// </summary>
    public List<MapObjectOutline> PreviousMapObjectOutlines = new List<MapObjectOutline>();
    /// <summary>
    /// Map objects that HandleViewBlockingElements faded or hid. ClearCharactersThatAreOverMouse
    /// restores them at the start of every pass. One object can be added twice when its collider
    /// has both clothes and a hidable parent.
    /// </summary>
    public List<MapObject> LastHitTransparentList = new List<MapObject>();

    /// <summary>
    /// Cells gathered by the NTargets targeting modes. SelectTarget compares its count with the
    /// power's NTargets and copies it into a new list for the command, so later changes to this
    /// list do not touch a command that has already been built.
    /// </summary>
    [System.NonSerialized] public List<Vector2Int> NTargetCollector = new List<Vector2Int>();
    
    /// <summary>
    /// Counts consecutive calls of HasEnoughFramesWithoutBlockers in which the turn system had no
    /// active or waiting events. PerformCommand sets it back to zero.
    /// </summary>
    [Space]
    public int FramesWithoutEvenBlockers;
    
    /// <summary>
    /// Time, in seconds, the cursor must stay on the same cell with no active events before
    /// HandleViewBlockingElements fades objects in front of it.
    /// </summary>
    public const float HideObjectAfterSeconds = 0.1f;
    
    [Header("On Hover Tooltip")]
    public CanvasGroup OnHoverTooltip_Root;
    /// <summary>
    /// Parent of the pooled tooltip rows. SetupTooltip expects each row to have an Image at child 0
    /// and a TMP_Text at child 1. The number of children caps how many tooltips can be shown at
    /// once.
    /// </summary>
    public Transform OnHoverTooltip_RootOverheadIconTips;
    
    [Header("Fade Materials")]
    public Material FullFadedCharacterSpineMat;
    public Material SlightlyFadedCharacterSpineMat;
    public Material GhostCharacterSpineMat;
    
    [Header("Debug")]
    public Vector2Int MouseLastGridPos;
    /// <summary>
    /// Seconds the cursor has stayed on MouseLastGridPos. It resets to 0 when the cell changes or
    /// while events are active.
    /// </summary>
    public float HideObjectsTimer;
    /// <summary>
    /// Time accumulated since the last cursor broadcast. AnnounceCursorPos sends when it passes 0.2
    /// s and then resets it to 0, so the remainder is dropped.
    /// </summary>
    public float MultiplayerAnnounceCursorPosTimer;
    /// <summary>
    /// Creature hovered for more than 1.3 seconds, or, during March targeting, the creature on the
    /// first collected cell. Several paths set it back to null.
    /// </summary>
    public Creature CreatureUnderCursor;
    /// <summary>
    /// Seconds the current creature has been hovered without a click. It resets to 0 when the
    /// cursor cell has no creature.
    /// </summary>
    public float TimerCreatureUnderCursor;
    /// <summary>
    /// Set once the camera enters its scrolling state while the right button is held. It tells a
    /// right-drag that scrolls the camera apart from a right-click, so a drag neither cancels
    /// targeting nor opens a hero or monster screen.
    /// </summary>
    public bool HasPerformCameraScrollWithRightClick { get; private set; }
    /// <summary>
    /// True from a right-button press until its release. Only while it is true does
    /// HandleHeroOrMonsterScreen watch for scrolling and react to the release.
    /// </summary>
    public bool TrackCameraInput { get; private set; }
    /// <summary>
    /// Number of consecutive quiet calls HasEnoughFramesWithoutBlockers needs before
    /// HandleInputActions accepts input.
    /// </summary>
    public const int MinimumFramesWithoutEventBlockers = 3;

    /// <summary>
    /// Direction line indicators from AreaEffectManager currently on screen. They are cleared
    /// before new ones are created and whenever input is handled outside targeting.
    /// </summary>
    public AreaEffectManager.DisplayedIndicators CurrentDirectionIndicators;
    /// <summary>
    /// End cell of the last direction line that was built. HandleCastingDirectionIndicators
    /// rebuilds the indicators only when the newly computed end differs from it.
    /// </summary>
    public Vector2Int EndPositionOfCastingIndicators;
    /// <summary>
    /// Unit step of the direction line, chosen from which side of the first click the cursor is on.
    /// It is negated when a double-sided walk bounces.
    /// </summary>
    public Vector2Int CastingDirection = Vector2Int.right;
    /// <summary>
    /// Neighbour cells offered as valid from-positions by the last first click in
    /// AdjacentManualSelectTargetAndFromPosition. The second click must match one of them, or the
    /// first-clicked cell itself.
    /// </summary>
    List<Vector2Int> LastValidTiles = new List<Vector2Int>();
    
    /// <summary>
    /// Records Game as the previous scene before loading the creator, so the creator scene can tell
    /// where it came from.
    /// </summary>
    public static void ReturnToCreator()
    {
        PlayerProfile.PreviousScene = PlayerProfile.SceneId.Game;
        SingletonMonoBehaviour<SceneLoader>.Instance.LoadCreatorFromGame();
    }

    /// <summary>
    /// Counts consecutive calls with empty ActiveEvents and WaitingEvents, and resets to 0 on any
    /// event. The call has a side effect, so it must run once per input pass. Example: events
    /// finish just before call 1; calls 1, 2 and 3 raise the counter to 1, 2 and 3, so the third
    /// call is the first to return true. Because it is only called from HandleInputActions, frames
    /// where Update returns early are not counted.
    /// </summary>
    public bool HasEnoughFramesWithoutBlockers()
    {
        if(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count == 0 && SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Count == 0)
        {
            FramesWithoutEvenBlockers++;
        }
        else
        {
            FramesWithoutEvenBlockers = 0;
        }
        
        if (FramesWithoutEvenBlockers >= MinimumFramesWithoutEventBlockers)
        {
            return true;
        }
        
        return false;
    }
    /// <summary>
    /// Gamepad builds handle input elsewhere, so disabling the component here stops Update from
    /// ever running.
    /// </summary>
    private void Start()
    {
        if(SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            this.enabled = false;
            return;
        }
    }
    /// <summary>
    /// The order of the steps below matters: canceling and Escape handling come before the UI
    /// check, and the UI and lobby checks come before any world raycast or command input.
    /// </summary>
    void Update()
    {
        // Cleared first so that every early return below leaves the floor reference null for this
        // frame. It is set again near the end only when handling reaches that point.
        PlayerRef.CursorFloorRaycast = null;
        // The F3 and F1 shortcuts work only when the game was entered from the creator scene and
        // the victory or defeat screen is not shown. The component is disabled before the load so
        // it handles no further input.
        if(!SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsVisible())
        {
            if(Input.GetKeyDown(KeyCode.F3))
            {
                if (PlayerProfile.PreviousScene == PlayerProfile.SceneId.Creator)
                {
                    this.enabled = false;
                    ReturnToCreator();
                    return;
                }
            }
            
            if(Input.GetKeyDown(KeyCode.F1))
            {
                if (PlayerProfile.PreviousScene == PlayerProfile.SceneId.Creator)
                {
                    this.enabled = false;
                    SingletonMonoBehaviour<SceneLoader>.Instance.ReloadGame();
                    return;
                }
            }
        }
        
        // A right-button release cancels power targeting, but only if the hold was not a camera
        // drag. The drag flag read here still holds its state from earlier frames, because
        // HandleHeroOrMonsterScreen resets it later in Update.
        if(Input.GetMouseButtonUp(1) && !HasPerformCameraScrollWithRightClick && SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot != null)
        {
            SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
            PreviousClickGridPosition = null;
            return;
        }
        
        
        // Escape closes only the first open item in a fixed priority order, then returns:
        // targeting, message box, chat input, monster screen, hero screen, options, global menu.
        // The global menu is opened only when nothing was open and the victory or defeat screen is
        // hidden.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot != null)
            {
                SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                PreviousClickGridPosition = null;
                return;
            }
            
            if (SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Hide();
                return;
            }
            
            if (SingletonMonoBehaviour<UISteamChat>.Instance.InputField.gameObject.activeSelf)
            {
                SingletonMonoBehaviour<UISteamChat>.Instance.ToggleInputField(false);
                return;
            }
            
            if (SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIMonsterScreen>.Instance.Hide();
                return;
            }

            if (SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIHeroScreen>.Instance.Hide();
                return;
            }
            
            if(SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<OptionsManager>.Instance.Hide();
                return;
            }
            
            if(SingletonMonoBehaviour<UIGlobalMenu>.Instance.RootScreen.activeSelf)
            {
                SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide();
                return;
            }
            
            if(!SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIGlobalMenu>.Instance.Show();
            }
            return;
        }

        // While the pointer is over UI or a UI screen is active, no world interaction happens.
        // CursorGridPosition keeps its last value, while CursorFloorRaycast stays null from the
        // first line.
        if(Helper.IsMouseOverUI() || Helper.IsAnyUIScreenActive())
        {
            return;
        }
        
        // One camera ray through the mouse position feeds both RaycastAll calls below.
        Ray mouseRay = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(Input.mousePosition);
        
        //Hit all floor raycasts
        RaycastHit[] hits = Physics.RaycastAll(mouseRay, float.MaxValue, FloorCollisionLayer);
        // hitPoint starts at float.MaxValue as a marker value, because GetFromRaycast writes it
        // only when it finds a match.
        RaycastHit[] allHits = Physics.RaycastAll(mouseRay,  float.MaxValue, TransparentCollidersLayer);
        Vector3 hitPoint = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        
        // A left click on a board prop triggers at most one prop, the first match in this chain.
        // The visibility check is off, so any collider hit counts, not just visible pixels.
        if (Input.GetMouseButtonDown(0))
        {
            //Check pouch
            if (GetFromRaycast<LootBag>(allHits, ref hitPoint, false) != null)
            {
                SingletonMonoBehaviour<Pouch>.Instance.Show();
            }
            //Check Dungeon Master Speak
            else if (GetFromRaycast<DungeonMasterOnBoard>(allHits, ref hitPoint, false) != null)
            {
                SingletonMonoBehaviour<DungeonMasterOnBoard>.Instance.Speak();
            }
            //Check Red Card Animation
            else if (GetFromRaycast<RedCardsOnBoard>(allHits, ref hitPoint, false) != null)
            {
                SingletonMonoBehaviour<RedCardsOnBoard>.Instance.PlayAnimation();
            }
            //Check Blue Card Animation
            else if (GetFromRaycast<BlueCardsOnBoard>(allHits, ref hitPoint, false) != null)
            {
                SingletonMonoBehaviour<BlueCardsOnBoard>.Instance.PlayAnimation();
            }
            //Check Crystal Ball Animation
            else if (GetFromRaycast<CrystalBall>(allHits, ref hitPoint, false) != null)
            {
                SingletonMonoBehaviour<CrystalBall>.Instance.PlayAnimation();
            }
        }
        
        //Open chat
        if(Input.GetKeyDown(KeyCode.Return) && !SingletonMonoBehaviour<UISteamChat>.Instance.InputField.gameObject.activeSelf)
        {
            // Return opens chat only when the chat field is closed. Closing it is handled by
            // Escape above.
            SingletonMonoBehaviour<UISteamChat>.Instance.ToggleInputField();
        }

        // In a lobby, all world interaction waits until every player has loaded. The SteamLobby
        // null check guards scenes where that singleton does not exist.
        if (SingletonMonoBehaviour<SteamLobby>.Instance != null && SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby())
        {
            if (!SingletonMonoBehaviour<UISteamLobby>.Instance.HaveAllPlayersLoaded())
            {
                return;
            }
        }

        Vector2Int? gridPosition = null;
        
        //Use the hit from the colliders to get the grid slot at the hit point
        GridSlot gridslotAtPosition = GetFromRaycast<GridSlot>(hits, ref hitPoint);

        Floor mousedOverFloorTile = null;
        InteractableMapObject interactableObjectAtPosition = null;
        MapObject topMostObject = null;
        Vector2Int? cellPositionOrigin = null;
        // With no slot under the cursor, gridPosition, the floor tile, the interactable and
        // topMostObject all stay null, and the later handlers take their empty-input paths.
        if(gridslotAtPosition != null)
        {
            cellPositionOrigin = gridslotAtPosition.GridPosition;
            gridPosition = gridslotAtPosition.GridPosition;
            mousedOverFloorTile = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(gridslotAtPosition.GridPosition, false);
            interactableObjectAtPosition = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<InteractableMapObject>(gridslotAtPosition.GridPosition);

            if(mousedOverFloorTile != null)
            {
                // topMostObject is the floor tile's own MapObject. The screens, view-blocking and
                // input handling use it, while highlights and tooltips use the separate lookup
                // below.
                topMostObject = mousedOverFloorTile.GetComponent<MapObject>();
            }
        }
        
        // Runs before the highlight and input handlers so the right-button drag state is up to
        // date for this frame.
        HandleHeroOrMonsterScreen(topMostObject);
        
        //Get the very top object that our current cursor is pointing at
        MapObject topMostObjectRaycast = null;
        if (gridslotAtPosition != null)
        {
            // TileAt<MapObject> for the cell can return an object other than the floor itself.
            // Highlights and tooltips are based on this result.
            topMostObjectRaycast = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<MapObject>(gridslotAtPosition.GridPosition);
        }

        //Highlight stuff
        HandleHighlights(topMostObjectRaycast);
        
        //Tooltip
        HandleOnHoverTooltip((topMostObjectRaycast));
        
        //Orographic transparency
        HandleViewBlockingElements(topMostObject);

        // Mouse button, skull raycast and Space are sampled here and passed in as values, so
        // HandleInputActions itself reads no left-click or Space state.
        HandleInputActions(cellPositionOrigin, interactableObjectAtPosition, topMostObject, Input.GetMouseButtonDown(0), RaycastSkullFate(), Input.GetKeyDown(KeyCode.Space));

        // Written after handling, so anything that read PlayerRef.CursorGridPosition during this
        // frame saw the previous frame's value.
        PlayerRef.CursorGridPosition = gridPosition;
        PlayerRef.CursorFloorRaycast = mousedOverFloorTile;
        
        AnnounceCursorPos();
    }

    /// <summary>
    /// Broadcasts the local cursor cell to the other players at most about every 0.2 s. It does
    /// this only in a lobby and only while the game state is Playing.
    /// </summary>
    private void AnnounceCursorPos()
    {
        if(!SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby())
        {
            return;
        }
        
        if(SingletonMonoBehaviour<Game>.Instance.State == Game.GameStateId.Playing)
        {
            MultiplayerAnnounceCursorPosTimer += Time.deltaTime;

            if (MultiplayerAnnounceCursorPosTimer > 0.2f)
            {
                // Resetting to 0 instead of subtracting 0.2 drops the excess. Example: a timer of
                // 0.23 restarts at 0, not at 0.03.
                MultiplayerAnnounceCursorPosTimer = 0;
                InputActions.CursorPosition creatuPosition = new InputActions.CursorPosition();
                creatuPosition.PlayerId = (byte)PlayerRef.Id;
                creatuPosition.CursorGridPosition = PlayerRef.CursorGridPosition;
                SingletonMonoBehaviour<MultiplayerMatch>.Instance.Send(creatuPosition);
            }
        }
    }

    /// <summary>
    /// Guard chain, in order: quiet frames, trapped hero, turn ownership, a cell under the cursor,
    /// and the active character belonging to this player. After that, Space, power targeting,
    /// hotkeys, interactables, then creatures and floor are handled, each path returning or ending
    /// the method.
    /// </summary>
    public void HandleInputActions(Vector2Int? gridPosition, InteractableMapObject interactableObjectAtPosition, MapObject floorAsMapObjectAtPosition,
        bool mainButtonDown, bool isOverSkullOfFate, bool skipTurnButtonDown)
    {
        // Waits until the turn system has been quiet for MinimumFramesWithoutEventBlockers
        // consecutive calls, so a command is not issued while earlier ones are still resolving.
        if(!HasEnoughFramesWithoutBlockers())
        {
            return;
        }

        //If the player's hero is trapped.
        if (SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull != null && SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PlayerOwnerRef == PlayerRef)
        {
            // While this player's hero is trapped in the skull, the only accepted input is a left
            // click on the skull, which opens it. Every other input is ignored.
            if (mainButtonDown && isOverSkullOfFate)
            {
                InputActions.OpenSkullFate_InputCommand openSkullFate = new InputActions.OpenSkullFate_InputCommand();
                openSkullFate.PlayerId = (byte)PlayerRef.Id;
                PerformCommand(openSkullFate);
            }
            return;
        }

        //If it's not our active turn character
        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter == null
            || SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PlayerOwnerRef != PlayerRef)
        {
            // Input is handled only on the turns of characters owned by this player.
            return;
        }

        //If there's no grid position
        if (gridPosition == null)
        {
            // No grid slot under the cursor means no command target.
            return;
        }

        // The active turn character must also be found among this player's creatures.
        if (!PlayerRef.GetIndexOfMyCreature(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter).HasValue)
        {
            return;
        }
        
        // Space triggers the first skip-turn power button found in the power layout, as if it were
        // clicked. If there is none, the press does nothing but still ends handling for this
        // frame.
        if(skipTurnButtonDown)
        {
            Transform powerLayout = SingletonMonoBehaviour<UIPowerManager>.Instance.Layout;
            for (int i = 0; i < powerLayout.childCount; i++)
            {
                UIPower uiPower = powerLayout.GetChild(i).GetComponent<UIPower>();
                if(uiPower != null)
                {
                    if (uiPower.PowerRef is SkipTurnPower)
                    {
                        uiPower.OnPointerClick();
                        break;
                    }
                }
            }
            return;
        }

        // While a power is waiting for targets, every click goes to SelectTarget. The hover
        // creature is cleared here, though a March target may set it again inside.
        if(SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot != null)
        {
            CreatureUnderCursor = null;
            SelectTarget(gridPosition.Value, mainButtonDown);
            return;
        }

        // Outside targeting, any leftover direction line indicators are removed.
        if (CurrentDirectionIndicators != null)
        {
            SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(CurrentDirectionIndicators);
        }

        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            // The keyboard hotkeys run before the click handling, so a hotkey and a click in the
            // same frame are both processed.
            UseKeyboardHotkeysToCast();
        }

        // Clicks on an interactable use a confirm pattern. If adjacent, it interacts at once. If
        // the walk path is already shown for this cell, which needs an earlier click, it interacts
        // from the path's end cell. Otherwise this click only shows the path. Non-click frames do
        // nothing here.
        if (interactableObjectAtPosition != null)
        {
            if (mainButtonDown)
            {
                PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                bool isAdjacent =
                    Queries.IsTargetAdjacentTo(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponent<MapObject>(),
                    interactableObjectAtPosition.GetComponent<MapObject>());
                // When walk path previews are not supported, this is always true, so a single
                // click interacts from QueryUsed.LastCell without a preview step.
                bool isXMarkDefined = SingletonMonoBehaviour<WalkPath>.Instance.IsVisibleFor(gridPosition.Value) || !SingletonMonoBehaviour<WalkPath>.Instance.IsSupported;
                // The path is computed on every click, but only the preview branch below uses it.
                AStarSearchQuery newQuery = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter
                    .GetComponent<Interact>().FindBestPathToInteractWith(interactableObjectAtPosition, gridPosition.Value);
                if (isAdjacent)
                {
                    SingletonMonoBehaviour<WalkPath>.Instance.Hide();
                    InputActions.Interact_InputCommand interactWithUse = new InputActions.Interact_InputCommand();
                    interactWithUse.PlayerId = (byte)PlayerRef.Id;
                    interactWithUse.TargetSquare = gridPosition.Value;
                    // For an adjacent target, the use position is set to the target cell itself
                    // rather than the character's cell.
                    interactWithUse.UseFromPosition = gridPosition.Value;
                    PerformCommand(interactWithUse);
                }
                else if (isXMarkDefined)
                {
                    SingletonMonoBehaviour<WalkPath>.Instance.Hide();
                    InputActions.Interact_InputCommand interactWithUseFromLocation = new InputActions.Interact_InputCommand();
                    interactWithUseFromLocation.PlayerId = (byte)PlayerRef.Id;
                    interactWithUseFromLocation.TargetSquare = gridPosition.Value;
                    interactWithUseFromLocation.UseFromPosition = SingletonMonoBehaviour<WalkPath>.Instance.QueryUsed.LastCell;
                    PerformCommand(interactWithUseFromLocation);
                }
                else
                {
                    // Falls back to the plain ShowFor overload when FindBestPathToInteractWith
                    // returns null.
                    if (newQuery == null)
                    {
                        SingletonMonoBehaviour<WalkPath>.Instance.ShowFor(gridPosition.Value, SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject);
                    }
                    else
                    {
                        SingletonMonoBehaviour<WalkPath>.Instance.ShowFor(newQuery, gridPosition.Value, SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject);
                    }
                }
            }

            return;
        }

        // Clicking or hovering the active character's own cell does nothing.
        if (!(gridPosition.Value == SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetComponent<MapObject>().GridPosition))
        {
            // Cleared every frame and set again only after the hover time passes. The hovered
            // creature therefore stays set only while the cursor remains on it.
            CreatureUnderCursor = null;
            Creature foundCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(gridPosition.Value, false);
            if(foundCreature == null)
            {
                TimerCreatureUnderCursor = 0;
            }
           
            if (foundCreature != null)
            {
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    SingletonMonoBehaviour<WalkPath>.Instance.Hide();
                    // A left click on a creature hides the path and quick-casts an attack, unless
                    // the creature is on the Heroes team. A click on a hero only pulses the
                    // cursor.
                    if (foundCreature.Team != CreatureTeamId.Heroes)
                    {
                        SingletonMonoBehaviour<UIPowerManager>.Instance.QuickCastAttackAt(gridPosition.Value);
                    }
                }
                else
                {
                    // The hover time counts only on non-click frames while the creature is active.
                    // Example: at 60 fps each frame adds about 0.0167 s, so the creature is set
                    // after roughly 79 frames of hovering.
                    if (foundCreature.gameObject.activeInHierarchy)
                    {
                     TimerCreatureUnderCursor += Time.deltaTime;
                     if (TimerCreatureUnderCursor > 1.3f)
                     {
                       CreatureUnderCursor = foundCreature;
                     }
                    }
                }
            }
            else if (floorAsMapObjectAtPosition != null)
            {
                // Floor clicks follow the same two-click pattern as interaction. The first click
                // shows the path, and the second click on the shown cell moves. The move targets
                // WalkPath.XMarkCellPosition, not the clicked cell.
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    if (SingletonMonoBehaviour<WalkPath>.Instance.IsVisibleFor(gridPosition.Value) || !SingletonMonoBehaviour<WalkPath>.Instance.IsSupported)
                    {
                        SingletonMonoBehaviour<WalkPath>.Instance.Hide();
                        InputActions.Move_InputCommand moveCommand = new InputActions.Move_InputCommand();
                        moveCommand.PlayerId = (byte)PlayerRef.Id;
                        moveCommand.GridPosition = SingletonMonoBehaviour<WalkPath>.Instance.XMarkCellPosition;
                        PerformCommand(moveCommand);
                    }
                    else
                    {
                        SingletonMonoBehaviour<WalkPath>.Instance.ShowFor(gridPosition.Value, SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tells a right-click apart from a right-drag. On a release with no scroll seen since the
    /// press, it opens the hero screen or monster screen for the creature on the hovered floor's
    /// cell.
    /// </summary>
    private void HandleHeroOrMonsterScreen(MapObject topMostObject)
    {
        if (Input.GetMouseButtonDown(1))
        {
            TrackCameraInput = true;
        }

        if (TrackCameraInput && !HasPerformCameraScrollWithRightClick)
        {
            // Checked every frame of the hold, so any frame in scrolling state marks the whole
            // hold as a drag.
            if (SingletonMonoBehaviour<CameraManagement>.Instance.State == CameraManagement.ScrollStateId.Scrolling)
            {
                HasPerformCameraScrollWithRightClick = true;
            }
        }

        if (Input.GetMouseButtonUp(1) && TrackCameraInput)
        {
            if (!HasPerformCameraScrollWithRightClick)
            {
                if (topMostObject != null)
                {
                    Creature c = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(topMostObject.GridPosition);
                    if (c != null)
                    {
                        CreatureClothes cc = c.GetComponentInChildren<CreatureClothes>();

                        // The hero screen needs the clothes' asset id to be found in the prefab
                        // library and a Heroes starting team. Otherwise, only the Minion category
                        // opens the monster screen, and other creatures open nothing.
                        if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(cc.GetComponent<GlobalAssetId>().Id) && cc.StartingTeam == CreatureTeamId.Heroes)
                        {
                            SingletonMonoBehaviour<UIHeroScreen>.Instance.Show(cc);
                        }
                        else if (cc.Category == CreatureCategoryId.Minion)
                        {
                            SingletonMonoBehaviour<UIMonsterScreen>.Instance.Show(cc);
                        }
                    }
                }
            }
        }

        // Resets the tracking after every release, whether or not a screen was opened, so the next
        // press starts clean.
        if (Input.GetMouseButtonUp(1))
        {
            TrackCameraInput = false;
            HasPerformCameraScrollWithRightClick = false;
        }
    }

    /// <summary>
    /// Runs one step of the power targeting state machine, chosen by the power's TargetAcquire
    /// mode. Most modes act only on a click. Setting SelectingTargetForPowerSlot to null ends
    /// targeting, and PreviousClickGridPosition, NTargetCollector and LastValidTiles carry state
    /// between clicks.
    /// </summary>
    public void SelectTarget(Vector2Int gridslotAtPosition, bool mainButtonDown)
    {
        //Toggle the ability to use a power
        PowerTargetAcquireId targetId = SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.TargetAcquire;
        switch (targetId)
        {
            // Single click: the clicked cell is the target, with no use position.
            case PowerTargetAcquireId.None:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    InputActions.UsePower_InputCommand noneCommand = new InputActions.UsePower_InputCommand()
                    {
                        PlayerId = (byte)PlayerRef.Id,
                        PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                        UseFromPosition = null,
                        TargetSquare = gridslotAtPosition
                    };
                    PerformCommand(noneCommand);
                    SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                }
                break;
            // Each click adds a target until NTargets cells are collected; the next click is the
            // move position. Example with NTargets 2: click 1 gives count 1, click 2 gives count
            // 2, and click 3 sends both cells with UseFromPosition and TargetSquare set to the
            // third cell.
            case PowerTargetAcquireId.NTargetsAndPositionToMove:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    if (NTargetCollector.Count == SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets)
                    {
                        InputActions.UsePower_InputCommand nTargetCommand = new InputActions.UsePower_InputCommand()
                        {
                            PlayerId = (byte)PlayerRef.Id,
                            PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                            UseFromPosition = gridslotAtPosition,
                            TargetSquare = gridslotAtPosition,
                            NTargetSquares = new List<Vector2Int>(NTargetCollector)
                        };
                        PerformCommand(nTargetCommand);
                        SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                        CreatureUnderCursor = null;
                    }

                    // Checked after the send above. Once that send cleared the slot, the click
                    // that carried the move position is not added as another target.
                    if (SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot)
                    {
                        if (NTargetCollector.Count < SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets)
                        {
                            NTargetCollector.Add(gridslotAtPosition);
                        }
                    }
                }
                break;
            // Each click is added first and then compared. Example with NTargets 3: the third
            // click sends all three cells, with the third cell also as TargetSquare.
            case PowerTargetAcquireId.NTargets:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    NTargetCollector.Add(gridslotAtPosition);

                    if (NTargetCollector.Count >= SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets)
                    {
                        InputActions.UsePower_InputCommand nTargetCommand = new InputActions.UsePower_InputCommand()
                        {
                            PlayerId = (byte)PlayerRef.Id,
                            PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                            UseFromPosition = null,
                            TargetSquare = gridslotAtPosition,
                            NTargetSquares = new List<Vector2Int>(NTargetCollector)
                        };
                        PerformCommand(nTargetCommand);
                        SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                        CreatureUnderCursor = null;
                    }
                }
                // Runs on every frame, not only on clicks. During a March power, the creature on
                // the first collected cell is kept as CreatureUnderCursor.
                if (NTargetCollector.Count > 0)
                {
                    if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(NTargetCollector[0], false) != null)
                    {
                        if (SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot
                            && SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef is MarchPower)
                        {
                            CreatureUnderCursor = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(NTargetCollector[0], false);
                        }
                    }
                }
                break;
            // Single click: the clicked cell is both the use position and the target.
            case PowerTargetAcquireId.MoveToTargetLocation:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    InputActions.UsePower_InputCommand possibleMoveCommand = new InputActions.UsePower_InputCommand()
                    {
                        PlayerId = (byte)PlayerRef.Id,
                        PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                        UseFromPosition = gridslotAtPosition,
                        TargetSquare = gridslotAtPosition
                    };
                    PerformCommand(possibleMoveCommand);
                    SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                }
                break;
            // Two clicks: the first is saved as the target, the second is the use position.
            // Example: first (5,3), second (4,3) gives TargetSquare (5,3) and UseFromPosition
            // (4,3). Clicking (5,3) again uses the active character's current cell as the use
            // position.
            case PowerTargetAcquireId.CreatureAndTargetLocation:
            case PowerTargetAcquireId.TargetLocationAndPositionToMove:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    //We probably have a previous click position at this point, unless it's null, in which case we save it
                    if (PreviousClickGridPosition!= null)
                    {

                        Vector2Int? fromPosition = gridslotAtPosition;
                        if (gridslotAtPosition == PreviousClickGridPosition.Value)
                        {
                            fromPosition = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject.GridPosition;
                        }
                        
                        InputActions.UsePower_InputCommand possibleMoveCommand = new InputActions.UsePower_InputCommand()
                        {
                            PlayerId = (byte)PlayerRef.Id,
                            PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                            TargetSquare = PreviousClickGridPosition.Value,
                            UseFromPosition = fromPosition
                        };
                        PerformCommand(possibleMoveCommand);

                        PreviousClickGridPosition = null;
                        SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;

                    }
                    else
                    {
                        PreviousClickGridPosition = gridslotAtPosition;
                    }
                }
                break;
            // Two clicks. The first must be a floor cell the character can reach, and arrows are
            // then drawn on its neighbour cells. Between clicks, hovering shows a one-sided
            // direction line. The second click must be explored floor that is not statically
            // blocked and differs from the first. Targeting ends after the second click whether or
            // not a command was sent.
            case PowerTargetAcquireId.AdjacentManualFromPositionAndDirection:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    if (PreviousClickGridPosition != null)
                    {
                        //Check if the tile the mouse is right now is floor or not.
                        if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(gridslotAtPosition))
                        {
                            if (CurrentDirectionIndicators != null)
                            {
                                SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(CurrentDirectionIndicators);
                            }
                            
                            Vector2Int? castingDirection = gridslotAtPosition;
                            // Clicking the first cell again is refused with an error sound and no
                            // command.
                            if (gridslotAtPosition == PreviousClickGridPosition.Value)
                            {
                                //Play audio or something like that to say is not selectable.
                                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                            }
                            else
                            {
                                // Swaps the two clicks. Example: first (2,2), second (3,2) gives
                                // UseFromPosition (2,2) and TargetSquare (3,2).
                                if (castingDirection.HasValue)
                                {
                                    Vector2Int secondClickPosition = castingDirection.Value;
                                    castingDirection = PreviousClickGridPosition.Value;
                                    PreviousClickGridPosition = secondClickPosition;
                                }

                                InputActions.UsePower_InputCommand secondCommand = new InputActions.UsePower_InputCommand()
                                {
                                    PlayerId = (byte)PlayerRef.Id,
                                    PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                                    UseFromPosition = castingDirection,
                                    TargetSquare = PreviousClickGridPosition.Value,
                                };
                                PerformCommand(secondCommand);
                            }
                        }
                        else
                        {
                            // A second click off valid floor shows a "can't cast" speech bubble
                            // and plays the error sound.
                            var msg = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.CantCastPower"),
                                         SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.transform);
                            SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(msg);
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                        }
                    

                        PreviousClickGridPosition = null;
                        SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                    }
                    else
                    {
                        Floor floor = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(gridslotAtPosition,false);
                        if (floor)
                        {
                            List<Vector2Int> cellsToPlace = new List<Vector2Int>();
                            List<Vector2Int> cellsCorrespondingFloors = new List<Vector2Int>();

                            // Fills two index-aligned lists: cellsToPlace[i] is a neighbour
                            // placement cell, and cellsCorrespondingFloors[i] is the floor cell it
                            // relates to. Both lists are read together below.
                            Queries.CreateNeighbourCellsForCreatureAroundPoint(
                                SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef.OwnerRef,
                                floor.GetComponent<MapObject>(), cellsToPlace, cellsCorrespondingFloors);

                            MapObject currentCharacter = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject;
                            int MaxSquaresToMovePerAction =SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PrimaryActions.MaxSquaresToMovePerAction;
                            bool pass = false;
                            // The first click passes if it lies inside the character's footprint,
                            // or if a path that walks over allies reaches it within the
                            // character's move limit.
                            if (Queries.IsCellWithinArea(
                                    gridslotAtPosition,
                                    currentCharacter.GridPosition.x,
                                    currentCharacter.GridPosition.y,
                                    currentCharacter.Size.x,
                                    currentCharacter.Size.y))
                            {
                                pass = true;
                            }
                            else
                            {
                                AStarSearchQuery query = Queries.FindPathTo(currentCharacter,
                                    gridslotAtPosition, PathSearchStyleId.WalkOverAllies, null, null, true);
                                if (Queries.IsQueryWalkableWithMaxSquaresLimit(query,
                                        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter))
                                {
                                    pass = true;
                                }
                            }

                            if (pass)
                            {
                                for (int i = 0; i < cellsToPlace.Count; i++)
                                {
                                    // Each arrow helper destroys itself on the next click,
                                    // right-click or Escape, or on the gamepad confirm or cancel
                                    // buttons, so the arrows last only until the next input.
                                    GameObject visualHelper = Instantiate(SingletonMonoBehaviour<PrefabLibrary>.Instance.TargetDirection_VisualHelper);
                                    visualHelper.transform.position = Queries.GetRenderCoordinatesFromGridCell(cellsToPlace[i]);
                                    if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
                                    {
                                        visualHelper.GetComponent<AutoDestroyOnCondition>().DestructionCondition = ()
                                            =>
                                        {
                                            return
                                                SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.WasPressedThisFrame_A_or_CROSS ||
                                                SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.WasPressedThisFrame_B_or_CIRCLE;
                                        };
                                    }
                                    else
                                    {
                                        visualHelper.GetComponent<AutoDestroyOnCondition>().DestructionCondition = ()
                                            => { return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape); };   
                                    }
                                    
                                    // inversed is true here, so each arrow points from the floor
                                    // cell toward its placement cell.
                                    ShowCorrectArrowForVisualHelper(visualHelper, cellsToPlace[i],
                                        cellsCorrespondingFloors[i], true);
                                }
                                PreviousClickGridPosition = gridslotAtPosition;
                            }
                            else
                            {
                                // An unreachable first click shows a "too far" bubble, plays the
                                // error sound and cancels targeting entirely.
                                var msg = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.TooFarAway"),
                                    currentCharacter.transform);
                                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(msg);

                                SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                                PreviousClickGridPosition = null;
                                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                            }
                        }
                        else
                        {
                            //Play audio or something like that to say is not selectable.
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                        }
                    }
                }
                else
                {
                    // Between the two clicks, hovering redraws a one-sided direction line from the
                    // first click.
                    if (PreviousClickGridPosition != null)
                    {
                        HandleCastingDirectionIndicators(gridslotAtPosition, false);
                    }
                    
                    break;
                }
                break;
            // Single click. UseFromPosition is set to the character's cell only when the click
            // falls inside the character's footprint. Otherwise it keeps the command's default
            // value.
            case PowerTargetAcquireId.AdjacentAutomatic:
                if (mainButtonDown)
                {
                    MapObject character = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject;
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    InputActions.UsePower_InputCommand moveCommand = new InputActions.UsePower_InputCommand()
                    {
                        PlayerId = (byte)PlayerRef.Id,
                        PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                        TargetSquare = gridslotAtPosition
                    };

                    if (Queries.IsCellWithinArea(
                        gridslotAtPosition,
                             character.GridPosition.x,
                        character.GridPosition.y,
                        character.Size.x,
                        character.Size.y))
                    {
                        moveCommand.UseFromPosition = character.GridPosition;
                    }
                    PerformCommand(moveCommand);
                    PreviousClickGridPosition = null;
                    SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                }
                break;
            // Two clicks. The first picks a floor target and draws arrows around it. The second
            // picks the direction, from the first cell toward the second, through
            // Queries.GetDirection. Between clicks, a double-sided line is previewed. Targeting
            // ends after the second click.
            case PowerTargetAcquireId.CastToPositionWithDirection:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    if (PreviousClickGridPosition != null)
                    {
                        if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(gridslotAtPosition))
                        {
                            if (CurrentDirectionIndicators != null)
                            {
                                SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(CurrentDirectionIndicators);
                            }
                            
                            Vector2Int? castingDirection = Queries.GetDirection(PreviousClickGridPosition.Value, gridslotAtPosition);
                            UnityEngine.Debug.Log(castingDirection + "// from: " + PreviousClickGridPosition.Value + " // to: " + gridslotAtPosition);
                            InputActions.UsePower_InputCommand possibleMoveCommand = new InputActions.UsePower_InputCommand()
                            {
                                PlayerId = (byte)PlayerRef.Id,
                                PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                                Direction = castingDirection,
                                TargetSquare = PreviousClickGridPosition.Value
                            };
                            PerformCommand(possibleMoveCommand);
                        }
                        else
                        {
                            var msg = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.CantCastPower"),
                                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.transform);
                            SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(msg);
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                        }
                        PreviousClickGridPosition = null;
                        SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                    }
                    else
                    {
                        // The first click only needs a floor tile here. Unlike
                        // AdjacentManualFromPositionAndDirection, there is no reach check.
                        Floor floor = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(gridslotAtPosition,false);
                        if (floor)
                        {
                            List<Vector2Int> cellsToPlace = new List<Vector2Int>();
                            List<Vector2Int> cellsCorrespondingFloors = new List<Vector2Int>();

                            Queries.CreateNeighbourCellsForCreatureAroundPoint(SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerRef.OwnerRef,
                                floor.GetComponent<MapObject>(), cellsToPlace, cellsCorrespondingFloors);

                            for (int i = 0; i < cellsToPlace.Count; i++)
                            {
                                GameObject visualHelper = Instantiate(SingletonMonoBehaviour<PrefabLibrary>.Instance.TargetDirection_VisualHelper);
                                visualHelper.transform.position = Queries.GetRenderCoordinatesFromGridCell(cellsToPlace[i]);
                                if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
                                {
                                    visualHelper.GetComponent<AutoDestroyOnCondition>().DestructionCondition = ()
                                    =>
                                    {
                                        return
                                        SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.WasPressedThisFrame_A_or_CROSS ||
                                        SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.WasPressedThisFrame_B_or_CIRCLE;
                                    };
                                }
                                else
                                {
                                    visualHelper.GetComponent<AutoDestroyOnCondition>().DestructionCondition = ()
                                         => { return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape); };
                                }


                                // Arrows are inverted, as in the mode above, pointing from the
                                // floor cell toward each placement cell.
                                ShowCorrectArrowForVisualHelper(visualHelper,cellsToPlace[i], cellsCorrespondingFloors[i], true);
                            }

                            PreviousClickGridPosition = gridslotAtPosition;
                        }
                        else
                        {
                            //Play audio or something like that to say is not selectable.
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                        }
                    }
                }
                else
                {
                    if (PreviousClickGridPosition != null)
                    {
                        HandleCastingDirectionIndicators(gridslotAtPosition, true);
                    }
                    
                    break;
                }
                break;
            // Two clicks. The first picks the target and shows arrows only on neighbour cells the
            // character can reach, stored in LastValidTiles. A second click on the same cell sends
            // a null use position, and a click on a listed tile sends that tile. Any other cell
            // plays the error sound. Targeting ends after the second click either way.
            case PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition:
                if (mainButtonDown)
                {
                    PlayerRef.Cursor.GetComponent<InGameCursor>().Pulse();
                    if (PreviousClickGridPosition != null)
                    {
                        bool pass = true;
                        Vector2Int? castingDirection = gridslotAtPosition;
                        if (gridslotAtPosition == PreviousClickGridPosition.Value)
                        {
                            castingDirection = null;
                        }
                        else
                        {
                            pass = false;
                            for (int i = 0; i < LastValidTiles.Count; i++)
                            {
                                if (LastValidTiles[i] == gridslotAtPosition)
                                {
                                    pass = true;
                                    break;
                                }
                            }
                        }

                        if(!pass)
                        {
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                        }
                        else
                        {
                            InputActions.UsePower_InputCommand secondCommand = new InputActions.UsePower_InputCommand()
                            {
                                PlayerId = (byte)PlayerRef.Id,
                                PowerIndex = (byte)SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot.PowerIndex,
                                UseFromPosition = castingDirection,
                                TargetSquare = PreviousClickGridPosition.Value
                            };
                            PerformCommand(secondCommand);
                        }
                        

                        PreviousClickGridPosition = null;
                        SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                    }
                    else
                    {
                        Floor floor = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(gridslotAtPosition,false);
                        if (floor)
                        {
                            List<Vector2Int> cellsToPlace = new List<Vector2Int>();
                            List<Vector2Int> cellsCorrespondingFloors = new List<Vector2Int>();
                            List<bool> valid = new List<bool>();
                            int validTiles = 0;

                            // Neighbours are computed for the active turn character here, while
                            // the two modes above use the power's owner.
                            Queries.CreateNeighbourCellsForCreatureAroundPoint(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject
                                ,floor.GetComponent<MapObject>(),  cellsToPlace, cellsCorrespondingFloors);

                            MapObject currentCharacter = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.AsMapObject;
                            int MaxSquaresToMovePerAction = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PrimaryActions.MaxSquaresToMovePerAction;

                            // valid is index-aligned with cellsToPlace. A cell counts when it lies
                            // inside the character's footprint or can be walked to within the move
                            // limit.
                            foreach(Vector2Int pos in cellsToPlace)
                            {
                                if (Queries.IsCellWithinArea(
                                       pos
                                        , currentCharacter.GridPosition.x,
                                        currentCharacter.GridPosition.y,
                                        currentCharacter.Size.x,
                                        currentCharacter.Size.y))
                                {
                                    valid.Add(true);
                                    validTiles++;
                                }
                                else
                                {
                                    AStarSearchQuery query = Queries.FindPathTo(currentCharacter,
                                        pos, PathSearchStyleId.WalkOverAllies, null, null, true);
                                    if (Queries.IsQueryWalkableWithMaxSquaresLimit(query,
                                            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter))
                                    {
                                        valid.Add(true);
                                        validTiles++;
                                    }
                                    else
                                    {
                                        valid.Add(false);
                                    }
                                }
                            }

                            // Rebuilt on each first click, so the second click is checked only
                            // against the latest offered tiles.
                            LastValidTiles.Clear();
                            for (int i = 0; i < cellsToPlace.Count; i++)
                            {
                                if (valid[i])
                                {
                                    LastValidTiles.Add(cellsToPlace[i]);
                                    GameObject visualHelper = Instantiate(SingletonMonoBehaviour<PrefabLibrary>.Instance.TargetDirection_VisualHelper);
                                    visualHelper.transform.position = Queries.GetRenderCoordinatesFromGridCell(cellsToPlace[i]);
                                    if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
                                    {
                                        visualHelper.GetComponent<AutoDestroyOnCondition>().DestructionCondition = ()
                                        =>
                                        {
                                            return
                                            SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.WasPressedThisFrame_A_or_CROSS ||
                                            SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.WasPressedThisFrame_B_or_CIRCLE;
                                        };
                                    }
                                    else
                                    {
                                        visualHelper.GetComponent<AutoDestroyOnCondition>().DestructionCondition = ()
                                        => { return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape); };
                                    }


                                    // Not inverted, so each arrow points from its placement cell
                                    // toward the target floor cell.
                                    ShowCorrectArrowForVisualHelper(visualHelper, cellsToPlace[i], cellsCorrespondingFloors[i]);
                                }
                            }

                            // With no reachable neighbour the power cannot be used, so targeting
                            // is canceled with a "too far" bubble.
                            if(validTiles > 0)
                            {
                                PreviousClickGridPosition = gridslotAtPosition;
                            }
                            else
                            {
                                var msg = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.TooFarAway"),
                                     currentCharacter.transform);
                                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(msg);

                                SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = null;
                                PreviousClickGridPosition = null;
                                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                            }
                            
                        }
                        else
                        {
                            //Play audio or something like that to say is not selectable.
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Picks CastingDirection from which orthogonal neighbour of the first click the cursor is on,
    /// then walks to the last free cell. When the cursor is not adjacent, it clears the line and
    /// resets the end to the start cell, so hovering adjacent again rebuilds it.
    /// </summary>
    void HandleCastingDirectionIndicators(Vector2Int cursorPosition, bool isDoubleSided)
    {
        Vector2Int characterPos = PreviousClickGridPosition.Value;
        if(cursorPosition == characterPos + Vector2Int.right)
        {
            CastingDirection = Vector2Int.right;
        }
        else if (cursorPosition == characterPos + Vector2Int.left)
        {
            CastingDirection = Vector2Int.left;
        }
        else if (cursorPosition == characterPos + Vector2Int.up)
        {
            CastingDirection = Vector2Int.up;
        }
        else if (cursorPosition == characterPos + Vector2Int.down)
        {
            CastingDirection = Vector2Int.down;
        }
        else
        {
            //Remove current direction indicator
            if (CurrentDirectionIndicators != null)
            {
                SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(CurrentDirectionIndicators);
            }

            EndPositionOfCastingIndicators = characterPos;
           
            return;
        }

        //Now find the last free grid position in the casting direction, bouncing back once if double sided.
        
        Vector2Int lastPos = characterPos;
        // Allows one bounce. Example: start (5,5), cursor (6,5), free floor to (8,5), wall at
        // (9,5). One-sided: the line runs (5,5)→(8,5). Double-sided: on hitting (9,5) the walk
        // turns left from (8,5) and runs until the cell before the next blocker, for instance
        // (3,5) if (2,5) is blocked, giving the line (8,5)→(3,5).
        int directionChanges = isDoubleSided ? 1 : 0;
        while (true)
        {
            Vector2Int currentPos = lastPos + CastingDirection;
            // A cell ends the walk if it is not explored, unblocked floor, or if it holds a Door
            // or MechanicalDoor.
            if(!SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(currentPos)
                || SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Door>(currentPos, false) 
                || SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<MechanicalDoor>(currentPos, false))
            {
                if(directionChanges > 0)
                {
                    directionChanges--;
                    CastingDirection *= -1;
                    characterPos = lastPos;
                    continue;
                }
                break;
            }
            lastPos = currentPos;
        }

        // Rebuilding only when the end cell changes avoids recreating the indicators and
        // restarting their animation every frame while the cursor rests.
        if(lastPos != EndPositionOfCastingIndicators)
        {
            EndPositionOfCastingIndicators = lastPos;

            if (CurrentDirectionIndicators != null)
            {
                SingletonMonoBehaviour<AreaEffectManager>.Instance.Clear(CurrentDirectionIndicators);
            }

            AreaEffectManager.AnimationType animationType = AreaEffectManager.AnimationType.OneByOneGlow;
            if (isDoubleSided)
            {
                animationType = AreaEffectManager.AnimationType.AllTogetherGlow;
            }
            // One-sided lines glow one by one from the start. Double-sided lines glow all
            // together.
            CurrentDirectionIndicators = SingletonMonoBehaviour<AreaEffectManager>.Instance.CreateIndicators(characterPos, EndPositionOfCastingIndicators, animationType);
        }
    }

    /// <summary>
    /// Enables at most one of four arrow children, at indices 1 to 4, matching the offset from
    /// `from` to `to`. If the offset is none of the four Queries directions, all arrows stay
    /// hidden. inversed swaps the two cells before the test.
    /// </summary>
    void ShowCorrectArrowForVisualHelper(GameObject visualHelper, Vector2Int from, Vector2Int to, bool inversed = false)
    {
        if(inversed)
        {
            Vector2Int temp = from;
            from = to;
            to = temp;
        }

        GameObject arrowTopLeft = visualHelper.transform.GetChild(1).gameObject;
        GameObject arrowBottomRight = visualHelper.transform.GetChild(2).gameObject;
        GameObject arrowTopRight = visualHelper.transform.GetChild(3).gameObject;
        GameObject arrowBottomLeft = visualHelper.transform.GetChild(4).gameObject;

        arrowTopLeft.SetActive(false);
        arrowBottomRight.SetActive(false);
        arrowTopRight.SetActive(false);
        arrowBottomLeft.SetActive(false);

        if (from + Queries.TopLeft_orTOP == to)
        {
            arrowTopLeft.SetActive(true);
        }
        else if (from + Queries.BottomRight_orBOTTOM == to)
        {
            arrowBottomRight.SetActive(true);
        }
        else if (from + Queries.TopRight_orRIGHT == to)
        {
            arrowTopRight.SetActive(true);
        }
        else if (from + Queries.BottomLeft_orLEFT == to)
        {
            arrowBottomLeft.SetActive(true);
        }
    }

    /// <summary>
    /// Number keys 1 to 9 trigger power slots 0 to 8 by clicking their bound UI button. The keys
    /// are found by adding to KeyCode.Alpha0, whose values are consecutive. Example: pressing 3
    /// gives i = 2 and Powers[2]. Keys beyond the power count are ignored, and only the first
    /// matching key is handled.
    /// </summary>
    void UseKeyboardHotkeysToCast()
    {
        for (int i = 0; i < 9; i++)
        {

            if (Input.GetKeyDown((KeyCode.Alpha0 + i + 1)))
            {
                Debug.Log("Using hotkey for power slot: " + ((KeyCode.Alpha0 + i + 1)));
                if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.Powers.Count > i )
                {
                    Debug.Log("Using power slot: " + i + " for character: " + SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.name);
                    Debug.Log("Power: " + SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.Powers[i].PowerPrefabInstance.name);
                    // A power with no bound UI button is skipped silently, but the loop still
                    // stops here.
                    UIPower slot = SingletonMonoBehaviour<UIPowerManager>.Instance.GetBoundUIPower(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.Powers[i].PowerPrefabInstance);
                    if (slot != null)
                    {
                        slot.OnPointerClick();
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses a single nearest hit, so it returns true only when the closest transparent-layer
    /// collider under the mouse belongs to the SkullOfFate. Anything in front of the skull makes it
    /// false.
    /// </summary>
    private bool RaycastSkullFate()
    {
        RaycastHit hit;
        if (Physics.Raycast(SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(Input.mousePosition), out hit, float.MaxValue, TransparentCollidersLayer) 
            && hit.collider.GetComponentInParent<SkullOfFate>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The command is created on the local player first and then sent to the match when in a lobby.
    /// Zeroing the counter makes the next input wait for MinimumFramesWithoutEventBlockers quiet
    /// calls, so events raised by this command are not overlapped.
    /// </summary>
    public void PerformCommand(InputActions.InputCommand newCommand)
    {
        SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef.CreateCommand(newCommand);
        if (SingletonMonoBehaviour<SteamLobby>.Instance.IsInLobby())
        {
            SingletonMonoBehaviour<MultiplayerMatch>.Instance.Send(newCommand);
        }
        SingletonMonoBehaviour<PlayerInput>.Instance.FramesWithoutEvenBlockers = 0;
    }

    /// <summary>
    /// Returns the nearest hit whose parent chain holds T. RaycastAll does not sort hits by
    /// distance, so they are sorted first. hitPoint is left unchanged when nothing matches.
    /// </summary>
    T GetFromRaycast<T>(RaycastHit[] allHits, ref Vector3 hitPoint, bool withVisibilityCheck = true) where T : MonoBehaviour
    {
        // Sorts the caller's array in place. Update passes the same allHits to several calls, and
        // later calls see it already sorted.
        Array.Sort(allHits, (a, b) => a.distance.CompareTo(b.distance));
        for (int i = 0; i < allHits.Length; i++)
        {
            RaycastHit rhit = allHits[i];
            // GetComponentInParent also looks at the collider's own object, so a T on the hit
            // object or any ancestor matches.
            T component = rhit.collider.gameObject.GetComponentInParent<T>();
            if (component != null)
            {
                //Make sure you can only hit the mesh if it's visible, since we are using animations with visible meshes
                if(!withVisibilityCheck || Helper.IsPixelAreaVisibleEnough(rhit.collider.GetComponent<Renderer>(),rhit.textureCoord))
                {
                    hitPoint = rhit.point;
                    return component;
                }
            }
        }
        // For a MonoBehaviour type, default is null, which the callers test for.
        return default;
    }

    /// <summary>
    /// Undoes every fade and hide made by HandleViewBlockingElements and empties the list.
    /// Destroyed entries are skipped. A creature entry without a GlowColorManager continues to the
    /// next entry before its HidableOnMouseOver step.
    /// </summary>
    private void ClearCharactersThatAreOverMouse()
    {
        for (int i = 0; i < LastHitTransparentList.Count; i++)
        {
            if(LastHitTransparentList[i] == null)
            {
                continue;
            }

            CreaturePresentation cp = LastHitTransparentList[i].GetComponentInChildren<CreaturePresentation>();
            if (cp)
            {
                cp.BehindCharacterAlpha = 1;
                cp.Base.SetActive(true);
                cp.HealthBarRoot.SetActive(true);
                cp.UpdateVisuals();
                LastHitTransparentList[i].GetComponentInChildren<OverheadIconManager>().Root.SetActive(true);
                GlowColorManager glow = LastHitTransparentList[i].GetComponentInChildren<GlowColorManager>();
                if(glow == null)
                {
                    continue;
                }
                
                glow.IsBlockingBehind = false;
            }

            HidableOnMouseOver hom = LastHitTransparentList[i].GetComponentInChildren<HidableOnMouseOver>();
            if(hom)
            {
                hom.Show();
            }
        }
        LastHitTransparentList.Clear();
    }

    /// <summary>
    /// Fades creatures and hides objects that cover the hovered cell. Video builds skip it
    /// entirely. Earlier fades are restored first on every call, so an object stays faded only
    /// while the cursor rests on a covered cell for at least HideObjectAfterSeconds with no active
    /// events.
    /// </summary>
    public void HandleViewBlockingElements(MapObject topMostObject)
    {
        if(SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            return; 
        }

        ClearCharactersThatAreOverMouse();
        if (topMostObject == null)
        {
            return;
        }

        // Only a cell with a floor tile can fade objects.
        if(SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Floor>(topMostObject.GridPosition) == null)
        {
            return;
        }
        
        if(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0)
        {
            HideObjectsTimer = 0;
        }
        else if (MouseLastGridPos == topMostObject.GridPosition)
        {
            HideObjectsTimer += Time.deltaTime;
        }
        else
        {
            HideObjectsTimer = 0;
        }
        MouseLastGridPos = topMostObject.GridPosition;
        

        if (HideObjectsTimer < HideObjectAfterSeconds)
        {
            return;
        }
        //Find local point x0 and z0 on the collider shape.
        //I'll use the screen x and y to the local collider z and x respectively.
        Vector3 mousePosOnWorldSpace = topMostObject.transform.position;
        // WorldToViewportPoint gives coordinates from 0 to 1. Scaling by the screen size turns
        // them into pixels for ScreenPointToRay, which ignores z. The ray therefore passes through
        // the hovered object's position rather than the exact mouse point.
        mousePosOnWorldSpace = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.WorldToViewportPoint(mousePosOnWorldSpace);
        mousePosOnWorldSpace.x *= Screen.width;
        mousePosOnWorldSpace.y *= Screen.height;
        mousePosOnWorldSpace.z = 0;


        Ray mouseRay = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(mousePosOnWorldSpace);
        RaycastHit[] hits = Physics.RaycastAll(mouseRay, float.MaxValue, TransparentCollidersLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            //Various objects can be behind
            MapObject hittedObj = hits[i].collider.GetComponentInParent<MapObject>();

            // If there is a map object. 
            if (hittedObj != null)
            {
                //Objects are not behind the character
                if (topMostObject.GridPosition.x >= hittedObj.GridPosition.x + hittedObj.Size.x || topMostObject.GridPosition.y < hittedObj.GridPosition.y)
                {
                    CreatureClothes cc = hits[i].collider.GetComponentInParent<CreatureClothes>();
                    if (cc)
                    {
                        LastHitTransparentList.Add(hittedObj);
                        CreaturePresentation cp = cc.GetComponentInParent<CreaturePresentation>();
                        // An alpha of 0.2 makes the creature mostly see-through. Its overhead
                        // icons are hidden and its glow is marked as blocking.
                        cp.BehindCharacterAlpha = 0.2f;
                        cp.UpdateVisuals();
                        cc.GetComponentInParent<OverheadIconManager>().Root.SetActive(false);
                        cc.GetComponentInParent<GlowColorManager>().IsBlockingBehind = true;
                    }

                    HidableOnMouseOver hidableOnMouseOver = hits[i].collider.GetComponentInParent<HidableOnMouseOver>();
                    if (hidableOnMouseOver)
                    {
                        LastHitTransparentList.Add(hittedObj);
                        hidableOnMouseOver.Hide();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Clears all previous highlights and outlines, then highlights the creature on the given cell
    /// and outlines every object there that has a MapObjectOutline. Creatures in the AsPassable
    /// glow state are not highlighted. With a null object, only the clearing happens.
    /// </summary>
    public void HandleHighlights(MapObject topMostObject)
    {
        //De-highlight the previous characters
        for (int i = 0; i < PreviousHighlightedCharacters.Count; i++)
        {
            if (PreviousHighlightedCharacters[i] != null)
            {
                PreviousHighlightedCharacters[i].GetComponent<GlowColorManager>().IsCursorHighlighted = false;
                PreviousHighlightedCharacters[i].GetComponent<CreaturePresentation>().SetHealthBarDefault();
            }
        }
        PreviousHighlightedCharacters.Clear();

        //De-outline the previous objects
        for (int i = 0; i < PreviousMapObjectOutlines.Count; i++)
        {
            if (PreviousMapObjectOutlines[i] != null)
            {
                PreviousMapObjectOutlines[i].Hide();
            }
        }
        PreviousMapObjectOutlines.Clear();

        if (topMostObject == null)
        {
            return;
        }

        //Highlight the creature under the cursor
        Creature highlighted = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(topMostObject.GridPosition,false);
        if (highlighted != null && highlighted.GetComponent<GlowColorManager>().Id != GlowColorManager.GlowColorStateId.AsPassable)
        {
            highlighted.GetComponent<CreaturePresentation>().SetHealthBarFront();
            highlighted.GetComponent<GlowColorManager>().IsCursorHighlighted = true;
            PreviousHighlightedCharacters.Add(highlighted);
        }


        // Every object on the cell is checked, not just the top one, so stacked objects are all
        // outlined.
        List<MapObject> objectsAtcurrentCell = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(topMostObject.GridPosition);

        for (int i = 0; i < objectsAtcurrentCell.Count; i++)
        {

            MapObjectOutline outline = objectsAtcurrentCell[i].GetComponent<MapObjectOutline>();
            if (outline != null)
            {
                outline.Show();
                PreviousMapObjectOutlines.Add(outline);
            }
        }
    }

    /// <summary>
    /// Hides all pooled rows, then fills them in priority order. A trapped hero's skull tooltip
    /// wins once 2 s have passed since the trap. Next comes an OnHoverTooltip on the cell, and last
    /// the creature's statuses, passive skill and extra actions.
    /// </summary>
    public void HandleOnHoverTooltip(MapObject topMostObject)
    {
        if(SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            OnHoverTooltip_Root.alpha = 0;
            return;
        }
        // Rows are handed out from this queue. Fewer rows left in it than children means at least
        // one tooltip is in use.
        Queue<Transform> availableTooltips = new Queue<Transform>();
        //Deactivate all text to start from zero and make a queue of available tooltips
        for (int i = 0; i < OnHoverTooltip_RootOverheadIconTips.childCount; i++)
        {
            OnHoverTooltip_RootOverheadIconTips.GetChild(i).gameObject.SetActive(false);
            availableTooltips.Enqueue(OnHoverTooltip_RootOverheadIconTips.GetChild(i));
        }

        //Show skull fate like tooltip if the hero is trapped inside the skull of fate
        if (SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull 
            && SingletonMonoBehaviour<SkullOfFate>.Instance.TimeWhenHeroWasTrapped + 2 < Time.time)
        {
            SetupTooltip(SingletonMonoBehaviour<SkullOfFate>.Instance.CachedLocalizedTooltip, null, availableTooltips);
        }//Show tooltips for tiles
        else if(topMostObject != null)
        {
            OnHoverTooltip hoverTooltip = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<OnHoverTooltip>(topMostObject.GridPosition);
            if (hoverTooltip != null)
            {
                SetupTooltip(hoverTooltip.CachedLocalizedTooltip, hoverTooltip.Icon, availableTooltips);
            }
            else
            {
                //Show tooltips for creatures in that tile
                Creature c = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(topMostObject.GridPosition);
                if (c)
                {
                    SetupTooltipsForCreature(availableTooltips, c);
                }
            }
        }

        bool isMonsterTurnVisible = SingletonMonoBehaviour<UIGame>.Instance.UITurnMonsters.activeInHierarchy;

        //Show or hide the tooltips
        if (availableTooltips.Count != OnHoverTooltip_RootOverheadIconTips.childCount && !isMonsterTurnVisible)
        {
            // The group eases in by a factor of deltaTime × 9. Example at 60 fps: alpha goes 0 →
            // 0.15 → 0.2775, and so on toward 1. It drops to 0 at once when no row is used or the
            // monster-turn banner is visible.
            OnHoverTooltip_Root.alpha = Mathf.Lerp(OnHoverTooltip_Root.alpha, 1, Time.deltaTime * 9);
        }
        else
        {
            OnHoverTooltip_Root.alpha = 0;
        }
    }

    //Shows the power statuses, passive skill and extra actions of a creature
    private void SetupTooltipsForCreature(Queue<Transform> availableTooltips, Creature creature)
    {
        //Status Powers
        if (creature.ActiveStatusPowersForReference.Count > 0)
        {
            // Each active status power with an OnHoverTooltip adds one row, with text built for
            // this creature by GetFinalText.
            for (int i = 0; i < creature.ActiveStatusPowersForReference.Count; i++)
            {
                OnHoverTooltip hoverTooltip = creature.ActiveStatusPowersForReference[i].GetComponent<OnHoverTooltip>();
                if (hoverTooltip)
                {
                    SetupTooltip(hoverTooltip.GetFinalText(creature), hoverTooltip.Icon, availableTooltips);
                }
            }
        }

        //Passive Skill, taken from the CreatureClothes
        OnHoverTooltip creatureOnHoverTooltip = creature.GetComponentInChildren<CreatureClothes>().GetComponent<OnHoverTooltip>();
        // The passive skill tooltip is read from the OnHoverTooltip on the creature's clothes
        // object.
        if (creatureOnHoverTooltip)
        {
            SetupTooltip(creatureOnHoverTooltip.CachedLocalizedTooltip, creatureOnHoverTooltip.Icon, availableTooltips);
        }

        // Counts the actions beyond the first. Example: Amount 3 gives 2, which is passed to
        // Localize as a format argument. An Amount of 1 or less adds no row.
        int extraActions = creature.PrimaryActions.Amount - 1;
        if (extraActions > 0)
        {
            OnHoverTooltip extraActionsTooltip = SingletonMonoBehaviour<PrefabLibrary>.Instance.ExtraActionPowerPrefab.GetComponent<OnHoverTooltip>();
            string finalText = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(extraActionsTooltip.LocalDataTooltip.TextKey, extraActions);
            SetupTooltip(finalText, extraActionsTooltip.Icon, availableTooltips);
        }
    }

    /// <summary>
    /// Fills the next free row. The total tooltips in one call must not exceed the number of rows,
    /// because Queue.Dequeue throws when the queue is empty.
    /// </summary>
    void SetupTooltip(string text, Sprite icon, Queue<Transform> availableTooltips)
    {
        //Get one tooltip from the queue and activate it
        Transform t = availableTooltips.Dequeue();
        t.gameObject.SetActive(true);

        //Setup the text
        TMP_Text txt = t.GetChild(1).GetComponent<TMP_Text>();
        txt.text = text;
        // The font is set on every use, so the rows follow the current language.
        txt.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        //Setup the image
        Image img = t.GetChild(0).GetComponent<Image>();
        // With an icon, the image is shown and the text is left-aligned beside it. Without one,
        // the image is hidden and the text is centred.
        if (icon)
        {
            img.gameObject.SetActive(true);
            img.sprite = icon;
            txt.horizontalAlignment = HorizontalAlignmentOptions.Left;
        }
        else
        {
            img.gameObject.SetActive(false);
            txt.horizontalAlignment = HorizontalAlignmentOptions.Center;
        }
    }
}
