/*
 * Turns mouse and keyboard input in the hero camp into actions each frame. Escape closes the first
 * visible screen in a fixed priority order, or toggles the global menu when none is open.
 * Otherwise a camera ray is cast against TransparentCollidersLayer, and its hits are resolved to
 * the nearest matching component. Clicks then open the pouch, animate board pieces and props, open
 * shops, show a hero's screen or toggle a hero in the starting party. Each frame first undoes the
 * previous frame's outline highlights and character transparency, so PreviousHighlightedObjects
 * and LastHitTransparentList hold state for one frame only.
 */
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using EPOOutline;
using Steamworks;
using UnityEngine;

public class HeroCampKeyboardMouseInput : SingletonMonoBehaviour<HeroCampKeyboardMouseInput>
{
    /// <summary>
    /// Range of the outline brightness (HSV value) pulse: x is the dimmest value and y the
    /// brightest.
    /// </summary>
    public Vector2 HighlightMinMax = new Vector2(0.5f, 1);
    /// <summary>
    /// Outlines brightened during the last frame; HighlightObjects dims them at the start of the
    /// next frame and then refills the list.
    /// </summary>
    public List<Outlinable> PreviousHighlightedObjects = new List<Outlinable>();
    /// <summary>
    /// Outline color first seen for each outline, so dimming returns it to its own hue; entries are
    /// never removed.
    /// </summary>
    public Dictionary<Outlinable, Color> PreviousHighlightedOriginalColors = new Dictionary<Outlinable, Color>();

    public HumanPlayer PlayerRef { get; set; }
    public LayerMask FloorCollisionLayer;
    public LayerMask FloorEdgesCollisionLayer;
    public GameObject CursorRef;
    public CanvasGroup OnHoverCharacterTooltipsRoot;
    public Transform InputPromptsRoot;
    public Transform WellRestedInfoRoot;

    /// <summary>
    /// Set once the camera scrolls while the right button is held, so releasing that button doesn't
    /// count as a right click on a hero; cleared on release.
    /// </summary>
    public bool HasPerformCameraScrollWithRightClick = false;
    /// <summary>
    /// True from a right-button press until its release.
    /// </summary>
    public bool TrackCameraInput = false;


    public float HighlightSpeed;
    public AnimationCurve HighlightCurve;

    [Header("Debug")]
    public float TimePassedHighlighted = 0;
    /// <summary>
    /// Brightness last computed from HighlightMinMax and the pulse curve, written into the hovered
    /// outline's HSV value.
    /// </summary>
    public float HighlightedProgressValue = 0;

    public LayerMask TransparentCollidersLayer;
    /// <summary>
    /// Creatures made see-through this frame; restored and emptied at the start of the next Update.
    /// </summary>
    public List<CreatureClothes> LastHitTransparentList = new List<CreatureClothes>();

    private void Update()
    {
        // Escape handles one layer per press: the first visible screen in this order is closed or
        // sent back, and the global menu is toggled only when none of them is open.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // While the pouch is open, Escape does nothing here.
            if (SingletonMonoBehaviour<Pouch>.Instance.IsVisible())
            {
                return;
            }
            if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<OptionsManager>.Instance.Hide();
                return;
            }

            if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.Hide();
                return;
            }

            if (SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.Hide(true);
                return;
            }

            if (SingletonMonoBehaviour<UISteamLobby>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UISteamLobby>.Instance.Hide();
                return;
            }

            // An open chat input field is treated like a screen and closed before the shop screens
            // are checked.
            if (SingletonMonoBehaviour<UISteamChat>.Instance.InputField.gameObject.activeSelf)
            {
                SingletonMonoBehaviour<UISteamChat>.Instance.ToggleInputField(false);
                return;
            }

            // Shop screens go back to their previous screen rather than hiding outright.
            if (SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.Show_PreviousScreen();
                return;
            }

            if (SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.Show_PreviousScreen();
                return;
            }

            if (SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.Show_PreviousScreen();
                return;
            }

            if (SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.Show_PreviousScreen();
                return;
            }

            if (SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIHeroScreen>.Instance.Hide(true);
                return;
            }

            if (SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisible())
            {
                SingletonMonoBehaviour<UIElderScreen>.Instance.Show_PreviousScreen();
                return;
            }
            
            if (SingletonMonoBehaviour<UIGlobalMenu>.Instance.RootScreen.activeSelf)
            {
                SingletonMonoBehaviour<UIGlobalMenu>.Instance.Hide(true);
            }
            else
            {
                SingletonMonoBehaviour<UIGlobalMenu>.Instance.Show(true);
            }
            return;
        }

        // World input stops while any UI screen is open, and hover tooltips are hidden at once
        // instead of fading.
        if (Helper.IsAnyUIScreenActive())
        {
            OnHoverCharacterTooltipsRoot.alpha = 0;
            return;
        }

        if (Helper.IsMouseOverUI())
        {
            return;
        }

        if (!SingletonMonoBehaviour<HeroCamp>.Instance.HasFinishLoading)
        {
            return;
        }

        // Enter opens the chat input only when it is closed.
        if (Input.GetKeyDown(KeyCode.Return) && !SingletonMonoBehaviour<UISteamChat>.Instance.InputField.gameObject.activeSelf)
        {
            SingletonMonoBehaviour<UISteamChat>.Instance.ToggleInputField(true);
        }

        #region Camera Input

        // A right press starts tracking; if the camera scrolls before release, the release is
        // treated as a drag rather than a click.
        if (Input.GetMouseButtonDown(1))
        {
            TrackCameraInput = true;
        }

        if (TrackCameraInput && !HasPerformCameraScrollWithRightClick && SingletonMonoBehaviour<CameraManagement>.Instance.State == CameraManagement.ScrollStateId.Scrolling)
        {
            HasPerformCameraScrollWithRightClick = true;
        }

        #endregion

        // Creatures made transparent last frame are restored before this frame decides which ones
        // block the view.
        ClearCharactersThatAreOverMouse();

        var ray = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(Input.mousePosition);
        // Hits come back unordered; GetFromRaycast sorts this array in place, so later calls on it
        // see it already ordered by distance.
        var allHits = Physics.RaycastAll(ray, float.MaxValue, TransparentCollidersLayer);

        // Start value for the hit point; each successful GetFromRaycast overwrites it.
        var hitPointA = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        // "Top most" is the nearest hit whose parent chain holds a MapObject.
        var topMostObject = GetFromRaycast<MapObject>(allHits, ref hitPointA);


        // A left press acts on at most one thing, tried in this order: loot bag, dungeon master,
        // red cards, blue cards, then a camp prop. Each test takes the nearest hit holding that
        // type, and the action goes to that type's singleton instance.
        if (Input.GetMouseButtonDown(0))
        {
            var lootbag = GetFromRaycast<LootBag>(allHits, ref hitPointA);
            if (lootbag)
            {
                SingletonMonoBehaviour<Pouch>.Instance.Show();
            }
            else
            {
                var dungeonMaster = GetFromRaycast<DungeonMasterOnBoard>(allHits, ref hitPointA);
                if (dungeonMaster)
                {
                    SingletonMonoBehaviour<DungeonMasterOnBoard>.Instance.Speak();
                }
                else
                {
                    var redCard = GetFromRaycast<RedCardsOnBoard>(allHits, ref hitPointA);
                    if (redCard)
                    {
                        SingletonMonoBehaviour<RedCardsOnBoard>.Instance.PlayAnimation();
                    }
                    else
                    {
                        var blueCard = GetFromRaycast<BlueCardsOnBoard>(allHits, ref hitPointA);
                        if (blueCard)
                        {
                            SingletonMonoBehaviour<BlueCardsOnBoard>.Instance.PlayAnimation();
                        }
                        else
                        {
                            var prop = GetFromRaycast<SpineAnimation>(allHits, ref hitPointA);
                            // A SpineAnimation only counts when it is in HeroCampPropsHandler's
                            // Spines array.
                            if (prop && SingletonMonoBehaviour<HeroCampPropsHandler>.Instance.IsProp(prop))
                            {
                                SingletonMonoBehaviour<HeroCampPropsHandler>.Instance.TriggerAlternative(prop);
                            }
                        }
                    }
                }
            }
        }

        // Runs every frame, hovered object or not, so last frame's outlines still get dimmed and
        // tooltips fade out.
        HandleHighlights(topMostObject);

        if (topMostObject)
        {
            var clothes = topMostObject.GetComponentInChildren<CreatureClothes>();

            // A right release opens the hero screen only if the right drag didn't scroll the
            // camera; the flags are cleared further down this same Update, after this check.
            if (Input.GetMouseButtonUp(1) && clothes && !HasPerformCameraScrollWithRightClick)
            {
                SingletonMonoBehaviour<UIHeroScreen>.Instance.Show(clothes, true);
            }

            // Shops react to the left press, while hero selection waits for the left release.
            if (Input.GetMouseButtonDown(0))
            {
                var shopInteractTrigger = topMostObject.GetComponent<ShopTrigger>();
                if (shopInteractTrigger)
                {
                    HandleShopTriggers(shopInteractTrigger);
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                HandleHeroSelection(clothes);
            }

            // Called after the clear at the top of Update, so only this frame's blocking creatures
            // end up transparent.
            MakeViewBlockingCharacterTransparentn(topMostObject);
        }

        // This reset sits after every check in this frame that reads the right-button flags.
        if (Input.GetMouseButtonUp(1))
        {
            TrackCameraInput = false;
            HasPerformCameraScrollWithRightClick = false;
        }
    }

    /// <summary>
    /// Toggles a hero in the starting party, matched by asset id against
    /// HeroCamp.SelectedStartingHeroes. In Steam multiplayer the change is requested through a
    /// lobby chat message; otherwise HeroCamp is changed directly. A null hero does nothing.
    /// </summary>
    public void HandleHeroSelection(CreatureClothes hero)
    {
        if (hero == null)
        {
            return;
        }

        int? alreadySelectedHeroIndex = null;

        // Empty slots are null and skipped, and the first slot with the same asset id wins.
        for (int i = 0; i < HeroCamp.SelectedStartingHeroes.Length; i++)
        {
            if (HeroCamp.SelectedStartingHeroes[i] != null && HeroCamp.SelectedStartingHeroes[i].HeroData.Asset_Id == hero.GetComponent<GlobalAssetId>().Id)
            {
                alreadySelectedHeroIndex = i;
                break;
            }
        }

        if (alreadySelectedHeroIndex != null)
        {
            if (UISteamLobby.IsActiveSteamMultiplayer())
            {
                // Only the player recorded on the slot may send a request for it; anyone else
                // hears the error sound.
                if (HeroCamp.SelectedStartingHeroes[alreadySelectedHeroIndex.Value].PlayerId == SteamUser.GetSteamID())
                {
                    // UnlockedHeroData is left null here, unlike the request built for an
                    // unselected hero below.
                    var lobbyChar = new SteamLobbyCharacter
                    {
                        UnlockedHeroData = null,
                        SteamPlayerId = SteamUser.GetSteamID().m_SteamID,
                        HeroAssetId = HeroCamp.SelectedStartingHeroes[alreadySelectedHeroIndex.Value].HeroData.Asset_Id.Id,
                    };

                    var chatMessage = JsonUtility.ToJson(lobbyChar);
                    SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.PlayerRequestHero, chatMessage, SteamUser.GetSteamID());
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                }
            }
            else
            {
                SingletonMonoBehaviour<HeroCamp>.Instance.RemoveSelectedHero(alreadySelectedHeroIndex.Value);
            }
        }
        else
        {
            // The party holds at most three heroes, so a fourth pick only plays the error sound.
            if (SingletonMonoBehaviour<HeroCamp>.Instance.GetSelectedHeroCount() >= 3)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            }
            else
            {
                var selectedHeroData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.FindUnlockedHeroData(hero.GetComponent<GlobalAssetId>().Id);

                if (UISteamLobby.IsActiveSteamMultiplayer())
                {
                    // The lobby decides whether this Steam user may pick another hero; a refusal
                    // plays the error sound.
                    bool isLobbyFull = !SingletonMonoBehaviour<UISteamLobby>.Instance.IsAllowedToSelectMoreHeroes(SteamUser.GetSteamID());

                    if (isLobbyFull)
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                    else
                    {
                        var lobbyChar = new SteamLobbyCharacter
                        {
                            UnlockedHeroData = selectedHeroData,
                            SteamPlayerId = SteamUser.GetSteamID().m_SteamID,
                            HeroAssetId = selectedHeroData.Asset_Id.Id,
                        };

                        var chatMessage = JsonUtility.ToJson(lobbyChar);
                        SingletonMonoBehaviour<SteamLobby>.Instance.SendChat(SteamLobbyMessageId.PlayerRequestHero, chatMessage, SteamUser.GetSteamID());
                    }
                }
                else
                {
                    // The new slot gets the local Steam id as PlayerId, the same id the ownership
                    // test above compares against.
                    var selectedIndex = SingletonMonoBehaviour<HeroCamp>.Instance.AddHeroToStartingParty(selectedHeroData, null);
                    HeroCamp.SelectedStartingHeroes[selectedIndex].PlayerId = SteamUser.GetSteamID();
                }
            }
        }
    }

    /// <summary>
    /// A shop opens only once enough quests are completed: 2 for the alchemist, 4 for the
    /// blacksmith and 5 for the wagon merchant. Any other trigger opens at once. A locked shop
    /// plays the error sound, pulses its overhead indicator once and queues a speech line from its
    /// character that carries the number of quests still missing.
    /// </summary>
    public void HandleShopTriggers(ShopTrigger shopTrigger)
    {
        int completedQuests = CalculateCompletedQuests();
        Debug.Log("Completed Quests: " + completedQuests);

        if (shopTrigger.Id == ShopTriggerId.Alchemist)
        {
            if (completedQuests > 1)
            {
                shopTrigger.TriggerNow();
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                SingletonMonoBehaviour<UIAlchemistScreen>.Instance.OverheadIndicator_Root.GetComponentInChildren<AnimateTransform>().ScaleUpDownForIterations(1);

                // Missing count: with 0 completed this passes 2, and with 1 it passes 1.
                var speech = LocalizationManager.Localize("CharacterSpeech.Alchemist.Locked", 2 - completedQuests);
                var speachTransform = SingletonMonoBehaviour<UIAlchemistScreen>.Instance.AlchemistCharacter;

                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(new MessageData(speech, speachTransform));
            }
        }
        else if (shopTrigger.Id == ShopTriggerId.Blacksmith)
        {
            if (completedQuests > 3)
            {
                shopTrigger.TriggerNow();
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.OverheadIndicator_Root.GetComponentInChildren<AnimateTransform>().ScaleUpDownForIterations(1);

                // With 3 completed this passes 4 - 3 = 1.
                var speech = LocalizationManager.Localize("CharacterSpeech.Alchemist.Locked", 4 - completedQuests);
                var speachTransform = SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.CharacterInHerocamp;

                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(new MessageData(speech, speachTransform));
            }
        }
        else if (shopTrigger.Id == ShopTriggerId.WagonMerchant)
        {
            if (completedQuests > 4)
            {
                shopTrigger.TriggerNow();
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.OverheadIndicator_Root.GetComponentInChildren<AnimateTransform>().ScaleUpDownForIterations(1);

                // With 2 completed this passes 5 - 2 = 3.
                var speech = LocalizationManager.Localize("CharacterSpeech.Alchemist.Locked", 5 - completedQuests);
                var speachTransform = SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.CharacterInHerocamp;

                SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(new MessageData(speech, speachTransform));
            }
        }
        else
        {
            shopTrigger.TriggerNow();
        }
    }

    /// <summary>
    /// Counts quests with at least one completed attempt, so repeating one quest doesn't raise the
    /// count.
    /// </summary>
    public int CalculateCompletedQuests()
    {
        var questProgressList = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.QuestProgressList;

        var result = 0;
        foreach (PlayerProfile.QuestProgressData progress in questProgressList)
        {
            if (progress.CompletedAttempts > 0)
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the component of the nearest hit that has T on itself or a parent, and writes that
    /// hit's point. On no match, hitPoint is left unchanged and null is returned.
    /// </summary>
    public T GetFromRaycast<T>(RaycastHit[] allHits, ref Vector3 hitPoint) where T : MonoBehaviour
    {
        // Sorting nearest first makes the first match the nearest one; the caller's array is
        // reordered in place.
        System.Array.Sort(allHits, (a, b) => a.distance.CompareTo(b.distance));
        for (var i = 0; i < allHits.Length; i++)
        {
            var hit = allHits[i];
            var result = hit.collider.gameObject.GetComponentInParent<T>();

            if (result != null)
            {
                hitPoint = hit.point;

                return result;
            }
        }

        return null;
    }


    /// <summary>
    /// Undoes MakeViewBlockingCharacterTransparentn for every creature in LastHitTransparentList,
    /// then empties the list. Destroyed entries are skipped. Without a GlowColorManager only the
    /// alpha is reset; otherwise the overhead icons, base and health bar are switched back on and
    /// the visuals refreshed.
    /// </summary>
    private void ClearCharactersThatAreOverMouse()
    {
        for (var i = 0; i < LastHitTransparentList.Count; i++)
        {
            if (LastHitTransparentList[i] == null)
            {
                continue;
            }
            var presentation = LastHitTransparentList[i].GetComponentInParent<CreaturePresentation>();
            presentation.BehindCharacterAlpha = 1;

            var glowColor = LastHitTransparentList[i].GetComponentInParent<GlowColorManager>();

            if (glowColor == null)
            {
                continue;
            }
            else
            {
                LastHitTransparentList[i].GetComponentInParent<OverheadIconManager>().Root.SetActive(true);
                presentation.Base.SetActive(true);
                presentation.HealthBarRoot.SetActive(true);
                presentation.UpdateVisuals();
                glowColor.IsBlockingBehind = false;
            }

        }
        LastHitTransparentList.Clear();
    }

    /// <summary>
    /// Makes creatures that stand between the camera and the hovered creature see-through, but only
    /// when the hovered object is a creature.
    /// </summary>
    private void MakeViewBlockingCharacterTransparentn(MapObject topMostObject)
    {
        if (topMostObject != null && topMostObject.GetComponent<Creature>() != null)
        {
            // The creature's world position goes to viewport coordinates from 0 to 1, and scaling
            // by the screen size turns them into pixels; for example, 0.5 on a 1920-wide screen
            // gives x 960. The second ray passes through the creature's pivot, not the cursor.
            var screenPosition = topMostObject.transform.position;
            screenPosition = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.WorldToViewportPoint(screenPosition);
            screenPosition.x *= Screen.width;
            screenPosition.y *= Screen.height;
            screenPosition.z = 0;

            var secondRay = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.ScreenPointToRay(screenPosition);
            var layerMask = (int)TransparentCollidersLayer;
            var hits = Physics.RaycastAll(secondRay, float.MaxValue, layerMask);

            for (var i = 0; i < hits.Length; i++)
            {
                var clothes = hits[i].collider.GetComponentInParent<CreatureClothes>();

                if (clothes != null)
                {
                    var presentation = clothes.GetComponentInParent<CreaturePresentation>();

                    var frontCreatureMechanicsScript = clothes.GetComponentInParent<MapObject>();

                    // A hit creature blocks the view when the hovered one lies at or past its far
                    // x edge (GridPosition.x + Size.x) or at a lower y. A creature compared with
                    // itself fails both tests when its Size.x is positive, so the hovered creature
                    // stays opaque.
                    if (topMostObject.GridPosition.x >= frontCreatureMechanicsScript.GridPosition.x + frontCreatureMechanicsScript.Size.x || topMostObject.GridPosition.y < frontCreatureMechanicsScript.GridPosition.y)
                    {
                        presentation.BehindCharacterAlpha = 0.2f;

                        // Recorded so that the next frame's ClearCharactersThatAreOverMouse can
                        // restore it.
                        LastHitTransparentList.Add(clothes);

                        clothes.GetComponentInParent<OverheadIconManager>().Root.SetActive(false);
                        presentation.UpdateVisuals();

                        clothes.GetComponentInParent<GlowColorManager>().IsBlockingBehind = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies outline highlights and fades the hover tooltips toward visible while a creature is
    /// hovered and toward hidden otherwise. Returns (has ShopTrigger, has Creature) from
    /// HighlightObjects.
    /// </summary>
    public (bool, bool) HandleHighlights(MapObject rootOfRaycastedObject)
    {

        var interactionList = HighlightObjects(rootOfRaycastedObject);

        var hideOrShowTooltips = interactionList.Item2 ? 1 : 0;
        var speed = interactionList.Item2 ? 10 : 15;

        // Moves a fraction of the remaining gap each frame; at 60 fps, fading out at speed 15
        // closes 15/60 = 0.25 of the gap per frame.
        OnHoverCharacterTooltipsRoot.alpha = Mathf.Lerp(OnHoverCharacterTooltipsRoot.alpha, hideOrShowTooltips, Time.deltaTime * speed);

        return interactionList;
    }

    /// <summary>
    /// Returns (has ShopTrigger, has Creature) for the hovered object; the Unity component
    /// references convert to bool.
    /// </summary>
    private (bool, bool) HighlightObjects(MapObject topMostObject)
    {
        for (var i = 0; i < PreviousHighlightedObjects.Count; i++)
        {
            if (PreviousHighlightedObjects[i] != null)
            {
                var color = PreviousHighlightedOriginalColors[PreviousHighlightedObjects[i]];
                // Dimmed outlines get back their first-seen hue at half opacity.
                color.a = 0.5f;

                PreviousHighlightedObjects[i].OutlineParameters.Color = color;

                var shop = PreviousHighlightedObjects[i].GetComponentInParent<ShopTrigger>();
                if (shop)
                {
                    shop.IsHighlighted = false;
                }
            }
        }

        // If nothing was highlighted last frame, the pulse timer restarts, so each new hover
        // begins at HighlightMinMax.x.
        if (PreviousHighlightedObjects.Count == 0)
        {
            TimePassedHighlighted = 0;
        }

        PreviousHighlightedObjects.Clear();

        if (!topMostObject) { return (false, false); }

        var isInteractable = topMostObject.GetComponent<ShopTrigger>();
        var isCharacter = topMostObject.GetComponent<Creature>();

        if (isInteractable)
        {
            topMostObject.GetComponent<ShopTrigger>().IsHighlighted = true;
        }

        if (isCharacter)
        {
            // Child 0 shows the death penalty and child 1 the well-rested text.
            var toggle_0_root = WellRestedInfoRoot.GetChild(0).gameObject;
            var toggle_1_root = WellRestedInfoRoot.GetChild(1).gameObject;

            var id = topMostObject.GetComponentInChildren<GlobalAssetId>();

            // When the hero is already in the party, the party slot's data is used in place of the
            // profile's copy.
            PlayerProfile.UnlockedCharacterData heroData = null;
            foreach (var startingHero in HeroCamp.SelectedStartingHeroes)
            {
                if (startingHero != null && startingHero.HeroData.Asset_Id == id.Id)
                {
                    heroData = startingHero.HeroData;
                    break;
                }
            }

            if (heroData == null)
            {
                heroData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.FindUnlockedHeroData(id.Id);
            }

            toggle_0_root.SetActive(heroData.HasDeathPenalty);

            // A factor of zero hides the well-rested line entirely.
            if (heroData.WellRestedFactor == 0)
            {
                toggle_1_root.SetActive(false);
            }
            else
            {
                toggle_1_root.SetActive(true);
                var localizeText = toggle_1_root.GetComponentInChildren<Assets.SimpleLocalization.Scripts.LocalizeTextTMP>();
                var healthAdjustment = heroData.GetHealthAdjustmentFromWellRestedFactor();

                TextData textData = new TextData();
                textData.Type = FontType.Primary;
                // Positive adjustments get a "+" prefix; negative ones already carry a minus sign,
                // and zero falls into the tired branch.
                if (healthAdjustment > 0)
                {
                    textData.TextKey = "HeroCamp.WellRestedBonus";
                    textData.DynamicInfo = new[] { "+" + healthAdjustment };
                }
                else
                {
                    textData.TextKey = "HeroCamp.TiredDebuff";
                    textData.DynamicInfo = new[] { "" + healthAdjustment };
                }

                localizeText.UpdateTextAndApply(textData);
            }
        }

        // Advances only on frames that reach here with a hovered object.
        TimePassedHighlighted += Time.deltaTime;

        // PingPong bounces between 0 and 1; with HighlightSpeed 1 and 1.5 s elapsed it gives 0.5,
        // which a linear curve keeps at 0.5 and the default range maps to 0.75.
        var ping = Mathf.PingPong(TimePassedHighlighted * HighlightSpeed, 1);
        ping = HighlightCurve.Evaluate(ping);

        HighlightedProgressValue = Mathf.Lerp(HighlightMinMax.x, HighlightMinMax.y, ping);

        if (isInteractable || isCharacter)
        {
            Outlinable outlinable = null;
            outlinable = topMostObject.GetComponentInChildren<Outlinable>(true);

            if (outlinable)
            {
                var original = outlinable.OutlineParameters.Color;

                // Only the first-seen color is stored; on later frames the outline's color has
                // already been rewritten by dimming, and adding the same key twice would throw.
                if (!PreviousHighlightedOriginalColors.ContainsKey(outlinable))
                {
                    PreviousHighlightedOriginalColors.Add(outlinable, original);
                }

                // Hue and saturation are kept and only brightness pulses; HSVToRGB yields alpha 1,
                // so a highlighted outline is fully opaque.
                Color.RGBToHSV(original, out float originalH, out float originalS, out float orginalV);

                orginalV = HighlightedProgressValue;

                outlinable.OutlineParameters.Color = Color.HSVToRGB(originalH, originalS, orginalV);

                PreviousHighlightedObjects.Add(outlinable);
            }
        }

        return (isInteractable, isCharacter);
    }
}
