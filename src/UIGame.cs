/*
 * Runs two pieces of the in-game UI. Each frame, while a power slot is choosing a target, it shows
 * a helper prompt picked from the power's targeting mode and how many clicks have been made so
 * far. The fixed prompt strings are cached and refreshed whenever the language changes. It also
 * fades a monsters'-turn banner and two screen gradients in and out. The banner's parent pulses in
 * scale and rotation through two endless tweens tagged with this component, which OnDestroy kills
 * along with the language subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;

public class UIGame : SingletonMonoBehaviour<UIGame>
{
    public GameObject TopGradient;
    public GameObject BottomGradient;

    public RectTransform UITargetHelperRoot;
    public GameObject UITargetHelper;
    /// <summary>
    /// Anchored y position given to the helper root on gamepad builds.
    /// </summary>
    public float Gamepad_HeightOfUITargetHelper = 656;
    [Header("Debug")]
    public string SelectTarget_CachedLocal;
    public string SelectLocation_CachedLocal;
    public string SelectCharacter_CachedLocal;
    public string SelectCastingDirection_CachedLocal;
    public TextMeshProUGUI UITargetHelperText;

    public GameObject UITurnMonstersAboveRoot;
    public GameObject UITurnMonsters;

    /// <summary>
    /// UITurnMonsters state captured in Start and reused by PrepareToFadeIn on every
    /// ShowMonstersTurn.
    /// </summary>
    List<UIScreenFader.StoredUIObject> CachedEnemyTurnStoredObjects = new List<UIScreenFader.StoredUIObject>();

    private void Start()
    {
        UITurnMonsters.GetComponent<UIScreenFader>().GetStateOfObjectsNow(UITurnMonsters, CachedEnemyTurnStoredObjects);


        // The tween animates the captured local from 0.95 to 1 over 1 s, yoyo-looping forever, and
        // OnUpdate copies the value into the scale. Tagging it with this lets OnDestroy kill it.
        float scaleEffect = 0.95f;
        DOTween.To(() => scaleEffect, x => scaleEffect = x, 1.0f, 1.0f)
        .SetId(this)
        .SetEase(Ease.InOutSine)
        .SetLoops(-1, LoopType.Yoyo)
        .OnUpdate(() =>
        {
            UITurnMonstersAboveRoot.transform.localScale = new Vector3(scaleEffect, scaleEffect, scaleEffect);
        });


        // Same pattern as the scale tween, rocking the z rotation between -2 and +2 degrees.
        float rotationEffect = -2.0f;
        DOTween.To(() => rotationEffect, x => rotationEffect = x, 2.0f, 1.0f)
        .SetId(this)
        .SetEase(Ease.InOutSine)
        .SetLoops(-1, LoopType.Yoyo)
        .OnUpdate(() =>
        {
            UITurnMonstersAboveRoot.transform.localRotation = Quaternion.Euler(0, 0, rotationEffect);
        });

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            // Only y is replaced; the anchored Vector2 round-trips through a Vector3 and keeps its
            // x.
            Vector3 posSelectHelperPosition = UITargetHelperRoot.anchoredPosition;
            posSelectHelperPosition.y = Gamepad_HeightOfUITargetHelper;
            UITargetHelperRoot.anchoredPosition = posSelectHelperPosition;
        }
        UpdateCachedLocals();
        // The strings and font follow language switches, and OnDestroy removes this handler from
        // the static event.
        LocalizationManager.OnLocalizationChanged += UpdateCachedLocals;
    }

    private void Update()
    {
        // The helper stays hidden in video builds. SetActive is called only when the state
        // actually changes.
        if (UIPowerManager.Instance.SelectingTargetForPowerSlot != null && !SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            if (!UITargetHelper.activeSelf)
            {
                UITargetHelper.SetActive(true);
            }

            PowerTargetAcquireId targetting = UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.TargetAcquire;
            switch (targetting)
            {
                case PowerTargetAcquireId.None:
                    UITargetHelperText.text = SelectTarget_CachedLocal;
                    break;
                // For example, with one of three targets collected this shows Menu.SelectNTargets
                // localized with 1 and 3.
                case PowerTargetAcquireId.NTargets:
                    {
                        int current = PlayerInput.Instance.NTargetCollector.Count;
                        int max = UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets;
                        UITargetHelperText.text = LocalizationManager.Localize("Menu.SelectNTargets", current, max);
                        break;
                    }
                case PowerTargetAcquireId.NTargetsAndPositionToMove:
                    // Once the collected count equals NTargets, the prompt switches to choosing
                    // the position to move to.
                    if (PlayerInput.Instance.NTargetCollector.Count == UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets)
                    {
                        UITargetHelperText.text = SelectLocation_CachedLocal;
                    }
                    else
                    {
                        int current = PlayerInput.Instance.NTargetCollector.Count;
                        int max = UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets;
                        UITargetHelperText.text = LocalizationManager.Localize("Menu.SelectNTargets", current, max);
                    }
                    break;
                case PowerTargetAcquireId.MoveToTargetLocation:
                    UITargetHelperText.text = SelectLocation_CachedLocal;
                    break;
                case PowerTargetAcquireId.CreatureAndTargetLocation:
                    {
                        // A stored previous click means the creature is already picked, so the
                        // next prompt asks for a location.
                        if (PlayerInput.Instance.PreviousClickGridPosition != null)
                        {
                            UITargetHelperText.text = SelectLocation_CachedLocal;
                        }
                        else
                        {
                            UITargetHelperText.text = SelectCharacter_CachedLocal;
                        }
                        break;
                    }
                case PowerTargetAcquireId.TargetLocationAndPositionToMove:
                    if (PlayerInput.Instance.PreviousClickGridPosition != null)
                    {
                        UITargetHelperText.text = SelectLocation_CachedLocal;
                    }
                    else
                    {
                        UITargetHelperText.text = SelectTarget_CachedLocal;
                    }
                    break;
                // These two modes leave the text unchanged.
                case PowerTargetAcquireId.LineDirection:
                case PowerTargetAcquireId.CastToPositionWithDirection:
                    break;
                // Here the location comes first and the casting direction second.
                case PowerTargetAcquireId.AdjacentManualFromPositionAndDirection:
                    if (PlayerInput.Instance.PreviousClickGridPosition != null)
                    {
                        UITargetHelperText.text = SelectCastingDirection_CachedLocal;
                    }
                    else
                    {
                        UITargetHelperText.text = SelectLocation_CachedLocal;
                    }
                    break;
                case PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition:
                case PowerTargetAcquireId.AdjacentAutomatic:
                    if (PlayerInput.Instance.PreviousClickGridPosition != null)
                    {
                        UITargetHelperText.text = SelectLocation_CachedLocal;
                    }
                    else
                    {
                        UITargetHelperText.text = SelectTarget_CachedLocal;
                    }
                    break;
            }
        }
        else
        {
            if (UITargetHelper.activeSelf)
            {
                UITargetHelper.SetActive(false);
            }
        }
    }

    protected override void OnDestroy()
    {
        // Kill(this) stops both looping tweens tagged with this component.
        LocalizationManager.OnLocalizationChanged -= UpdateCachedLocals;
        DOTween.Kill(this);
        base.OnDestroy();
    }

    /// <summary>
    /// The font is swapped together with the strings so the current language's glyphs are
    /// available.
    /// </summary>
    void UpdateCachedLocals()
    {
        UITargetHelperText.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        SelectTarget_CachedLocal = LocalizationManager.Localize("Menu.SelectTarget");
        SelectLocation_CachedLocal = LocalizationManager.Localize("Menu.SelectLocation");
        SelectCharacter_CachedLocal = LocalizationManager.Localize("Menu.SelectCharacter");
        SelectCastingDirection_CachedLocal = LocalizationManager.Localize("Menu.SelectCastingDirection");
    }

    /// <summary>
    /// Does nothing if the banner is already active, so repeated calls don't restart the fade. Both
    /// gradients fade from 0 to 1 over 1 s.
    /// </summary>
    public void ShowMonstersTurn()
    {
        if (!UITurnMonsters.activeInHierarchy)
        {
            UITurnMonsters.SetActive(false);
            UITurnMonsters.GetComponent<UIScreenFader>().PrepareToFadeIn(UITurnMonsters, CachedEnemyTurnStoredObjects);
            UITurnMonsters.GetComponent<UIScreenFader>().FadeIn();

            TopGradient.SetActive(true);
            BottomGradient.SetActive(true);
            FadeRect(TopGradient, 0f, 1f, true);
            FadeRect(BottomGradient, 0f, 1f, true);
        }
    }

    /// <summary>
    /// The gradients are deactivated only when their fade-out tween completes.
    /// </summary>
    public void HideMonstersTurn()
    {
        if (UITurnMonsters.activeInHierarchy)
        {
            UITurnMonsters.GetComponent<UIScreenFader>().FadeOut();
            FadeRect(TopGradient, 1f, 0f, false);
            FadeRect(BottomGradient, 1f, 0f, false);
        }
    }

    /// <summary>
    /// Tweens the captured fromAlpha toward toAlpha over 1 s, writing it into the Image alpha on
    /// every update, then sets the object active to completedIsActive. The object must have an
    /// Image component.
    /// </summary>
    void FadeRect(GameObject g, float fromAlpha, float toAlpha, bool completedIsActive)
    {
        Image img = g.GetComponent<Image>();
        var tween = DOTween.To(() => fromAlpha, x => fromAlpha = x, toAlpha, 1f)
        .SetEase(Ease.OutSine)
        .OnUpdate(() =>
        {
            Color col = img.color;
            col.a = fromAlpha;
            img.color = col;
        })
        .OnComplete(() =>
        {
            g.SetActive(completedIsActive);
        });
    }
}
