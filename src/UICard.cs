/*
 * Displays one card in the UI and passes pointer events on through three Action callbacks that an
 * owner can subscribe to. SetupPowerCard fills in the title, description, icon, card back, status
 * icon, tooltip and glow from a BasePower. It keeps that power so the title and description are
 * rebuilt whenever the localization changes. Awake clones each grayscale image's material once, so
 * SetGrayscaleFactor changes only this card's copies. The card back, glow, charge counter and the
 * card's own sorting canvas are changed by separate public methods that callers use after setup.
 */
using System;
using Assets.SimpleLocalization.Scripts;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICard : MonoBehaviour
{
    public Image CardBackground;
    public Image CardFrontSprite;
    public TMPro.TextMeshProUGUI CardName;
    public TMPro.TextMeshProUGUI CardDescription;
    
    public GameObject GlowBackground;
    public Color PositiveEffectGlow;
    public Color NegativeEffectGlow;
    public Material OneOffEffectGlow;
    public Material PosNegEffectGlow;

    public GameObject CardBackDefault;
    public GameObject CardBackAlternative1;
    public GameObject CardBackAlternative2;
    
    public RectTransform CollisionImage;
    public RectTransform ScaleEffect;
    public RectTransform PositionEffect;
    public RectTransform RotationEffect;
    public RectTransform CanvasRef;

    public Image StatusIcon;

    public Image[] GrayscaleImages;
    public UIBigCardTooltips Tooltip;

    public GameObject ChargesRoot;
    public TMPro.TextMeshProUGUI ChargesText;

    /// <summary>
    /// Raised by OnEnter, OnExit and OnClick with this card as the argument; the null-conditional
    /// invoke makes a missing listener harmless.
    /// </summary>
    public Action<UICard> OnEntered;
    public Action<UICard> OnExited;
    public Action<UICard> OnClicked;

    [Header("Debug")]
    public bool HasInit;
    /// <summary>
    /// Holds one cloned material per GrayscaleImages entry, in the same order, once
    /// InitializeAllGreyScaleMaterials has run; until then it is empty.
    /// </summary>
    public List<Material> AllGrayscaleMaterials = new List<Material>();
    public BasePower CurrentBasePower;

    public void OnEnter() => OnEntered?.Invoke(this);

    public void OnExit() => OnExited?.Invoke(this);

    public void OnClick() => OnClicked?.Invoke(this);

    /// <summary>
    /// Each card-back method activates exactly one of the three backs and hides the other two; any
    /// back left unassigned is skipped.
    /// </summary>
    public void UseDefaultCardBack()
    {
        if (CardBackDefault != null)
            CardBackDefault.SetActive(true);
        
        if (CardBackAlternative1 != null)
            CardBackAlternative1.SetActive(false);
            
        if (CardBackAlternative2 != null)
            CardBackAlternative2.SetActive(false);
    }

    public void UseAlternativeCardBack()
    {
        if (CardBackDefault != null)
            CardBackDefault.SetActive(false);
        
        if (CardBackAlternative1 != null)
            CardBackAlternative1.SetActive(true);
            
        if (CardBackAlternative2 != null)
            CardBackAlternative2.SetActive(false);
    }

    public void UseAlternativeCardBack2()
    {
        if (CardBackDefault != null)
            CardBackDefault.SetActive(false);
        
        if (CardBackAlternative1 != null)
            CardBackAlternative1.SetActive(false);
            
        if (CardBackAlternative2 != null)
            CardBackAlternative2.SetActive(true);
    }

    /// <summary>
    /// Before initialization the list is empty, so this call changes nothing.
    /// </summary>
    public void SetGrayscaleFactor(float grayscaleFactor)
    {
        for (int i = 0; i < AllGrayscaleMaterials.Count; i++)
            AllGrayscaleMaterials[i].SetFloat("_EffectAmount", grayscaleFactor);
    }

    private void Awake()
    {
        InitializeAllGreyScaleMaterials();
        
        // The event is static, so OnDestroy removes the handler to stop it being called on a
        // destroyed card.
        LocalizationManager.OnLocalizationChanged += UpdateTitleAndDescription;
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLocalizationChanged -= UpdateTitleAndDescription;
    }

    public void InitializeAllGreyScaleMaterials()
    {
        // The guard lets callers initialize before Awake without cloning the materials a second
        // time.
        if (HasInit)
            return;

        HasInit = true;
        AllGrayscaleMaterials.Clear();

        for (int i = 0; i < GrayscaleImages.Length; i++)
        {
            // Cloning leaves the source material unchanged for other images that use it; each copy
            // starts with the effect at 0.
            Material mat = Instantiate(GrayscaleImages[i].material);
            mat.name = GrayscaleImages[i].name;
            mat.SetFloat("_EffectAmount", 0.0f);
            GrayscaleImages[i].material = mat;

            AllGrayscaleMaterials.Add(mat);
        }
    }

    public void SetupPowerCard(BasePower basePowerRef)
    {
        CurrentBasePower = basePowerRef;
        // CurrentBasePower is assigned first because UpdateTitleAndDescription reads it rather
        // than taking a parameter.
        UpdateTitleAndDescription();
        
        CardFrontSprite.sprite = basePowerRef.Icon;

        // The group checks come before the cast type check, so a passive attack card gets
        // alternative back 1, not back 2.
        if (basePowerRef.Group == CardGroupId.AttackCard)
        {
            UseAlternativeCardBack();
        }
        else if (basePowerRef.Group == CardGroupId.EquipmentCard)
        {
            UseDefaultCardBack();
        }
        else if (basePowerRef.HowToTarget.CastType == PowerCastingTypeId.Passive)
        {
            UseAlternativeCardBack2();
        }
        else
        {
            UseDefaultCardBack();
        }

        if (StatusIcon != null)
        {
            if (basePowerRef.OverheadStatusIcon != null)
            {
                // Checking activeSelf first avoids redundant SetActive calls when the state
                // already matches.
                if(StatusIcon.gameObject.activeSelf == false)
                    StatusIcon.gameObject.SetActive(true);
                
                StatusIcon.sprite = basePowerRef.OverheadStatusIcon;
            }
            else
            {
                if(StatusIcon.gameObject.activeSelf)
                    StatusIcon.gameObject.SetActive(false);
            }
        }

        if (Tooltip)
        {
            Tooltip.Initialize(basePowerRef);
        }
        
        SetActiveGlow(basePowerRef);
        // The glow is switched on at every setup, undoing any earlier DisableGlow.
        GlowBackground.SetActive(true);
    }

    private void UpdateTitleAndDescription()
    {
        BasePower basePowerRef = CurrentBasePower;
        // Until a power has been set up, a localization change leaves the card untouched.
        if (basePowerRef == null)
            return;
        
        TextData powerTitle = new TextData(basePowerRef.Title, FontType.Primary);
        CardName.GetComponent<LocalizeTextTMP>().UpdateTextAndApply((powerTitle));
        
        // The localized description is passed through the power's GetTooltipDescription before it
        // is shown, and the font is switched to the one for the current language.
        string description = LocalizationManager.Localize(basePowerRef.GetDescriptionLocalKey());
        description = basePowerRef.GetTooltipDescription(description);
        
        CardDescription.text = description;
        CardDescription.font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);
    }

    public void SetActiveGlow(BasePower basePowerRef)
    {
        // Consumable hero cards get a white glow with the one-off material and move to the last
        // sibling, so they draw over their siblings; every other glow moves to the first sibling
        // and draws behind them.
        if (basePowerRef.IsConsumable && basePowerRef.Group == CardGroupId.HeroCard)
        {
            GlowBackground.GetComponent<Image>().color = Color.white;
            GlowBackground.GetComponent<Image>().material = OneOffEffectGlow;
            GlowBackground.transform.SetAsLastSibling();
            return;
        }

        if (basePowerRef.IsPositiveEffect())
        {
            SetPositiveGlow();
        }
        else
        {
            SetNegativeGlow();
        }

    }

    public void SetPositiveGlow()
    {
        GlowBackground.GetComponent<Image>().color = PositiveEffectGlow;
        GlowBackground.GetComponent<Image>().material = PosNegEffectGlow;
        GlowBackground.transform.SetAsFirstSibling();
    }

    public void SetNegativeGlow()
    {
        GlowBackground.GetComponent<Image>().color = NegativeEffectGlow;
        GlowBackground.GetComponent<Image>().material = PosNegEffectGlow;
        GlowBackground.transform.SetAsFirstSibling();
    }

    public void SetInactiveGlow()
    {
        GlowBackground.GetComponent<Image>().color = Color.grey;
        GlowBackground.GetComponent<Image>().material = PosNegEffectGlow;
        GlowBackground.transform.SetAsFirstSibling();
    }

    public void DisableGlow()
    {
        GlowBackground.SetActive(false);
    }

    public void SetCharges(int number)
    {
        // Zero hides the counter; any other value, negative included, is shown as plain text.
        if (number == 0)
            ChargesRoot.gameObject.SetActive(false);
        else
        {
            ChargesRoot.gameObject.SetActive(true);
            ChargesText.text = number.ToString();
        }
    }

    /// <summary>
    /// Sets only the title and icon; the back, glow, status icon, tooltip, description and
    /// CurrentBasePower are left as they were.
    /// </summary>
    public void SetupTreasureCard(TreasureCard treasureCard)
    {
        TextData cardTitle = new TextData(treasureCard.Title, FontType.Primary);
        CardName.GetComponent<LocalizeTextTMP>().UpdateTextAndApply((cardTitle));
        
        CardFrontSprite.sprite = treasureCard.Icon;
    }

    /// <summary>
    /// Showing adds a Canvas to CanvasRef, or reuses an existing one, and forces sorting order 4 so
    /// the card draws independently of its parent's order. Hiding removes that Canvas component
    /// again.
    /// </summary>
    public void SetCanvasVisibility(bool isVisible)
    {
        if (isVisible)
        {
            var rootCanvas = CanvasRef.GetComponent<Canvas>();
            if (rootCanvas == null)
            {
                rootCanvas = CanvasRef.gameObject.AddComponent<Canvas>();
            }

            rootCanvas.sortingOrder = 4;
            rootCanvas.overrideSorting = true;
        }
        else
        {
            var rootCanvas = CanvasRef.GetComponent<Canvas>();
            if (rootCanvas != null)
            {
                Destroy(rootCanvas);
            }
        }
    }
}
