/*
 * Drives the wagon merchant's overhead indicator in the hero camp. Its root is shown while the
 * profile says the merchant shop was never opened, checked every frame, and inside it either an
 * exclamation mark or a lock is shown.
 */
using UnityEngine;

public class UIWagonMerchantScreen : SingletonMonoBehaviour<UIWagonMerchantScreen>
{
    public GameObject Root;
    public Transform CharacterInHerocamp;
    public GameObject OverheadIndicator_Root;
    public GameObject OverheadIndicator_Lock;
    public GameObject OverheadIndicator_ExclamationMark;
    [Space]
    public UIHerocampShopHandler ShopHandler;

    private void Start()
    {
        OverheadIndicator_Root.SetActive(PlayerProfile.Instance.ActiveProfile.WagonMerchantShopNeverOpened);
        // Decided once, at Start: with five or more completed quests the exclamation mark shows
        // and the lock hides; with four or fewer it is the reverse.
        bool showExclamation = HeroCampKeyboardMouseInput.Instance.CalculateCompletedQuests() > 4;
        OverheadIndicator_ExclamationMark.SetActive(showExclamation);
        OverheadIndicator_Lock.SetActive(!OverheadIndicator_ExclamationMark.activeSelf);

    }

    private void Update()
    {
        OverheadIndicator_Root.SetActive(PlayerProfile.Instance.ActiveProfile.WagonMerchantShopNeverOpened);
    }

    public bool IsVisibleAndInteractive()
    {
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }
}
