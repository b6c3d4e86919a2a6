/*
 * Controls the blacksmith's herocamp screen and the indicator above its character, following the
 * alchemist screen's pattern with a higher quest threshold. The indicator root shows only while
 * the blacksmith shop has never been opened, and it is checked again every frame.
 */
using UnityEngine;
using Assets.SimpleLocalization;

public class UIBlacksmithScreen : SingletonMonoBehaviour<UIBlacksmithScreen>
{
    public GameObject Root;
    public Transform CharacterInHerocamp;

    public GameObject OverheadIndicator_Root;
    public GameObject OverheadIndicator_Lock;
    public GameObject OverheadIndicator_ExclamationMark;

    [Space]
    public UIHerocampShopHandler ShopHandler;

    // Start is called before the first frame update
    void Start()
    {
        OverheadIndicator_Root.SetActive(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.BlacksmithShopNeverOpened);

        // More than three completed quests shows the exclamation mark; otherwise the lock shows.
        bool showExclamation = SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.CalculateCompletedQuests() > 3;
        OverheadIndicator_ExclamationMark.SetActive(showExclamation);
        OverheadIndicator_Lock.SetActive(!OverheadIndicator_ExclamationMark.activeSelf);
    }

    // Update is called once per frame
    void Update()
    {
        OverheadIndicator_Root.SetActive(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.BlacksmithShopNeverOpened);
    }

    public bool IsVisibleAndInteractive()
    {
        // Counts as interactive only while the root is active and not fading.
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }
}
