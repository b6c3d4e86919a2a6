/*
 * Runs a coin pouch overlay whose coins are physics bodies, drawn by a secondary camera into a
 * texture that the UI shows. AddCoins and RemoveCoins keep a logical total in CurrentCoinCount,
 * while coins not yet spawned wait in CoinsWaiting and Update drops them one at a time over the
 * pouch. Show and Hide fade UIRoot in and out, switch the secondary camera and the canvas mode,
 * and hide and later restore an open herocamp shop. While the pouch is visible, mouse input is
 * mapped through the render image onto the physics scene to click coins or drag the pouch, and
 * FixedUpdate pulls the pouch body back towards its start position.
 */
using DG.Tweening;
using KawaseBlur;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using Unity.Burst;
using UnityEngine;
using UnityEngine.InputSystem;

public class Pouch : SingletonMonoBehaviour<Pouch>
{
    public LayerMask CursorTargetLayer;
    [Header("Cached Refs")]
    public GameObject UIRoot;
    public Transform RootPhysics;
    public GameObject CoinsRoot;
    public Transform DropPosition_Right;
    public Transform DropPosition_Left;
    public RectTransform RenderDisplayRawImage;
    public Camera SecondaryCam;
    public Rigidbody2D PouchRB;
    /// <summary>
    /// Snapshot of UIRoot's object states taken in Start; Show passes it to PrepareToFadeIn so each
    /// opening starts from that captured state.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();
    [Header("Debug")]
    public bool IsDragging;
    /// <summary>
    /// Logical coin total, including coins not yet spawned; AddCoins compares it with the profile's
    /// MaxCoins.
    /// </summary>
    public int CurrentCoinCount;
    public Vector2 CursorDragDestination;
    /// <summary>
    /// Coins added but not yet instantiated; Update spawns one every TimeBetweenCoins, and
    /// RemoveCoin takes from here when no spawned coin is left.
    /// </summary>
    public int CoinsWaiting;
    public float Timer;
    public float TimeBetweenCoins = 0.2f;
    public float DragSpeedModifier = 5;
    public float ReturningForce = 5;
    public Vector2 RootPhysicsStartingPosition;
    public bool DebugCursor;
    /// <summary>
    /// Collision sound requests gathered between frames and used up by
    /// HandleAudioRequestsFromCoins, which clamps them to 3 for coin hits and 5 for pouch hits.
    /// </summary>
    public int AudioRequests_CoinHitPouch;
    public int AudioRequests_CoinHitCoin;
    public float TimeBetweenAudioRequests_CoinHitPouch;
    public float TimeBetweenAudioRequests_CoinHitCoin;
    public int ReplacedCoinsCount;
    public UIHerocampShopHandler Herocamp_ShopHandler;
    public GameObject HerocampShop_LastScreen;
    public bool Gamepad_ShouldBeVisible;
    /// <summary>
    /// Time.time of the last gamepad-driven Show; set to float.MaxValue after a gamepad-driven
    /// Hide.
    /// </summary>
    public float Gamepad_BecomeVisibleTimestamp;

    /// <summary>
    /// Runs as a coroutine so it can wait for the player profile before filling the pouch with the
    /// profile's CollectedCoins. The start position must be captured before physics moves the root,
    /// because FixedUpdate pulls back towards it.
    /// </summary>
    private IEnumerator Start()
    {
        RootPhysicsStartingPosition = RootPhysics.transform.position;
        UIRoot.GetComponent<UIScreenFader>().GetStateOfObjectsNow(UIRoot, CachedStoredObjects);

        yield return new WaitUntil(() => SingletonMonoBehaviour<PlayerProfile>.Instance && SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile != null);
        if (SingletonMonoBehaviour<Creator>.Instance != null) yield break; // never add coins in the Creator
        // The saved coins go through AddCoins, so they are queued and drop in one by one rather
        // than appearing at once.
        AddCoins(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CollectedCoins);
    }

    protected override void Awake()
    {
        // The secondary camera renders only while the pouch is shown; Show enables it and Hide
        // disables it again.
        SecondaryCam.gameObject.SetActive(false);
        base.Awake();
    }

    void Update()
    {
        // DropNewCoin needs the PrefabLibrary's coin prefab, so nothing runs until that singleton
        // exists.
        if (SingletonMonoBehaviour<PrefabLibrary>.Instance == null) return;

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            HandleVisibilityForGamepad();
        }

        // Spawning coins above the Pouch
        if (CoinsWaiting > 0)
        {
            // AddCoins zeroes Timer when the queue was empty, so the first coin drops on the next
            // frame and later ones every TimeBetweenCoins; with 3 queued and 0.2 seconds, coins
            // drop at roughly 0, 0.2 and 0.4 seconds. Coins keep dropping while the pouch is
            // hidden; only the drop sound is skipped.
            Timer -= Time.deltaTime;
            if (Timer < 0)
            {
                Timer = TimeBetweenCoins;
                DropNewCoin();
                CoinsWaiting--;

                if (IsVisibleAndInteractive())
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.CoinDropped);
                }
            }
        }

        // Bumpin' audio handling
        HandleAudioRequestsFromCoins();

        // Pouch visible and interactive
        if (!IsVisibleAndInteractive())
        {
            return;
        }

        // Close Pouch if the right mouse button or Escape is pressed
        if (Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            return;
        }

        HandleInputForPouchDrag();
    }

    /// <summary>
    /// Shows the pouch while either gamepad trigger is held. It reads the in-game gamepad input if
    /// that has finished initializing, otherwise the herocamp one, and forces the pouch hidden
    /// whenever loading is animating or one of the listed screens is visible. If neither input is
    /// ready, the pouch is treated as not wanted.
    /// </summary>
    private void HandleVisibilityForGamepad()
    {
        if (SingletonMonoBehaviour<GameGamepadInput>.Instance && SingletonMonoBehaviour<GameGamepadInput>.Instance.InitFinished)
        {
            Gamepad_ShouldBeVisible = SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.IsLeftTriggerConsideredPressed()
                || SingletonMonoBehaviour<GameGamepadInput>.Instance.CurrentGamepadPlaying.IsRightTriggerConsideredPressed();
            if (Gamepad_ShouldBeVisible) // check if another UI screen is visible, in which case we are going to hide the pouch thus preventing the screens from interfering with each other
            {
                if (SingletonMonoBehaviour<LoadingManager>.Instance.IsAnimating
                  || SingletonMonoBehaviour<GameGamepadInput>.Instance.SelectHeroScreen_IsVisible()
                  || SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIControlsScreen>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIMonsterScreen>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIChooseCardScreen>.Instance.IsVisible()
                  || SingletonMonoBehaviour<VictoryDefeatScreen>.Instance.IsVisible()
                  )
                {
                    Gamepad_ShouldBeVisible = false;
                }
            }
        }
        else if (SingletonMonoBehaviour<HeroCampGamepadInput>.Instance && SingletonMonoBehaviour<HeroCampGamepadInput>.Instance.InitFinished)
        {
            Gamepad_ShouldBeVisible = SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.IsLeftTriggerConsideredPressed()
                || SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.IsRightTriggerConsideredPressed();
            if (Gamepad_ShouldBeVisible) // check if another UI screen is visible, in which case we are going to hide the pouch thus preventing the screens from interfering with each other
            {
                if (SingletonMonoBehaviour<LoadingManager>.Instance.IsAnimating
                  || SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIControlsScreen>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIGlobalMessageBox>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIGlobalMenu>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIHeroScreen>.Instance.IsVisible()
                  || SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.HasBeenCalled
                  || SingletonMonoBehaviour<UIElderScreen>.Instance.IsVisible()
                  )
                {
                    Gamepad_ShouldBeVisible = false;
                }
            }
        }
        else
        {
            Gamepad_ShouldBeVisible = false;
        }

        // Stay open for at least half a second
        if (Gamepad_ShouldBeVisible)
        {
            if (!IsVisible())
            {
                Gamepad_BecomeVisibleTimestamp = Time.time;
                Show();
            }
        }
        else
        {
            // A release hides the pouch only once half a second has passed since the gamepad
            // opened it; opened at 10.0 and released at 10.2, it stays until Time.time passes
            // 10.5.
            if (IsVisible() && Time.time > Gamepad_BecomeVisibleTimestamp + 0.5f)
            {
                // MaxValue keeps this branch from calling Hide again on later frames until a new
                // gamepad Show records a fresh time.
                Gamepad_BecomeVisibleTimestamp = float.MaxValue;
                Hide();
            }
        }
    }

    /// <summary>
    /// Maps the mouse from screen space into the secondary camera's world and handles left clicks:
    /// a coin under the cursor is replaced, a trigger collider starts a drag, and a click on
    /// neither closes the pouch.
    /// </summary>
    private void HandleInputForPouchDrag()
    {
        // Convert cursor pos to local pos
        RectTransformUtility.ScreenPointToLocalPointInRectangle(RenderDisplayRawImage, Input.mousePosition, null, out var localCursor);
        var rect = RenderDisplayRawImage.rect;
        // Local coordinates are shifted by the rect's lower-left corner and divided by its size to
        // give 0..1; for a rect 200 wide with x = -100, a local x of 0 gives 0.5.
        var normalizedCursor = new Vector2((localCursor.x - rect.x) / rect.width, (localCursor.y - rect.y) / rect.height);

        // Convert normalized pos to camera world pos
        RenderTexture tex = SecondaryCam.targetTexture;
        // The normalized point is scaled to the render texture's pixel size, so it acts as a
        // screen position for SecondaryCam; 0.5 on a texture 512 wide gives 256.
        Vector3 screenPos = new Vector3(normalizedCursor.x * tex.width, normalizedCursor.y * tex.height, SecondaryCam.nearClipPlane);
        Vector2 worldPos = SecondaryCam.ScreenToWorldPoint(screenPos);

        // Debug Draw
        if (DebugCursor)
        {
            Debug.DrawLine(worldPos, worldPos + Vector2.up * 10, Color.red);
        }

        // Raycast from cursor pos to the Scene
        if (Input.GetMouseButtonDown(0))
        {
            // A zero direction with zero distance makes this a point test of the colliders on
            // CursorTargetLayer under the cursor.
            RaycastHit2D[] hit = Physics2D.RaycastAll(worldPos, Vector2.zero, 0, CursorTargetLayer);
            bool hitHandled = false;
            foreach (var item in hit)
            {
                // Edge colliders are skipped, so they neither catch the click nor count as
                // handled.
                if (item.collider != null && item.collider is EdgeCollider2D)
                {
                    continue;
                }
                else
                {
                    if (item.collider != null && item.collider.GetComponentInParent<UICoin>())
                    {
                        item.collider.GetComponentInParent<UICoin>().DestroyAndReplace();
                        ReplacedCoinsCount++;
                        hitHandled = true;
                    }
                    else if (item.collider != null && item.collider.isTrigger)
                    {
                        CursorDragDestination = worldPos;
                        IsDragging = true;
                        hitHandled = true;
                    }

                    // Only the first handled collider counts, so one click replaces at most one
                    // coin or starts one drag.
                    if (hitHandled)
                    {
                        break;
                    }
                }
            }
            if (!hitHandled)
            {
                // A click that hits no coin or trigger closes the pouch.
                Hide();
            }
        }
        // While the button is held, the drag target follows the cursor; FixedUpdate turns it into
        // velocity.
        if (IsDragging && Input.GetMouseButton(0))
        {
            CursorDragDestination = worldPos;
        }
        if (Input.GetMouseButtonUp(0))
        {
            IsDragging = false;
        }
    }

    /// <summary>
    /// Picks a random coin among those not rising at 0.5 or faster and not already fading, calls
    /// DestroyAndReplace on it and counts it in ReplacedCoinsCount. Does nothing when the logical
    /// count is zero or no coin qualifies.
    /// </summary>
    public void DestroyAndReplaceCoinRandomCoin()
    {
        if (CurrentCoinCount <= 0)
        {
            return;
        }

        var allCoins = CoinsRoot.GetComponentsInChildren<UICoin>();
        var list_coins = new List<UICoin>();
        foreach (var coin in allCoins)
        {
            if (coin.RB.linearVelocity.y < 0.5f && !coin.IsFading)
            {
                list_coins.Add(coin);
            }
        }
        if (list_coins.Count > 0)
        {
            list_coins.RandomElement().DestroyAndReplace();
            ReplacedCoinsCount++;
        }
    }

    /// <summary>
    /// Plays queued coin collision sounds with a cooldown equal to the first clip's length, so
    /// overlapping impacts don't pile up. While the pouch is hidden or fading, all requests and
    /// cooldowns are cleared so nothing plays on reopening.
    /// </summary>
    private void HandleAudioRequestsFromCoins()
    {
        if (!IsVisibleAndInteractive())
        {
            TimeBetweenAudioRequests_CoinHitCoin = 0;
            TimeBetweenAudioRequests_CoinHitPouch = 0;
            AudioRequests_CoinHitCoin = 0;
            AudioRequests_CoinHitPouch = 0;
            return;
        }

        // Play SFX: Knelling - Coin against Coin
        AudioRequests_CoinHitCoin = Mathf.Clamp(AudioRequests_CoinHitCoin, 0, 3);
        TimeBetweenAudioRequests_CoinHitCoin -= Time.deltaTime;
        if (TimeBetweenAudioRequests_CoinHitCoin < 0)
        {
            if (AudioRequests_CoinHitCoin > 0)
            {
                // The cooldown starts only when there are requests, so an idle pouch stays ready
                // to play the next impact at once.
                TimeBetweenAudioRequests_CoinHitCoin = SingletonMonoBehaviour<AudioFiles>.Instance.CoinHitCoin[0].length;
            }

            for (int i = 0; i < AudioRequests_CoinHitCoin; i++)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.CoinHitCoin);
                AudioRequests_CoinHitCoin--;
            }
        }
        else
        {
            // Requests that arrive during the cooldown are dropped rather than saved for later.
            AudioRequests_CoinHitCoin = 0;
        }

        // Play SFX: Knelling - Coin against Pouch
        AudioRequests_CoinHitPouch = Mathf.Clamp(AudioRequests_CoinHitPouch, 0, 5);
        TimeBetweenAudioRequests_CoinHitPouch -= Time.deltaTime;
        if (TimeBetweenAudioRequests_CoinHitPouch < 0)
        {
            if (AudioRequests_CoinHitPouch > 0)
            {
                TimeBetweenAudioRequests_CoinHitPouch = SingletonMonoBehaviour<AudioFiles>.Instance.CoinHitPouch[0].length;
            }

            for (int i = 0; i < AudioRequests_CoinHitPouch; i++)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.CoinHitPouch);
                AudioRequests_CoinHitPouch--;
            }
        }
        else
        {
            AudioRequests_CoinHitPouch = 0;
        }
    }

    /// <summary>
    /// Drives the pouch body by setting its velocity directly: a spring back to the start position
    /// scaled by ReturningForce, plus, while dragging, a pull towards the cursor scaled by
    /// DragSpeedModifier. With the root at (0,0), the start at (1,0), the cursor at (2,0) and both
    /// factors at 5, the velocity is (5,0) + (10,0) = (15,0).
    /// </summary>
    private void FixedUpdate()
    {
        Vector2 output = RootPhysics.position;

        Vector2 diff = (-output + RootPhysicsStartingPosition) * ReturningForce;
        if (IsDragging)
        {
            diff += (-output + CursorDragDestination) * DragSpeedModifier;
        }

        PouchRB.linearVelocity = diff;
    }

    /// <summary>
    /// True only when UIRoot is active and no fade is running; unlike IsVisible, it excludes the
    /// fade-in and fade-out periods.
    /// </summary>
    public bool IsVisibleAndInteractive()
    {
        return UIRoot.activeSelf
            && !UIRoot.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return UIRoot.activeSelf;
    }

    /// <summary>
    /// Returns while a fade is in progress, so repeated calls during a transition do nothing. Only
    /// the first visible shop in the chain is hidden and remembered for Hide to restore.
    /// </summary>
    public void Show()
    {
        if (UIRoot.GetComponent<UIScreenFader>().IsFadingInOrOut)
        {
            return;
        }

        // Hide the Shop that we are currently in
        if (SingletonMonoBehaviour<UIAlchemistScreen>.Instance && SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UIAlchemistScreen>.Instance);
        }
        else if (SingletonMonoBehaviour<UITrainerScreen>.Instance && SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UITrainerScreen>.Instance);
        }
        else if (SingletonMonoBehaviour<UIBlacksmithScreen>.Instance && SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UIBlacksmithScreen>.Instance);
        }
        else if (SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance && SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance);
        }

        // Show the Pouch
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.OpenPouch);
        SecondaryCam.gameObject.SetActive(true);

        UIRoot.gameObject.SetActive(true);
        // Restores UIRoot to the state captured in Start before fading it in.
        UIRoot.GetComponent<UIScreenFader>().PrepareToFadeIn(UIRoot, CachedStoredObjects);
        UIRoot.GetComponent<UIScreenFader>().FadeIn(true);
        KawaseBlurEffect.SetActiveStatus(true);

        // Canvases go to camera space while the pouch is open; Hide switches them back to overlay.
        CanvasManager.SetToCameraSpace();
    }

    /// <summary>
    /// Remembers the shop and whether its hero screen or cards screen was showing, then fades the
    /// shop out at once; the shop must carry a UIHerocampShopHandler.
    /// </summary>
    private void RegisterAndHideShopScreen(MonoBehaviour shop)
    {
        Herocamp_ShopHandler = shop.GetComponent<UIHerocampShopHandler>();
        if (Herocamp_ShopHandler.Screen_Hero.activeSelf)
        {
            HerocampShop_LastScreen = Herocamp_ShopHandler.Screen_Hero;
        }
        else
        {
            HerocampShop_LastScreen = Herocamp_ShopHandler.Screen_Cards;
        }

        Herocamp_ShopHandler.Root.GetComponent<UIScreenFader>().FadeOutNow(true);
    }

    /// <summary>
    /// Stops any drag so FixedUpdate only returns the pouch home, then fades the pouch out. If Show
    /// hid a shop, Hide shows it again and reopens its cards screen in view mode or at its
    /// SlotIndex. The blur stays on for a restored shop and is turned off otherwise, and clearing
    /// the handler keeps a later Hide from reopening the same shop.
    /// </summary>
    public void Hide()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        IsDragging = false;
        SecondaryCam.gameObject.SetActive(false);
        UIRoot.GetComponent<UIScreenFader>().FadeOut(true);
        CanvasManager.SetToOverlaySpace();

        // Show the Shop that we hid when we showed the Pouch
        if (Herocamp_ShopHandler)
        {
            Herocamp_ShopHandler.Show();
            if (HerocampShop_LastScreen == Herocamp_ShopHandler.Screen_Cards)
            {
                if (Herocamp_ShopHandler.CardScreenIsInViewMode)
                {
                    Herocamp_ShopHandler.Show_CardsScreenInViewMode();
                }
                else
                {
                    Herocamp_ShopHandler.Show_CardsScreen(Herocamp_ShopHandler.SlotIndex);
                }
            }
        }
        else
        {
            KawaseBlurEffect.SetActiveStatus(false);
        }
        Herocamp_ShopHandler = null;
    }

    /// <summary>
    /// Video builds add 4 extra coins, so AddCoins(1) queues 5. The call is ignored once the
    /// logical count has reached the profile's MaxCoins; otherwise the coins raise both the logical
    /// total and the spawn queue.
    /// </summary>
    [Button()]
    public void AddCoins(int count = 1)
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            count += 4;
        }

        if (CurrentCoinCount >= SingletonMonoBehaviour<PlayerProfile>.Instance.MaxCoins)
        {
            Debug.Log($"Pouch is full, cannot add more coins.");
            return;
        }

        // Resetting the timer only when the queue is empty drops the first coin at once without
        // speeding up a queue already in progress.
        if (CoinsWaiting == 0)
        {
            Timer = 0;
        }
        CurrentCoinCount += count;
        CoinsWaiting += count;
    }

    public void RemoveCoins(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            // One coin is removed per unit of count; when fewer coins have spawned so far, queued
            // ones are taken instead.
            RemoveCoin();
        }
        // The total is clamped at zero, so removing more coins than exist leaves 0 rather than a
        // negative count.
        CurrentCoinCount -= count;
        if (CurrentCoinCount < 0)
        {
            CurrentCoinCount = 0;
        }
    }

    [Button()]
    private void RemoveCoin()
    {
        var lowestCoin = default(GameObject);
        for (int i = 0; i < CoinsRoot.transform.childCount; i++)
        {
            var uiCoin = CoinsRoot.transform.GetChild(i).GetComponent<UICoin>();
            if (uiCoin == null)
            {
                continue;
            }
            if (!uiCoin.gameObject.activeSelf)
            {
                continue;
            }
            if (lowestCoin == null)
            {
                lowestCoin = uiCoin.gameObject;
            }
            else if (uiCoin.transform.position.y < lowestCoin.transform.position.y)
            {
                lowestCoin = uiCoin.gameObject;
            }
        }

        if (lowestCoin != null)
        {
            // Destroy is deferred to the end of the frame, so the coin is first deactivated and
            // unparented to take it out of CoinsRoot's children at once; otherwise the next call
            // in the same RemoveCoins loop could pick it again.
            lowestCoin.SetActive(false);
            lowestCoin.transform.SetParent(null);
            Destroy(lowestCoin);
        }
        else if (CoinsWaiting > 0)
        {
            CoinsWaiting--;
        }
    }

    private void DropNewCoin()
    {
        // Spawn new Coin at Random position within range of the two End markers
        var newPos = Vector3.Lerp(DropPosition_Left.position, DropPosition_Right.position, Random.value);
        // The coin is parented to CoinsRoot so RemoveCoin and the random-replace search find it
        // among its children.
        var go = Instantiate(SingletonMonoBehaviour<PrefabLibrary>.Instance.UICoin, newPos, Quaternion.identity, CoinsRoot.transform);
        var rb = go.GetComponent<Rigidbody2D>();
        rb.linearVelocityY += 3;
    }
}
