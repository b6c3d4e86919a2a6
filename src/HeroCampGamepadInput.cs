/*
 * Runs the hero camp with a gamepad. A start-up coroutine waits for the gamepad manager and hero
 * screen, switches off the keyboard/mouse script, sets which gamepad-only objects are visible and
 * caches localized prompt strings with button icons. After that, each frame pans the camera with
 * the right stick, moves a world-space hand cursor with the left stick, and casts a ray from the
 * camera through the hand to pick the hovered interactable and the prompt text. Button presses
 * arrive through OnPrimaryGamepadButtonDown, which sends each press to the first visible screen in
 * a fixed priority order and falls back to world-level actions. Shop and quest-modifier navigation
 * share CurrentRoot and CurrentChildren, which UpdateCurrentRootAndChildren must refill before
 * RefreshSelectors or the prompt updaters index into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Singleton component whose OnDestroy override unsubscribes its handlers and then calls the base
/// OnDestroy.
/// </summary>
public class HeroCampGamepadInput : SingletonMonoBehaviour<HeroCampGamepadInput>
{
    /// <summary>
    /// Scene objects to deactivate in gamepad mode; SetupObjectsVisibility merges them with the
    /// hero screen's ObjectsToHideForGamepad list.
    /// </summary>
    public GameObject[] ObjectsToHide;
    /// <summary>
    /// Scene objects to activate in gamepad mode; they are merged with the hero screen's
    /// ObjectsToShowForGamepad and are not shown in a video build.
    /// </summary>
    public GameObject[] ObjectsToShow;
    /// <summary>
    /// World-level prompt label. Update clears it at the top of every frame, so it stays empty
    /// until init finishes and while any UI screen is open.
    /// </summary>
    public TMP_Text HerocampGamepadPrompts;

    /// <summary>
    /// The cursor in world space. D-pad jumps compare its x and y with candidate positions, and the
    /// camera ray aims 2 units above it.
    /// </summary>
    public Transform HandIndicator;
    /// <summary>
    /// Its positions are converted to Vector2 in array order on every stick move, so the order of
    /// this array is the outline handed to Map.ClampInsideEdges.
    /// </summary>
    public Transform[] BoardEdgesInOrder;

    [Header("Cursor Movement")]
    [Range(0f, 1f)]
    public float Balance_AlignmentVsDistance = 0.5f;

    /// <summary>
    /// Normalized zoom levels that the bumpers step through. The index is clamped at both ends and
    /// does not wrap.
    /// </summary>
    public float[] ZoomNormalizedPresets = new float[] { 0f, 0.5f, 1f };

    [Header("Debug")]
    public GamepadInteractable CurrentSelectedInterable;

    /// <summary>
    /// Filled by AddRange without being cleared, so each SetupObjectsVisibility call appends the
    /// inspector and hero-screen entries again.
    /// </summary>
    public List<GameObject> AllObjectsToHide = new List<GameObject>();
    /// <summary>
    /// Same as the hide list: SetupObjectsVisibility appends to it on every call.
    /// </summary>
    public List<GameObject> AllObjectsToShow = new List<GameObject>();

    /// <summary>
    /// Candidate set for D-pad jumps, the Alchemist start position and MoveCursorToHero. Each
    /// search skips entries whose GameObject is inactive in the hierarchy.
    /// </summary>
    public List<GamepadInteractable> Interactables = new List<GamepadInteractable>();

    /// <summary>
    /// Position in ZoomNormalizedPresets; with the default three presets it ranges over 0 to 2.
    /// </summary>
    public int ZoomIndex; // 0 1 2

    /// <summary>
    /// Eased cursor speed. It climbs toward 30 while the left stick is pushed and drops straight
    /// back to 0 on release.
    /// </summary>
    public float LeftStickTargetSpeed;
    /// <summary>
    /// Transform whose children are currently being navigated. The shop handler compares it with a
    /// shop's Root_Slots or Root_Cards to decide which mode a press applies to.
    /// </summary>
    public Transform CurrentRoot;

    /// <summary>
    /// Hero screen page passed by ref to HandleInputForHeroScreen: 0 is the description page and k
    /// greater than 0 is card screen k-1.
    /// </summary>
    public int Index_HeroScreen;
    /// <summary>
    /// Selected row in CurrentChildren while the quest modifiers screen is open; up and down wrap
    /// around.
    /// </summary>
    public int Index_QuestModifiers;
    /// <summary>
    /// Snapshot of only the active children of CurrentRoot, in sibling order. Slot, card and
    /// modifier indices are positions in this filtered list.
    /// </summary>
    public List<Transform> CurrentChildren = new List<Transform>();

    /// <summary>
    /// Set last in Start. Until then, Update only clears the prompt label.
    /// </summary>
    public bool InitFinished;
    /// <summary>
    /// Quest highlighted on the elder world map. Moving between quests calls OnPointerExit on the
    /// old one and OnPointerEnter on the new one.
    /// </summary>
    public UIWorldMapPosition SelectedQuest;

    /// <summary>
    /// The cached prompt strings that follow are rebuilt by UpdateAllCachedLocals at init and on
    /// every language change, so per-frame code never localizes.
    /// </summary>
    public string ChangeHero_CachedLocal;
    public string AddCard_CachedLocal;
    public string RemoveCard_CachedLocal;
    public string ViewCards_CachedLocal;
    public string SelectCard_CachedLocal;
    public string UnlockCard_CachedLocal;
    public string Back_CachedLocal;
    public string ViewDifficultySettings_CachedLocal;
    public string InspectPouch_CachedLocal;
    public string AcceptQuest_CachedLocal;
    public string SelectHero_CachedLocal;
    public string ViewHeroStats_CachedLocal;
    public string Open_CachedLocal;

    /// <summary>
    /// Start-up sequence in which order matters. The gamepad must exist before subscribing, the
    /// hero screen must exist before its object lists are read, and InitFinished is set only after
    /// the strings are cached, so Update never shows empty prompts.
    /// </summary>
    IEnumerator Start()
    {
        // A video build applies visibility here before the gamepad check. If it is also a gamepad
        // version, the call runs again further down.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
            SetupObjectsVisibility();

        // Outside the gamepad version this component disables itself, so Update never runs here.
        // OnDestroy still runs and removes the localization handler.
        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            enabled = false;
            yield break;
        }

        // Polled every frame until both the manager singleton and its primary gamepad exist.
        yield return new WaitUntil(() =>
        SingletonMonoBehaviour<GamepadManager>.Instance != null &&
        SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null);

        SubscribeToGamepadEvents(SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad);
        Debug.Log("Subscribed to gamepad events");


        // Disable PC version of script
        SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.enabled = false;

        // Waits one frame before looking for the Alchemist.
        yield return null;

        // Places the hand on the first active interactable carrying an Alchemist ShopTrigger. If
        // there is none, the hand stays where the scene placed it.
        for (int i = 0; i < Interactables.Count; i++)
        {
            if (Interactables[i].gameObject.activeInHierarchy)
            {
                ShopTrigger shop = Interactables[i].GetComponent<ShopTrigger>();
                if (shop && shop.Id == ShopTriggerId.Alchemist)
                {
                    HandIndicator.position = Interactables[i].transform.position;
                    break;
                }
            }
        }

        // Relies on Unity object truthiness: waits until the hero screen singleton exists, because
        // SetupObjectsVisibility reads its gamepad object lists.
        yield return new WaitUntil(() => SingletonMonoBehaviour<UIHeroScreen>.Instance);

        // This runs in every gamepad build. A gamepad video build reaches it a second time, after
        // the early call in Start.
        SetupObjectsVisibility();
        UpdateAllCachedLocals();
        // Strings are filled once directly before subscribing, so they are valid even if the
        // language never changes.
        LocalizationManager.OnLocalizationChanged += UpdateAllCachedLocals;

        InitFinished = true;
    }

    /// <summary>
    /// Runs every frame: it resets the prompts, sets the elder-screen prompt, and then, unless a UI
    /// screen is open, pans the camera, moves the hand and updates the selection from a single
    /// raycast.
    /// </summary>
    private void Update()
    {
        // Cleared before the init check, so the label stays blank during start-up and whenever the
        // UI-screen early return below is taken.
        HerocampGamepadPrompts.text = "";
        if (!InitFinished)
            return;

        // Every elder prompt child is hidden and at most one is shown again by position: child 0
        // shows the accept-quest text, and child 1 shows either the difficulty-settings text or
        // the back text. The root therefore needs at least two children with TMP_Text.
        Transform root = SingletonMonoBehaviour<UIElderScreen>.Instance.Root_GamepadPrompts;
        for (int i = 0; i < root.childCount; i++)
            root.GetChild(i).gameObject.SetActive(false);

        if (SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisible())
        {
            // Quest info is checked before the world map and then quest modifiers, so if more than
            // one of these sub-screens were active, the first match in that order decides the
            // prompt.
            if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestInfo.activeSelf)
            {
                root.GetChild(0).gameObject.SetActive(true);
                root.GetChild(0).GetComponent<TMP_Text>().text = AcceptQuest_CachedLocal;
            }
            else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
            {
                root.GetChild(1).gameObject.SetActive(true);
                root.GetChild(1).GetComponent<TMP_Text>().text = ViewDifficultySettings_CachedLocal;
            }
            else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestModifiers.activeSelf)
            {
                root.GetChild(1).gameObject.SetActive(true);
                root.GetChild(1).GetComponent<TMP_Text>().text = Back_CachedLocal;
            }
        }

        // While any UI screen is open, the keyboard/mouse tooltip root is faded to alpha 0 and the
        // cursor, camera and selection are left untouched. CurrentSelectedInterable keeps its last
        // value.
        if (Helper.IsAnyUIScreenActive())
        {
            SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.OnHoverCharacterTooltipsRoot.alpha = 0f;
            return;
        }

        // Right stick pans the camera through NewScrollingPosition at 40 units per second at full
        // deflection. For example, at 60 fps a full right push adds about 0.67 in x per frame.
        Vector2 rightStickInput = SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.RightStickWithGameSettingsClamp();
        SingletonMonoBehaviour<CameraManagement>.Instance.NewScrollingPosition += rightStickInput * 40f * Time.deltaTime;

        Vector3 cameraPos = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.transform.position;
        // The ray runs from the camera toward a point 2 units above the hand, not toward the hand
        // itself.
        Vector3 handPos = HandIndicator.position + Vector3.up * 2f;

        // The yellow cross marks the ray target and is visible only in the scene view.
        Debug.DrawLine(handPos + Vector3.up, handPos + Vector3.down, Color.yellow);
        Debug.DrawLine(handPos + Vector3.left, handPos + Vector3.right, Color.yellow);

        Vector3 direction = (handPos - cameraPos).normalized;

        // Only colliders on the keyboard/mouse script's TransparentCollidersLayer mask are hit.
        // The same hit array is reused for both the MapObject and the GamepadInteractable lookups.
        RaycastHit[] hits = Physics.RaycastAll(new Ray(cameraPos, direction), float.MaxValue, SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.TransparentCollidersLayer);

        // Starts at the far sentinel and is passed by ref to GetFromRaycast. It is not read again
        // in this method.
        Vector3 mapHit = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        MapObject mapObject = SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.GetFromRaycast<MapObject>(hits, ref mapHit);
        (bool clickHighlight, bool hoverHighlight) = SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.HandleHighlights(mapObject);

        // Hover takes priority over click highlight. A hovered hero shows two lines (select hero
        // and view stats), a clickable object shows the open prompt, and anything else shows the
        // pouch prompt.
        if (hoverHighlight)
        {
            HerocampGamepadPrompts.text = SelectHero_CachedLocal + "\n" + ViewHeroStats_CachedLocal;
        }
        else if (clickHighlight)
        {
            HerocampGamepadPrompts.text = Open_CachedLocal;
        }
        else
            HerocampGamepadPrompts.text = InspectPouch_CachedLocal;


        Vector2 leftStickInput = SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.LeftStickWithGameSettingsClamp();
        // A dead zone of 0.1 on the clamped stick magnitude. Below it the speed resets instead of
        // easing.
        if (leftStickInput.magnitude > 0.1f)
        {
            // Eases the speed toward 30 with a factor of deltaTime times 8. At 60 fps the factor
            // is about 0.133, so starting from 0 the speed goes to 4.0 and then about 7.5.
            LeftStickTargetSpeed = Mathf.Lerp(LeftStickTargetSpeed, 30, Time.deltaTime * 8);
            // Casting Vector2 to Vector3 maps stick x to world x and stick y to world y with z
            // equal to 0, so the hand moves in the XY plane.
            MoveHandIndicatorTowards((Vector3)leftStickInput, LeftStickTargetSpeed);
        }
        else
        {
            // Resetting on release makes every new push start slow again.
            LeftStickTargetSpeed = 0f;
        }

        Vector3 interactableHit = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        // Uses the hits from this frame's ray. The selection becomes null when no
        // GamepadInteractable collider is on the ray.
        CurrentSelectedInterable = SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.GetFromRaycast<GamepadInteractable>(hits, ref interactableHit);
    }

    /// <summary>
    /// The button handler is removed only while the manager and its primary gamepad still exist,
    /// since it was added to that gamepad's OnButtonDownEvent.
    /// </summary>
    protected override void OnDestroy()
    {
        if (SingletonMonoBehaviour<GamepadManager>.Instance != null && SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null)
            SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonDownEvent.Remove(OnPrimaryGamepadButtonDown);

        // Removed whatever the input mode is now: the pad may be gone, and removing an absent
        // handler is harmless.
        LocalizationManager.OnLocalizationChanged -= UpdateAllCachedLocals;

        // The base singleton teardown runs after both handlers are detached.
        base.OnDestroy();
    }

    /// <summary>
    /// Merges the inspector lists with the hero screen's gamepad lists, deactivates everything to
    /// hide, and activates everything to show except in a video build. Each call appends to the
    /// merged lists.
    /// </summary>
    private void SetupObjectsVisibility()
    {
        AllObjectsToHide.AddRange(ObjectsToHide);
        AllObjectsToHide.AddRange(SingletonMonoBehaviour<UIHeroScreen>.Instance.ObjectsToHideForGamepad);

        AllObjectsToShow.AddRange(ObjectsToShow);
        AllObjectsToShow.AddRange(SingletonMonoBehaviour<UIHeroScreen>.Instance.ObjectsToShowForGamepad);

        // Prevent non stop video on turn phase 
        foreach (var o in AllObjectsToHide)
            o.SetActive(false);
        if (!SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild) // For some reason this causes an endless loop of video after end turn
        {
            foreach (var o in AllObjectsToShow)
                o.SetActive(true);
        }
    }

    /// <summary>
    /// Localizes key and passes one icon tag per button as the extra arguments, in the order given.
    /// For example, ChangeHero passes the left bumper tag first and the right bumper tag second.
    /// </summary>
    public static string GetLocalWithButtons(string key, params GamepadButtonId[] buttonIds)
    {
        return LocalizationManager.Localize(key, GetGamepadIcons(buttonIds));
    }

    /// <summary>
    /// Turns each button into a TextMeshPro inline sprite tag padded with a space on each side,
    /// using GameBoot's image name for that hotkey. An empty input gives an empty array.
    /// </summary>
    public static object[] GetGamepadIcons(params GamepadButtonId[] buttonIds)
    {
        object[] icons = new object[buttonIds.Length];
        for (int i = 0; i < buttonIds.Length; i++)
            icons[i] = " <sprite=" + GameBoot.GetButtonImageForHotkey(buttonIds[i]) + "/> ";
        return icons;
    }

    /// <summary>
    /// Applies the current language's primary font to the world prompt and to every elder prompt
    /// child, then rebuilds each cached prompt. It is subscribed to OnLocalizationChanged, so
    /// switching language refreshes both fonts and text.
    /// </summary>
    private void UpdateAllCachedLocals()
    {
        TMP_FontAsset fontToUse = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        HerocampGamepadPrompts.font = fontToUse;
        for (int i = 0; i < SingletonMonoBehaviour<UIElderScreen>.Instance.Root_GamepadPrompts.childCount; i++)
            SingletonMonoBehaviour<UIElderScreen>.Instance.Root_GamepadPrompts.GetChild(i).GetComponent<TMP_Text>().font = fontToUse;

        ChangeHero_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Shop.ChangeHero", GamepadButtonId.LEFTBUMPER, GamepadButtonId.RIGHTBUMPER);
        AddCard_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Shop.AddCard", GamepadButtonId.A_or_CROSS);
        RemoveCard_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Shop.RemoveCard", GamepadButtonId.A_or_CROSS);
        ViewCards_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Shop.ViewCards", GamepadButtonId.X_or_SQUARE);
        SelectCard_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Shop.SelectCard", GamepadButtonId.A_or_CROSS);
        UnlockCard_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Shop.UnlockCard", GamepadButtonId.A_or_CROSS);
        Back_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Back", GamepadButtonId.B_or_CIRCLE);
        ViewDifficultySettings_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.ViewDifficultySettings", GamepadButtonId.Y_or_TRIANGLE);
        InspectPouch_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.InspectPouch", GamepadButtonId.RightTriggerButton_or_ZR);
        AcceptQuest_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Elder", GamepadButtonId.A_or_CROSS);

        Open_CachedLocal = GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Open", GamepadButtonId.A_or_CROSS);
        // These two are concatenated rather than formatted: an icon tag, two spaces, then the
        // localized text. Their keys therefore need no placeholder.
        SelectHero_CachedLocal = " <sprite=" + GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS) + "/>  " + LocalizationManager.Localize("HeroCamp.SelectHero");
        ViewHeroStats_CachedLocal = " <sprite=" + GameBoot.GetButtonImageForHotkey(GamepadButtonId.Y_or_TRIANGLE) + "/>  " + LocalizationManager.Localize("HeroCamp.ViewCharacterStats");
    }

    /// <summary>
    /// Registers the button handler on the manager's current PrimaryGamepad. OnDestroy removes the
    /// handler from the same gamepad.
    /// </summary>
    private void SubscribeToGamepadEvents(GamepadInput gamepad)
    {
        SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonDownEvent.Add(OnPrimaryGamepadButtonDown);
    }

    /// <summary>
    /// Sends each press to exactly one target: the first visible screen in this chain. When that
    /// screen is visible but not interactive, the press is dropped rather than passed further down.
    /// Only when no listed screen is visible do the world-level controls apply.
    /// </summary>
    public void OnPrimaryGamepadButtonDown(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        // All presses are ignored while the loading transition animates.
        if (SingletonMonoBehaviour<LoadingManager>.Instance.IsAnimating)
            return;

        if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
        {
            HandleInput_Options(buttonId);
        }
        else if (SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisibleAndInteractive())
                SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.HandleInputForGamepad(buttonId);
        }
        else if (SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisibleAndInteractive())
                SingletonMonoBehaviour<UIGlobalMenu>.Instance.HandleInputForGamepad(buttonId);
        }
        else if (SingletonMonoBehaviour<UIControlsScreen>.Instance.IsVisible())
        {
            SingletonMonoBehaviour<UIControlsScreen>.Instance.HandleInputForGamepad(buttonId);
        }
        else if (SingletonMonoBehaviour<Pouch>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<Pouch>.Instance.IsVisibleAndInteractive())
                HandleInputForPouch(buttonId);
        }
        else if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.HasBeenCalled)
        {
            if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.IsVisibleAndInteractive())
            {
                if (buttonId == GamepadButtonId.B_or_CIRCLE || buttonId == GamepadButtonId.A_or_CROSS)
                    SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.Hide();
            }
        }
        else if (SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible())
        {
            // Index_HeroScreen is passed by ref, so the page chosen on the hero screen persists
            // between presses.
            if (SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisibleAndInteractive())
                HandleInputForHeroScreen(buttonId, ref Index_HeroScreen);
        }
        else if (SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisibleAndInteractive())
                HandleInputForShopScreen(buttonId, SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler);
        }
        else if (SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisibleAndInteractive())
                HandleInputForShopScreen(buttonId, SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler);
        }
        else if (SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisibleAndInteractive())
                HandleInputForShopScreen(buttonId, SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler);
        }
        else if (SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisibleAndInteractive())
                HandleInputForShopScreen(buttonId, SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler);
        }
        else if (SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisible())
        {
            if (SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisibleAndInteractive())
                HandleInputForElderScreen(buttonId);
        }
        else
        {
            // World-level controls used when no screen is open: START opens the global menu, A and
            // Y trigger the selected interactable, the D-pad jumps between interactables, and the
            // bumpers zoom.
            switch (buttonId)
            {
                case GamepadButtonId.START:
                    SingletonMonoBehaviour<UIGlobalMenu>.Instance.Show(true);
                    break;
                case GamepadButtonId.A_or_CROSS:
                    // With nothing under the cursor, A only plays the error sound. Otherwise the
                    // primary trigger runs first, and the screen it opened decides which
                    // navigation state is set up next.
                    if (CurrentSelectedInterable == null)
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                    else if (CurrentSelectedInterable.TriggerPrimary != null)
                    {
                        CurrentSelectedInterable.TriggerPrimary.Invoke();
                        // If the trigger opened a shop, navigation starts on its slot row:
                        // CurrentRoot is set to Root_Slots, the saved SlotIndex is highlighted and
                        // the slot prompts are written. HandleInputForShopScreen depends on this
                        // CurrentRoot on the next press.
                        if (SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisible())
                        {
                            UpdateCurrentRootAndChildren(SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.Root_Slots);
                            RefreshSelectors(SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.SlotIndex);
                            UpdatePromptsFor_SlotScreen(SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler);
                        }
                        else if (SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisible())
                        {
                            UpdateCurrentRootAndChildren(SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.Root_Slots);
                            RefreshSelectors(SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.SlotIndex);
                            UpdatePromptsFor_SlotScreen(SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler);
                        }
                        else if (SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisible())
                        {
                            UpdateCurrentRootAndChildren(SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.Root_Slots);
                            RefreshSelectors(SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.SlotIndex);
                            UpdatePromptsFor_SlotScreen(SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler);
                        }
                        else if (SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisible())
                        {
                            UpdateCurrentRootAndChildren(SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.Root_Slots);
                            RefreshSelectors(SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.SlotIndex);
                            UpdatePromptsFor_SlotScreen(SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler);
                        }
                        else if (SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisible())
                        {
                            // The first time the elder screen opens, the last selected quest is
                            // fetched and hovered. Afterwards, the existing selection is hovered
                            // again to restore its highlight.
                            if (SelectedQuest == null)
                            {
                                SelectedQuest = SingletonMonoBehaviour<UIElderScreen>.Instance.FindLastSelectedQuest();
                                Debug.Log("Enter");
                                SelectedQuest.OnPointerEnter();
                            }
                            else
                            {
                                SelectedQuest.OnPointerEnter();
                            }
                        }
                    }
                    break;
                case GamepadButtonId.Y_or_TRIANGLE:
                    if (CurrentSelectedInterable == null)
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                    else if (CurrentSelectedInterable.TriggerSecondary != null)
                    {
                        // If the secondary trigger opened the hero screen, the page index restarts
                        // at 0, the description page in HandleInputForHeroScreen.
                        CurrentSelectedInterable.TriggerSecondary.Invoke();
                        if (SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible())
                        {
                            Index_HeroScreen = 0;
                        }
                    }
                    break;
                case GamepadButtonId.DPAD_UP:
                    // D-pad presses snap the hand to the best interactable in that direction, or
                    // play the error sound if none lies that way.
                    MoveCursorToInteractable(Vector2Int.up);
                    break;
                case GamepadButtonId.DPAD_DOWN:
                    MoveCursorToInteractable(Vector2Int.down);
                    break;
                case GamepadButtonId.DPAD_LEFT:
                    MoveCursorToInteractable(Vector2Int.left);
                    break;
                case GamepadButtonId.DPAD_RIGHT:
                    MoveCursorToInteractable(Vector2Int.right);
                    break;
                case GamepadButtonId.LEFTBUMPER:
                    // Zoom presses are ignored while a zoom animation plays. The index is clamped,
                    // so with presets {0, 0.5, 1} a left press at index 0 stays at 0 and zooms to
                    // 0 again.
                    if (!SingletonMonoBehaviour<CameraManagement>.Instance.IsPlayingZoomAnimation)
                    {
                        ZoomIndex--;
                        if (ZoomIndex < 0)
                            ZoomIndex = 0;
                        SingletonMonoBehaviour<CameraManagement>.Instance.ZoomToPercent(ZoomNormalizedPresets[ZoomIndex]);
                    }
                    break;
                case GamepadButtonId.RIGHTBUMPER:
                    if (!SingletonMonoBehaviour<CameraManagement>.Instance.IsPlayingZoomAnimation)
                    {
                        // Clamped at the last preset, so a right press at index 2 of three presets
                        // calls ZoomToPercent(1) again.
                        ZoomIndex++;
                        if (ZoomIndex >= ZoomNormalizedPresets.Length)
                            ZoomIndex = ZoomNormalizedPresets.Length - 1;
                        SingletonMonoBehaviour<CameraManagement>.Instance.ZoomToPercent(ZoomNormalizedPresets[ZoomIndex]);
                    }
                    break;
                // B, X and SELECT have no world-level action.
                case GamepadButtonId.B_or_CIRCLE:
                case GamepadButtonId.X_or_SQUARE:
                case GamepadButtonId.SELECT:
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Moves the hand onto the first hero not yet chosen. The Nill result is passed on unchanged,
    /// and the hand moves only if some interactable's GlobalAssetId matches it.
    /// </summary>
    private void AutoMoveCursorToUnselectedHero()
    {
        AssetId returnHeroId = FindUnselectedHero();
        MoveCursorToHero(returnHeroId);
    }

    /// <summary>
    /// Checks the three heroes in fixed order (Barbarian, Dwarf, Wizard) and returns the first
    /// whose Id matches no entry in HeroCamp.SelectedStartingHeroes. Null entries and entries with
    /// null HeroData are skipped. For example, with only the Dwarf selected it returns the
    /// Barbarian; with all three selected it returns AssetId.Nill.
    /// </summary>
    private AssetId FindUnselectedHero()
    {
        AssetId search_id1 = PrefabLibrary.BarbarianId;
        AssetId search_id2 = PrefabLibrary.DwarfId;
        AssetId search_id3 = PrefabLibrary.WizardId;

        
        var heroes = new[] { search_id1, search_id2, search_id3 };
        for (int i = 0; i < heroes.Length; i++)
        {
            bool isSelected = false;
            for (int j = 0; j < HeroCamp.SelectedStartingHeroes.Length; j++)
            {
                if (HeroCamp.SelectedStartingHeroes[j] != null &&
                    HeroCamp.SelectedStartingHeroes[j].HeroData != null &&
                    HeroCamp.SelectedStartingHeroes[j].HeroData.Asset_Id.Id == heroes[i].Id)
                {
                    isSelected = true;
                    break;
                }
            }

            if (!isSelected)
            {
                return heroes[i]; // Found the first deselected hero
            }
        }
        return AssetId.Nill;
    }

    /// <summary>
    /// Snaps the hand to the first active interactable that has a GlobalAssetId in its children
    /// with a matching Id. If there is no match, the hand does not move.
    /// </summary>
    public void MoveCursorToHero(AssetId heroId)
    {
        for (int i = 0; i < Interactables.Count; i++)
        {
            if (Interactables[i].gameObject.activeInHierarchy)
            {
                GlobalAssetId asset = Interactables[i].GetComponentInChildren<GlobalAssetId>();
                if (asset && asset.Id.Id == heroId.Id) // it's a hero
                {
                    HandIndicator.position = Interactables[i].transform.position;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Applies the axis inversion chosen in gameplay options, moves the hand by direction times
    /// speed times deltaTime, and then clamps it back inside the board outline.
    /// </summary>
    private void MoveHandIndicatorTowards(Vector3 direction, float speed)
    {
        switch (SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.MovementMode)
        {
            case GamepadMovementType.Inversed_Y:
                direction.y *= -1; break;
            case GamepadMovementType.Inversed_X:
                direction.x *= -1; break;
            case GamepadMovementType.Inversed_XY:
                direction.y *= -1;
                direction.x *= -1; break;
            case GamepadMovementType.Standard:
                break;
        }

        // For example, a full right push (1, 0) at speed 30 and 60 fps moves the hand about 0.5
        // units in x.
        HandIndicator.position += direction * speed * Time.deltaTime;

        // Rebuilt on every call from the edge transforms. The Vector3 to Vector2 conversion keeps
        // only x and y.
        Vector2[] edges = new Vector2[BoardEdgesInOrder.Length];
        for (int i = 0; i < BoardEdgesInOrder.Length; i++)
            edges[i] = BoardEdgesInOrder[i].position;

        // Clamping after the move keeps the cursor on the board even when the move itself would
        // overshoot.
        HandIndicator.position = Map.ClampInsideEdges(HandIndicator.position, edges);
    }

    /// <summary>
    /// Two passes: first keep active interactables strictly beyond the hand along the pressed axis,
    /// then score the survivors by alignment and distance and jump to the best one. Only one axis
    /// is tested, chosen by whichever component of input is nonzero, x first.
    /// </summary>
    private void MoveCursorToInteractable(Vector2Int input)
    {
        GamepadInteractable closest = null;
        List<GamepadInteractable> sidePassedCandidates = new();

        // Filter based on direction of travel
        for (int i = 0; i < Interactables.Count; i++)
        {
            GamepadInteractable candidateObj = Interactables[i];
            if (candidateObj.gameObject.activeInHierarchy)
            {
                Vector2 candidatePos = candidateObj.transform.position;
                // The comparisons are strict, so a candidate sharing the hand's x (for left and
                // right) or y (for up and down) is never picked.
                if (input.x == 1)
                {
                    if (HandIndicator.position.x < candidatePos.x)
                    {
                        sidePassedCandidates.Add(candidateObj);
                    }
                }
                else if (input.x == -1)
                {
                    if (HandIndicator.position.x > candidatePos.x)
                    {
                        sidePassedCandidates.Add(candidateObj);
                    }
                }

                else if (input.y == 1)
                {
                    if (HandIndicator.position.y < candidatePos.y)
                    {
                        sidePassedCandidates.Add(candidateObj);
                    }
                }
                else if (input.y == -1)
                {
                    if (HandIndicator.position.y > candidatePos.y)
                    {
                        sidePassedCandidates.Add(candidateObj);
                    }
                }
            }
        }

        // Evaluation based on direction and distance
        float alignmentWeight = 1.0f - Balance_AlignmentVsDistance;
        // The two weights always sum to 1. At the default 0.5, alignment and scaled distance count
        // equally.
        float distanceWeight = Balance_AlignmentVsDistance;
        // Starts at the lowest float, so any scored candidate replaces it.
        float bestScore = float.MinValue;

        foreach (var candidateObj in sidePassedCandidates)
        {
            Vector2 candidatePos = candidateObj.transform.position;
            Vector2 toObject = candidatePos - (Vector2)HandIndicator.position;

            float dist = toObject.magnitude;
            // A candidate on the hand's own position is skipped, since the direction below divides
            // by the distance.
            if (dist < 0.0001f)
                continue; // skip if basically the same position

            Vector2 dirToObject = toObject / dist;
            float alignment = Vector2.Dot(input, dirToObject);
            // Distance is scaled by 0.01, so 100 units cost as much as full alignment at equal
            // weights. For example, pressing right at balance 0.5, a candidate at (10, 0) scores
            // 0.5 − 0.05 = 0.45 and one at (5, 5) scores about 0.354 − 0.035 = 0.318, so the first
            // wins.
            float score = (alignmentWeight * alignment) - (distanceWeight * (dist * 0.01f));
            if (score > bestScore)
            {
                bestScore = score;
                closest = candidateObj;
            }
        }

        // Finally, move the hand indicator
        if (closest)
        {
            // The hand snaps to the winner's exact position.
            HandIndicator.position = closest.transform.position;
        }
        else
        {
            // No candidate lay in the pressed direction.
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
        }
    }

    /// <summary>
    /// On the pouch, A replaces a random coin. B is handled as a no-op, and other buttons do
    /// nothing.
    /// </summary>
    public static void HandleInputForPouch(GamepadButtonId buttonId)
    {
        switch (buttonId)
        {
            case GamepadButtonId.A_or_CROSS:
                SingletonMonoBehaviour<Pouch>.Instance.DestroyAndReplaceCoinRandomCoin();
                break;

            case GamepadButtonId.B_or_CIRCLE:
                break;
        }
    }

    /// <summary>
    /// Handles the elder screen's three sub-screens (world map, quest info and quest modifiers).
    /// Each button checks which one is active before acting.
    /// </summary>
    private void HandleInputForElderScreen(GamepadButtonId buttonId)
    {
        switch (buttonId)
        {
            // B on the world map closes the elder screen. From either other sub-screen it returns
            // to the map and hovers the selected quest again.
            case GamepadButtonId.B_or_CIRCLE:
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    SingletonMonoBehaviour<UIElderScreen>.Instance.Hide(true);
                }
                else
                {
                    SingletonMonoBehaviour<UIElderScreen>.Instance.Show_WorldMapScreen(true);
                    if (SelectedQuest)
                        SelectedQuest.OnPointerEnter();
                }
                break;
            // On the world map, SelectedQuest is used without a null check, so it must already be
            // assigned. The world-level A press assigns it after opening the elder screen.
            case GamepadButtonId.A_or_CROSS:
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    SelectedQuest.OnPointerClick();
                }
                else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestInfo.activeSelf) // Quest info
                {
                    // After accepting a quest with fewer than 3 heroes selected, the hand moves
                    // onto the first hero still missing.
                    SingletonMonoBehaviour<UIElderScreen>.Instance.AcceptSelectedQuest();

                    // AutoSelect unselected heroes 
                    if (SingletonMonoBehaviour<HeroCamp>.Instance.GetSelectedHeroCount() < 3)
                    {
                        AutoMoveCursorToUnselectedHero();
                    }
                }
                break;
            case GamepadButtonId.Y_or_TRIANGLE:
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    // Y on the map opens the modifiers screen, makes Root_Modifiers the navigation
                    // root and highlights the remembered Index_QuestModifiers row.
                    SingletonMonoBehaviour<UIElderScreen>.Instance.Show_QuestModifiersScreen();
                    UpdateCurrentRootAndChildren(SingletonMonoBehaviour<UIElderScreen>.Instance.Root_Modifiers);
                    RefreshSelectors(Index_QuestModifiers);
                }
                break;
            case GamepadButtonId.DPAD_UP:
            case GamepadButtonId.LEFTSTICK_UP:
                // Up on the map keeps quests more than 10 units higher and within 20 units
                // horizontally (anchored positions), then picks the lowest of them, which is the
                // nearest above. For example, from (100, 50), candidates (110, 80), (90, 200) and
                // (150, 90) reduce to the first two, and (110, 80) wins.
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    Vector2 currentQuestPos = SelectedQuest.GetComponent<RectTransform>().anchoredPosition;
                    UIWorldMapPosition closestQuest = null;

                    List<UIWorldMapPosition> sidePassedCandidates = new();

                    // Filter based on direction of travel
                    for (int i = 0; i < SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.childCount; i++)
                    {
                        // Every child of Root_WorldMap is read as a UIWorldMapPosition. The
                        // current quest is among them but fails the strict position test.
                        UIWorldMapPosition candidateObj = SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>();
                        Vector2 candidatePos = candidateObj.GetComponent<RectTransform>().anchoredPosition;
                        if (candidatePos.y > currentQuestPos.y)
                        {
                            if (Mathf.Abs(candidatePos.y - currentQuestPos.y) > 10 &&
                                Mathf.Abs(candidatePos.x - currentQuestPos.x) < 20)
                                sidePassedCandidates.Add(candidateObj);
                        }
                    }

                    // Prioritize the ones closer to main dir
                    for (int i = 0; i < sidePassedCandidates.Count; i++)
                    {
                        UIWorldMapPosition candidate = sidePassedCandidates[i];
                        if (closestQuest == null)
                            closestQuest = candidate;

                        else if (candidate.GetComponent<RectTransform>().anchoredPosition.y <
                                 closestQuest.GetComponent<RectTransform>().anchoredPosition.y)
                            closestQuest = candidate;
                    }

                    if (closestQuest != null)
                    {
                        // Exit is called on the old quest before Enter on the new one, so only one
                        // quest shows as hovered.
                        SelectedQuest.OnPointerExit();
                        SelectedQuest = closestQuest;
                        SelectedQuest.OnPointerEnter();
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                }
                else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestModifiers.activeSelf) // Mods screen
                {
                    // On the modifiers screen, up wraps from the first row to the last: with 3
                    // rows, index 0 becomes 2.
                    Index_QuestModifiers--;
                    if (Index_QuestModifiers < 0)
                        Index_QuestModifiers = CurrentChildren.Count - 1;

                    RefreshSelectors(Index_QuestModifiers);
                }
                break;

            case GamepadButtonId.DPAD_DOWN:
            case GamepadButtonId.LEFTSTICK_DOWN:
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    // Down mirrors up: it keeps quests more than 10 units lower and within 20
                    // units horizontally, then picks the highest of them.
                    Vector2 currentQuestPos = SelectedQuest.GetComponent<RectTransform>().anchoredPosition;
                    UIWorldMapPosition closestQuest = null;

                    List<UIWorldMapPosition> sidePassedCandidates = new();

                    // Filter based on direction of travel
                    for (int i = 0; i < SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.childCount; i++)
                    {
                        UIWorldMapPosition candidateObj = SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>();
                        Vector2 candidatePos = candidateObj.GetComponent<RectTransform>().anchoredPosition;
                        if (candidatePos.y < currentQuestPos.y)
                        {
                            if (currentQuestPos.y - candidatePos.y > 10 &&
                                Mathf.Abs(candidatePos.x - currentQuestPos.x) < 20)
                                sidePassedCandidates.Add(candidateObj);
                        }
                    }

                    // Prioritize the ones closer to main dir
                    for (int i = 0; i < sidePassedCandidates.Count; i++)
                    {
                        UIWorldMapPosition candidate = sidePassedCandidates[i];
                        if (closestQuest == null)
                            closestQuest = candidate;

                        else if (candidate.GetComponent<RectTransform>().anchoredPosition.y >
                                 closestQuest.GetComponent<RectTransform>().anchoredPosition.y)
                            closestQuest = candidate;
                    }

                    if (closestQuest != null)
                    {
                        SelectedQuest.OnPointerExit();
                        SelectedQuest = closestQuest;
                        SelectedQuest.OnPointerEnter();
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                }
                else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestModifiers.activeSelf) // Mods screen
                {
                    // Down wraps forward with modulo: with 3 rows, index 2 becomes 0.
                    Index_QuestModifiers = (Index_QuestModifiers + 1) % CurrentChildren.Count;
                    RefreshSelectors(Index_QuestModifiers);
                }
                break;

            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTSTICK_LEFT:
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    // Left keeps quests more than 10 units to the left and within 20 units
                    // vertically, then picks the one with the largest x, the nearest to the left.
                    Vector2 currentQuestPos = SelectedQuest.GetComponent<RectTransform>().anchoredPosition;
                    UIWorldMapPosition closestQuest = null;

                    List<UIWorldMapPosition> sidePassedCandidates = new();

                    // Filter based on direction of travel
                    for (int i = 0; i < SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.childCount; i++)
                    {
                        UIWorldMapPosition candidateObj = SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>();
                        Vector2 candidatePos = candidateObj.GetComponent<RectTransform>().anchoredPosition;
                        if (candidatePos.x < currentQuestPos.x)
                        {
                            if (Mathf.Abs(currentQuestPos.x - candidatePos.x) > 10 &&
                                Mathf.Abs(candidatePos.y - currentQuestPos.y) < 20)
                                sidePassedCandidates.Add(candidateObj);
                        }
                    }

                    // Prioritize the ones closer to main dir
                    for (int i = 0; i < sidePassedCandidates.Count; i++)
                    {
                        UIWorldMapPosition candidate = sidePassedCandidates[i];
                        if (closestQuest == null)
                            closestQuest = candidate;

                        else if (candidate.GetComponent<RectTransform>().anchoredPosition.x >
                                 closestQuest.GetComponent<RectTransform>().anchoredPosition.x)
                            closestQuest = candidate;
                    }

                    if (closestQuest != null)
                    {
                        SelectedQuest.OnPointerExit();
                        SelectedQuest = closestQuest;
                        SelectedQuest.OnPointerEnter();
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                }
                else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestModifiers.activeSelf)
                {
                    // Left on a modifier lowers its slider by one whole step, clamped at the
                    // minimum. The value is truncated first, so 2.7 becomes 2 and then 1.
                    UIQuestModifier m = CurrentChildren[Index_QuestModifiers].GetComponent<UIQuestModifier>();

                    int value = (int)m.ActiveSlider.value;
                    int min = (int)m.ActiveSlider.minValue;

                    value--;
                    if (value < min)
                        value = min;

                    m.ActiveSlider.value = value;
                }
                break;

            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.LEFTSTICK_RIGHT:
                if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_WorldMap.activeSelf)
                {
                    // Right keeps quests more than 10 units to the right and within 20 units
                    // vertically, then picks the one with the smallest x.
                    Vector2 currentQuestPos = SelectedQuest.GetComponent<RectTransform>().anchoredPosition;
                    UIWorldMapPosition closestQuest = null;

                    List<UIWorldMapPosition> sidePassedCandidates = new();

                    // Filter based on direction of travel
                    for (int i = 0; i < SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.childCount; i++)
                    {
                        UIWorldMapPosition candidateObj = SingletonMonoBehaviour<UIElderScreen>.Instance.Root_WorldMap.GetChild(i).GetComponent<UIWorldMapPosition>();
                        Vector2 candidatePos = candidateObj.GetComponent<RectTransform>().anchoredPosition;
                        if (candidatePos.x > currentQuestPos.x)
                        {
                            if (Mathf.Abs(candidatePos.x - currentQuestPos.x) > 10 &&
                                Mathf.Abs(currentQuestPos.y - candidatePos.y) < 20)
                                sidePassedCandidates.Add(candidateObj);
                        }
                    }

                    // Prioritize the ones closer to main dir
                    for (int i = 0; i < sidePassedCandidates.Count; i++)
                    {
                        UIWorldMapPosition candidate = sidePassedCandidates[i];
                        if (closestQuest == null)
                            closestQuest = candidate;

                        else if (candidate.GetComponent<RectTransform>().anchoredPosition.x <
                                 closestQuest.GetComponent<RectTransform>().anchoredPosition.x)
                            closestQuest = candidate;
                    }

                    if (closestQuest != null)
                    {
                        SelectedQuest.OnPointerExit();
                        SelectedQuest = closestQuest;
                        SelectedQuest.OnPointerEnter();
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                }
                else if (SingletonMonoBehaviour<UIElderScreen>.Instance.Screen_QuestModifiers.activeSelf)
                {
                    // Right raises the slider by one whole step, clamped at its maximum.
                    UIQuestModifier m = CurrentChildren[Index_QuestModifiers].GetComponent<UIQuestModifier>();

                    int value = (int)m.ActiveSlider.value;
                    int max = (int)m.ActiveSlider.maxValue;

                    value++;
                    if (value > max)
                        value = max;

                    m.ActiveSlider.value = value;
                }
                break;
        }
    }

    /// <summary>
    /// The page index ranges over 0 to N, where N is the number of DisplayCardType values: 0 shows
    /// the description and k shows card screen k-1. It is static and writes back through ref, so
    /// the caller's field keeps the page.
    /// </summary>
    public static void HandleInputForHeroScreen(GamepadButtonId buttonId, ref int index)
    {
        switch (buttonId)
        {
            case GamepadButtonId.LEFTBUMPER:
            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTSTICK_LEFT:
                // Page stepping is disabled while the help screen is open.
                if (!SingletonMonoBehaviour<UIHeroScreen>.Instance.Screen_Help.activeSelf)
                    RewindIndex(ref index);

                // Steps back and wraps from 0 to N. With three enum values, index 0 becomes 3 and
                // shows card screen 2.
                void RewindIndex(ref int index)
                {
                    index -= 1;
                    if (index < 0)
                        index = Enum.GetValues(typeof(UIHeroScreen.DisplayCardType)).Length;

                    if (index == 0)
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_DescriptionScreen();
                    else
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_CardsScreen(index - 1);
                }
                break;

            // X toggles help. Leaving help reopens the page for the current index rather than
            // always the description.
            case GamepadButtonId.X_or_SQUARE:
                if (SingletonMonoBehaviour<UIHeroScreen>.Instance.Screen_Help.activeSelf)
                {
                    if (index == 0)
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_DescriptionScreen();
                    else
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_CardsScreen(index - 1);
                }
                else
                {
                    SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_HelpScreen();
                }
                break;

            // B first closes help back to the current page. Only when help is closed does it hide
            // the hero screen.
            case GamepadButtonId.B_or_CIRCLE:
                if (SingletonMonoBehaviour<UIHeroScreen>.Instance.Screen_Help.activeSelf)
                {
                    if (index == 0)
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_DescriptionScreen();
                    else
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_CardsScreen(index - 1);
                }
                else
                {
                    SingletonMonoBehaviour<UIHeroScreen>.Instance.Hide(true);
                }
                break;

            case GamepadButtonId.RIGHTBUMPER:
            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.LEFTSTICK_RIGHT:
                if (!SingletonMonoBehaviour<UIHeroScreen>.Instance.Screen_Help.activeSelf)
                    MoveIndex(ref index);

                // Steps forward and wraps from N to 0. With three enum values, index 3 becomes 4,
                // which is over the limit, so it goes to 0 and the description.
                void MoveIndex(ref int index)
                {
                    index++;
                    if (index > Enum.GetValues(typeof(UIHeroScreen.DisplayCardType)).Length) // OutOfRange
                        index = 0;
                    if (index == 0)
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_DescriptionScreen();
                    else
                        SingletonMonoBehaviour<UIHeroScreen>.Instance.Show_CardsScreen(index - 1);

                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Drives one shop through two modes chosen by CurrentRoot: the hero's slot row (Root_Slots)
    /// and the card list. Each branch that changes screens refreshes the root snapshot, the
    /// selectors and the prompts in that order, because the selectors and prompts index into
    /// CurrentChildren.
    /// </summary>
    private void HandleInputForShopScreen(GamepadButtonId buttonId, UIHerocampShopHandler s)
    {
        switch (buttonId)
        {
            // The bumpers cycle to the previous or next selectable hero. The slot children are
            // re-read for the new hero, and the selection restarts at slot 0.
            case GamepadButtonId.LEFTBUMPER:
                if (CurrentRoot == s.Root_Slots)
                {
                    // Cycle Heroes
                    int selectedHeroIndex = s.PickHeroController.CurrentSelectedHeroIndex;
                    int allowedHeroes = s.PickHeroController.SelectableHeroesCount();

                    selectedHeroIndex = s.PickHeroController.GetIndexOfPreviousSelectableHeroIcon(selectedHeroIndex);

                    s.ChangeSelectedHeroByIndex(selectedHeroIndex);
                    UpdateCurrentRootAndChildren(s.Root_Slots);
                    s.SlotIndex = 0;
                    RefreshSelectors(s.SlotIndex);
                    UpdatePromptsFor_SlotScreen(s);
                }
                break;

            case GamepadButtonId.RIGHTBUMPER:
                if (CurrentRoot == s.Root_Slots)
                {
                    // Cycle Heroes
                    int selectedHeroIndex = s.PickHeroController.CurrentSelectedHeroIndex;
                    int allowedHeroes = s.PickHeroController.SelectableHeroesCount();

                    selectedHeroIndex = s.PickHeroController.GetIndexOfNextSelectableHeroIcon(selectedHeroIndex);

                    s.ChangeSelectedHeroByIndex(selectedHeroIndex);
                    UpdateCurrentRootAndChildren(s.Root_Slots);
                    s.SlotIndex = 0;
                    RefreshSelectors(s.SlotIndex);
                    UpdatePromptsFor_SlotScreen(s);
                }
                break;

            // A on a slot either opens the card list for an empty slot or removes the card from a
            // filled one.
            case GamepadButtonId.A_or_CROSS:
                if (CurrentRoot == s.Root_Slots)
                {
                    // Unlock Slots UI 
                    if (CurrentChildren[s.SlotIndex].GetComponent<UICardContainer>().SlotIsEmpty()) // add card
                    {
                        // The card screen is shown before its root is snapshotted, because
                        // UpdateCurrentRootAndChildren keeps only the children active at that
                        // moment.
                        s.Show_CardsScreen(s.SlotIndex);
                        UpdateCurrentRootAndChildren(s.Root_Cards);
                        RefreshSelectors(s.CardIndex);
                        UpdatePromptsFor_CardScreen(s);
                    }
                    else // remove card
                    {
                        s.RemoveCardFromSlotByIndex(s.SlotIndex);
                        UpdatePromptsFor_SlotScreen(s);
                    }
                }
                else if (CurrentRoot == s.Root_Cards)
                {
                    // Converts the on-page index to an absolute one: CardIndex 2 on page 1 with 8
                    // cards per page gives 10.
                    int cardIndex = s.CardIndex + (s.PageController.CurrentPageIndex * s.PageController.MaxCardsPerPage);
                    s.InteractWithCardByIndex(cardIndex);

                    // If the interaction returned to the hero view, navigation goes back to the
                    // slots. If it opened the unlock screen instead, the refresh is deferred to a
                    // listener registered on OnHideExecuteAndUnsubscribe.
                    if (s.Screen_Hero.gameObject.activeSelf)
                    {
                        UpdateCurrentRootAndChildren(s.Root_Slots);
                        RefreshSelectors(s.SlotIndex);
                        s.CardIndex = 0; // reset
                        UpdatePromptsFor_SlotScreen(s);
                    }
                    else if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.HasBeenCalled)
                    {
                        SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.OnHideExecuteAndUnsubscribe.AddListener(() =>
                        {
                            // After the unlock screen closes, view mode stays on the current card;
                            // otherwise navigation returns to the slots with the card index reset.
                            if (s.CardScreenIsInViewMode)
                            {
                                RefreshSelectors(s.CardIndex);
                                UpdatePromptsFor_CardScreen(s);
                            }
                            else
                            {
                                UpdateCurrentRootAndChildren(s.Root_Slots);
                                RefreshSelectors(s.SlotIndex);
                                s.CardIndex = 0; // reset
                                UpdatePromptsFor_SlotScreen(s);
                            }
                        });
                    }
                }
                break;

            // B from the slots closes the shop. From the card list it returns to the hero view and
            // resets CardIndex.
            case GamepadButtonId.B_or_CIRCLE:
                if (CurrentRoot == s.Root_Slots)
                {
                    s.Hide();
                }
                // card screen
                else
                {
                    // card screen to hero screen
                    s.Show_HeroScreen();
                    UpdateCurrentRootAndChildren(s.Root_Slots);
                    RefreshSelectors(s.SlotIndex);
                    s.CardIndex = 0; // reset
                    UpdatePromptsFor_SlotScreen(s);
                }
                break;

            // X opens the card list in view-only mode, which gets the reduced prompt set.
            case GamepadButtonId.X_or_SQUARE:
                if (CurrentRoot == s.Root_Slots)
                {
                    s.Show_CardsScreenInViewMode();
                    UpdateCurrentRootAndChildren(s.Root_Cards);
                    RefreshSelectors(s.CardIndex);
                    UpdatePromptsFor_CardScreen(s);
                }
                break;

            case GamepadButtonId.Y_or_TRIANGLE:
            {
                if (CurrentRoot == s.Root_Slots)
                {
                    // Y opens the hero stats screen for the currently picked hero, using the
                    // CreatureClothes under that hero's instance.
                    CreatureClothes heroInstance = SingletonMonoBehaviour<HeroCamp>.Instance.GetHeroWithId(s.PickHeroController.CurrentSelectedHero).GetComponentInChildren<CreatureClothes>();
                    SingletonMonoBehaviour<UIHeroScreen>.Instance.Show(heroInstance, true);
                }
                break;
            }
            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTSTICK_LEFT:
                if (CurrentRoot == s.Root_Slots)
                {
                    // On the slot row, left wraps from the first slot to the last active one.
                    s.SlotIndex--;
                    if (s.SlotIndex < 0)
                        s.SlotIndex = CurrentChildren.Count - 1;

                    RefreshSelectors(s.SlotIndex);
                    UpdatePromptsFor_SlotScreen(s);
                }
                else if (CurrentRoot == s.Root_Cards)
                {
                    // Stepping left past the first card turns to the previous page if there is one
                    // and lands on its last card. On the first page it wraps to the last card of
                    // the same page.
                    s.CardIndex--;
                    if (s.CardIndex < 0)
                    {
                        // Rewind page
                        if (s.PageController.CurrentPageIndex > 0)
                        {
                            s.PageController.PreviousPage();
                            UpdateCurrentRootAndChildren(s.PageController.ActiveCardRoot);
                        }

                        s.CardIndex = CurrentChildren.Count - 1;
                    }

                    RefreshSelectors(s.CardIndex);
                    UpdatePromptsFor_CardScreen(s);
                }
                break;

            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.LEFTSTICK_RIGHT:
                if (CurrentRoot == s.Root_Slots)
                {
                    // On the slot row, right wraps with modulo: with 4 slots, index 3 becomes 0.
                    s.SlotIndex = (s.SlotIndex + 1) % CurrentChildren.Count;
                    RefreshSelectors(s.SlotIndex);
                    UpdatePromptsFor_SlotScreen(s);
                }
                else if (CurrentRoot == s.Root_Cards)
                {
                    // Stepping right past the last card turns to the next page unless this is the
                    // last page. Either way the index restarts at 0, so on the last page it wraps
                    // to the first card.
                    s.CardIndex++;
                    if (s.CardIndex >= CurrentChildren.Count)
                    {
                        // Advance page
                        if (s.PageController.CurrentPageIndex < s.PageController.MaxNumberOfPages - 1)
                        {
                            s.PageController.NextPage();
                            UpdateCurrentRootAndChildren(s.PageController.ActiveCardRoot);
                        }

                        s.CardIndex = 0;
                    }

                    RefreshSelectors(s.CardIndex);
                    UpdatePromptsFor_CardScreen(s);
                }
                break;

            case GamepadButtonId.START:
            case GamepadButtonId.SELECT:
            default:
                break;
        }
    }

    /// <summary>
    /// Writes four slot-screen lines; the second is add or remove depending on whether the selected
    /// slot is empty. CurrentChildren must hold the slot row, indexed by SlotIndex.
    /// </summary>
    private void UpdatePromptsFor_SlotScreen(UIHerocampShopHandler s)
    {
        if (CurrentChildren[s.SlotIndex].GetComponent<UICardContainer>().SlotIsEmpty()) // add card
        {
            UpdateButtonPrompts(s.GamepadButtonHelper,
                ChangeHero_CachedLocal,
                AddCard_CachedLocal,
                ViewCards_CachedLocal,
                ViewHeroStats_CachedLocal);
        }
        else // remove card
        {
            UpdateButtonPrompts(s.GamepadButtonHelper,
                ChangeHero_CachedLocal,
                RemoveCard_CachedLocal,
                ViewCards_CachedLocal,
                ViewHeroStats_CachedLocal);
        }
    }

    /// <summary>
    /// A locked card shows unlock plus pouch, view mode shows pouch only, and selection mode shows
    /// select plus pouch. CurrentChildren must hold the current page's cards, indexed by the
    /// on-page CardIndex.
    /// </summary>
    private void UpdatePromptsFor_CardScreen(UIHerocampShopHandler s)
    {
        if (CurrentChildren[s.CardIndex].GetComponent<UICardContainer>().IsLocked)
        {
            UpdateButtonPrompts(s.GamepadButtonHelper,
                UnlockCard_CachedLocal,
                InspectPouch_CachedLocal);
        }
        else if (s.CardScreenIsInViewMode) // display mode
        {
            UpdateButtonPrompts(s.GamepadButtonHelper, InspectPouch_CachedLocal);
        }
        else // selection mode
        {
            UpdateButtonPrompts(s.GamepadButtonHelper,
                SelectCard_CachedLocal,
                InspectPouch_CachedLocal);
        }
    }

    /// <summary>
    /// Re-applies the current language font and writes each prompt followed by a newline, so the
    /// text ends with a trailing newline. With no prompts the label ends up empty.
    /// </summary>
    private void UpdateButtonPrompts(TMP_Text displayer, params string[] prompts)
    {
        displayer.text = "";

        displayer.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        for (int i = 0; i < prompts.Length; i++)
        {
            displayer.text += prompts[i] + "\n";
        }
    }

    /// <summary>
    /// Turns pad buttons into option-menu hotkeys. The D-pad and left-stick directions share the
    /// same mapping, and the listed remaining buttons do nothing.
    /// </summary>
    public static void HandleInput_Options(GamepadButtonId buttonId)
    {
        switch (buttonId)
        {
            case GamepadButtonId.A_or_CROSS:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                break;

            case GamepadButtonId.B_or_CIRCLE:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                break;

            case GamepadButtonId.Y_or_TRIANGLE:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.ThirdActionButton);
                break;

            case GamepadButtonId.DPAD_UP:
            case GamepadButtonId.LEFTSTICK_UP:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveUp);
                break;

            case GamepadButtonId.DPAD_DOWN:
            case GamepadButtonId.LEFTSTICK_DOWN:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveDown);
                break;

            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTSTICK_LEFT:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                break;

            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.LEFTSTICK_RIGHT:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveRight);
                break;

            case GamepadButtonId.RightTriggerButton_or_ZR:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.SeventhActionButton);
                break;

            case GamepadButtonId.LeftTriggerButton_or_ZL:
                SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.FifthActionButton);
                break;

            case GamepadButtonId.X_or_SQUARE:
            case GamepadButtonId.START:
            case GamepadButtonId.SELECT:
            case GamepadButtonId.LEFTBUMPER:
            case GamepadButtonId.RIGHTBUMPER:
            case GamepadButtonId.LEFTSTICK:
            case GamepadButtonId.RIGHTSTICK:
            case GamepadButtonId.RIGHTSTICK_LEFT:
            case GamepadButtonId.RIGHTSTICK_UP:
            case GamepadButtonId.RIGHTSTICK_RIGHT:
            case GamepadButtonId.RIGHTSTICK_DOWN:
            case GamepadButtonId.CYCLE_L_R:
            default:
                break;
        }
    }

    /// <summary>
    /// Switches on only the selector of the child at index and switches off all others. Children
    /// without a UIGamepadSelector are skipped, and an index outside the list leaves every selector
    /// off.
    /// </summary>
    private void RefreshSelectors(int index)
    {
        for (int i = 0; i < CurrentChildren.Count; i++)
        {
            UIGamepadSelector selector = CurrentChildren[i].GetComponentInChildren<UIGamepadSelector>();
            if (selector != null)
                selector.SetState(i == index);
        }
    }

    /// <summary>
    /// Rebuilds the snapshot from the children that are activeSelf (not activeInHierarchy), in
    /// sibling order. A child activated later is not in the list until this runs again.
    /// </summary>
    private void UpdateCurrentRootAndChildren(Transform root)
    {
        CurrentChildren.Clear();
        CurrentRoot = root;
        for (int i = 0; i < CurrentRoot.childCount; i++)
        {
            if (CurrentRoot.GetChild(i).gameObject.activeSelf)
                CurrentChildren.Add(CurrentRoot.GetChild(i));
        }
    }
}
