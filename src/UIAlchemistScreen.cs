/*
 * Controls the alchemist's herocamp screen and the indicator above the character. Start sets up
 * the indicator once. After a random wait of 5.5 to 10 seconds, it queues a localized phrase
 * attached to the character. Update keeps the indicator root tied to whether the shop has ever
 * been opened.
 */
using Assets.SimpleLocalization.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIAlchemistScreen : SingletonMonoBehaviour<UIAlchemistScreen>
{
    public GameObject Root;
    public Transform AlchemistCharacter;

    public GameObject OverheadIndicator_Root;
    public GameObject OverheadIndicator_Lock;
    public GameObject OverheadIndicator_ExclamationMark;

    [Space]
    public UIHerocampShopHandler ShopHandler;

    IEnumerator Start()
    {
        OverheadIndicator_Root.SetActive(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AlchemistShopNeverOpened);

        // The exclamation mark needs more than one completed quest, and the lock shows otherwise,
        // so exactly one of the two is active.
        bool showExclamation = SingletonMonoBehaviour<HeroCampKeyboardMouseInput>.Instance.CalculateCompletedQuests() > 1;
        OverheadIndicator_ExclamationMark.SetActive(showExclamation);
        OverheadIndicator_Lock.SetActive(!OverheadIndicator_ExclamationMark.activeSelf);

        yield return new WaitForSeconds(UnityEngine.Random.Range(5.5f, 10.0f));
        SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(new MessageData(LocalizationManager.Localize("CharacterSpeech.GenericPhrase.Alchemist"), AlchemistCharacter));
    }

    void Update()
    {
        // Checked again every frame, so the indicator disappears once the shop has been opened.
        OverheadIndicator_Root.SetActive(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.AlchemistShopNeverOpened);
    }

    public void Show_Pouch()
    {
        SingletonMonoBehaviour<Pouch>.Instance.Show();
    }

    public bool IsVisibleAndInteractive()
    {
        // Interactive only while the root is active and its fader is not in the middle of a fade.
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }
}
