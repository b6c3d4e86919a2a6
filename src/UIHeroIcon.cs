/*
 * Drives one hero portrait in a hero-picking row. Initialize fills its name and icons from a
 * character prefab, and lights a marker if that hero is among the camp's selected starting heroes.
 * Update pulses the selection outline and applies the exclamation mark's target alpha every frame.
 * OnSelect passes the icon's sibling index to whichever shop screen is visible and interactive,
 * and a right click also opens the hero screen.
 */
using Assets.SimpleLocalization.Scripts;
using UnityEngine;
using UnityEngine.UI;

public class UIHeroIcon : UISelectable
{
    public LocalizeTextTMP Name;
    public Image ExclamentionMark;
    public Image[] Icons;
    public GameObject SelectedForQuestIndicator;
    public Image SelectedOutline;
    [Header("Debug")]
    public AssetId HeroId;
    public float TargetAlpha;



    public void Initialize(GameObject characterPrefab)
    {
        HeroId = characterPrefab.GetComponent<GlobalAssetId>().Id;
        CreatureClothes clothes = characterPrefab.GetComponent<CreatureClothes>();
        Name.OverrideText(clothes.HeroClass, FontType.Primary);
        foreach (var icon in Icons)
        {
            icon.sprite = clothes.HeadIcon;
        }
        SelectedForQuestIndicator.SetActive(false);
        // Null entries are skipped, and the loop stops at the first match; the marker stays off
        // when no selected hero shares this id.
        foreach (var item in HeroCamp.SelectedStartingHeroes)
        {
            if (item != null && item.HeroData.Asset_Id == HeroId)
            {
                SelectedForQuestIndicator.SetActive(true);
                break;
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        Color color = SelectedOutline.color;
        // Sin mapped to 0..1 makes the alpha swing between 0.3 and 0.9, with one full cycle about
        // every 0.79 seconds (2π/8).
        color.a = Mathf.Lerp(0.3f, 0.9f, Mathf.Sin(Time.time * 8f) * 0.5f + 0.5f);
        SelectedOutline.color = color;
        Color markColor = ExclamentionMark.color;
        // The alpha is applied every frame with no easing, so ToggleExclamentionMark takes effect
        // on the next Update.
        markColor.a = TargetAlpha;
        ExclamentionMark.color = markColor;
    }

    public void ToggleExclamentionMark(bool value)
    {
        TargetAlpha = value ? 1 : 0;
    }

    public void OnSelect()
    {
        if (CurrentState == State.Unclickable)
        {
            return;
        }
        // The sibling index is the hero's position in the row, and only the first visible,
        // interactive screen in this order receives it.
        if (UIAlchemistScreen.Instance.IsVisibleAndInteractive())
        {
            UIAlchemistScreen.Instance.ShopHandler.ChangeSelectedHeroByIndex(transform.GetSiblingIndex());
        }
        else if (UIBlacksmithScreen.Instance.IsVisibleAndInteractive())
        {
            UIBlacksmithScreen.Instance.ShopHandler.ChangeSelectedHeroByIndex(transform.GetSiblingIndex());
        }
        else if (UIWagonMerchantScreen.Instance.IsVisibleAndInteractive())
        {
            UIWagonMerchantScreen.Instance.ShopHandler.ChangeSelectedHeroByIndex(transform.GetSiblingIndex());
        }
        else if (UITrainerScreen.Instance.IsVisibleAndInteractive())
        {
            UITrainerScreen.Instance.ShopHandler.ChangeSelectedHeroByIndex(transform.GetSiblingIndex());
        }

        if (Input.GetMouseButtonDown(1))
        {
            CreatureClothes clothes = HeroCamp.Instance.GetHeroWithId(HeroId).GetComponentInChildren<CreatureClothes>();
            UIHeroScreen.Instance.Show(clothes, true);
        }
    }
}
