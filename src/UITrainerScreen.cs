/*
 * Drives the hero-camp trainer. Once, 8 to 15 seconds after start, it queues a localized speech
 * line over the trainer character. Every frame it shows the overhead indicator while the profile
 * says the trainer shop was never opened. The interactive check also requires the root's
 * UIScreenFader not to be fading.
 */
using System.Collections;
using UnityEngine;

public class UITrainerScreen : SingletonMonoBehaviour<UITrainerScreen>
{
    public GameObject Root;
    public Transform CharacterInHeroCamp;
    public GameObject OverheadIndicator;
    [Space]
    public UIHerocampShopHandler ShopHandler;

    IEnumerator Start()
    {
        // The random wait staggers the phrase, and the coroutine ends after one message, so it
        // never repeats.
        yield return new WaitForSeconds(UnityEngine.Random.Range(8f, 15f));
        MessageData message = new MessageData(Assets.SimpleLocalization.Scripts.LocalizationManager.Localize("CharacterSpeech.GenericPhrase.Trainer"), CharacterInHeroCamp);
        SingletonMonoBehaviour<MessageSystem>.Instance.AddMessageToQueue(message);
    }

    private void Update()
    {
        OverheadIndicator.SetActive(PlayerProfile.Instance.ActiveProfile.TrainerShopNeverOpened);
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
