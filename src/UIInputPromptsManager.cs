/*
 * Chooses which gamepad button hints to show each frame. Update first hides every child of
 * PromptsRoot and refills AvailablePrompts with them. It then walks a chain of checks on open UI
 * screens, pending turn events, the raised card hand and what lies under the gamepad cursor, and
 * calls ShowPrompt for each hint that applies. ShowPrompt takes the next free child in order and
 * writes one of the cached strings into it. CacheAllLocalizations builds those strings and sets
 * the prompt fonts at Start and again on every localization change, so Update never localizes text
 * itself.
 */
using Assets.SimpleLocalization.Scripts;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UIInputPromptsManager : MonoBehaviour
{
    public Transform PromptsRoot;

    /// <summary>
    /// HideAll rebuilds this every frame; it holds the prompt objects not yet used this frame, in
    /// child order.
    /// </summary>
    public Queue<GameObject> AvailablePrompts = new Queue<GameObject>();

    [Header("Debug")]
    public string CachedLocal_QuickAttack;
    public string CachedLocal_ViewProperties;
    public string CachedLocal_MoveToLocation;
    public string CachedLocal_Interact;
    public string CachedLocal_MoveAndInteract;
    public string CachedLocal_UseCard;
    public string CachedLocal_Back;
    public string CachedLocal_PlayCard;

    void Start()
    {
        // On non-gamepad builds the object is deactivated so Update never runs, yet the strings
        // are still cached and the handler still subscribed below.
        if (!GameBoot.Instance.IsGamepadVersion())
        {
            this.HideAll();
            this.gameObject.SetActive(false);
        }

        CacheAllLocalizations();
        // OnDestroy removes this handler again so the event keeps no reference to a destroyed
        // component.
        LocalizationManager.OnLocalizationChanged += CacheAllLocalizations;
    }

    void Update()
    {
        // Resetting before any early return means a frame that shows nothing leaves every prompt
        // hidden.
        this.HideAll();

        if (Helper.IsAnyUIScreenActive())
        {
            return;
        }

        // No hints are shown while turn events are running or queued.
        if (CharacterTurnSystem.Instance.ActiveEvents.Count > 0 || CharacterTurnSystem.Instance.WaitingEvents.Count > 0)
        {
            return;
        }

        if (SkullOfFate.Instance.HeroTrappedInsideSkull)
        {
            return;
        }

        // With the card hand raised on gamepad and no target helper shown, only card hints apply.
        // Play Card appears when the highlighted card can be used now and is not passive, Back
        // always follows, and no map hints are shown.
        if (SingletonMonoBehaviour<UIPowerManager>.Instance.CardsAreInVisiblePosition_Gamepad && !SingletonMonoBehaviour<UIGame>.Instance.UITargetHelper.activeSelf)
        {
            var highslot = SingletonMonoBehaviour<UIPowerManager>.Instance.HighlightedSlot;
            if (highslot)
            {
                if (highslot.PowerSlotRef.IsAvailableToUseRightNow() && highslot.PowerRef.HowToTarget.CastType != PowerCastingTypeId.Passive)
                {
                    ShowPrompt(CachedLocal_PlayCard);
                }
            }
            ShowPrompt(CachedLocal_Back);
            return;
        }

        // Use card
        if (CharacterTurnSystem.Instance.State != CharacterTurnSystem.TurnBasedStateId.EnterCombat)
        {
            ShowPrompt(CachedLocal_UseCard);
        }

        // Move & Interact with objects
        var pos = SingletonMonoBehaviour<GameGamepadInput>.Instance.CursorGridPosition;

        // By this point Use Card may already be shown; map hints follow only when some MapObject
        // sits on the cursor tile.
        if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<MapObject>(pos, true) == null)
        {
            return;
        }

        // STATE: ON A MONSTER
        var targetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(pos, true);
        if (targetCreature)
        {
            var clothes = targetCreature.GetComponentInChildren<CreatureClothes>();
            // Dummies get no View Properties hint but still get Quick Attack if they are on the
            // monster team.
            var isDummy = (clothes.Category == CreatureCategoryId.Dummy);
            if (!isDummy)
            {
                ShowPrompt(CachedLocal_ViewProperties);
            }

            if (targetCreature.Team == CreatureTeamId.Monsters)
            {
                ShowPrompt(CachedLocal_QuickAttack);
            }
        }
        // STATE: ON BLANK SPACE
        else
        {
            if (CharacterTurnSystem.Instance.ActiveTurnCharacter)
            {
                // STATE: ON INTERACTABLE OBJECTS
                var targetObjectTop = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<InteractableMapObject>(pos, true);
                if (targetObjectTop)
                {

                    bool isAdjacent = Queries.IsTargetAdjacentTo(CharacterTurnSystem.Instance.ActiveTurnCharacter.GetComponent<MapObject>(), targetObjectTop.GetComponent<MapObject>());
                    // When the walk path is unsupported, every object counts as reachable and gets
                    // the plain Interact hint.
                    bool isOnWalkPath = SingletonMonoBehaviour<WalkPath>.Instance.IsVisibleFor(pos) || !WalkPath.Instance.IsSupported;
                    // Adjacent or on the visible walk path means direct interaction; otherwise the
                    // hint offers moving there first.
                    if (isAdjacent || isOnWalkPath)
                    {
                        ShowPrompt(CachedLocal_Interact);
                    }
                    else
                    {
                        ShowPrompt(CachedLocal_MoveAndInteract);
                    }
                }
                // STATE: ON BLANK TILE
                else
                {
                    // Move To Location is shown only when the active character could stand on the
                    // cursor tile.
                    if (Queries.CanCreatureStandOnTile(CharacterTurnSystem.Instance.ActiveTurnCharacter.AsMapObject, pos, true))
                    {
                        ShowPrompt(CachedLocal_MoveToLocation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dequeue throws on an empty queue, so PromptsRoot needs at least as many children as hints in
    /// one frame. Update shows at most three: Use Card, View Properties and Quick Attack.
    /// </summary>
    void ShowPrompt(string text)
    {
        var txt = AvailablePrompts.Dequeue();
        txt.SetActive(true);
        txt.GetComponentInChildren<TMP_Text>().text = text;
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLocalizationChanged -= CacheAllLocalizations;
    }

    void HideAll()
    {
        this.AvailablePrompts.Clear();
        for (int i = 0; i < this.PromptsRoot.childCount; i++)
        {
            this.PromptsRoot.GetChild(i).gameObject.SetActive(false);
            this.AvailablePrompts.Enqueue(this.PromptsRoot.GetChild(i).gameObject);
        }
    }

    void CacheAllLocalizations()
    {
        // Each string is localized with one argument, the button's sprite tag padded with spaces,
        // which TextMeshPro draws inline.
        CachedLocal_QuickAttack = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.QuickAttack", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) });
        CachedLocal_ViewProperties = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.ViewProperties", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.Y_or_TRIANGLE)) });
        CachedLocal_MoveToLocation = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.Move", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) });
        CachedLocal_Interact = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.Interact", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) });
        CachedLocal_MoveAndInteract = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.MoveAndInteract", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) });
        CachedLocal_UseCard = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.UseCard", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.X_or_SQUARE)) });
        CachedLocal_Back = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.Back", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.B_or_CIRCLE)) });
        CachedLocal_PlayCard = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("Tutorial.InGamePrompt.PlayCard", new object[] { string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)) });

        // Fonts are reset too because a language change can need a different primary font.
        var font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);

        // Set Fonts
        for (int i = 0; i < this.PromptsRoot.childCount; i++)
        {
            var t = this.PromptsRoot.GetChild(i).GetComponentInChildren<TMP_Text>();
            t.font = font;
        }
    }
}
