/*
 * Shows a card's effect tooltips and fades them in and out. Initialize works out which effect ids
 * apply to a power and turns on only the matching tooltip objects. Show and Hide only set
 * TargetAlpha, and Update eases the canvas group's alpha toward it every frame. Show also mirrors
 * the whole tooltip column when the right-side check rect is not fully on screen. HideInstantly
 * sets both values to zero so the alpha jumps to 0 without fading.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using NaughtyAttributes;
using UnityEngine.UI;


public class UIBigCardTooltips : MonoBehaviour
{
    /// <summary>
    /// Inspector mapping from effect id to the tooltip object it toggles; Initialize walks it in
    /// order, and every entry needs a non-null Target.
    /// </summary>
    public TooltipForEffectData[] TooltipForEffectsList;


    [System.Serializable]
    public class TooltipForEffectData
    {
        public CardUsageEffectId Id;
        public GameObject Target;

    }

    public enum CardUsageEffectId
    {
        None,
        Overload,
        Knockback,
        Invisible,
        AutomaticEndCombatRound,
        FreeAction,
        KnockbackII,
        Discard,
        Passive,
        PartyCard,
        NoCombat,
        YesCombat,
        Channeling,
        PrimaryAction,
        SecondaryAction,
        PrerollNumber,
        PrerollTrueFalse,
        NoTarget,
        TargetWithDirection,
        TargetNoDirection,
        OncePerBattle,

    }

    private void Update()
    {
        // Exponential ease: with t = deltaTime*6 at 60 fps, about 10% of the remaining gap closes
        // each frame (0 to 0.1 to 0.19 and so on). Lerp clamps t, so a frame longer than 1/6 s
        // snaps straight to the target.
        MyCanvasGroup.alpha = Mathf.Lerp(MyCanvasGroup.alpha, TargetAlpha, Time.deltaTime * 6);
    }

    public UnityEngine.CanvasGroup MyCanvasGroup;

    public RectTransform DisplayCheck_Right;

    [Header("Debug")]
    public float TargetAlpha;

    public Transform TooltipRoot;

    public void Show()
    {
        // In a video build TargetAlpha is left as it was, so the tooltip never fades in.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            return;
        }
        TargetAlpha = 1;

        if(Helper.IsRectFullyOnScreen(DisplayCheck_Right))
        {
            TooltipRoot.localScale = Vector3.one;
            for (int i = 0; i < TooltipRoot.childCount; i++)
            {
                TooltipRoot.GetChild(i).GetChild(2).localScale = Vector3.one;
            }
        }
        else
        {
            // Flipping the root on x makes the tooltips lay out toward the other side. Each
            // child's third child (index 2) gets the same flip, so -1 * -1 keeps it unmirrored.
            // Every child must have at least three children, or GetChild(2) throws.
            TooltipRoot.localScale = new Vector3(-1, 1, 1);
            for (int i = 0; i < TooltipRoot.childCount; i++)
            {
                TooltipRoot.GetChild(i).GetChild(2).localScale = new Vector3(-1, 1, 1);
            }
        }

    }

    public void Hide()
    {
        TargetAlpha = 0;
    }

    public void HideInstantly()
    {
        TargetAlpha = 0;
        MyCanvasGroup.alpha = 0;

    }

    public void Initialize(BasePower powerRef)
    {
        List<CardUsageEffectId> ids = new List<CardUsageEffectId>();

        // A null or empty extra list is skipped, and only the ids derived below are used.
        if(powerRef.AdditionlCardUsageIds != null && powerRef.AdditionlCardUsageIds.Length > 0)
        {
            ids.AddRange(powerRef.AdditionlCardUsageIds);
        }

        // Exactly one of Passive, PrimaryAction or SecondaryAction is always added. A passive cast
        // type wins over the attack-card group.
        if(powerRef.HowToTarget.CastType == PowerCastingTypeId.Passive)
        {
            ids.Add(CardUsageEffectId.Passive);
        }
        else if(powerRef.Group == CardGroupId.AttackCard)
        {
            ids.Add(CardUsageEffectId.PrimaryAction);
        }
        else
        {
            ids.Add(CardUsageEffectId.SecondaryAction);
        }

        if(powerRef.IsConsumable)
        {
            ids.Add(CardUsageEffectId.Discard);
        }

        if (powerRef.IsOncePerBattle)
        {
            ids.Add(CardUsageEffectId.OncePerBattle);
        }

        // Passive and any other cast type add no targeting id.
        if(powerRef.HowToTarget.CastType == PowerCastingTypeId.NoTarget)
        {
            ids.Add(CardUsageEffectId.NoTarget);
        }
        else if(powerRef.HowToTarget.CastType == PowerCastingTypeId.CastOnGround)
        {
            ids.Add(CardUsageEffectId.TargetNoDirection);

        }


        for (int i = 0; i < TooltipForEffectsList.Length; i++)
        {
            // Duplicate ids in the list are harmless because only Contains is checked. The
            // activeSelf guards skip SetActive calls that would change nothing.
            if(ids.Contains(TooltipForEffectsList[i].Id))
            {
                if (!TooltipForEffectsList[i].Target.activeSelf)
                    TooltipForEffectsList[i].Target.SetActive(true);
            }
            else
            {
                if (TooltipForEffectsList[i].Target.activeSelf)
                    TooltipForEffectsList[i].Target.SetActive(false);
            }
        }
    }


}
